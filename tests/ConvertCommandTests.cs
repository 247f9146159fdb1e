/*
 * Runs the Convert command through ConsoleCommandDispatcher.DispatchCommand with
 * Program.GetCommands(), on recordings built in a fresh temporary folder. Each test writes a .ts
 * file and an info.txt with Recording and Info, then checks the exit code, the file names, and the
 * .ts.meta, .txt and .eit contents. The services file is written by the constructor, and some
 * tests overwrite it. A correct command line gives 0, a wrong one 1 from the dispatcher, and a
 * missing folder or services file 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ManyConsole;
using Xunit;

namespace ReelInfoParser.Tests
{
    /// <summary>
    /// Runs the program's commands as Main joins them, on recordings made in a temporary folder.
    /// </summary>
    public class ConvertCommandTests : IDisposable
    {
        /// <summary>
        /// The name expected for a recording made from Info() with its defaults; its channel and
        /// title parts follow Info's arguments, as subName and the "Sender" case show.
        /// </summary>
        private const string NewName = "20170714 0240 - Das Erste HD - Tatort";
        /// <summary>
        /// The reference that the services file gives for the default channel; the tests expect it
        /// as the first line of the .ts.meta file.
        /// </summary>
        private const string DasErsteHd = "1:0:19:283D:3FB:1:C00000:0:0:0:";

        /// <summary>
        /// A unique folder per test-class instance, so the tests share no files; Dispose deletes it
        /// with everything in it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "reel-" + Guid.NewGuid().ToString("N"));
        private readonly string services;
        /// <summary>
        /// Collects what the dispatcher writes over every Run of one test, so later Contains checks
        /// also see text from earlier runs.
        /// </summary>
        private readonly StringWriter output = new StringWriter();

        public ConvertCommandTests()
        {
            Directory.CreateDirectory(root);
            services = Path.Combine(root, "services.txt");
            // Two "name = reference" lines, so the services file also holds a channel that no
            // recording uses.
            File.WriteAllText(services, "ZDF HD = 1:0:19:2B66:3F3:1:C00000:0:0:0:\nDas Erste HD = " + DasErsteHd + "\n");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The default description holds '|', which the tests expect as "\r\n" in the .eit and
        /// unchanged in the .txt.
        /// </summary>
        private static string Info(string title = "Tatort", string channel = "Das Erste HD", string description = "Ein Krimi.|Zweite Zeile.")
        {
            return "C S19.2E-1-1019-10301 " + channel + "\nE 4711 1500000000 5400 4E 10\nT " + title + "\nS Der Fall\nD " + description
                + "\nG 10\nX 2 03 deu Dolby Digital 2.0\n";
        }

        private string Recording(string folder, string tsName, string info)
        {
            var dir = Path.Combine(root, folder);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, tsName), "ts");
            // A null info leaves the folder without info.txt, which
            // FolderWithoutInfoTxtIsLeftAlone needs.
            if (info != null)
                File.WriteAllText(Path.Combine(dir, "info.txt"), info);
            return dir;
        }

        private int Run(params string[] args)
        {
            // Returns the dispatcher's exit code; help and errors go to the shared output.
            return ConsoleCommandDispatcher.DispatchCommand(Program.GetCommands(), args, output);
        }

        private static string[] Names(string dir)
        {
            // Ordinal order puts names that start with digits or capitals before "info.txt", which
            // is the order the expected arrays use.
            return Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        private static string Hex(string text)
        {
            // Uppercase hex with no dashes, the same form that the file bytes take at the end of
            // ConvertsOneFolder.
            return BitConverter.ToString(Encoding.ASCII.GetBytes(text)).Replace("-", "");
        }

        [Fact]
        public void ConvertsOneFolder()
        {
            var dir = Recording("Tatort", "Tatort.ts", Info());

            Assert.Equal(0, Run("Convert", "-d", dir, "-s", services));

            Assert.Equal(new[] { NewName + ".eit", NewName + ".ts", NewName + ".ts.meta", NewName + ".txt", "info.txt" }, Names(dir));
            // The meta lines are the reference, the title, the S line and the number from the E
            // line.
            Assert.Equal(DasErsteHd + "\nTatort\nDer Fall\n1500000000\n", File.ReadAllText(Path.Combine(dir, NewName + ".ts.meta")));
            // Skip(3) leaves the first three lines of the .txt file unchecked.
            Assert.Equal(new[] { "Description=Ein Krimi.|Zweite Zeile.", "Info=movie/drama (general)", "Channel=Das Erste HD", "Title=Tatort", "Duration=01:30:00", "Size=Test" },
                File.ReadAllLines(Path.Combine(dir, NewName + ".txt")).Skip(3));
            var eit = "1267" + "E25C" + "024000" + "013000" + "0050"
                + "4D13" + Hex("deu") + "06" + Hex("Tatort") + "08" + Hex("Der Fall")
                + "4E2000" + Hex("deu") + "001A05" + Hex("Ein Krimi.\r\nZweite Zeile.")
                + "50170203" + "00" + Hex("deu") + Hex("Dolby Digital 2.0");
            Assert.Equal(eit, BitConverter.ToString(File.ReadAllBytes(Path.Combine(dir, NewName + ".eit"))).Replace("-", ""));
        }

        [Fact]
        public void PartsOfOneRecordingGetOneNameEachAndKeepItOnAnotherRun()
        {
            var dir = Recording("parts", "00001.ts", Info());
            // With two .ts files, each one keeps its base name as a " - 00001" or " - 00002"
            // suffix.
            File.WriteAllText(Path.Combine(dir, "00002.ts"), "ts");

            Assert.Equal(0, Run("Convert", "-d", dir, "-s", services));
            // A second run must find the renamed files and leave the same names.
            Assert.Equal(0, Run("Convert", "-d", dir, "-s", services));

            Assert.Equal(new[] { NewName + " - 00001.eit", NewName + " - 00001.ts", NewName + " - 00001.ts.meta", NewName + " - 00001.txt",
                NewName + " - 00002.eit", NewName + " - 00002.ts", NewName + " - 00002.ts.meta", NewName + " - 00002.txt", "info.txt" }, Names(dir));
        }

        [Fact]
        public void ConvertsTheSubfoldersOnlyWithRecursive()
        {
            var top = Recording("top", "00001.ts", Info());
            var sub = Recording(Path.Combine("top", "sub"), "x.ts", Info("Polizeiruf"));
            var subName = "20170714 0240 - Das Erste HD - Polizeiruf";

            Assert.Equal(0, Run("Convert", "-d", top, "-s", services));
            Assert.Contains(NewName + ".ts", Names(top));
            // Without -r the subfolder stays unchanged.
            Assert.Equal(new[] { "info.txt", "x.ts" }, Names(sub));

            Assert.Equal(0, Run("Convert", "-d", top, "-s", services, "-r"));
            Assert.Equal(new[] { subName + ".eit", subName + ".ts", subName + ".ts.meta", subName + ".txt", "info.txt" }, Names(sub));
        }

        [Fact]
        public void CommandLineListsCommandsAndExplainsWrongOptions()
        {
            var dir = Recording("rec", "00001.ts", Info());

            // With no arguments the dispatcher lists the commands and returns 1.
            Assert.Equal(1, Run());
            Assert.Contains("Convert - Convert Reel recordings meta data to Enigma (eit) format.", output.ToString());

            Assert.Equal(1, Run("Convert", "-d", dir));
            Assert.Contains("Missing required option: s|services", output.ToString());
            Assert.Contains("--services=VALUE", output.ToString());
            Assert.Contains("a whole directory tree with Reel recordings", output.ToString());

            // The misspelled option starts with '-', so the dispatcher rejects it before Run and
            // nothing in the folder is renamed.
            Assert.Equal(1, Run("Convert", "-d", dir, "-s", services, "--recursiv"));
            Assert.Contains("Unknown option: --recursiv", output.ToString());
            Assert.Equal(new[] { "00001.ts", "info.txt" }, Names(dir));
        }

        [Fact]
        public void MissingFolderOrServicesFileGivesTwo()
        {
            var dir = Recording("rec", "00001.ts", Info());

            // Each missing path gives 2, and the folder is left as it was.
            Assert.Equal(2, Run("Convert", "-d", Path.Combine(root, "none"), "-s", services));
            Assert.Equal(2, Run("Convert", "-d", dir, "-s", Path.Combine(root, "none.txt")));
            Assert.Equal(new[] { "00001.ts", "info.txt" }, Names(dir));
        }

        [Fact]
        public void FolderWithoutInfoTxtIsLeftAlone()
        {
            var dir = Recording("rec", "00001.ts", null);

            Assert.Equal(0, Run("Convert", "-d", dir, "-s", services));
            // No info.txt still gives 0, but nothing is renamed.
            Assert.Equal(new[] { "00001.ts" }, Names(dir));
        }

        [Fact]
        public void ServicesFileGivesTheReferenceOrAnEmptyMeta()
        {
            // The first line has no pair, and the second holds two pairs; the reference from the
            // second pair on that line must still be found.
            File.WriteAllText(services, "no pair here\nZDF HD = 1:0:19:2B66:3F3:1:C00000:0:0:0:  Das Erste HD = " + DasErsteHd + "\n");
            var known = Recording("known", "00001.ts", Info());
            var unknown = Recording(Path.Combine("known", "unknown"), "00001.ts", Info(channel: "Sender"));

            Assert.Equal(0, Run("Convert", "-d", known, "-s", services, "-r"));
            Assert.StartsWith(DasErsteHd + "\n", File.ReadAllText(Path.Combine(known, NewName + ".ts.meta")));
            // A channel that the services file does not name gives an empty .ts.meta file.
            Assert.Equal("", File.ReadAllText(Path.Combine(unknown, "20170714 0240 - Sender - Tatort.ts.meta")));
        }

        [Fact]
        public void LongDescriptionIsCutIntoNumbered4EDescriptors()
        {
            // 300 + 2 + 443 = 745 characters once '|' becomes "\r\n", which is expected to be
            // split over four descriptors.
            var description = new string('a', 300) + "|" + new string('b', 440) + "END";
            var dir = Recording("rec", "00001.ts", Info(description: description));

            Assert.Equal(0, Run("Convert", "-d", dir, "-s", services));

            var eit = File.ReadAllBytes(Path.Combine(dir, NewName + ".eit"));
            var numbers = new List<byte>();
            var text = new StringBuilder();
            // Walks the descriptors from offset 12; each step skips the tag byte, the length byte
            // and the length that follows.
            for (var at = 12; at < eit.Length; at += 2 + eit[at + 1])
            {
                if (eit[at] != 0x4E)
                    continue;
                numbers.Add(eit[at + 2]);
                Assert.Equal(0x05, eit[at + 8]);
                // Each piece of text starts at at + 9, and its length is the byte at at + 7 minus
                // the one byte checked at at + 8.
                text.Append(Encoding.ASCII.GetString(eit, at + 9, eit[at + 7] - 1));
            }
            // In the expected numbers the high nibble counts 0 to 3 and the low nibble stays 3.
            Assert.Equal(new byte[] { 0x03, 0x13, 0x23, 0x33 }, numbers);
            Assert.Equal(description.Replace("|", "\r\n"), text.ToString());
        }
    }
}
