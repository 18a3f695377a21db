/*
 * Carries one SvgItem to event handlers, and GetItem hands it back unchanged.
 */
using System;

namespace tortario.controls
{
    public class SvgItemEventArgs : EventArgs
    {
        SvgItem item;
        public SvgItemEventArgs(SvgItem item)
        {
            this.item = item;
        }
        public SvgItem GetItem() 
        {
            return this.item;
        }
    }
}
