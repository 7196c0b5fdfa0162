/*
 * Abstract remoting object that other processes reach by reference. It keeps a lock-guarded list
 * of user emails without duplicates, holds two MessengerData slots, and raises MessageReceived and
 * MessageSent. Subclasses implement the abstract callbacks for messenger and media center
 * activity. InitializeLifetimeService returns null, giving the object an infinite lease so remote
 * references do not expire.
 */
namespace MediaControl
{
    using System;
    using System.Runtime.Remoting;

    #region RemoteOperation class
    public abstract class RemoteOperation : MarshalByRefObject
    {
        #region Fields
        #region private
        /// <summary>
        /// AddUser, RemoveUser and isUser lock on this list itself. UsersList returns the same list
        /// without taking the lock, so callers touching it must lock it too.
        /// </summary>
        System.Collections.Generic.List<string> usersList = new System.Collections.Generic.List<string>();

        private MessengerData messengerData;

        private MessengerData myMessengerData;

        #endregion
        #endregion

        #region Properties

        public System.Collections.Generic.List<string> UsersList
        {
            get { return usersList; }
        }

        
        public MessengerData MessengerData
        {
            get { return messengerData; }
            set { this.messengerData = value; }
        }

        public MessengerData MyMessengerData
        {
            get { return myMessengerData; }
            set { this.myMessengerData = value; }
        }
        #endregion

        #region Events
        public event EventMessageReceivedHandler MessageReceived;
        public event EventMessageSentHandler MessageSent;

        


        protected virtual void OnMessageReceived(EventArgsMessageReceived e)
        {
            try
            {
                // Raising with no subscribers throws on the null event, and that exception is
                // swallowed here along with any thrown by a handler. A throwing handler also stops
                // later handlers in the invocation list.
                this.MessageReceived(this, e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Public, unlike OnMessageReceived, so code outside subclasses can raise MessageSent;
        /// exceptions are swallowed the same way.
        /// </summary>
        public void OnMessageSent(EventArgsMessageSent e)
        {
            try
            {
                this.MessageSent(this, e);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Any call that returns shows the object is reachable, since a broken channel makes the
        /// remote call throw instead.
        /// </summary>
        public bool isAlive()
        {
            return true;
        }


        /// <summary>
        /// Adding an email already present does nothing, and matching uses case-sensitive string
        /// equality.
        /// </summary>
        public void AddUser(string userEmail)
        {
            lock (usersList)
            {
                if(!usersList.Contains(userEmail))
                    usersList.Add(userEmail);
            }
        }

        public void RemoveUser(string userEmail)
        {
            lock (usersList)
            {
                if(usersList.Contains(userEmail))
                    usersList.Remove(userEmail);
            }
        }

        public bool isUser(string userEmail)
        {
            lock (usersList)
            {
                return  usersList.Contains(userEmail);
            }
        }

        #region abstract
        public abstract void MessengerIncomingMessage(MessengerData messengerData);

        public abstract void MessengerOutgoingMessage(MessengerData messengerData);

        public abstract void MessengerClientStatusChanged(MessengerData messengerData);

        public abstract void RemoteButtonPressed(int button);

        public abstract void MediaChanged(string mediaName, int mediaTime, bool isBookmarkLoaded);

        public abstract void TVStarted(string mediaName, int mediaTime);

        public abstract void VideoStarted(string mediaName, int mediaTime, bool isBookmarkLoaded);

        public abstract void DVDStarted(string mediaName, int mediaTime);

        public abstract void VideoStopping(string mediaName, int mediaTime);

        public abstract void InfoMenu(bool opened);

        public abstract void MediaCenterLocationChanged(string message);
        #endregion
        #endregion

        #region Overrides of MarshalByRefObject

        public override object InitializeLifetimeService() {
            //By this we create a lease for the object which is never expired
            return null;
        }

        #endregion
    }
    #endregion
}
