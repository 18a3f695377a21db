/*
 * Event data holding one AlignmentMode value, set at construction and only readable afterwards
 * through GetMode.
 */
using System;

namespace tortario.controls
{
    public class AlignmentModeEventArgs : EventArgs
    {
        private AlignmentMode mode;

        public AlignmentModeEventArgs(AlignmentMode mode)
        {
            this.mode = mode;
        }

        public AlignmentMode GetMode()
        {
            return mode;
        }
    }
}
