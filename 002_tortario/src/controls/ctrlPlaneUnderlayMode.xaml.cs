/*
 * Event data that pairs a PlaneUnderlayMode value with a plane order index; both are fixed at
 * construction and read back through their getters.
 */
using System;

namespace tortario.controls
{
    public class PlaneUnderlayModeEventArgs : EventArgs
    {
        private int orderIndex;
        private PlaneUnderlayMode mode;

        public PlaneUnderlayModeEventArgs(PlaneUnderlayMode mode, int orderIndex)
        {
            this.mode = mode;
            this.orderIndex = orderIndex;
        }

        public PlaneUnderlayMode GetMode()
        {
            return this.mode;
        }

        public int GetOrderIndex()
        {
            return this.orderIndex;
        }
    }
}
