// Stand-in for the ManyConsole package, which NuGet does not serve: only the members that
// ReelInfoParser calls. The options are parsed by Mono.Options.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Options;

namespace ManyConsole
{
    public static class ConsoleCommandDispatcher
    {
        /// <summary>
        /// Returned when the arguments name no known command or give wrong options.
        /// </summary>
        private const int Failure = 1;

        /// <summary>
        /// Makes one of each non-abstract ConsoleCommand in the assembly of the given type, by its
        /// parameterless constructor.
        /// </summary>
        public static IEnumerable<ConsoleCommand> FindCommandsInSameAssemblyAs(Type type)
        {
            return type.Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(ConsoleCommand)) && !t.IsAbstract)
                .Select(t => (ConsoleCommand)Activator.CreateInstance(t))
                .ToList();
        }

        /// <summary>
        /// Runs the command that the first argument names (in any case) with the options that follow
        /// and returns what its Run returns. With no command, an unknown one, or wrong or missing
        /// options, writes the commands or the command's help to consoleOut and returns Failure.
        /// </summary>
        public static int DispatchCommand(IEnumerable<ConsoleCommand> commands, string[] arguments, TextWriter consoleOut)
        {
            var command = arguments.Length == 0 ? null
                : commands.FirstOrDefault(c => string.Equals(c.Command, arguments[0], StringComparison.OrdinalIgnoreCase));
            if (command == null)
            {
                if (arguments.Length > 0)
                    consoleOut.WriteLine("Unknown command: " + arguments[0]);
                consoleOut.WriteLine("Available commands are:");
                foreach (var c in commands)
                    consoleOut.WriteLine("    {0} - {1}", c.Command, c.OneLineDescription);
                return Failure;
            }

            try
            {
                var remaining = command.Options.Parse(arguments.Skip(1));
                var unknown = remaining.FirstOrDefault(a => a.StartsWith("-"));
                if (unknown != null)
                    throw new OptionException("Unknown option: " + unknown, unknown);
                var missing = command.RequiredOptions.FirstOrDefault(o => !command.GivenOptions.Contains(o));
                if (missing != null)
                    throw new OptionException("Missing required option: " + missing.TrimEnd('='), missing);
                return command.Run(remaining.ToArray());
            }
            catch (OptionException e)
            {
                consoleOut.WriteLine(e.Message);
                consoleOut.WriteLine();
                consoleOut.WriteLine("'{0}' - {1}", command.Command, command.OneLineDescription);
                consoleOut.WriteLine();
                consoleOut.WriteLine(command.LongDescription);
                consoleOut.WriteLine();
                consoleOut.WriteLine("Expected usage: {0} <options>", command.Command);
                command.Options.WriteOptionDescriptions(consoleOut);
                return Failure;
            }
        }
    }
}
