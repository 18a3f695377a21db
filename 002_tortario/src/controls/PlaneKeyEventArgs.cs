/*
 * Event data that carries a single plane key string, used when a plane panel is selected or
 * deleted.
 */
using System;

namespace tortario.controls
{
    public class PlaneKeyEventArgs : EventArgs
    {
        private string planeKey;

        public PlaneKeyEventArgs(string planeKey)
        {
            this.planeKey = planeKey;
        }

        public string GetPlaneKey()
        {
            return this.planeKey;
        }
    }
}
