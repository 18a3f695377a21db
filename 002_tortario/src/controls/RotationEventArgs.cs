/*
 * Carries a rotation result: the key of the rotated item and its angle, which RotationEditControl
 * supplies in radians. Both are fixed at construction and read through getters.
 */
using System;
using System.Windows;


namespace tortario.controls
{
    public class RotationEventArgs : EventArgs
    {
        private double rotation;
        private string svgItemKey;

        public RotationEventArgs(string svgItemKey, double rotation)
        {
            this.svgItemKey = svgItemKey;
            this.rotation = rotation;
        }

        public double GetRotation()
        {
            return rotation;
        }

        public string GetSvgItemKey()
        {
            return svgItemKey;
        }

    }
}
