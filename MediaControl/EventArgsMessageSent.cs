/*
 * Event arguments carrying one MessengerData for a sent message. They store it under the key
 * "messengerData" for serialization, mirroring the received-message arguments.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Runtime.Remoting;

namespace MediaControl
{
    [Serializable()]
    public class EventArgsMessageSent : EventArgs, ISerializable
    {
        private MessengerData messengerData;
        public MessengerData MessengerData { get { return this.messengerData; } }

        /// <summary>
        /// Deserialization constructor. It reads back the key GetObjectData writes, so both must
        /// use the same name for an instance to survive a round trip.
        /// </summary>
        protected EventArgsMessageSent(SerializationInfo info, StreamingContext ctxt)
        {
            this.messengerData = (MessengerData)info.GetValue("messengerData", typeof(MessengerData));
        }

        #region ISerializable Members

        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("messengerData", this.messengerData);
        }

        #endregion

        public EventArgsMessageSent(MessengerData messengerData)
        {
            this.messengerData = messengerData;
        }
    }
}
