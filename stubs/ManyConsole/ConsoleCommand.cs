// Stand-in for the ManyConsole package, which NuGet does not serve: only the members that
// ReelInfoParser calls. The options are parsed by Mono.Options.
using System;
using System.Collections.Generic;
using Mono.Options;

namespace ManyConsole
{
    /// <summary>
    /// A command of the program: its name, descriptions and options, and what it does when run.
    /// </summary>
    public abstract class ConsoleCommand
    {
        internal string Command { get; private set; }
        internal string OneLineDescription { get; private set; }
        internal string LongDescription { get; private set; }

        internal OptionSet Options { get; } = new OptionSet();

        /// <summary>
        /// The prototypes of the required options, and those of them that the arguments gave.
        /// </summary>
        internal List<string> RequiredOptions { get; } = new List<string>();
        internal HashSet<string> GivenOptions { get; } = new HashSet<string>();

        public ConsoleCommand IsCommand(string command, string oneLineDescription)
        {
            Command = command;
            OneLineDescription = oneLineDescription;
            return this;
        }

        public ConsoleCommand HasLongDescription(string longDescription)
        {
            LongDescription = longDescription;
            return this;
        }

        /// <summary>
        /// The prototype is Mono.Options' syntax: "d|dir=" takes a value; "r|recursive" is a flag,
        /// whose action gets a non-null value only when it is given.
        /// </summary>
        public ConsoleCommand HasOption(string prototype, string description, Action<string> action)
        {
            Options.Add(prototype, description, action);
            return this;
        }

        public ConsoleCommand HasRequiredOption(string prototype, string description, Action<string> action)
        {
            RequiredOptions.Add(prototype);
            Options.Add(prototype, description, v =>
            {
                GivenOptions.Add(prototype);
                action(v);
            });
            return this;
        }

        public abstract int Run(string[] remainingArguments);
    }
}
