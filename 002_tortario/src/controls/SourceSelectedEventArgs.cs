/*
 * Event data carrying the key of a selected source, fixed at construction and read back through
 * GetSourceKey.
 */
using System;

namespace tortario.controls
{
    public class SourceSelectedEventArgs : EventArgs
    {
        private string sourceKey;

        public SourceSelectedEventArgs(string sourceKey) 
        {
            this.sourceKey = sourceKey;
        }

        public string GetSourceKey()
        {
            return sourceKey;
        }
    }
}
