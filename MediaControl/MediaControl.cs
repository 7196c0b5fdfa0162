/*
 * Runs as Media Center's background add-in and keeps its thread inside Launch until Uninitialize.
 * Launch starts a KeyboardHook that runs RemoteControlHook.exe against the ehshell process;
 * keyDown then replays each key combination it receives as synthetic keystrokes, setting
 * SkipButton first. Playback callbacks store the stop position of each video under a registry
 * Resume key and seek back to it on the next start, or add FFDShow to the graphs for TV and DVD.
 * Menu, info bar and messenger output go through a BootstrapOperations proxy to the shell. All of
 * these use one static log4net logger built by getLogger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.MediaCenter.Hosting;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Core;
using log4net.Repository.Hierarchy;
using MediaAPI;

namespace MediaControl
{
    /// <summary>
    /// Background add-in of Media Center: serves the remote control hook through KeyboardHook, turns
    /// remote buttons into Media Center keystrokes and reacts to the playback events it forwards.
    /// </summary>
    public class MediaControl : MarshalByRefObject, IAddInModule, IAddInEntryPoint
    {
        /// <summary>
        /// Key under HKEY_CURRENT_USER that holds LogLevel, LogFile and InstallDir, plus the Resume
        /// subkey of saved video positions.
        /// </summary>
        private const string registryKey = @"SOFTWARE\RallaTo\MediaControl";
        private const string menuTitle = "Media Control";
        private const byte VK_SHIFT = 0x10;
        private const byte VK_CONTROL = 0x11;
        private const byte VK_MENU = 0x12;
        /// <summary>
        /// Flag that makes keybd_event send a key release instead of a key press.
        /// </summary>
        private const uint KEYEVENTF_KEYUP = 0x0002;

        /// <summary>
        /// Set once by getLogger and reused by every later call, including the bootstrap's.
        /// </summary>
        public static Logger logger = null;

        private AddInHost host;
        private KeyboardHook keyboardHook;
        private BootstrapOperations bootstrap;
        /// <summary>
        /// Launch blocks on this event and Uninitialize sets it, so Launch returns only after the
        /// hook is disposed.
        /// </summary>
        private readonly ManualResetEvent uninitialized = new ManualResetEvent(false);
        private bool isBlocked = false;
        private bool skipButton = false;

        #region Properties
        /// <summary>
        /// While set, the keyboard hook swallows the keys instead of passing them on.
        /// </summary>
        public bool IsBlocked
        {
            get { return isBlocked; }
            set { isBlocked = value; }
        }

        /// <summary>
        /// Set before a keystroke is sent to Media Center, so the keyboard hook lets it pass once.
        /// </summary>
        public bool SkipButton
        {
            get { return skipButton; }
            set { skipButton = value; }
        }

        public KeyboardHook KeyboardHook
        {
            get { return keyboardHook; }
        }

        /// <summary>
        /// The bootstrap living in the Media Center shell, reached over .Net remoting.
        /// </summary>
        private BootstrapOperations Bootstrap
        {
            get
            {
                // Created on first use. Activator.GetObject only builds a proxy, so the shell is
                // first contacted when a method is called on it.
                if (bootstrap == null)
                    bootstrap = (BootstrapOperations)Activator.GetObject(typeof(BootstrapOperations),
                        "tcp://127.0.0.1:" + MediaControlBootstrap.Port + "/" + MediaControlBootstrap.ObjectUri);
                return bootstrap;
            }
        }
        #endregion

        #region Logging
        /// <summary>
        /// Builds the shared logger once from LogFile and LogLevel (0 off, 1 error, 2 warn, 3 debug).
        /// </summary>
        public static Logger getLogger()
        {
            // Later calls return the logger built the first time, so registry changes take effect
            // only in a new process.
            if (logger != null)
                return logger;

            string logFileName = "MediaControl.log";
            int logLevel = 0;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey))
                {
                    if (key != null)
                    {
                        // Any failure while reading the key is ignored, and the values read up to
                        // that point or the defaults are kept.
                        logLevel = (int)key.GetValue("LogLevel", 0);
                        logFileName = (string)key.GetValue("LogFile", logFileName);
                    }
                }
            }
            catch (Exception)
            {
            }

            Logger newLogger = LogManager.GetLogger(typeof(MediaControl)).Logger as Logger;
            FileAppender fileAppender = new FileAppender();
            fileAppender.Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            fileAppender.File = logFileName;
            fileAppender.AppendToFile = true;
            // MinimalLock opens the file only for each write, so the add-in and the bootstrap in
            // the shell process can append to the same log.
            fileAppender.LockingModel = new FileAppender.MinimalLock();
            fileAppender.ActivateOptions();
            newLogger.AddAppender(fileAppender);

            // A LogLevel of 2 sets Warn, so errors and warnings are written but debug messages are
            // not. Any value outside 0 to 3 leaves the level unset.
            switch (logLevel)
            {
                case 0:
                    newLogger.Level = Level.Off;
                    break;
                case 1:
                    newLogger.Level = Level.Error;
                    break;
                case 2:
                    newLogger.Level = Level.Warn;
                    break;
                case 3:
                    newLogger.Level = Level.Debug;
                    break;
            }
            newLogger.Repository.Configured = true;
            // GraphAPI writes to the same logger and file.
            GraphAPI.Logger = newLogger;
            logger = newLogger;
            return logger;
        }
        #endregion

        #region IAddInModule Members

        public void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo)
        {
            // Only the logger is built here. The hook is started in Launch.
            getLogger();
        }

        public void Uninitialize()
        {
            if (keyboardHook != null)
            {
                keyboardHook.Dispose();
                keyboardHook = null;
            }
            // Releases the wait at the end of Launch.
            uninitialized.Set();
        }

        #endregion

        #region IAddInEntryPoint Members

        /// <summary>
        /// Starts the remoting server and the remote control hook program, then stays up until
        /// Uninitialize.
        /// </summary>
        public void Launch(AddInHost host)
        {
            this.host = host;
            getLogger();
            try
            {
                // With no InstallDir value, Path.Combine gives a bare "RemoteControlHook.exe",
                // which is then found relative to the current directory.
                string installDir = "";
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey))
                {
                    if (key != null)
                        installDir = (string)key.GetValue("InstallDir", "");
                }
                Process[] procs = Process.GetProcessesByName("ehshell");
                // The first ehshell process found is used. If none is running, the hook is
                // attached to this process.
                Process mediaCenter = (procs.Length > 0) ? procs[0] : Process.GetCurrentProcess();
                keyboardHook = new KeyboardHook(mediaCenter, new KeyDownHook(keyDown), System.IO.Path.Combine(installDir, "RemoteControlHook.exe"),
                    true, true, this, logger);
                logger.Log(Level.Debug, "Media Control background add-in started", null);
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while starting Media Control background add-in", e);
                // On failure Launch returns at once instead of waiting for Uninitialize.
                return;
            }
            uninitialized.WaitOne();
        }

        #endregion

        #region Keys
        /// <summary>
        /// Hands a key combination to Media Center as a keystroke.
        /// </summary>
        private void keyDown(object sender, Keys key, bool control, bool shift, bool alt)
        {
            logger.Log(Level.Debug, "Sending key " + (control ? "Ctrl+" : "") + (shift ? "Shift+" : "") + (alt ? "Alt+" : "") + key, null);
            // Set before any key is sent, so the hook lets these synthetic keystrokes pass instead
            // of handling them again.
            SkipButton = true;
            // Modifiers are pressed first and released last, in reverse order. Ctrl+Shift+P gives
            // Ctrl down, Shift down, P down, P up, Shift up, Ctrl up.
            if (control)
                Win32.keybd_event(VK_CONTROL, 0, 0, UIntPtr.Zero);
            if (shift)
                Win32.keybd_event(VK_SHIFT, 0, 0, UIntPtr.Zero);
            if (alt)
                Win32.keybd_event(VK_MENU, 0, 0, UIntPtr.Zero);
            // The cast to byte keeps only the virtual key code and drops any modifier bits in the
            // Keys value.
            Win32.keybd_event((byte)key, 0, 0, UIntPtr.Zero);
            Win32.keybd_event((byte)key, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            if (alt)
                Win32.keybd_event(VK_MENU, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            if (shift)
                Win32.keybd_event(VK_SHIFT, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            if (control)
                Win32.keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }
        #endregion

        #region Playback events
        public void MediaCenter_MediaChanged(string mediaName, int mediaTime, bool isBookmarkLoaded)
        {
            // A media change is handled like a video start, with the bookmark flag deciding
            // whether to resume.
            Video_Started(mediaName, mediaTime, isBookmarkLoaded);
        }

        /// <summary>
        /// Resumes the video where it was stopped last time, unless it was opened from a bookmark.
        /// </summary>
        public void Video_Started(string mediaName, int mediaTime, bool fromBookmark)
        {
            logger.Log(Level.Debug, "Video started : " + mediaName + " from bookmark : " + fromBookmark, null);
            if (fromBookmark)
                return;
            try
            {
                int position = 0;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey + @"\Resume"))
                {
                    if (key != null)
                        position = (int)key.GetValue(mediaName, 0);
                }
                // A missing value reads as 0, so a video never stopped before starts normally.
                if (position <= 0)
                    return;
                MediaAPI.MediaAPI media = new MediaAPI.MediaAPI(mediaName, FileNameMode.Partial);
                try
                {
                    media.load();
                    // The position is only set when FFDShow is active in the loaded media.
                    // Otherwise the media is loaded and disposed without seeking.
                    if (media.isFFDShowActive)
                    {
                        media.setCurrentTime(position);
                        logger.Log(Level.Debug, "Resumed " + mediaName + " at " + position, null);
                    }
                }
                finally
                {
                    // Disposes the media even when load or setCurrentTime throws.
                    media.Dispose();
                }
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while resuming " + mediaName, e);
            }
        }

        /// <summary>
        /// Saves the position where the video stopped.
        /// </summary>
        public void Video_Stopping(string mediaName, int mediaTime)
        {
            logger.Log(Level.Debug, "Video stopping : " + mediaName + " / " + mediaTime, null);
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey + @"\Resume"))
                {
                    // CreateSubKey opens the key or creates it, and each stop overwrites the one
                    // value kept for that media name.
                    key.SetValue(mediaName, mediaTime, RegistryValueKind.DWord);
                }
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while saving position of " + mediaName, e);
            }
        }

        /// <summary>
        /// TV and DVD are never resumed. They only get FFDShow added.
        /// </summary>
        public void TV_Started(string mediaName, int mediaTime)
        {
            addFFDShow(mediaName);
        }

        public void DVDStarted(string mediaName, int mediaTime)
        {
            addFFDShow(mediaName);
        }

        private void addFFDShow(string mediaName)
        {
            try
            {
                int count = MediaAPI.MediaAPI.addFFDShowToGraphs();
                logger.Log(Level.Debug, "FFDShow added to " + count + " graphs (" + mediaName + ")", null);
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while adding FFDShow to graphs", e);
            }
        }
        #endregion

        #region Shell
        /// <summary>
        /// Adds the Media Control entry to Media Center's info menu when it opens.
        /// </summary>
        public void InfoMenu(bool opened)
        {
            try
            {
                if (opened)
                {
                    // A new single-item list is built and sent each time the menu opens.
                    List<MenuItem> menuItems = new List<MenuItem>();
                    MenuItem item = new MenuItem();
                    item.title = menuTitle;
                    item.keepOpened = false;
                    item.menuHandler = new MenuHandler(openMenuItem);
                    menuItems.Add(item);
                    Bootstrap.buildMenu(menuItems);
                }
                else if (Bootstrap.IsContextMenuVisible())
                {
                    Bootstrap.hideMenu();
                }
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while changing the info menu", e);
            }
        }

        public void openMenuItem(string title)
        {
            logger.Log(Level.Debug, "Menu item " + title, null);
            // Uses the host saved by Launch.
            new AddinLauncher().Launch(host);
        }

        public void MessengerIncomingMessage(MessengerData messengerData)
        {
            // Shows the sender's friendly name and message as "name : text" in the shell's info
            // bar.
            Bootstrap.displayInfoBar(messengerData.User.FriendlyName + " : " + messengerData.TextMessage, true);
        }
        #endregion

        public override object InitializeLifetimeService()
        {
            // A null lease makes this remoting object live for the life of the process instead of
            // expiring.
            return null;
        }
    }
}
