/*
 * Pairs a mesh source type with string key/value settings; a new instance starts as Unknown with
 * an empty dictionary.
 */
using System.Collections.Generic;

namespace tortario.controls
{
    public class SourceSettings
    {
        public MeshSourceType SourceType { get; set; }
        public Dictionary<string, string> Values { get; set; }

        public SourceSettings()
        {
            SourceType = MeshSourceType.Unknown;
            Values = new Dictionary<string, string>();
        }
    }
}
