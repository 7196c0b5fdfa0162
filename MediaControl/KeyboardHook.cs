/*
 * Links a Media Center process to a keyboard handler from two input sources and relays playback
 * and messenger events onward. The constructor kills any running helper process named
 * "RemoteControlHook". It can then publish this object over a local TCP remoting channel and start
 * a helper executable that calls the RemoteOperation overrides. It can also install a global
 * low-level keyboard hook. Remote button codes are turned into the same key-plus-modifier calls to
 * the KeyDownHook that HookCallback makes for real keystrokes. MediaControl's IsBlocked and
 * SkipButton flags decide whether HookCallback passes keystrokes to later hooks or swallows them.
 * Dispose kills the helper, removes the hook, unregisters the channel and disconnects the
 * published object.
 */
using System;
using MediaAPI;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Tcp;
using System.ComponentModel;
using Microsoft.MediaCenter.UI;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using System.Collections;
using log4net.Repository.Hierarchy;
using log4net.Core;
using MediaControl;

namespace MediaControl
{
    /// <summary>
    /// Receives remoting callbacks as a RemoteOperation and owns the native hook, the TCP channel
    /// and the helper process, all of which Dispose releases.
    /// </summary>
    public class KeyboardHook : RemoteOperation, IDisposable
    {
        /// <summary>
        /// Win32 hook type for a global low-level keyboard hook, which sees keystrokes for every
        /// thread on the desktop.
        /// </summary>
        const int WH_KEYBOARD_LL = 13;
        const int WM_KEYDOWN = 0x0100;
        const int HC_ACTION = 0;
        const int WM_KEYUP = 0x0101;
        const int WM_SYSKEYDOWN = 0x0104;
        const int WM_SYSKEYUP = 0x0105;

        /*WM_KEYDOWN Media Center Filtered Key*/
        const int VK_SNAPSHOT = 0x2C;
        const int VK_LWIN = 0x5B;
        const int VK_RWIN = 0x5C;
        const int VK_TAB = 0x09;
        const int VK_ESCAPE = 0x18;
        const int VK_CONTROL = 0x11;
        const int VK_LEFT = 0x25;
        const int VK_UP = 0x26;
        const int VK_RIGHT = 0x27;
        const int VK_DOWN = 0x28;

        // Bit mask of flag
        const int KF_ALTDOWN = 0x2000;
        const int LLKHF_ALTDOWN = 0x0020;

        // WPARAM values
        const int WM_APPCOMMAND = 0x0319;

        // AppCommand Values
        private const int APPCOMMAND_BROWSER_BACKWARD = 1;
        private const int APPCOMMAND_VOLUME_MUTE = 8;
        private const int APPCOMMAND_VOLUME_DOWN = 9;
        private const int APPCOMMAND_VOLUME_UP = 10;
        private const int APPCOMMAND_MEDIA_NEXTTRACK = 11;
        private const int APPCOMMAND_MEDIA_PREVIOUSTRACK = 12;
        private const int APPCOMMAND_MEDIA_STOP = 13;
        private const int APPCOMMAND_MEDIA_PLAY = 46;
        private const int APPCOMMAND_MEDIA_PAUSE = 47;
        private const int APPCOMMAND_MEDIA_RECORD = 48;
        private const int APPCOMMAND_MEDIA_FAST_FORWARD = 49;
        private const int APPCOMMAND_MEDIA_REWIND = 50;
        private const int APPCOMMAND_MEDIA_CHANNEL_UP = 51;
        private const int APPCOMMAND_MEDIA_CHANNEL_DOWN = 52;

        /// <summary>
        /// Id of the Media Center process given to the constructor; HookCallback compares the
        /// foreground window's owner against it.
        /// </summary>
        public int Pid
        {
            get { return _pid; }
        }

        /// <summary>
        /// Process id of the foreground window's owner, written on each WM_KEYDOWN the hook sees;
        /// zero until the first one.
        /// </summary>
        public uint callerPid
        {
            get { return pid; }
        }

        /// <summary>
        /// Returning null gives the marshaled object an infinite lease, so the helper can keep
        /// calling it for as long as the channel stays registered.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            //lease never expires
            return null;
        }

