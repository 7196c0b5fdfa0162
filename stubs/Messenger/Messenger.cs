// Stand-in for the MSN Messenger COM API (MSNMessengerAPI): the contact list and conversation windows.
using System.Collections.Generic;

namespace MSNMessengerAPI
{
    public enum MISTATUS
    {
        MISTATUS_UNKNOWN = 0, MISTATUS_OFFLINE = 1, MISTATUS_ONLINE = 2, MISTATUS_BUSY = 10, MISTATUS_AWAY = 34
    }

    public interface IMSNMessengerContact
    {
        MISTATUS Status { get; }
        string SigninName { get; }
        string FriendlyName { get; }
    }

    public interface IMSNMessengerContacts
    {
        int Count { get; }
        object Item(int index);
    }

    public interface IMSNMessengerConversationWnd
    {
        int HWND { get; }
    }

    /// <summary>
    /// The signed-in user's Messenger. Its contacts are the ones in Contacts (empty until the host
    /// or a test adds some).
    /// </summary>
    public class Messenger
    {
        public static readonly List<IMSNMessengerContact> Contacts = new List<IMSNMessengerContact>();

        public object MyContacts
        {
            get { return new MessengerContacts(); }
        }

        /// <summary>
        /// Opens a conversation; no window exists here, so its HWND is 0.
        /// </summary>
        public object InstantMessage(string signinName)
        {
            return new MessengerConversationWnd();
        }
    }

    public class MessengerContact : IMSNMessengerContact
    {
        public MessengerContact(string signinName, string friendlyName, MISTATUS status)
        {
            SigninName = signinName;
            FriendlyName = friendlyName;
            Status = status;
        }

        public MISTATUS Status { get; private set; }
        public string SigninName { get; private set; }
        public string FriendlyName { get; private set; }
    }

    class MessengerContacts : IMSNMessengerContacts
    {
        public int Count
        {
            get { return Messenger.Contacts.Count; }
        }

        public object Item(int index)
        {
            return Messenger.Contacts[index];
        }
    }

    class MessengerConversationWnd : IMSNMessengerConversationWnd
    {
        public int HWND
        {
            get { return 0; }
        }
    }
}
