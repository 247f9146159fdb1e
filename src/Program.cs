/*
 * Entry point. ManyConsole finds the ConsoleCommand classes in this assembly, picks one by the
 * arguments, and Main returns that command's exit code.
 */
using System;
using System.Collections.Generic;
using ManyConsole;

namespace ReelInfoParser
{
    class Program
    {
        static int Main(string[] args)
        {
            
            var commands = GetCommands();

            return ConsoleCommandDispatcher.DispatchCommand(commands, args, Console.Out);
        }

        public static IEnumerable<ConsoleCommand> GetCommands()
        {
            return ConsoleCommandDispatcher.FindCommandsInSameAssemblyAs(typeof(Program));
        }
    }
}
