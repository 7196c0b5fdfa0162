/*
 * Runs in the Media Center shell and publishes itself on a local TCP remoting channel so the
 * background add-in can call it. The constructor loads the shell access objects, then registers
 * the channel and marshals this instance under ObjectUri. Each call that changes the shell queues
 * the work on the UI thread with DeferredInvoke. The menu's visible state is tracked here instead
 * of being read back from the shell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using Microsoft.MediaCenter.UI;
using log4net.Core;
using log4net.Repository.Hierarchy;
using MediaControl.MCEAccess;

namespace MediaControl
{
    /// <summary>
    /// Lives inside the Media Center shell process: drives its context menu, info bar, dialogs and
    /// display for the background add-in, which reaches it over .Net remoting.
    /// </summary>
    public class MediaControlBootstrap : BootstrapOperations
    {
        public const int Port = 1081;
        public const string ObjectUri = "MediaControlBootstrap";

        public static Logger logger = null;

        private MCEAccess.ContextMenu contextMenu;
        private InfoBar infoBar;
        private Dialog dialog;
        private bool menuVisible = false;
        private TcpChannel channel;

        public MediaControlBootstrap()
        {
            logger = MediaControl.getLogger();
            DisplaySettings.logger = logger;
            try
            {
                // A failure here is logged, and the channel is still published. The menu, info bar
                // and dialog objects then stay null.
                MCEGlobal.Load();
                MCEGlobal.initObjects();
                contextMenu = new MCEAccess.ContextMenu();
                infoBar = new InfoBar();
                dialog = new Dialog();
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while loading Media Center shell access", e);
            }

            try
            {
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                // Full filter level lets incoming MenuItem lists, which carry a delegate, be
                // deserialized.
                serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
                IDictionary props = new Hashtable();
                props["port"] = Port;
                // A fresh name keeps this registration from clashing with any other channel in the
                // process.
                props["name"] = Guid.NewGuid().ToString();
                // Only accepts calls from the local machine.
                props["rejectRemoteRequests"] = true;
                channel = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), serverProvider);
                ChannelServices.RegisterChannel(channel, false);
                RemotingServices.Marshal(this, ObjectUri);
                logger.Log(Level.Debug, "Bootstrap published on port " + Port, null);
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while publishing the bootstrap", e);
            }
        }

        public override bool buildMenu(List<MenuItem> menuItems)
        {
            new Application().DeferredInvoke(new DeferredHandler(contextMenu.buildMenu), new object[] { menuItems });
            // Set as soon as the build is queued, before the shell has actually shown the menu.
            menuVisible = true;
            return true;
        }

        public override void hideMenu()
        {
            new Application().DeferredInvoke(new DeferredHandler(contextMenu.hideMenu), null);
            menuVisible = false;
        }

        public override bool IsContextMenuVisible()
        {
            return menuVisible;
        }

        public override void displayInfoBar(string message, bool visible)
        {
            new Application().DeferredInvoke(new DeferredHandler(infoBar.ShowMessage), new object[] { message, visible });
        }

        /// <summary>
        /// Tells the viewer in a shell dialog when no display mode has that refresh rate.
        /// </summary>
        public override void ChangeRefreshRate(int refreshRate)
        {
            // setRefreshRate returns false when no display mode matches. For example, 24 gives the
            // dialog text "No display mode at 24 Hz".
            if (!new DisplaySettings().setRefreshRate(refreshRate))
                dialog.ShowDialog("Media Control", "No display mode at " + refreshRate + " Hz");
        }
    }
}
