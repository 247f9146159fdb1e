/*
 * Defines the Convert console command. ManyConsole fills the properties from -d/--dir,
 * -s/--services and the -r/--recursive flag and then calls Run, which passes them to
 * RealConverter.Scan4Files and turns the result into an exit code.
 */
using System;
using ManyConsole;

namespace ReelInfoParser
{
    class ConvertCommand : ConsoleCommand
    {
        /// <summary>
        /// Exit codes from Run: 0 when the scan finishes, and 2 when any exception escapes it.
        /// </summary>
        private const int Success = 0;
        private const int Failure = 2;

        public string DirToScan { get; set; }
        public string ServicesFile { get; set; }

        public bool ScanRecursive { get; set; }

        public ConvertCommand()
        {
            this.IsCommand("Convert", "Convert Reel recordings meta data to Enigma (eit) format.");

            this.HasLongDescription("This can be used to convert meta data for a single recording in .ts format with associated .txt or a whole directory tree with Reel recordings into the Enigma (eit) format.");

            this.HasRequiredOption("d|dir=", "The directory to scan for reel recordings",
                p => DirToScan = p);

            this.HasRequiredOption("s|services=", "The full path of the services.txt file.",
                p => ServicesFile = p);

            // The flag takes no value. The callback gets a non-null string only when the option is
            // given, so ScanRecursive is otherwise false.
            this.HasOption("r|recursive", "Recursively parse the given directory tree [false]", t => ScanRecursive = t != null);
        }

        public override int Run(string[] remainingArguments)
        {
            Console.WriteLine($"Let's scan {DirToScan} Recursive scan is {(ScanRecursive ? "on." : "off.")}");
            
            // Any exception from the scan is reported by its message only, including one for a
            // missing directory or services file.
            try
            {
                RealConverter.Scan4Files(DirToScan, ScanRecursive, ServicesFile);
                return Success;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                return Failure;
            }
        }
    }
}
