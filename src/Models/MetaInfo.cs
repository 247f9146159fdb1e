/*
 * Reads a recording's title and description from fixed line positions of a text file. The file is
 * decoded with FileEncoding, which the caller passes in or which is otherwise Encoding.Default.
 */
using System.IO;
using System.Text;

namespace ReelInfoParser.Models
{
    class MetaInfo
    {
        public string Title { get; set; }
        public string Description { get; set; }

        public Encoding FileEncoding { get; set; }

        public MetaInfo(Encoding enc)
        {
            Title = "";
            Description = "";
            FileEncoding = enc;
        }

        public MetaInfo()
        {
            Title = "";
            Description = "";
            FileEncoding = Encoding.Default;
        }

        /// <summary>
        /// The second line becomes Title and the third becomes Description. Other lines are
        /// ignored, and a shorter file leaves the missing fields as "".
        /// </summary>
        internal void ReadFromFile(string path)
        {
            using (var sr = new StreamReader(path, FileEncoding))
            {
                int line_no = 0;
                var contentsb = File.ReadAllText(path,System.Text.Encoding.GetEncoding("UTF-8"));
                while (sr.ReadLine() is string line)
                {
                    ++line_no;
                    if (line_no == 2)
                        Title = line;
                    if (line_no == 3)
                        Description = line;
                }
            }
        }
    }
}
