/*
 * Event data that carries one PlaneState to a PlaneChanged handler, which reads it back through
 * GetPlane.
 */
using System;
using hosted_controls;

namespace tortario.controls
{
    public class PlaneChangedEventArgs : EventArgs
    {
        private PlaneState plane;

        public PlaneChangedEventArgs(PlaneState plane)
        {
            this.plane = plane;
        }

        public PlaneState GetPlane()
        {
            return this.plane;
        }
    }
}
