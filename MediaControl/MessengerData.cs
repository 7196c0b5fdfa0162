/*
 * Serializable pair of a messenger user and a text message, written and read under the keys "user"
 * and "TextMessage". The default constructor creates a user whose text fields are null and whose
 * status is Unknown, and leaves TextMessage null.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;

namespace MediaControl
{
    [Serializable()]
    public class MessengerData : ISerializable
    {
        private MessengerUser user;

        public MessengerUser User { get { return this.user; } }

        public String TextMessage;

        public MessengerData()
        {
            this.user = new MessengerUser();
            this.user.FriendlyName = null;
            this.user.Email = null;
            this.user.PersonalStatusMessage = null;
            this.user.Status = UserStatus.Unknown;
            this.user.UniqueId = null;
        }

        /// <summary>
        /// Reads the keys GetObjectData writes. The user comes back through MessengerUser's own
        /// ISerializable constructor.
        /// </summary>
        protected MessengerData(SerializationInfo info, StreamingContext ctxt)
        {
            this.user = (MessengerUser)info.GetValue("user", typeof(MessengerUser));
            this.TextMessage = info.GetString("TextMessage");
        }

        #region ISerializable Members

        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("user", this.user);
            info.AddValue("TextMessage", this.TextMessage);
     
        }

        #endregion

    }
}
