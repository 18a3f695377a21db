/*
 * Event data that names a plane by key and gives how many positions its order index should shift;
 * PlaneListPanel moves it up for positive and down for negative values.
 */
using System;

namespace tortario.controls
{
    public class PlaneOrderChangedEventArgs : EventArgs
    {
        private int orderDelta;
        private string planeKey;

        public PlaneOrderChangedEventArgs(string planeKey, int orderDelta)
        {
            this.planeKey = planeKey;
            this.orderDelta = orderDelta;
        }

        public string GetPlaneKey()
        {
            return this.planeKey;
        }

        public int GetOrderDelta()
        {
            return this.orderDelta;
        }
    }
}
