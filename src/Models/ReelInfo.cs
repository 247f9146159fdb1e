/*
 * Parses a Reel info.txt into one ReelInfo, where the first letter of each line selects a field: C
 * channel, T title, S short text, D description, E event id, start and duration, G genre code and
 * X stream components. Genre codes are hex and are turned into text through GenreDict. Unknown
 * letters, and lines that fail their pattern, leave the fields at their defaults. RealConverter
 * reads the filled object to write its sidecar files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ReelInfoParser.Models
{
    class ReelInfo
    {
        /// <summary>
        /// Maps genre codes, held as numbers, to names. For example, "G 14" is parsed as hex 0x14,
        /// which gives "comedy".
        /// </summary>
        static readonly Dictionary<int, string> GenreDict = new Dictionary<int, string>()
        {
            {0x10, "movie/drama (general)" }, {0x11, "detective/thriller" }, {0x12, "adventure/western/war" },
            {0x13, "science fiction/fantasy/horror" }, {0x14, "comedy" }, {0x15, "soap/melodrama/folkloric" },
            {0x16, "romance" }, {0x17, "serious/classical/religious/historical movie/drama" }, {0x18, "adult movie/drama" },
            {0x20, "news/current affairs (general)" }, {0x21, "news/weather report" }, {0x22, "news magazine" },
            {0x23, "documentary" }, {0x24, "discussion/interview/debate" }, {0x30, "show/game show (general)" },
            {0x31, "game show/quiz/contest" }, {0x32, "variety show" }, {0x33, "talk show" }, {0x40, "sports (general)" },
            {0x41, "special events (Olympic Games, World Cup, etc.)" }, {0x42, "sports magazines" },
            {0x43, "football/soccer" }, {0x44, "tennis/squash" }, {0x45, "team sports (excluding football)" },
            {0x46, "athletics" }, {0x47, "motor sport" }, {0x48, "water sport" }, {0x49, "winter sports" },
            {0x4A, "equestrian" }, {0x4B, "martial sports" }, {0x50, "children's/youth programmes (general)" },
            {0x51, "pre-school children's programmes" }, {0x52, "entertainment programmes for 6 to14" },
            {0x53, "entertainment programmes for 10 to 16" }, {0x54, "informational/educational/school programmes" },
            {0x55, "cartoons/puppets" }, {0x60, "music/ballet/dance (general)" }, {0x61, "rock/pop" },
            {0x62, "serious music/classical music" }, {0x63, "folk/traditional music" }, {0x64, "jazz" },
            {0x65, "musical/opera" }, {0x66, "ballet" }, {0x70, "arts/culture (without music, general)" },
            {0x71, "performing arts" }, {0x72, "fine arts" }, {0x73, "religion" }, {0x74, "popular culture/traditional arts" },
            {0x75, "literature" }, {0x76, "film/cinema" }, {0x77, "experimental film/video" }, {0x78, "broadcasting/press" },
            {0x79, "new media" }, {0x7A, "arts/culture magazines" }, {0x7B, "fashion" }, {0x80, "social/political issues/economics (general)" },
            {0x81, "magazines/reports/documentary" }, {0x82, "economics/social advisory" }, {0x83, "remarkable people" },
            {0x90, "education/science/factual topics (general)" }, {0x91, "nature/animals/environment" }, {0x92, "technology/natural sciences" },
            {0x93, "medicine/physiology/psychology" }, {0x94, "foreign countries/expeditions" }, {0x95, "social/spiritual sciences" },
            {0x96, "further education" }, {0x97, "languages" }, {0xA0, "leisure hobbies (general)" }, {0xA1, "tourism/travel" },
            {0xA2, "handicraft" }, {0xA3, "motoring" }, {0xA4, "fitness and health" }, {0xA5, "cooking" },
            {0xA6, "advertisement/shopping" }, {0xA7, "gardening" }, {0xB0, "original language" }, {0xB1, "black and white" },
            {0xB2, "unpublished" }, {0xB3, "live broadcast" }, {0xB4, "to 0xE reserved for future use" }
        };

        public string Title { get; set; }
        public string Description { get; set; }
        public string Genre { get; set; }
        public string Channel { get; set; }
        /// <summary>
        /// The recording's length, read in seconds from the third number of the E line.
        /// </summary>
        public TimeSpan Duration { get; set; }
        /// <summary>
        /// Start time in UTC, taken from the Unix seconds in the E line. It stays DateTime.MinValue
        /// when no E line matches.
        /// </summary>
        public DateTime CreationDate { get; set; }

        public string ShortText { get; set; }

        /// <summary>
        /// Event id from the E line. WriteEit writes it as four hex digits, which form the first
        /// two bytes of the record.
        /// </summary>
        public int EventID { get; set; }

        public Encoding FileEncoding { get; set; }

        public List<ComponentInfo> ComponentInfos { get; set; }

        /// <summary>
        /// Every string starts as "", so the writers can join and measure fields even when the info
        /// file lacks the matching line.
        /// </summary>
        public ReelInfo()
        {
            Title = "";
            Description = "";
            Genre = "";
            Channel = "";
            CreationDate = DateTime.MinValue;
            ShortText = "";
            
            FileEncoding = Encoding.Default;

            ComponentInfos = new List<ComponentInfo>();
        }



        /// <summary>
        /// Drops the letter-and-space prefix, so "T Evening News" gives "Evening News". A line of
        /// two characters or fewer gives "".
        /// </summary>
        private string ReadGenericLine(string line)
        {
            if (line.Length <=2)
            {
                return "";
            } else
            {
                
                return line.Remove(0,2);
            }
        }

        /// <summary>
        /// A later line with the same letter overwrites the earlier value. X lines are the
        /// exception: each one adds a ComponentInfo.
        /// </summary>
        internal void ReadFromFile(string path)
        {
            
            using (var sr = new StreamReader(path))
            {
                FileEncoding = sr.CurrentEncoding;
                while (sr.ReadLine() is string line)
                {
                    // Math.Min keeps an empty line from throwing. Such a line gives "", which
                    // matches no case.
                    switch (line.Substring(0, Math.Min(1, line.Length)))
                    {
                        case "C":
                            // Expects "C", then a token of four dash-joined parts, then the name,
                            // as in "C a-b-c-d Channel One". The rest of the line becomes Channel.
                            var regex = new Regex(@"C \S+-\S+-\S+-\S+ (.*)$");
                            var match = regex.Match(line);
                            if (match.Success)
                            {
                                this.Channel = match.Groups[1].Value;
                            }
                            break;

                        case "T":
                            this.Title = this.ReadGenericLine(line);
                            break;

                        case "E":
                            // Needs three numbers and a further field after "E". The numbers are
                            // the event id, the start in Unix seconds and the duration in seconds,
                            // so 5400 gives 1:30:00. A number too large for Int32 or Int64 throws
                            // OverflowException, which ends the whole scan.
                            var Eregex = new Regex(@"E (\d+) (\d+) (\d+) .*$");
                            var Ematch = Eregex.Match(line);
                            if (Ematch.Success)
                            {
                                this.EventID = Convert.ToInt32(Ematch.Groups[1].Value);
                                var unixtime = Convert.ToInt64(Ematch.Groups[2].Value);
                                
                                DateTimeOffset dto = DateTimeOffset.FromUnixTimeSeconds(unixtime);
                                this.CreationDate = dto.UtcDateTime;
                                var durationinsec = Convert.ToInt64(Ematch.Groups[3].Value);
                                this.Duration = TimeSpan.FromSeconds(durationinsec);
                            }
                            break;

                        case "G":
                            // The first whitespace-separated token after "G " is the hex code. An
                            // empty or non-hex token leaves Genre as "".
                            var genreHex = this.ReadGenericLine(line);
                            if (genreHex != "")
                            {
                                genreHex = genreHex.Split(null)[0];
                            }
                            this.Genre = LookupGenre(genreHex);
                            break;

                        case "D":
                            this.Description = this.ReadGenericLine(line);
                            break;

                        case "S":
                            this.ShortText = this.ReadGenericLine(line);
                            break;

                        case "X":
                            // Stream content (decimal), component type, a three-letter language
                            // code, then the description, which takes the rest of the line. The
                            // tag stays "", which the .eit writer pads to "00".
                            var Xregex = new Regex(@"X (\d+) (\w+) (\w{3}) (.*)$");
                            var Xmatch = Xregex.Match(line);
                            if (Xmatch.Success)
                            {
                                var compInfo = new ComponentInfo()
                                {
                                    LanguageCode = Xmatch.Groups[3].Value,
                                    StreamContent = Convert.ToInt32(Xmatch.Groups[1].Value),
                                    ComponentType = Xmatch.Groups[2].Value,
                                    Description = Xmatch.Groups[4].Value
                                };
                                this.ComponentInfos.Add(compInfo);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the token as hex, so "4A" gives 74, which is "equestrian". A code missing from
        /// GenreDict and text that does not parse both give "".
        /// </summary>
        private string LookupGenre(string hex)
        {
            if (!int.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out int decValue))
                return "";
            return GenreDict.Keys.Contains(decValue) ? GenreDict[decValue] : "";
        }
    }
}
