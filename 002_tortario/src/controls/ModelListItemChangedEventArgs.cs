/*
 * Carries the ModelListItem that changed to event handlers; GetItem returns the same reference
 * passed to the constructor.
 */
using System;

using tortario.common;

namespace tortario.controls
{
    public class ModelListItemChangedEventArgs : EventArgs
    {
        private ModelListItem item;

        public ModelListItemChangedEventArgs(ModelListItem item)
        {
            this.item = item;
        }

        public ModelListItem GetItem()
        {
            return this.item;
        }
    }
}
