using System;

namespace tortario.controls
{
    /// <summary>
    /// Tells whether the viewer asks to be expanded (true) or collapsed (false).
    /// </summary>
    public class ExpandRequestedEventArgs : EventArgs
    {
        private bool expanded;

        public ExpandRequestedEventArgs(bool expanded)
        {
            this.expanded = expanded;
        }

        public bool GetExpanded()
        {
            return expanded;
        }
    }
}
