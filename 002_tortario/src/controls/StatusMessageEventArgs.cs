/*
 * Event data holding a status type and message text, both set once in the constructor and exposed
 * only through getter methods.
 */
using System;

namespace tortario.controls
{
    public class StatusMessageEventArgs : EventArgs
    {
        private string statusMessage;
        private StatusType statusType;

        /// <summary>
        /// Takes the type before the message.
        /// </summary>
        public StatusMessageEventArgs(StatusType statusType, string statusMessage)
        {
            this.statusType = statusType;
            this.statusMessage = statusMessage;
        }

        public StatusType GetStatusType()
        {
            return this.statusType;
        }

        public string GetStatusMessage()
        {
            return statusMessage;
        }
    }
}
