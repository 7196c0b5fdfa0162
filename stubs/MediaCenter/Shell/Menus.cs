// Stand-in for the menu and dialog types of Media Center's Microsoft.MediaCenter.Shell assembly that
// MediaControl.MCEAccess reflects on by name; the shell stand-in (ehshell) builds on them.
using System;

namespace Microsoft.MediaCenter.Shell
{
    public delegate void MenuResultHandler(object sender, MenuResultArgs args);

    public class MenuResultArgs : EventArgs
    {
        public MenuResultArgs(MenuItem selected)
        {
            Selected = selected;
        }

        public MenuItem Selected { get; private set; }
    }

    public class MenuItem
    {
        public MenuItem(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }

    public class DialogMenuItem : MenuItem
    {
        public DialogMenuItem(string description) : base(description) { }
    }

    public interface IContextualItem { }

    public class ContextualUIDescription { }
}
