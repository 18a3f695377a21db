/*
 * Event data wrapping one SvgEditorItem, passed in at construction and returned unchanged by
 * GetItem.
 */
using System;

namespace tortario.controls
{
    public class SvgEditorItemEventArgs : EventArgs
    {
        private SvgEditorItem item;

        public SvgEditorItemEventArgs(SvgEditorItem item)
        {
            this.item = item;
        }

        public SvgEditorItem GetItem()
        {
            return this.item;
        }
    }
}
