using System.Collections.Generic;

namespace tortario.common
{
    /// <summary>
    /// What the 2D editor last copied: the plane it came from and the keys of its items and paths.
    /// </summary>
    public class PlaneClipboard
    {
        public string SourceKey { get; set; }
        public string PlaneKey { get; set; }
        public List<string> PlaneItemKeys { get; }
        public List<string> PlanePathKeys { get; }

        public PlaneClipboard()
        {
            PlaneItemKeys = new List<string>();
            PlanePathKeys = new List<string>();
            Reset();
        }

        public void Reset()
        {
            SourceKey = "";
            PlaneKey = "";
            PlaneItemKeys.Clear();
            PlanePathKeys.Clear();
        }
    }
}
