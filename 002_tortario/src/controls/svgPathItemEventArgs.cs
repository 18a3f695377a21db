using System;

namespace tortario.controls
{
    /// <summary>
    /// Event data carrying one SvgPathItem, set in the constructor and returned by GetItem.
    /// </summary>
    public class SvgPathItemEventArgs : EventArgs
    {
        SvgPathItem item;
        public SvgPathItemEventArgs(SvgPathItem item)
        {
            this.item = item;
        }
        public SvgPathItem GetItem()
        {
            return this.item;
        }
    }
}
