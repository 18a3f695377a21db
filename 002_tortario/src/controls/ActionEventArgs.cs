/*
 * Event data holding one flag, fixed at construction and read back through a getter, that tells
 * handlers whether an action was requested.
 */
using System;

namespace tortario.controls
{
    public class ActionEventArgs : EventArgs
    {
        private bool isActionRequested;

        public ActionEventArgs(bool isActionRequested)
        {
            this.isActionRequested = isActionRequested;
        }

        public bool GetIsActionRequested()
        {
            return isActionRequested;
        }
    }
}
