/*
 * Passes a single PlaneState to event handlers; the constructor stores it and GetPlane returns it
 * unchanged.
 */
using System;
using System.Windows;
using hosted_controls;


namespace tortario.controls
{
    public class PlaneViewEventArgs : EventArgs
    {
        private PlaneState plane;

        public PlaneViewEventArgs(PlaneState plane)
        {
            this.plane = plane;
        }
        public PlaneState GetPlane()
        {
            return plane;
        }

    }

}
