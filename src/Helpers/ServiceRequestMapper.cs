/*
 * Loads a services file of key=value text into a dictionary once, in the constructor, and then
 * answers channel-name lookups from it. LookUpSr returns "" for an unknown name, and the meta
 * writer treats that as not found.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ReelInfoParser.Helpers
{
    class ServiceRequestMapper
    {
        /// <summary>
        /// Lookup is by exact, case-sensitive key, matched against the keys as they were trimmed at
        /// load time.
        /// </summary>
        public string LookUpSr(string channel)
        {
            string sr;
            return allTheThings.TryGetValue(channel, out sr) ? sr : "";
        }

        private Dictionary<string, string> allTheThings = new Dictionary<string, string>();

        public ServiceRequestMapper(string path)
        {
            using (var sr = new StreamReader(path))
            {
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    // A line without '=' is skipped. One '=' gives one trimmed pair, and more than
                    // one '=' goes to SplitItGood. A repeated key keeps the value that was read
                    // last.
                    var things = line.Split('=');
                    if (things.Length < 2)
                    {
                        continue;
                    }
                    else if (things.Length == 2)
                        allTheThings[things[0].Trim()] = things[1].Trim();
                    else if(things.Length>2)
                        SplitItGood(line, allTheThings);
                }
            }
        }

        /// <summary>
        /// Reads several pairs from one line. For "A = x  B = y", the text before the first '=' is
        /// a key. The next segment splits on a double space into x and B, and the tail is the last
        /// value, so the result is A→x and B→y. If a middle segment has no double space, two[1]
        /// throws.
        /// </summary>
        private static void SplitItGood(string stringInput, Dictionary<string, string> dictInput)
        {
            var sb = new StringBuilder();
            var stuff = new List<string>();
            var endOfFirstKey = false;

            foreach (var character in stringInput)
            {
                if (character != '=')
                    sb.Append(character);
                else if (character == '=' && !endOfFirstKey)
                {
                    stuff.Add(sb.ToString().Trim());
                    sb.Clear();
                    endOfFirstKey = true;
                }
                else if (character == '=' & endOfFirstKey)
                {
                    var two = sb.ToString().Trim().Split(new[] { "  " }, System.StringSplitOptions.RemoveEmptyEntries);
                    stuff.Add(two[0].Trim());
                    stuff.Add(two[1].Trim());
                    sb.Clear();
                }
            }
            stuff.Add(sb.ToString().Trim());
            for (int i = 0; i < stuff.Count;i=i+2)
            {
                // update exsisting!!
                dictInput[stuff[i]] = stuff[i + 1];
            }

        }
    }

    
}
