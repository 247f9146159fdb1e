/*
 * Scans a directory, and optionally its subdirectories, for .ts recordings. For each one, when the
 * folder holds an info.txt, it parses that file into a ReelInfo and writes three sidecar files: a
 * DVBViewer-style .txt, an Enigma .ts.meta and a binary .eit event record. It then renames the
 * recording and its sidecars to a name built from start time, channel and title.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
namespace ReelInfoParser
{
    class RealConverter
    {
        /// <summary>
        /// Both paths are checked before any file is touched, and each recursive call checks them
        /// again.
        /// </summary>
        public static void Scan4Files(string path, bool recursive, string services)
        {
            if (!Directory.Exists(path))
            {
                throw new Exception("Could not find directory at " + path);
            }
            if (!File.Exists(services))
            {
                throw new Exception("Could not find services at " + services);
            }

            var dir = new DirectoryInfo(path);
            Console.WriteLine("scanning " + dir.FullName);
            // The listing is taken once. Count() below re-filters this same array, so renames made
            // in the loop do not change the number of parts.
            var mediafiles = dir.GetFiles().Where(f => f.Extension == ".ts");
            foreach (var file in mediafiles)
            {
                Console.WriteLine("\tfound media file: " + file.Name );
                if (File.Exists(dir.FullName + @"\info.txt"))
                {
                    var txtfile = new FileInfo(dir.FullName + @"\info.txt");
                    Console.WriteLine("\tfound info file: " + txtfile.Name);
                    var info = new ReelInfoParser.Models.ReelInfo();
                    info.ReadFromFile(txtfile.FullName);
                    // The sidecars take the recording's current base name. This lets the rename
                    // step below move them together with the .ts.
                    WriteDvbViewerInfo(info, dir.FullName + @"\" + Path.GetFileNameWithoutExtension(file.Name) + ".txt");
                    WriteEnigmaMetaFile(info, dir.FullName + @"\" + file.Name + ".meta", services);
                    WriteEit(info, dir.FullName + @"\" + Path.GetFileNameWithoutExtension(file.Name) + ".eit");


                    //rename all files
                    var newBaseName = SafeFileName(info.CreationDate.ToString("yyyyMMdd HHmm") + " - " + info.Channel + " - " + info.Title);
                    var oldName = Path.GetFileNameWithoutExtension(file.Name);
                    // Parts of one recording (00001.ts, 00002.ts) share the info.txt, so each keeps its
                    // own name behind the new one, once.
                    if (mediafiles.Count() > 1)
                        newBaseName = oldName.StartsWith(newBaseName + " - ") ? oldName : newBaseName + " - " + oldName;
                    // When the name already matches, as on a second run over renamed files,
                    // nothing is moved.
                    if (newBaseName != oldName)
                    {
                        // The listing is taken fresh here, so it includes the sidecars just
                        // written. For example, 00001.ts, 00001.txt, 00001.ts.meta and 00001.eit
                        // all move and keep their suffixes.
                        var filesToRename = dir.GetFiles().Where(ff => ff.Name.StartsWith(oldName + "."));
                        foreach (var fileToRename in filesToRename)
                        {
                            fileToRename.MoveTo(dir.FullName + @"\" + newBaseName + fileToRename.Name.Substring(oldName.Length));
                        }
                    }

                }
                else
                {
                    Console.WriteLine("\tno info file found!");
                }
            }
            if (recursive)
            {
                var dirs = dir.GetDirectories();

                foreach (var d in dirs)
                {
                    Scan4Files(d.FullName, recursive, services);
                }
            }



        }

        private static void WriteDvbViewerInfo(Models.ReelInfo info, string path)
        {
            using (var sw = new StreamWriter(path))
            {
                sw.WriteLine("Created=" + info.CreationDate.ToShortTimeString());
                sw.WriteLine("Date=" + info.CreationDate.ToShortDateString());
                sw.WriteLine("Time=" + info.CreationDate.ToLongTimeString());
                sw.WriteLine("Description=" + info.Description);
                sw.WriteLine("Info=" + info.Genre);
                sw.WriteLine("Channel=" + info.Channel);
                sw.WriteLine("Title=" + info.Title);
                sw.WriteLine("Duration=" + info.Duration.ToString());
                sw.WriteLine("Size=Test");
            }
            Console.WriteLine("\tcreated dvbviewer style " + Path.GetFileName(path));
        }

        /// <summary>
        /// Builds one event record as a hex string. It holds event id (2 bytes), start date as MJD
        /// (2 bytes), start time and duration as BCD (3 bytes each), a 16-bit status and length
        /// word, and then the descriptors.
        /// </summary>
        private static void WriteEit(Models.ReelInfo info, string path)
        {
            var eitHex = new StringBuilder();
            eitHex.Append(info.EventID.ToString("X4"));
            // Each time part is written as two decimal digits and then read as hex, which is BCD:
            // 14:05:09 becomes the bytes 14 05 09.
            eitHex.Append(IntegerDate(info.CreationDate).ToString("X4") + info.CreationDate.Hour.ToString("00") + info.CreationDate.Minute.ToString("00") + info.CreationDate.Second.ToString("00"));
            eitHex.Append(info.Duration.Hours.ToString("00") + info.Duration.Minutes.ToString("00") + info.Duration.Seconds.ToString("00"));

            var eit2 = new StringBuilder();
            var eittext = new StringBuilder();
            var infoX4D = new StringBuilder("4D");
            var content = new StringBuilder();

            // Descriptor 4D holds "deu", the title length and bytes, then the short-text length
            // and bytes. Its length byte is the number of hex digits divided by two.
            content.Append(BitConverter.ToString(Encoding.Default.GetBytes("deu")).Replace("-", ""));
            content.Append(info.Title.Length.ToString("X2"));
            content.Append(BitConverter.ToString(Encoding.Default.GetBytes(info.Title)).Replace("-", ""));
            content.Append(info.ShortText.Length.ToString("X2"));
            content.Append(BitConverter.ToString(Encoding.Default.GetBytes(info.ShortText)).Replace("-", ""));
            infoX4D.Append((content.Length / 2).ToString("X2"));
            infoX4D.Append(content.ToString());
            eit2.Append(infoX4D.ToString());

            // Each '|' becomes CR LF, and the text is then cut into at most 16 chunks of up to 248
            // characters. For 600 characters, (600+247)/248 = 3 chunks of 248, 248 and 104. An
            // empty description gives no 4E descriptors.
            var prepareTheDescription = info.Description.Replace("|", "\r\n");
            var loops = (prepareTheDescription.Length + 247) / 248;
            if (loops > 16) loops = 16;
            for (var i = 0; i < loops; i++)
            {
                var k = prepareTheDescription.Length > 248 ? prepareTheDescription.Substring(0, 248) : prepareTheDescription;

                var infoX4E = new StringBuilder("4E");
                // The length 7 + k covers the number byte, three language bytes, the zero
                // item-length byte, the text-length byte, the 05 prefix and the k text bytes.
                infoX4E.Append((k.Length + 7).ToString("X2"));
                // The high nibble is the chunk index and the low nibble the last index, so three
                // chunks carry 02, 12 and 22.
                infoX4E.Append(i.ToString("X") + (loops - 1).ToString("X"));
                infoX4E.Append(BitConverter.ToString(Encoding.Default.GetBytes("deu")).Replace("-", ""));
                infoX4E.Append("00");
                infoX4E.Append((k.Length + 1).ToString("X2"));
                infoX4E.Append("05" + BitConverter.ToString(Encoding.Default.GetBytes(k)).Replace("-", ""));
                prepareTheDescription = prepareTheDescription.Remove(0, k.Length);
                eit2.Append(infoX4E.ToString());
            }
            foreach (var compInfo in info.ComponentInfos)
            {
                var stream50 = new StringBuilder("50");
                // Six bytes cover stream content, type, tag and the three-byte language code.
                // ComponentType is appended as read, so it has to be two hex digits to keep bytes
                // aligned.
                stream50.Append((compInfo.Description.Length + 6).ToString("X2"));
                stream50.Append(compInfo.StreamContent.ToString("X2"));
                stream50.Append(compInfo.ComponentType);
                stream50.Append(compInfo.ComponentTag.PadLeft(2, '0'));

                stream50.Append(BitConverter.ToString(Encoding.Default.GetBytes(compInfo.LanguageCode)).Replace("-", ""));
                stream50.Append(BitConverter.ToString(Encoding.Default.GetBytes(compInfo.Description)).Replace("-", ""));
                eit2.Append(stream50.ToString());
            }

            // Three running-status bits and one free-CA bit, all zero, come before the 12-bit loop
            // length in bytes. For example, 70 bytes are written as 0046.
            eittext.Append("000");
            eittext.Append("0");
            eittext.Append(Convert.ToString(eit2.Length / 2, 2).PadLeft(12, '0'));
            eitHex.Append(Convert.ToInt32(eittext.ToString(), 2).ToString("X4"));
            eitHex.Append(eit2.ToString());
            // A failed write is turned into an exception here, which stops the scan.
            if (!ByteArrayToFile(path, StringToByteArray(eitHex.ToString())))
                throw new Exception("Could not write " + path);
            Console.WriteLine("\tcreated .eit file " + Path.GetFileName(path));
        }

        /// <summary>
        /// Converts each pair of hex digits to a byte, so "C958" gives C9 58. A string of odd
        /// length makes the last Substring throw.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => System.Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// FileMode.Create replaces an existing file. Exceptions are printed and reported as false
        /// instead of being thrown.
        /// </summary>
        public static bool ByteArrayToFile(string _FileName, byte[] _ByteArray)
        {
            try
            {
                using (System.IO.FileStream _FileStream =
                   new System.IO.FileStream(_FileName, System.IO.FileMode.Create,
                                            System.IO.FileAccess.Write))
                {
                    // Writes a block of bytes to this stream using data from
                    // a byte array.
                    _FileStream.Write(_ByteArray, 0, _ByteArray.Length);

                    // close file stream
                    _FileStream.Close();
                }

                return true;
            }
            catch (Exception _Exception)
            {
                // Error
                Console.WriteLine("Exception caught in process: {0}",
                                  _Exception.ToString());
            }

            // error occured, return false
            return false;
        }

        /// <summary>
        /// The inverse of IntegerDate: integer arithmetic turns a Modified Julian Day number back
        /// into year, month and day.
        /// </summary>
        public static DateTime FromDateInteger(int mjd)
        {
            long J = mjd + 2468570;
            long Y = 4L * J / 146097L;
            J = J - (146097L * Y + 3L) / 4L;
            long X = 4000L * (J + 1L) / 1461001L;
            J = J - 1461L * X / 4L + 31L;
            long M = 80L * J / 2447L;
            int G = (int)(J - 2447L * M / 80L);
            J = M / 11L;
            int Q = (int)(M + 2L - 12L * J);
            int I = (int)(100L * (Y - 49L) + X + J);

            return new DateTime(I, Q, G);
        }

        /// <summary>
        /// Returns the Modified Julian Day number. January and February count as months 13 and 14
        /// of the previous year, so leap days fall at the end of a counting year. The remaining
        /// terms apply the Gregorian leap rules, and -678882 shifts the count onto the MJD scale.
        /// </summary>
        public static int IntegerDate(DateTime date)
        {
            int m = date.Month;
            int d = date.Day;
            int y = date.Year;

            if (m < 3)
            {
                m += 12;
                y--;
            }

            return d + (153 * m - 457) / 5 + 365 * y + y / 4 - y / 100 + y / 400 - 678882;
        }

        /// <summary>
        /// Writes four LF-ended lines in code page 1252: service reference, title, short text and
        /// start in Unix seconds. The services file is loaded again on every call. When the channel
        /// is not found, the method returns before writing, and the file just created stays empty.
        /// </summary>
        private static void WriteEnigmaMetaFile(Models.ReelInfo info, string path, string services)
        {
            using (var sw = new StreamWriter(path, false, Encoding.GetEncoding(1252)))
            {
                var mapper = new Helpers.ServiceRequestMapper(services);
                var sr = mapper.LookUpSr(info.Channel);
                if(sr == "")
                {
                    Console.WriteLine("ServiceRequest not found for: " + info.Channel);
                    return;
                }


                sw.Write(sr + "\n");
                sw.Write(info.Title + "\n");
                sw.Write(info.ShortText + "\n");
                // CreationDate comes from UtcDateTime, so the offset is zero and the Unix seconds
                // from the E line come back out.
                var dto = new DateTimeOffset(info.CreationDate);
                sw.Write(dto.ToUnixTimeSeconds() + "\n");

            }
            Console.WriteLine("\tcreated meta file " + Path.GetFileName(path));
        }

        /// <summary>
        /// Splits on invalid file-name characters and rejoins the pieces with "_", dropping empty
        /// ones. So "a/b" and "a//b" both give "a_b", and a leading or trailing invalid character
        /// is removed. Trailing dots are trimmed.
        /// </summary>
        private static string SafeFileName(string file)
        {
            char[] invalids = System.IO.Path.GetInvalidFileNameChars();
            var newName = String.Join("_", file.Split(invalids, System.StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');

            return newName;
        }
    }
    
}
