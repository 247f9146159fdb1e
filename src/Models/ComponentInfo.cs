/*
 * Holds one stream component from an X line of a Reel info file. Its strings start as "" rather
 * than null, so the .eit writer can measure and pad them directly.
 */
namespace ReelInfoParser.Models
{
    class ComponentInfo
    {
        public int StreamContent { get; set; }
        public string ComponentType { get; set; }
        public string ComponentTag { get; set; }
        public string LanguageCode { get; set; }

        public string Description { get; set; }

        public ComponentInfo()
        {
            ComponentType = "";
            ComponentTag = "";
            LanguageCode = "";
            Description = "";
        }
    }
}
