using System;
using System.Collections.Generic;

namespace MediaControl
{
    /// <summary>
    ///  Allows to send some changes to the System Tray from the Media Center
    /// </summary>
    public abstract class BootstrapOperations : MarshalByRefObject
    {
        /// <summary>
        /// Changes menu items in System Tray
        ///  </summary>
        ///  
        public abstract bool buildMenu(List<MenuItem> menuItems);

        /// <summary>
        /// Changes the refresh rate of the display device
        ///  </summary>
        ///  
        public abstract void ChangeRefreshRate(int refreshRate);

        /// <summary>
        /// Tells whether the MediaControl popup menu in System Tray is visible
        ///  </summary>
        ///  
        public abstract bool IsContextMenuVisible();

        /// <summary>
        /// Hide MediaControl popup menu in System Tray
        ///  </summary>
        ///  
        public abstract void hideMenu();

        /// <summary>
        /// Display infobar message
        ///  </summary>
        ///  
        public abstract void displayInfoBar(string message, bool visible);

        /// <summary>
        /// Handlers run synchronously on the thread that calls OnLocationChanged, in subscription
        /// order. A throwing handler stops the handlers after it.
        /// </summary>
        public event EventLocationChangedHandler LocationChanged;

        /// <summary>
        /// Helper method to trigger eventHandler event
        ///  </summary>
        ///  
        public void OnLocationChanged(EventArgsLocationChanged e)
        {
            // The empty catch absorbs the NullReferenceException raised when nothing has
            // subscribed. It also absorbs any exception a handler throws, including failures
            // reaching a remote subscriber, so a location change never fails in the caller.
            try
            {
                LocationChanged(this, e);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Overide to avoid timeout of the remoting call
        ///  </summary>
        ///  
        public override object InitializeLifetimeService() { return null; }
    }
}
