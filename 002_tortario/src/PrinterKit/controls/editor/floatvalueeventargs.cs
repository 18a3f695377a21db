/*
 * Carries one float, read through GetValue, from FloatSliderPanel to ValueChanged subscribers.
 */
using System;

namespace tortario.controls.editor
{
    public class FloatValueEventArgs : EventArgs
    {
        private float value;

        public FloatValueEventArgs(float value)
        {
            this.value = value;
        }

        public float GetValue()
        {
            return value;
        }
    }
}
