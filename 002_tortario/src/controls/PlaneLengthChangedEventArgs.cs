/*
 * Event data that carries a plane's new length as a float, raised after a panel's length box
 * changes.
 */
using System;

namespace tortario.controls
{
    public class PlaneLengthChangedEventArgs : EventArgs
    {
        private float length;

        public PlaneLengthChangedEventArgs(float length)
        {
            this.length = length;
        }

        public float GetLength()
        {
            return this.length;
        }
    }
}
