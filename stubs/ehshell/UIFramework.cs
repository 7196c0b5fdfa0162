// Stand-in for the internal types of the Media Center shell (ehshell.exe) that MediaControl.MCEAccess
// reaches by reflection: the page service with its toolbars and current page, the page's view tree
// holding the info bar, context menu items and the shell dialog. Plain state the shell program reads.
// (MCEGlobal also looks up a type named "ServiceBus.UIFramework"; C# cannot declare a type with the
// name of a namespace, and nothing uses it, so it stays absent.)
using System;
using System.Collections;
using Microsoft.MediaCenter.Shell;

namespace ServiceBus.UIFramework
{
    /// <summary>
    /// The shell's page service: its toolbars (context menu), the page on screen and the UI session.
    /// Shown tells the shell program what the UI shows (context menus, dialogs).
    /// </summary>
    public class PageBasedUCPService
    {
        private static readonly PageBasedUCPService defaultUCP = new PageBasedUCPService();

        public PageBasedUCPService()
        {
            Toolbars = new Toolbars(this);
            CurrentPage = new NewUiPage();
            Session = new UISession();
            Session.RawKeyFocus = CurrentPage.MediaInfo;
        }

        public static PageBasedUCPService DefaultUCP
        {
            get { return defaultUCP; }
        }

        public event Action<string> Shown;

        public Toolbars Toolbars { get; private set; }

        public Page CurrentPage { get; private set; }

        public UISession Session { get; private set; }

        /// <summary>
        /// Closes the context menu; false when none was open.
        /// </summary>
        public bool CancelContextMenuIfActive()
        {
            if (Toolbars.ContextMenuItems == null)
                return false;
            Toolbars.CloseContextMenu();
            return true;
        }

        internal void Show(string text)
        {
            Action<string> handler = Shown;
            if (handler != null)
                handler(text);
        }
    }

    public class UISession
    {
        /// <summary>
        /// The view item holding the key focus.
        /// </summary>
        public object RawKeyFocus { get; set; }
    }

    /// <summary>
    /// Keeps the context menu on screen: its items (null when none) and the handler told when it closes.
    /// </summary>
    public class Toolbars
    {
        private readonly PageBasedUCPService owner;
        private Delegate closeHandler;

        public Toolbars(PageBasedUCPService owner)
        {
            this.owner = owner;
        }

        public ArrayList ContextMenuItems { get; private set; }

        public void ShowContextMenu(ArrayList items, ArrayList commands, Delegate closeHandler, object siteTarget, object contextualDescription)
        {
            ContextMenuItems = items;
            this.closeHandler = closeHandler;
            string titles = "";
            foreach (MenuItem item in items)
                titles += (titles.Length > 0 ? ", " : "") + item.Description;
            owner.Show("context menu: " + titles);
        }

        public void CloseContextMenu()
        {
            ContextMenuItems = null;
            if (closeHandler != null)
                closeHandler.DynamicInvoke(this, null);
            owner.Show("context menu closed");
        }
    }

    /// <summary>
    /// A page. Its host gadget leads to the view tree; the info bar's text is MediaInfo.Content.
    /// </summary>
    public class Page
    {
        private ContextualUIDescription _contextDescription;

        public Page()
        {
            MediaInfo = new ViewItem("MediaInfoText");
            ViewItem root = new ViewItem("RootItem",
                new ViewItem("PriorityOverlaysPanel",
                    new ViewItem("Overlays",
                        new ViewItem("InfoBar",
                            new ViewItem("InfoBarContent",
                                new ViewItem("MainPanel",
                                    new ViewItem("HintingSlide",
                                        new ViewItem("MediaInfoPanel", MediaInfo))))))));
            InfoBarHelper = new InfoBarHelper();
            HostGadget = new Gadget(new Control(new Control(new PageView(InfoBarHelper, new View(root)))));
        }

        public Gadget HostGadget { get; private set; }

        public InfoBarHelper InfoBarHelper { get; private set; }

        public ViewItem MediaInfo { get; private set; }

        protected void PreShowContextMenu(object siteTarget, bool fromKeyboard)
        {
            _contextDescription = new ContextualUIDescription();
        }

        protected void OnContextMenuShown(object siteTarget)
        {
        }

        protected void PostShowContextMenu(object siteTarget)
        {
        }
    }

    public class NewUiPage : Page
    {
    }

    public class CommonBackgroundPage : Page
    {
    }

    public class Gadget
    {
        public Gadget(Control rootControl)
        {
            RootControl = rootControl;
        }

        public Control RootControl { get; private set; }
    }

    public class Control
    {
        public Control(object firstChild)
        {
            FirstChild = firstChild;
        }

        public object FirstChild { get; private set; }
    }

    /// <summary>
    /// The page's content as its gadget hosts it: the info bar switch and the view.
    /// </summary>
    public class PageView
    {
        public PageView(InfoBarHelper infoBarHelper, View view)
        {
            InfoBarHelper = infoBarHelper;
            View = view;
        }

        public InfoBarHelper InfoBarHelper { get; private set; }

        public View View { get; private set; }
    }

    public class View
    {
        public View(ViewItem rootItem)
        {
            RootItem = rootItem;
        }

        public ViewItem RootItem { get; private set; }
    }

    public class ViewItem
    {
        public ViewItem(string name, params ViewItem[] children)
        {
            Name = name;
            Children = new ArrayList(children);
        }

        public string Name { get; private set; }

        public IList Children { get; private set; }

        /// <summary>
        /// The text the item shows.
        /// </summary>
        public object Content { get; set; }
    }

    public class InfoBarHelper
    {
        public bool Show { get; set; }
    }

    public class AnimationHelper
    {
    }

    public enum NotificationIcon { None, Information, Warning, Error }

    /// <summary>
    /// A dialog of the shell, shown through the page service.
    /// </summary>
    public class Dialog
    {
        private readonly PageBasedUCPService ucp;

        public Dialog(PageBasedUCPService ucp, bool modal, int timeout)
        {
            this.ucp = ucp;
        }

        public static DialogMenuItem OK { get; } = new DialogMenuItem("OK");

        public void Show(string title, string description, DialogMenuItem button, NotificationIcon icon, int timeout)
        {
            ucp.Show("dialog: " + title + ": " + description + " [" + button.Description + "]");
        }
    }
}

namespace Microsoft.MediaCenter.Playback
{
    public enum ContextMenuID { MoreInfo, Play, Delete }

    public interface IMediaItem
    {
    }
}

namespace MediaCenter.Video
{
    using Microsoft.MediaCenter.Playback;

    /// <summary>
    /// A context menu entry: its title is the MenuItem's Description, Handler runs when it is picked.
    /// </summary>
    public class MediaMenuItem : MenuItem
    {
        public MediaMenuItem(string title, MenuResultHandler handler, ContextMenuID id, IMediaItem item) : base(title)
        {
            Handler = handler;
            ID = id;
            Item = item;
        }

        public MenuResultHandler Handler { get; private set; }

        public ContextMenuID ID { get; private set; }

        public IMediaItem Item { get; private set; }

        public bool CloseMenuOnSelect { get; set; }
    }

    public class InfoBarModel
    {
    }
}