        /// <summary>
        /// Null when the remote hook was not enabled, or after Dispose.
        /// </summary>
        public Process RemoteControlHookProcess
        {
            get { return remoteControlHookProcess; }
        }

        /// <summary>
        /// Kept in a field so the delegate is not garbage collected while Windows still holds its
        /// function pointer.
        /// </summary>
        Win32.LowLevelKeyboardProc _hookProc;
        /// <summary>
        /// Receives the key and the control, shift and alt flags, in that order; a non-null value
        /// also marks the object as not yet disposed.
        /// </summary>
        KeyDownHook _keyDown;
        int _pid;
        /// <summary>
        /// Zero means no hook is installed; Dispose only unhooks when it is non-zero.
        /// </summary>
        IntPtr _hookID = IntPtr.Zero;

        /// <summary>
        /// Passed by ref to GetWindowThreadProcessId on every key-down callback, so it always holds
        /// the latest foreground owner.
        /// </summary>
        private uint pid;
        /// <summary>
        /// Captured at construction; Process.MainWindowHandle is zero when the process has no main
        /// window.
        /// </summary>
        private IntPtr nHandle;
        /// <summary>
        /// Non-null only once the channel has been created; Dispose unregisters it.
        /// </summary>
        private TcpChannel channel;
        private String RemoteControlHookApp;
        private Process remoteControlHookProcess;
        private MediaControl MediaControl;
        /// <summary>
        /// Set by RemotingServices.Marshal; non-null tells Dispose to disconnect this object from
        /// remoting.
        /// </summary>
        private ObjRef ThisRef;
        private Logger logger;

        public KeyboardHook(Process process, KeyDownHook keyDown, String RemoteControlHookApp, Boolean enableRemoteHook, Boolean enableKeyboardHook,
            MediaControl MediaControl, Logger logger)
        {
            // Checked first so that a missing handler fails before any process is killed, any
            // channel is registered or any hook is installed.
            if (keyDown == null)
            {
                throw new ArgumentNullException("keyDown");
            }
            _keyDown = keyDown;
            _pid = process.Id;
            nHandle = process.MainWindowHandle;

            this.logger = logger;

            this.RemoteControlHookApp = RemoteControlHookApp;
            this.MediaControl = MediaControl;

            // Kills helper instances left from an earlier run so that only the one started below
            // calls into this object.
            Process[] proc = Process.GetProcessesByName("RemoteControlHook");
            if (proc.Length > 0)
            {
                for (int i = 0; i < proc.Length; i++)
                {
                    proc[i].Kill();
                }
            }

            if (enableRemoteHook == true)
            {
                logger.Log(Level.Debug, "Starting remote control hook...", null);

                try
                {
                    BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                    BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                    // Full type filtering is set both on the server sink and in the channel
                    // properties, so incoming calls are not limited to the restricted Low set of
                    // types.
                    serverProvider.TypeFilterLevel = TypeFilterLevel.Full;

                    IDictionary props = new Hashtable();
                    // A fixed port, so the helper must connect to 1080; registration fails if
                    // another program already listens there.
                    props["port"] = 1080;
                    // A fresh GUID name avoids the error remoting raises when two channels with
                    // the same name are registered in one AppDomain.
                    props["name"] = Guid.NewGuid().ToString();
                    props["typeFilterLevel"] = TypeFilterLevel.Full;
                    // Refuses connections from other machines, so only local processes such as the
                    // helper can call in.
                    props["rejectRemoteRequests"] = true;

                    channel = new TcpChannel(props, clientProvider, serverProvider);
                    // The false argument registers the channel without security.
                    ChannelServices.RegisterChannel(channel, false);

                    // Publishes this instance under the URI "RemoteOperation"; the helper's calls
                    // arrive at the override methods below.
                    ThisRef = RemotingServices.Marshal(this, "RemoteOperation");

                    logger.Log(Level.Debug, ".Net remoting server successfully loaded", null);
                }
                catch (Exception e)
                {
                    logger.Log(Level.Error, "Error while registering remote control .Net Remoting...", e);
                    // Releases whatever was set up before the failure, then rethrows so the caller
                    // sees the original exception.
                    Dispose();
                    throw;
                }

                logger.Log(Level.Debug, "Starting remote control hook application...", null);

                try
                {
                    remoteControlHookProcess = new Process();
                    // Starts the path passed in as RemoteControlHookApp in a hidden window; a
                    // missing file throws, which leads to Dispose and a rethrow.
                    remoteControlHookProcess.StartInfo.FileName = RemoteControlHookApp;
                    remoteControlHookProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    remoteControlHookProcess.Start();
                    // Set after Start, because a priority class can only be set on a running
                    // process.
                    remoteControlHookProcess.PriorityClass = ProcessPriorityClass.BelowNormal;
                }
                catch (Exception)
                {
                    Dispose();
                    throw;
                }

                logger.Log(Level.Debug, "Remote control hook application started successfully", null);
            }

            if (enableKeyboardHook == true)
            {
                logger.Log(Level.Debug, "Starting keyboard hook...", null);

                // Assigned to the field before SetWindowsHookEx so that the delegate handed to
                // native code stays reachable.
                _hookProc = HookCallback;

                using (Process curProcess = Process.GetCurrentProcess())
                using (ProcessModule curModule = curProcess.MainModule)
                {
                    // A thread id of 0 makes the hook global, and a low-level hook needs the
                    // handle of a module loaded in this process.
                    _hookID = Win32.SetWindowsHookEx(WH_KEYBOARD_LL, _hookProc,
                        Win32.GetModuleHandle(curModule.ModuleName), 0);
                }

                if (_hookID == IntPtr.Zero)
                {
                    // The parameterless Win32Exception reads the last Win32 error now, before the
                    // calls inside Dispose can overwrite it.
                    Win32Exception e = new Win32Exception();
                    Dispose();
                    logger.Log(Level.Error, "Error while starting keyboard hook...", e);

                    throw e;
                }
            }
        }

