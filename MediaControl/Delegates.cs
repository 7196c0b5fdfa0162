using System.Windows.Forms;

namespace MediaControl
{
    /// <summary>
    /// Receives a key (from the keyboard hook or mapped from a remote button) with its modifiers.
    /// </summary>
    public delegate void KeyDownHook(object sender, Keys key, bool control, bool shift, bool alt);

    public delegate void EventMessageReceivedHandler(object sender, EventArgsMessageReceived e);

    public delegate void EventMessageSentHandler(object sender, EventArgsMessageSent e);

    public delegate void EventLocationChangedHandler(object sender, EventArgsLocationChanged e);

    /// <summary>
    /// Called with the title of the chosen context menu item.
    /// </summary>
    public delegate void MenuHandler(string title);
}
