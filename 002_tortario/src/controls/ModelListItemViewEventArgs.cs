/*
 * Wraps a ModelListItem for an item-view event; GetItem hands back the reference given at
 * construction.
 */
using System;

using tortario.common;

namespace tortario.controls
{
    public class ModelListItemViewEventArgs : EventArgs
    {
        private ModelListItem item;

        public ModelListItemViewEventArgs(ModelListItem item)
        {
            this.item = item;
        }

        public ModelListItem GetItem()
        {
            return this.item;
        }
    }
}
