/*
 * Carries a pair of X and Y rotation values, as floats, from whoever raises an
 * orientation-selected event to its handlers, through two plain getters.
 */
using System;

namespace tortario.controls
{
    public class OrientationSelectedEventArgs : EventArgs
    {
        private float rotationX;
        private float rotationY;

        public OrientationSelectedEventArgs(float rotationX, float rotationY)
        {
            this.rotationX = rotationX;
            this.rotationY = rotationY;
        }

        public float GetRotationX()
        {
            return rotationX;
        }

        public float GetRotationY()
        {
            return rotationY;
        }
    }
}
