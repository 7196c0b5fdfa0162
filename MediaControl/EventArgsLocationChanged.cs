/*
 * Carries one text message for a location change; Serializable so remoting can pass it by value.
 */
using System;

namespace MediaControl
{
    [Serializable]
    public class EventArgsLocationChanged : EventArgs
    {
        private string message;

        public EventArgsLocationChanged(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get { return this.message; }
        }
    }
}
