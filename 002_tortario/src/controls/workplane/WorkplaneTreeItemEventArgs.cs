/*
 * Event data carrying one TreeItemState from the workplane tree, set in the constructor and read
 * through GetItem.
 */
using System;

namespace tortario.controls.workplane
{
    public class WorkplaneTreeItemEventArgs : EventArgs
    {
        private TreeItemState item;

        public WorkplaneTreeItemEventArgs(TreeItemState item)
        {
            this.item = item;
        }

        public TreeItemState GetItem()
        {
            return item;
        }

    }
}