        /// <summary>
        /// The body ignores disposing, so the finalizer does the same work as an explicit Dispose,
        /// but from the finalizer thread.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Runs on every call, even a repeated one, so each call kills any RemoteControlHook
            // process found by name.
            Process[] proc = Process.GetProcessesByName("RemoteControlHook");
            if (proc.Length > 0)
            {
                for (int i = 0; i < proc.Length; i++)
                {
                    proc[i].Kill();
                }
            }

            // Clearing _keyDown first makes a second call skip the unhook, unregister and
            // disconnect steps.
            if (_keyDown != null)
            {
                _keyDown = null;
                remoteControlHookProcess = null;

                if (_hookID != IntPtr.Zero)
                {
                    Win32.UnhookWindowsHookEx(_hookID);
                    _hookID = IntPtr.Zero;
                }

                if (channel != null) ChannelServices.UnregisterChannel(channel);
                if (ThisRef != null) RemotingServices.Disconnect(this);
            }
        }

        /// <summary>
        /// SuppressFinalize stops the finalizer from repeating this work once it has run
        /// explicitly.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~KeyboardHook()
        {
            Dispose(false);
        }

        public override void InfoMenu(Boolean opened)
        {
            // Forwarded unchanged to MediaControl.
            this.MediaControl.InfoMenu(opened);
        }

        /// <summary>
        /// Called by the helper through remoting with a raw RemoteControlButton value. Each button
        /// is sent to _keyDown as a key plus control, shift and alt flags, the same form
        /// HookCallback uses, so a remote press is handled like a typed shortcut. For example, Play
        /// becomes P with control and shift, Pause becomes P with control only, and the colored
        /// buttons use control and alt. Values with no case are ignored. Each case catches its own
        /// exception, so a failing handler is logged here and not thrown back to the remoting
        /// caller.
        /// </summary>
        public override void RemoteButtonPressed(int button)
        {
            RemoteControlButton RCButton = (RemoteControlButton)button;

            switch (RCButton)
            {
                case RemoteControlButton.Play:
                    try
                    {
                        _keyDown(this, Keys.P, true, true, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Pause:
                    try
                    {
                        _keyDown(this, Keys.P, true, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Stop:
                    try
                    {
                        _keyDown(this, Keys.S, true, true, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.FastForward:
                    try
                    {
                        _keyDown(this, Keys.F, true, true, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Rewind:
                    try
                    {
                        // Rewind and PreviousTrack both send B and differ only in the shift flag;
                        // Blue also uses B, but with control and alt.
                        _keyDown(this, Keys.B, true, true, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.NextTrack:
                    try
                    {
                        _keyDown(this, Keys.F, true, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.PreviousTrack:
                    try
                    {
                        _keyDown(this, Keys.B, true, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.ChannelUp:
                    try
                    {
                        // Channel, back, digit, arrow and Enter buttons are sent with no
                        // modifiers, as bare keys.
                        _keyDown(this, Keys.Add, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.ChannelDown:
                    try
                    {
                        _keyDown(this, Keys.Subtract, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Back:
                    try
                    {
                        _keyDown(this, Keys.Back, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Details:
                    try
                    {
                        _keyDown(this, Keys.D, true, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.DVDAudio:
                    try
                    {
                        _keyDown(this, Keys.A, true, true, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.DVDSubtitle:
                    try
                    {
                        _keyDown(this, Keys.U, true, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.DVDMenu:
                    try
                    {
                        _keyDown(this, Keys.M, true, true, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Red:
                    try
                    {
                        _keyDown(this, Keys.R, true, false, true);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Green:
                    try
                    {
                        _keyDown(this, Keys.G, true, false, true);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Yellow:
                    try
                    {
                        _keyDown(this, Keys.Y, true, false, true);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Blue:
                    try
                    {
                        _keyDown(this, Keys.B, true, false, true);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.MyTV:
                    try
                    {
                        _keyDown(this, Keys.T, true, true, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.RecordedTV:
                    try
                    {
                        _keyDown(this, Keys.O, true, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Digit0:
                    try
                    {
                        _keyDown(this, Keys.D0, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Digit1:
                    try
                    {
                        _keyDown(this, Keys.D1, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Digit2:
                    try
                    {
                        _keyDown(this, Keys.D2, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Digit3:
                    try
                    {
                        _keyDown(this, Keys.D3, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Digit4:
                    try
                    {
                        _keyDown(this, Keys.D4, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Digit5:
                    try
                    {
                        _keyDown(this, Keys.D5, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Digit6:
                    try
                    {
                        _keyDown(this, Keys.D6, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Digit7:
                    try
                    {
                        _keyDown(this, Keys.D7, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Digit8:
                    try
                    {
                        _keyDown(this, Keys.D8, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Digit9:
                    try
                    {
                        _keyDown(this, Keys.D9, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Left:
                    try
                    {
                        _keyDown(this, Keys.Left, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Right:
                    try
                    {
                        _keyDown(this, Keys.Right, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Down:
                    try
                    {
                        _keyDown(this, Keys.Down, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Up:
                    try
                    {
                        _keyDown(this, Keys.Up, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.Enter:
                    try
                    {
                        _keyDown(this, Keys.Enter, false, false, false);
                    }
                    catch (Exception e)
                    {
                        logger.Log(Level.Error, "Remote Control Hook error on command", e);
                    }
                    break;
                case RemoteControlButton.BlockHook:
                    // Neither block case calls _keyDown; they only set the flag that makes
                    // HookCallback swallow keystrokes.
                    this.MediaControl.IsBlocked = true;
                    break;
                case RemoteControlButton.UnblockHook:
                    this.MediaControl.IsBlocked = false;
                    break;
            }
        }

        public override void MediaCenterLocationChanged(String message)
        {
            // Location changes are only logged; nothing else reacts to them here.
            logger.Log(Level.Debug, "Media Center location changed : " + message, null);
        }

        public override void MediaChanged(String mediaName, Int32 mediaTime, Boolean isBookmarkLoaded)
        {
            // This and the playback callbacks below only pass their arguments to the matching
            // MediaControl method.
            this.MediaControl.MediaCenter_MediaChanged(mediaName, mediaTime, isBookmarkLoaded);
        }

        public override void VideoStarted(String mediaName, Int32 mediaTime, Boolean isBookmarkLoaded)
        {
            this.MediaControl.Video_Started(mediaName, mediaTime, isBookmarkLoaded);
        }

        public override void DVDStarted(String mediaName, Int32 mediaTime)
        {
            this.MediaControl.DVDStarted(mediaName, mediaTime);
        }

        public override void TVStarted(String mediaName, Int32 mediaTime)
        {
            this.MediaControl.TV_Started(mediaName, mediaTime);
        }

        public override void VideoStopping(String mediaName, Int32 mediaTime)
        {
            this.MediaControl.Video_Stopping(mediaName, mediaTime);
        }

        public override void MessengerIncomingMessage(MessengerData messengerData)
        {
            try
            {
                // If User is null, this line throws; the catch logs the error and none of the
                // steps below run.
                logger.Log(Level.Debug, "Message received from " + messengerData.User.FriendlyName + " : " + messengerData.TextMessage, null);

                // Stored on the base before the event is raised, so anything reading MessengerData
                // during the event sees this message.
                base.MessengerData = messengerData;
                OnMessageReceived(new EventArgsMessageReceived(messengerData));
                // Runs only if the event handlers did not throw, because the catch block skips it.
                this.MediaControl.MessengerIncomingMessage(messengerData);
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error on incoming message", e);
            }
        }

        /// <summary>
        /// Outgoing messages and status changes are received but ignored.
        /// </summary>
        public override void MessengerOutgoingMessage(MessengerData messengerData)
        {

        }

        public override void MessengerClientStatusChanged(MessengerData messengerData)
        {

        }

        /// <summary>
        /// Called by Windows on the thread that installed the hook for every keyboard message
        /// system-wide. It decides whether later hooks see the message, reports Media Center
        /// key-downs to _keyDown, and can swallow the keystroke.
        /// </summary>
        IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Win32 requires negative codes to be passed on untouched and the next hook's result
            // returned.
            if (nCode < 0)
                return Win32.CallNextHookEx(_hookID, nCode, wParam, lParam);

            IntPtr nextHookResult = IntPtr.Zero;
            // SkipButton is cleared by the first callback of any message type, including a key-up.
            // On that message the next hook is not called and nextHookResult stays zero, so the
            // key still reaches the application unless IsBlocked also holds.
            if (this.MediaControl.SkipButton)
            {
                this.MediaControl.SkipButton = false;
            }
            else if (!this.MediaControl.IsBlocked)
            {
                // When IsBlocked is true, later hooks are not called either, and the message is
                // then discarded below.
                nextHookResult = Win32.CallNextHookEx(_hookID, nCode, wParam, lParam);
            }

            // Only WM_KEYDOWN is reported; WM_SYSKEYDOWN, which Windows sends for keys pressed
            // with Alt held or for F10, is never passed to _keyDown.
            if (nCode >= 0 && wParam == (IntPtr)WM_KEYDOWN)
            {
                //don't do anything if media center isn't foreground app
                Win32.GetWindowThreadProcessId(Win32.GetForegroundWindow(), ref pid);
                // Key-downs meant for other applications are not reported, though IsBlocked still
                // swallows them below.
                if (pid == _pid)
                {
                    // lParam points to a KBDLLHOOKSTRUCT whose first field is the virtual-key
                    // code, so reading one Int32 yields values such as 0x25 for Left.
                    int keyCode = Marshal.ReadInt32(lParam);

                    // Modifier state comes from Control.ModifierKeys at callback time, not from
                    // the hook message itself.
                    bool controlPressed = (Control.ModifierKeys & Keys.Control) == Keys.Control;
                    bool shiftPressed = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
                    bool altPressed = (Control.ModifierKeys & Keys.Alt) == Keys.Alt;
                    try
                    {
                        _keyDown(this, (Keys)keyCode, controlPressed, shiftPressed, altPressed);
                    }
                    catch (Exception ex)
                    {
                        // Errors go to the Windows event log under source "KeyboardHook" and are
                        // not rethrown, so no exception escapes into the native callback.
                        EventLog.WriteEntry("KeyboardHook", ex.ToString());
                    }
                }
            }

            // A non-zero return tells Windows to drop the keystroke, so while blocked no
            // application, Media Center included, receives it.
            if (this.MediaControl.IsBlocked)
                return (IntPtr)1;

            // Zero when SkipButton was consumed; otherwise whatever the next hook returned.
            return nextHookResult;
        }
    }
}
