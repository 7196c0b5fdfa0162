/*
 * Serializable record of one messenger contact: email, friendly name, personal status message,
 * unique id and status. Each value is stored under a key equal to its field name, and null strings
 * are written and read back as null.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Remoting;
using System.Security.Permissions;

namespace MediaControl
{
    [Serializable()]
    public class MessengerUser : ISerializable
    {
        public string Email;
        public string FriendlyName;
        public string PersonalStatusMessage;
        public string UniqueId;
        public UserStatus Status;

        public MessengerUser()
        { }

        /// <summary>
        /// Every key read here must match one written in GetObjectData. A missing key makes
        /// SerializationInfo throw, so adding a field means changing both methods.
        /// </summary>
        protected MessengerUser(SerializationInfo info, StreamingContext context)
        {
            FriendlyName = info.GetString("FriendlyName");
            Email = info.GetString("Email");
            PersonalStatusMessage = info.GetString("PersonalStatusMessage");
            Status = (UserStatus)info.GetValue("Status", typeof(UserStatus));
            UniqueId = info.GetString("UniqueId");
        }

        #region ISerializable Members

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FriendlyName", FriendlyName);
            info.AddValue("Email", Email);
            info.AddValue("PersonalStatusMessage", PersonalStatusMessage);
            info.AddValue("Status", Status);
            info.AddValue("UniqueId", UniqueId);
        }

        #endregion

    }
}
