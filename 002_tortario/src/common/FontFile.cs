/*
 * Plain data record for one font; the constructor sets every string to empty so none start null,
 * while Family stays unset until assigned.
 */
using System.Windows.Media;
using System.Windows.Threading;

namespace tortario.common
{
    public class FontFile
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string SourceName { get; set; }


        public FontFamily Family { get; set; }


        public FontFile()
        {
            Key = "";
            Name = "";
            Path = "";
            SourceName = "";
        }
    }
}
