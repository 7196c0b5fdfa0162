/*
 * Bridges a Media Center remote control to a separate receiver, reached over .NET remoting on
 * local TCP port 1080. The constructor reads settings from the current user's registry and sets up
 * a shared log4net file logger. It then installs the MMShellHook on the given windows, opens a
 * remoting channel, registers three raw-input HID collections and subscribes to MediaState events.
 * The host window must pass its messages to ProcessMessage, which turns key-down, WM_APPCOMMAND
 * and WM_INPUT messages into RemoteControlButton values sent through RemoteButtonPressed.
 * MediaState events update shared fields (current media name, positions, a per-name stop flag) and
 * are forwarded as info-menu, started and stopping calls, with every remote failure logged rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using log4net;
using Log = log4net.LogManager;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Config;
using System.IO;
using System.Collections;
using System.Windows;
using System.Windows.Forms;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Microsoft.Win32;
using Microsoft.MediaCenter.Samples.MediaState;
using System.Runtime.InteropServices;

namespace MediaControl
{
	/// <summary>
	/// Holds per-instance hook, channel and media-state fields, which the finalizer releases, next
	/// to a static logger that the first instance configures for the whole process.
	/// </summary>
	public class RemoteControlDevice
	{

		/// <summary>
		/// Types de périphérique HID
		/// </summary>
		private const int RIDEV_REMOVE = 1;
		/// <summary>
		/// These flags go into RAWINPUTDEVICE.dwFlags; the constructor sets RIDEV_INPUTSINK on all
		/// three of its registrations.
		/// </summary>
		private const int RIDEV_EXCLUDE = 16;
		private const int RIDEV_PAGEONLY = 32;
		private const int RIDEV_NOLEGACY = 48;
		private const int RIDEV_INPUTSINK = 256;
		private const int RIDEV_CAPTUREMOUSE = 512;
		private const int RIDEV_NOHOTKEYS = 512;
		private const int RIDEV_APPKEYS = 1024;
		private const int RIDEV_EXMODEMASK = 240;

		/// <summary>
		/// Messages Windows
		/// </summary>

		private const int WM_KEYDOWN = 0x0100;
		/// <summary>
		/// ProcessMessage dispatches only on these three message numbers; it ignores any other
		/// message.
		/// </summary>
		private const int WM_APPCOMMAND = 0x0319;
		private const int WM_INPUT = 0x00FF;

		/// <summary>
		/// Constantes APP_COMMAND
		/// </summary>
		private const int APPCOMMAND_BROWSER_BACKWARD = 1;
		/// <summary>
		/// Compared with the low 12 bits of the WM_APPCOMMAND lParam high word in
		/// ProcessAppCommand. APPCOMMAND_BOOKMARK_LOADED is instead compared with the whole lParam
		/// there, so it matches only when lParam is exactly 1000.
		/// </summary>
		private const int APPCOMMAND_VOLUME_MUTE = 8;
		private const int APPCOMMAND_VOLUME_DOWN = 9;
		private const int APPCOMMAND_VOLUME_UP = 10;
		private const int APPCOMMAND_MEDIA_NEXTTRACK = 11;
		private const int APPCOMMAND_MEDIA_PREVIOUSTRACK = 12;
		private const int APPCOMMAND_MEDIA_STOP = 13;
		private const int APPCOMMAND_MEDIA_PLAY_PAUSE = 14;
		private const int APPCOMMAND_MEDIA_PLAY = 46;
		private const int APPCOMMAND_MEDIA_PAUSE = 47;
		private const int APPCOMMAND_MEDIA_RECORD = 48;
		private const int APPCOMMAND_MEDIA_FAST_FORWARD = 49;
		private const int APPCOMMAND_MEDIA_REWIND = 50;
		private const int APPCOMMAND_MEDIA_CHANNEL_UP = 51;
		private const int APPCOMMAND_MEDIA_CHANNEL_DOWN = 52;
		private const int APPCOMMAND_BOOKMARK_LOADED = 1000;

		/// <summary>
		/// Constantes RAWINPUT
		/// </summary>
		private const int RAWINPUT_BROWSER_BACKWARD = 0x224;
		/// <summary>
		/// ProcessInputCommand compares these with the 16-bit value built from the first two HID
		/// report bytes, not with WM_APPCOMMAND codes, so the same actions carry different numbers
		/// here.
		/// </summary>
		private const int RAWINPUT_VOLUME_MUTE = 0xE2;
		private const int RAWINPUT_VOLUME_DOWN = 0xEA;
		private const int RAWINPUT_VOLUME_UP = 0xE9;
		private const int RAWINPUT_MEDIA_NEXTTRACK = 0xB5;
		private const int RAWINPUT_MEDIA_PREVIOUSTRACK = 0xB6;
		private const int RAWINPUT_MEDIA_STOP = 0xB7;
		private const int RAWINPUT_MEDIA_PLAY = 0xB0;
		private const int RAWINPUT_MEDIA_PAUSE = 0xB1;
		private const int RAWINPUT_MEDIA_RECORD = 0xB2;
		private const int RAWINPUT_MEDIA_FAST_FORWARD = 0xB3;
		private const int RAWINPUT_MEDIA_REWIND = 0xB4;
		private const int RAWINPUT_MEDIA_CHANNEL_UP = 0x9C;
		private const int RAWINPUT_MEDIA_CHANNEL_DOWN = 0x9D;
		private const int RAWINPUT_RED = 0x5B;
		private const int RAWINPUT_GREEN = 0x5C;
		private const int RAWINPUT_YELLOW = 0x5D;
		private const int RAWINPUT_BLUE = 0x5E;
		private const int RAWINPUT_DETAILS = 0x209;
		private const int RAWINPUT_GUIDE = 0x8D;
		private const int RAWINPUT_TVJUMP = 0x25;
		private const int RAWINPUT_STANDBY = 0x82;
		private const int RAWINPUT_OEM1 = 0x80;
		private const int RAWINPUT_OEM2 = 0x81;
		private const int RAWINPUT_MYTV = 0x46;
		private const int RAWINPUT_MYVIDEOS = 0x4A;
		private const int RAWINPUT_MYPICTURES = 0x49;
		private const int RAWINPUT_MYMUSIC = 0x47;
		private const int RAWINPUT_RECORDEDTV = 0x48;
		private const int RAWINPUT_DVDANGLE = 0x4B;
		private const int RAWINPUT_DVDAUDIO = 0x4C;
		private const int RAWINPUT_DVDMENU = 0x24; 
		private const int RAWINPUT_DVDSUBTITLE = 0x4D;

		/// <summary>
		/// Constantes RAWINPUT BUFFER
		/// </summary>
		private const int RIM_TYPEMOUSE = 0;
		/// <summary>
		/// RIM_TYPE values are matched against RAWINPUTHEADER.dwType; RID_INPUT asks
		/// GetRawInputData for the whole packet rather than the header alone.
		/// </summary>
		private const int RIM_TYPEKEYBOARD = 1;
		private const int RIM_TYPEHID = 2;
		private const int RID_INPUT = 0x10000003;
		private const int RID_HEADER = 0x10000005;

		/// <summary>
		/// Constantes RAWINPUT APP_COMMAND
		/// </summary>
		private const int FAPPCOMMAND_MASK = 0xF000;
		/// <summary>
		/// The top four bits of the lParam high word give the source device, and masking them off
		/// leaves the command. For a high word of 0x100E, 0x100E &amp; 0xF000 is 0x1000 (OEM) and
		/// the command is 0x00E, that is 14.
		/// </summary>
		private const int FAPPCOMMAND_MOUSE = 0x8000;
		private const int FAPPCOMMAND_KEY = 0;
		private const int FAPPCOMMAND_OEM = 0x1000;

		/// <summary>
		/// Mirrors the Win32 header that starts every raw-input packet; dwSize is the full packet
		/// size and dwType selects how the bytes after it are read.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct RAWINPUTHEADER
		{
			[MarshalAs(UnmanagedType.U4)]
			public int dwType;
			[MarshalAs(UnmanagedType.U4)]
			public int dwSize;
			public IntPtr hDevice;
			[MarshalAs(UnmanagedType.U4)]
			public int wParam;
		}

		/// <summary>
		/// One entry per HID usage page and usage pair passed to RegisterRawInputDevices;
		/// hwndTarget is the window that receives the resulting WM_INPUT messages.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct RAWINPUTDEVICE
		{
			[MarshalAs(UnmanagedType.U2)]
			public ushort usUsagePage;
			[MarshalAs(UnmanagedType.U2)]
			public ushort usUsage;
			[MarshalAs(UnmanagedType.U4)]
			public int dwFlags;
			public IntPtr hwndTarget;
		}
		/// <summary>
		/// Fixed part of a HID packet: dwSizHid is the size in bytes of one report and dwCount the
		/// number of reports, with the report bytes following directly in the buffer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct RAWHID
		{
			[MarshalAs(UnmanagedType.U4)]
			public int dwSizHid;
			[MarshalAs(UnmanagedType.U4)]
			public int dwCount;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct RAWKEYBOARD
		{
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 MakeCode;
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 Flags;
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 Reserved;
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 VKey;
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 Message;
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 ExtraInformation;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct BUTTONSSTR
		{
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 usButtonFlags;
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 usButtonData;
		}

		/// <summary>
		/// Explicit layout lets ulButtons and buttonsStr share offset 4, so the same four bytes can
		/// be read as one value or as separate flag and data halves.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		internal struct RAWMOUSE
		{
			[MarshalAs(UnmanagedType.U2)]
			[FieldOffset(0)]
			public UInt16 usFlags;
			[MarshalAs(UnmanagedType.U4)]
			[FieldOffset(4)]
			public UInt32 ulButtons;
			[FieldOffset(4)]
			public BUTTONSSTR buttonsStr;
			[MarshalAs(UnmanagedType.U2)]
			[FieldOffset(8)]
			public UInt32 ulRawButtons;
			[FieldOffset(12)]
			public Int32 lLastX;
			[FieldOffset(16)]
			public Int32 lLastY;
			[MarshalAs(UnmanagedType.U2)]
			[FieldOffset(20)]
			public UInt32 ulExtraInformation;
		}

		/// <summary>
		/// Overlays only the header and the RAWHID prefix; offset 16 equals the header size when
		/// IntPtr is four bytes. ProcessInputCommand reads the report bytes that follow by pointer
		/// arithmetic.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		internal struct RAWINPUT
		{
			[FieldOffset(0)]
			public RAWINPUTHEADER header;
			[FieldOffset(16)]
			public RAWHID hid;
		}

		#region Import functions

		/// <summary>
		/// RawInput
		/// </summary>
		[DllImport("User32.dll")]
		private static extern bool RegisterRawInputDevices(RAWINPUTDEVICE[] pRawInputDevice,
					uint uiNumDevices,
					uint cbSize);

		[DllImport("user32.dll")]
		public static extern uint GetRawInputDeviceList(
		  IntPtr pRawInputDeviceList,
		  ref int puiNumDevices,
		  int cbSize);

		/// <summary>
		/// Called twice per WM_INPUT: with a null buffer it writes the needed size to pcbSize, then
		/// with a buffer of that size it copies the packet and returns the byte count.
		/// </summary>
		[DllImport("User32.dll")]
		private static extern uint GetRawInputData(IntPtr hRawInput,
					 uint uiCommand,
					 IntPtr pData,
					 ref uint pcbSize,
					 uint cbSizeHeader);

		/// <summary>
		/// Mediacenter Shell Hook
		/// </summary>
		[DllImport("MMShellHook.dll")]
		private static extern bool SetMMShellHook(
		   IntPtr HookWindowHandle,
		   IntPtr HookedWindowHandle);

		/// <summary>
		/// The finalizer calls this with the same hook window handle that SetMMShellHook received
		/// in the constructor.
		/// </summary>
		[DllImport("MMShellHook.dll")]
		private static extern bool UnSetMMShellHook(
		   IntPtr Handle);

		[DllImport("MMShellHook.dll")]
		private static extern bool ProcessInputCommand2(
			Message message,
			out long result);




		#endregion

		[StructLayout(LayoutKind.Sequential)]
		public struct RAWINPUTDEVICELIST
		{
			public int hDevice;
			public int dwType;
		}


		private string logFileName = "MediaControl.log";
		/// <summary>
		/// Static, so the first instance configures it; later instances reuse its level and
		/// appender even if their registry values differ.
		/// </summary>
		public static Logger logger = null;
		private string AppPath;
		/// <summary>
		/// Registry LogLevel: 0 off, 1 error, 2 warn, 3 debug; any other value skips the switch in
		/// the constructor and leaves the level unset.
		/// </summary>
		private int LogLevel;

		/// <summary>
		/// Hook window handle, kept for UnSetMMShellHook in the finalizer and for recognising
		/// WM_APPCOMMAND messages addressed to it.
		/// </summary>
		private IntPtr hwnd;

		private MediaState mediaState;
		private TcpChannel channel;	

		private string bootStrapDLL;	
		/// <summary>
		/// Remoting proxy to the receiver; null until initChannel or testConnection creates one,
		/// and reset to null by testConnection when the receiver cannot be reached.
		/// </summary>
		private RemoteOperation remoteOperation = null;

		/// <summary>
		/// Last MSPT_POSITION value received; passed as the time in every started and stopping
		/// notification except one.
		/// </summary>
		private int mediaTime;
		/// <summary>
		/// Position captured when playback last paused; it is reported as the stop time when a new
		/// item starts without a stop event.
		/// </summary>
		private int oldMediaTime;
		/// <summary>
		/// Set by the bookmark app command and starting at construction time, so a video that
		/// starts within eight seconds of construction is also flagged as from a bookmark.
		/// </summary>
		private DateTime dateLastBookmarkLoaded = DateTime.Now;


		/// <summary>
		/// Returns whether the receiver answers isAlive, creating the proxy on first use.
		/// Activator.GetObject only builds a proxy without contacting the server, so isAlive is the
		/// real round trip. If that fails on an existing proxy, a fresh proxy is tried once. If
		/// that also fails, or there was no proxy, the field is cleared so the next call starts
		/// over.
		/// </summary>
		bool testConnection()
		{
			try
			{
				if (remoteOperation == null)
				{
					remoteOperation = (RemoteOperation)Activator.GetObject(typeof(RemoteOperation), "tcp://localhost:1080/RemoteOperation");				
				}
				
				return remoteOperation.isAlive();

			}
			catch (Exception ex)
			{

				if (remoteOperation != null)
				{
					try
					{						
						remoteOperation = (RemoteOperation)Activator.GetObject(typeof(RemoteOperation), "tcp://localhost:1080/RemoteOperation");

						return remoteOperation.isAlive();					
					}
					catch (Exception ex2)
					{					
					}
				}

				remoteOperation = null;
				return false;			
			}
		}

		#region Init

		/// <summary>
		/// Registers a TCP remoting channel and creates the receiver proxy; errors are logged and
		/// reported as false instead of thrown.
		/// </summary>
		bool initChannel()
		{
			try
			{
				// Initialisation du canal .Net remoting
				logger.Log(log4net.Core.Level.Debug, "Remote control hook : Registering .Net remoting channel", null);

				BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
				BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
				serverProvider.TypeFilterLevel =
					System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
				IDictionary props = new Hashtable();
				// Port 0 lets the system choose a free local port for this channel, so instances
				// do not contend for a fixed one.
				props["port"] = 0;
				// A fresh GUID keeps the channel name distinct, since remoting will not register
				// two channels under the same name in one application domain.
				props["name"] = Guid.NewGuid().ToString();
				props["typeFilterLevel"] =
					System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;

				channel = new TcpChannel(props, clientProvider, serverProvider);
			
				// Passing false registers the channel with security off.
				ChannelServices.RegisterChannel(channel, false);	

				// Same endpoint that testConnection uses, written here with the loopback address.
				remoteOperation = (RemoteOperation)Activator.GetObject(typeof(RemoteOperation), "tcp://127.0.0.1:1080/RemoteOperation");
			}
			catch (Exception ex)
			{
				logger.Log(log4net.Core.Level.Error, "Error while initializing remoting control hook .Net Remoting communication channel", ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Taken from the registry value EnableBootstrap, where 1 (also the default) gives true.
		/// </summary>
		private bool enableBootstrap = true;
		

		// Constructeur		
		public RemoteControlDevice(IntPtr hookHandle, IntPtr hookedHandle)
		{
			
			// The hook handle is both the raw-input target for all three registrations below and
			// the handle passed to SetMMShellHook and UnSetMMShellHook.
			hwnd = hookHandle;
		
						
			// Enregistrer les événements RawInput

			RemoteControlDevice.RAWINPUTDEVICE[] rid = new RemoteControlDevice.RAWINPUTDEVICE[3];

			// Enregistrer pour recevoir les évenements clavier
			rid[0].usUsagePage = 0xFFBC;
			// 0xFFBC lies in the HID vendor-defined usage page range 0xFF00 to 0xFFFF.
			rid[0].usUsage = 0x88;
			// Input reaches hookHandle even when the window is not in the foreground.
			rid[0].dwFlags = RIDEV_INPUTSINK;
			rid[0].hwndTarget = hookHandle;


			// Enregistrer pour recevoir les evenements appcommand mouse specific => Telecommande MCE
			rid[1].usUsagePage = 12;
			rid[1].usUsage = 1;
			rid[1].dwFlags = RIDEV_INPUTSINK;
			rid[1].hwndTarget = hookHandle;

			// Enregistrer pour recevoir les evenements appcommand OEM Custom - sera interprété en événement clavier
			rid[2].usUsagePage = 12;
			rid[2].usUsage = 0x80;
			rid[2].dwFlags = RIDEV_INPUTSINK;
			rid[2].hwndTarget = hookHandle;

			// Registry values override the defaults. A missing key leaves AppPath and bootStrapDLL
			// null, LogLevel 0 (logging off) and the default log file name. Any exception while
			// reading is swallowed so the constructor continues.
			try
			{


				using (RegistryKey key =
					Registry.CurrentUser.OpenSubKey("SOFTWARE\\RallaTo\\MediaControl"))
				{
					if (key != null)
					{
						AppPath = (string)key.GetValue("InstallDir", AppPath);

						// The casts expect DWORD values; a value of another type throws here, and
						// the empty catch leaves the later settings unread.
						LogLevel = (int)key.GetValue("LogLevel", 0);

						logFileName = (string)key.GetValue("LogFile", logFileName);

						bootStrapDLL = AppPath + "\\MediaControlBootStrap.dll";

						enableBootstrap = (int)key.GetValue("EnableBootstrap", 1) == 1;
					}
				}

			}
			catch
			{
				
			}
			
			// Initialisation du logger
			if (logger == null)
			{

				// Only the first instance reaches this block. The registry is read before it so
				// that LogFile and LogLevel apply to the shared logger.
				logger = LogManager.GetLogger(typeof(RemoteControlDevice)).Logger as Logger;

				FileAppender fileAppender = new FileAppender();
				fileAppender.Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
				fileAppender.File = logFileName;
				fileAppender.AppendToFile = true;
				// MinimalLock opens the file only for each write, so other processes can append to
				// the same file.
				fileAppender.LockingModel = new FileAppender.MinimalLock();

				// Must run after the properties above are set, because it opens the appender with
				// them.
				fileAppender.ActivateOptions();
				logger.AddAppender(fileAppender);

				switch (LogLevel)
				{
					case 0:
						logger.Level = log4net.Core.Level.Off;
						break;
					case 1:
						logger.Level = log4net.Core.Level.Error;
						break;
					case 2:
						logger.Level = log4net.Core.Level.Warn;
						break;
					case 3:
						logger.Level = log4net.Core.Level.Debug;
						break;
				}

				// Marks the repository as configured, since it is set up in code rather than
				// through a configuration file.
				logger.Repository.Configured = true;
			}

			try
			{
				// A failed SetMMShellHook is only logged; the constructor goes on with the channel
				// and raw-input registration.
				logger.Log(log4net.Core.Level.Debug, "Loading the Remote control Hook DLL...", null);
				// Installer la DLL hook
				if (SetMMShellHook(hookHandle, hookedHandle) == true) { logger.Log(log4net.Core.Level.Debug, "Remote control Hook DLL loaded", null); }
				else { logger.Log(log4net.Core.Level.Debug, "Remote control Hook DLL NOT LOADED !!! (is Media Center active ?)", null); }
			
				
				
				try
				{
					// Initialisation du canal .Net remoting
					logger.Log(log4net.Core.Level.Debug, "Registering .Net remoting channel on port 1080", null);

					initChannel();
				}
				catch (Exception ex)
				{
					logger.Log(log4net.Core.Level.Error, "Error during the initialization of the .Net remoting", ex);

					MessageBox.Show("无法连接到遥控服务器");
				}
				logger.Log(log4net.Core.Level.Debug, ".Net remoting channel registered successfully on port 1080", null);

				// Enregistrer pour recevoir les événements RawInput
				if (RegisterRawInputDevices(rid, (uint)rid.Length, (uint)Marshal.SizeOf(rid[0])) == false)
				{
					// Throwing here skips the MediaState setup below; the outer catch logs the
					// error and the constructor still returns normally.
					throw new ApplicationException("注册 HID 输入设备失败了.");
				}


				logger.Log(log4net.Core.Level.Debug, "Application registered to receive HID devices commands", null);

				logger.Log(log4net.Core.Level.Debug, "Initializing the media state sink...", null);

				// The handler is attached after Connect, so it does not see events raised during
				// Connect itself.
				mediaState = new MediaState();
				mediaState.Connect();
				mediaState.OnMSASEvent += new MediaState.MSASEventHandler(mediaState_OnMSASEvent);						
												


				logger.Log(log4net.Core.Level.Debug, "Media state sink initialized successfully", null);	

			}
			catch (Exception ex)
			{		
				logger.Log(log4net.Core.Level.Error, "Error during the loading of the remote control application", ex);
			}
		}		

		#endregion

		#region MediaState Object definition

		/// <summary>
		/// Last MSPT_STATUS tag received, from any session.
		/// </summary>
		private MediaStatusPropertyTag mediaStatus = MediaStatusPropertyTag.MSV_STOPPED;
		private string mediaName = "";
		/// <summary>
		/// Names whose stop Video_Stopping has already reported, so that a following NOWPLAYING
		/// does not report the same stop again.
		/// </summary>
		private Dictionary<string, bool> mediaStopRaised = new Dictionary<string, bool>();





		/// <summary>
		/// Updates the fields above from each MediaState event and forwards it to the receiver. The
		/// value is first read according to its type; only the matching local is set and the others
		/// keep their empty defaults. For example, a NOWPLAYING event with a non-string value
		/// yields an empty name. The event's tag and session then select a branch below, and
		/// several branches return once handled.
		/// </summary>
		private void mediaState_OnMSASEvent(object sender, MediaStatusEventArgs e)
		{
			MediaState mediaState = (MediaState)sender;

			string value = string.Empty;

			int intValue = 0;
			bool boolvalue = false;

			MediaStatusPropertyTag mediaTagValue = (MediaStatusPropertyTag)(0);

			ValueVariant val = e.Value;

			switch (val.Type)
			{
				case ValueDataType.Boolean:
					boolvalue = val.Bool;
					break;

				case ValueDataType.Int32:
					intValue = val.Int;
					break;

				case ValueDataType.String:
					value = val.Str;
					break;

				case ValueDataType.Tag:
					mediaTagValue = val.Tag;
					break;
			}


			// Position events are left out of the debug trace, and only an exact Debug level
			// enables the trace.
			if (
				(logger.Level == log4net.Core.Level.Debug) &&
				((e.Tag != MediaStatusPropertyTag.MSPT_POSITION))
				)
			{

				string evt = "     " + e.Session.ToString() + " " + e.SessionID.ToString() + " " + e.Tag.ToString();

				evt = evt + " " + e.Value.ToString();


				logger.Log(log4net.Core.Level.Debug, evt, null);
			}



			#region Événement passage du menu d'information

			// VISUALSTATE for the whole session carries a boolean, passed on as the info menu
			// being opened or closed.
			if ((e.Tag == MediaStatusPropertyTag.MSPT_VISUALSTATE) && (e.Session == SessionType.MSST_SESSION))
			{
				InfoRaised(boolvalue);
			}

			#endregion

			#region Événement changement du status d'égalisation

			if (e.Tag == MediaStatusPropertyTag.MSPT_STATUS)
			{
				mediaStatus = mediaTagValue;

				// A stop from the media processor is reported with the latest position, and
				// Video_Stopping marks the name as stopped.
				if ((e.Session == SessionType.MSST_MEDIAPROCESSOR) && (mediaTagValue == MediaStatusPropertyTag.MSV_STOPPED))
				{
					Video_Stopping(mediaName, mediaTime);
					return;
				}

				// On pause the current position is remembered; if the next item starts without a
				// stop event, this is the time reported for the previous one.
				if (mediaTagValue == MediaStatusPropertyTag.MSV_PAUSED)
				{
					oldMediaTime = mediaTime;
					return;
				}

			}

			#endregion

			#region Événement sur le temps lors de la lecture d'un média

			if (e.Tag == MediaStatusPropertyTag.MSPT_POSITION)
			{
				// Only updates the position; nothing is sent to the receiver.
				mediaTime = intValue;	


				return;
			}

			#endregion
			
			#region Événement sur le path lors de la lecture d'un media

			// Start of a new item in the media processor. Example: A was stopped earlier, so A is
			// in mediaStopRaised; when B arrives, the entry is removed and no second stop is sent.
			// If A had no stop event, Video_Stopping(A, oldMediaTime) reports it now. Then B
			// becomes the current name and Video_Started is sent with the current position.
			if ((e.Session == SessionType.MSST_MEDIAPROCESSOR) && (e.Tag == MediaStatusPropertyTag.MSPT_NOWPLAYING))
			{
				
				if (mediaName.Equals("") == false)
				{
					if (mediaStopRaised.ContainsKey(mediaName))				
					{
						 mediaStopRaised.Remove(mediaName);
					}
					else
					{
						Video_Stopping(mediaName, oldMediaTime);
					}

					
				}

				mediaName = value;

				Video_Started(mediaName, mediaTime);				
				return;
			}

			// A now-playing event from any other session only records the name, which the DVD and
			// TV notifications below then use.
			if ( 
				(e.Tag == MediaStatusPropertyTag.MSPT_NOWPLAYING) 				
				)
			{
				mediaName = value;
			}

			if (
				(e.Session == SessionType.MSST_DVD) && (e.Tag == MediaStatusPropertyTag.MSPT_NOWPLAYING)
				)
			{
				DVD_Started(mediaName, mediaTime);
			}


			// Both the TV session and DVR-MS playback lead to the same TV_Started notification.
			if (
				((e.Session == SessionType.MSST_TV) || (e.Session == SessionType.MSST_DVR_MS_PLAYBACK)) &&
				(e.Tag == MediaStatusPropertyTag.MSPT_NOWPLAYING)
				)
			{
				TV_Started(mediaName, mediaTime);
			}


			#endregion
		}


		#endregion

		#region Events raised

		/// <summary>
		/// Each notifier below first checks the receiver with testConnection and returns quietly
		/// when it is unreachable. Exceptions from the remote call are logged, not thrown back into
		/// the MediaState event.
		/// </summary>
		private void InfoRaised(bool opened)
		{
			try
			{
				if (!testConnection())
					return;

				if (logger.Level == log4net.Core.Level.Debug)
				{
					logger.Log(log4net.Core.Level.Debug, "Info menu : " + (opened ? "opened" : "closed"), null);
				}

				remoteOperation.InfoMenu(opened);
			}
			catch (Exception ex)
			{
				logger.Log(log4net.Core.Level.Error, "Error during event management", ex);
			}
		}

		private void Video_Stopping(string mediaName, int mediaTime)
		{
			try
			{				
				if (!testConnection())
					return;	

				if (logger.Level == log4net.Core.Level.Debug)
				{
					logger.Log(log4net.Core.Level.Debug, "Video stopped : " + mediaName + " / " + mediaTime, null);
				}

				remoteOperation.VideoStopping(mediaName, mediaTime);
				// Set only after the remote call returns, so a failed call leaves the name
				// unmarked and a later NOWPLAYING reports the stop again.
				mediaStopRaised[mediaName] = true;
			}
			catch (Exception ex)
			{
				logger.Log(log4net.Core.Level.Error, "Error during event management", ex);
			}
		}


		private void TV_Started(string mediaName, int mediaTime)
		{
			try
			{
				if (!testConnection())
					return;	

				remoteOperation.TVStarted(mediaName, mediaTime);
			}
			catch (Exception ex)
			{
				logger.Log(log4net.Core.Level.Error, "Error during event management", ex);
			}
		}

		private void DVD_Started(string mediaName, int mediaTime)
		{
			try
			{
				if (!testConnection())
					return;

				remoteOperation.DVDStarted(mediaName, mediaTime);
			}
			catch (Exception ex)
			{
				logger.Log(log4net.Core.Level.Error, "Error during event management", ex);
			}
		}



		private void Video_Started(string mediaName, int mediaTime)
		{
			try
			{
				if (!testConnection()) {
					logger.Log(log4net.Core.Level.Error, "No connection", null);
				    return;
						
						}

                
			    
				// A start less than eight seconds after the last bookmark app command counts as
				// from a bookmark. For example, a command at 0 s and a start at 5 s gives 5 < 8,
				// so true.
				TimeSpan escape = DateTime.Now - dateLastBookmarkLoaded;
				bool fromBookmark = false;

				if (escape.TotalSeconds < 8)
				{						
					fromBookmark = true;
				}





				logger.Log(log4net.Core.Level.Debug, "Video started : " + mediaName + " / " + mediaTime + " from bookmark : " + fromBookmark, null);				

				remoteOperation.VideoStarted(mediaName, mediaTime, fromBookmark);
			}
			catch (Exception ex)
			{
				logger.Log(log4net.Core.Level.Error, "Error during event management", ex);
			}
		}


		#endregion
		

		/// <summary>
		/// Runs on the finalizer thread when the object is collected, releasing the shell hook and
		/// the remoting channel; a failed unregister is ignored.
		/// </summary>
		~RemoteControlDevice()
		{			
			UnSetMMShellHook(hwnd);

			try
			{				
				if (channel != null)
				{
					ChannelServices.UnregisterChannel(channel);
				}
			}
			catch (Exception)
			{				
			}

		}


		#region RemoteControl Events

		/// <summary>
		/// The host's window procedure must call this for its messages. Messages other than the
		/// three handled fall through, and Message.Result is never changed.
		/// </summary>
		public void ProcessMessage(Message message)
		{
			switch (message.Msg)
			{
				case WM_KEYDOWN:
					ProcessKeyDown(message.WParam.ToInt32());
					break;
				case WM_APPCOMMAND:
					int parameters = message.LParam.ToInt32();

					// An OEM-sourced app command addressed to the hook window itself is dropped.
					// The same command sent to another window, or one from another source, goes on
					// to ProcessAppCommand.
					if (message.HWnd.ToInt32() == hwnd.ToInt32())
					{
						if (((ushort)(parameters >> 16) & FAPPCOMMAND_MASK) == FAPPCOMMAND_OEM)
						{
							break;
						}
					}

					ProcessAppCommand(parameters);


					break;
				case WM_INPUT:
					ProcessInputCommand(ref message);					
					break;
			}
		}

		/// <summary>
		/// Maps virtual-key codes (Escape, the arrows, Enter and the top-row digits 48 to 57) to
		/// buttons; any other key stays Unknown and is logged but not sent.
		/// </summary>
		private void ProcessKeyDown(int param)
		{

			RemoteControlButton button = RemoteControlButton.Unknown;

			switch (param)
			{
				case 27:
					button = RemoteControlButton.Clear;
					break;
				case 40:
					button = RemoteControlButton.Down;
					break;
				case 37:
					button = RemoteControlButton.Left;
					break;
				case 48:
					button = RemoteControlButton.Digit0;
					break;
				case 49:
					button = RemoteControlButton.Digit1;
					break;
				case 50:
					button = RemoteControlButton.Digit2;
					break;
				case 51:
					button = RemoteControlButton.Digit3;
					break;
				case 52:
					button = RemoteControlButton.Digit4;
					break;
				case 53:
					button = RemoteControlButton.Digit5;
					break;
				case 54:
					button = RemoteControlButton.Digit6;
					break;
				case 55:
					button = RemoteControlButton.Digit7;
					break;
				case 56:
					button = RemoteControlButton.Digit8;
					break;
				case 57:
					button = RemoteControlButton.Digit9;
					break;
				case 13:
					button = RemoteControlButton.Enter;
					break;
				case 39:
					button = RemoteControlButton.Right;
					break;
				case 38:
					button = RemoteControlButton.Up;
					break;
			}

			try
			{
				logger.Log(log4net.Core.Level.Debug, "Remote control button pressed " + (button).ToString(), null);

				// Only a non-null proxy is required here, and testConnection is not called, so a
				// receiver that is down shows up as an exception logged below.
				if ((button != RemoteControlButton.Unknown)
					&& (remoteOperation != null))
				{


					remoteOperation.RemoteButtonPressed((int)button);
				}
			}
			catch (Exception ex)
			{
				logger.Log(log4net.Core.Level.Error, "Error during the transmission of the remote control command to the receiver (" + button + ")", ex);
			}
		}

		private void ProcessAppCommand(int param)
		{
			RemoteControlButton button = RemoteControlButton.Unknown;

			// Compared with the whole lParam, so only exactly 1000 matches; it records the time
			// for Video_Started and sends nothing.
			if (param == APPCOMMAND_BOOKMARK_LOADED)
			{
				dateLastBookmarkLoaded = DateTime.Now;
				return;
			}

			// Trace: lParam 0x000E0000 shifts to 0x000E, the mask removes no device bits, cmd is
			// 14 and the button is Pause; APPCOMMAND_MEDIA_PAUSE maps to Pause as well.
			int cmd = (ushort)((param >> 16) & ~FAPPCOMMAND_MASK);

			switch (cmd)
			{
				case APPCOMMAND_BROWSER_BACKWARD:
					button = RemoteControlButton.Back;
					break;
				case APPCOMMAND_MEDIA_CHANNEL_DOWN:
					button = RemoteControlButton.ChannelDown;
					break;
				case APPCOMMAND_MEDIA_CHANNEL_UP:
					button = RemoteControlButton.ChannelUp;
					break;
				case APPCOMMAND_MEDIA_FAST_FORWARD:
					button = RemoteControlButton.FastForward;
					break;
				case APPCOMMAND_VOLUME_MUTE:
					button = RemoteControlButton.VolumeMute;
					break;
				case APPCOMMAND_MEDIA_PAUSE:
				case APPCOMMAND_MEDIA_PLAY_PAUSE:
					button = RemoteControlButton.Pause;
					break;

				case APPCOMMAND_MEDIA_PLAY:
					button = RemoteControlButton.Play;
					break;
				case APPCOMMAND_MEDIA_RECORD:
					button = RemoteControlButton.Record;
					break;
				case APPCOMMAND_MEDIA_PREVIOUSTRACK:
					button = RemoteControlButton.PreviousTrack;
					break;
				case APPCOMMAND_MEDIA_REWIND:
					button = RemoteControlButton.Rewind;
					break;
				case APPCOMMAND_MEDIA_NEXTTRACK:
					button = RemoteControlButton.NextTrack;
					break;
				case APPCOMMAND_MEDIA_STOP:
					button = RemoteControlButton.Stop;
					break;
				case APPCOMMAND_VOLUME_DOWN:
					button = RemoteControlButton.VolumeDown;
					break;
				case APPCOMMAND_VOLUME_UP:
					button = RemoteControlButton.VolumeUp;
					break;
				case 55:
					button = RemoteControlButton.BlockHook;
					break;
				case 56:
					button = RemoteControlButton.UnblockHook;
					break;
			}

			try
			{
				logger.Log(log4net.Core.Level.Debug, "Remote control button pressed " + (button).ToString(), null);

				if ((button != RemoteControlButton.Unknown)
					&& (remoteOperation != null))
				{					
				

					remoteOperation.RemoteButtonPressed((int)button);
				}
			}
			catch (Exception ex)
			{
				logger.Log(log4net.Core.Level.Error, "Error during the transmission of the remote control command to the receiver (" + button + ")", ex);
			}
		}

		/// <summary>
		/// Reads the WM_INPUT packet with two GetRawInputData calls, builds a 16-bit code from the
		/// first two HID report bytes and maps it to a button. Any failure or non-HID packet leaves
		/// the code 0, which matches no case, so only the Unknown log line results.
		/// </summary>
		private void ProcessInputCommand(ref Message message)
		{
			RemoteControlButton button = RemoteControlButton.Unknown;

			Int64 result = 0;

			IntPtr buffer;


			uint dwSize = 0;

			try
			{
				GetRawInputData(message.LParam, RID_INPUT, IntPtr.Zero, ref dwSize, (uint)Marshal.SizeOf(typeof(RAWINPUTHEADER)));
				// Freed in the finally below, including on the early returns.
				buffer = Marshal.AllocHGlobal((int)dwSize);

			}
			catch (Exception ex)
			{
				logger.Log(log4net.Core.Level.Error, "Error during the initialization of the data structure", ex);
				return;
			}



			try
			{
				if (buffer == IntPtr.Zero)
				{



					return;
				}

				// A count other than the size from the first call means the packet was not read;
				// the method returns and the finally frees the buffer.
				if (GetRawInputData(message.LParam, RID_INPUT, buffer, ref dwSize, (uint)Marshal.SizeOf(typeof(RAWINPUTHEADER))) != dwSize)
				{



					return;
				}

				RAWINPUT raw = (RAWINPUT)Marshal.PtrToStructure(buffer, typeof(RAWINPUT));

				if (raw.header.dwType == RIM_TYPEHID)
				{


					// Copier les données vers un tableau natif
					byte[] rawdata = new byte[raw.hid.dwSizHid];

					// Reading starts one byte past the end of the RAWINPUT structure and copies
					// dwSizHid minus one bytes, so the last byte of rawdata stays zero.
					int pointerPos = buffer.ToInt32() + Marshal.SizeOf(typeof(RAWINPUT)) + 1;



					Marshal.Copy(new IntPtr(pointerPos), rawdata, 0, raw.hid.dwSizHid - 1);



					// Combined little-endian: bytes 0x09 then 0x02 give 0x0209, which the switch
					// below matches as RAWINPUT_DETAILS.
					result = rawdata[0] | rawdata[1] << 0x8;




				}
			}
			catch (Exception ex)
			{
				logger.Log(log4net.Core.Level.Error, "Error while reading the remote control raw input", ex);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}


			try
			{



				switch (result)
				{
					//traditional ones
					case (RAWINPUT_OEM1): button = RemoteControlButton.OEM1; break;
					case (RAWINPUT_OEM2): button = RemoteControlButton.OEM2; break;
					case (RAWINPUT_DVDAUDIO): button = RemoteControlButton.DVDAudio; break;

					//traditional DVD
					case (RAWINPUT_DVDMENU): button = RemoteControlButton.DVDMenu; break;
					case (RAWINPUT_DVDSUBTITLE): button = RemoteControlButton.DVDSubtitle; break;

					//special MCE keys from here on
					case (RAWINPUT_MYTV): button = RemoteControlButton.MyTV; break;
					case (RAWINPUT_MYVIDEOS): button = RemoteControlButton.MyVideos; break;
					case (RAWINPUT_MYPICTURES): button = RemoteControlButton.MyPictures; break;
					case (RAWINPUT_MYMUSIC): button = RemoteControlButton.MyMusic; break;
					case (RAWINPUT_RECORDEDTV): button = RemoteControlButton.RecordedTV; break;
					case (RAWINPUT_DVDANGLE): button = RemoteControlButton.DVDAngle; break;
					case (RAWINPUT_BROWSER_BACKWARD): button = RemoteControlButton.Back; break;
					case (RAWINPUT_VOLUME_MUTE): button = RemoteControlButton.VolumeMute; break;
					case (RAWINPUT_VOLUME_DOWN): button = RemoteControlButton.VolumeDown; break;
					case (RAWINPUT_VOLUME_UP): button = RemoteControlButton.VolumeUp; break;
					case (RAWINPUT_MEDIA_NEXTTRACK): button = RemoteControlButton.NextTrack; break;
					case (RAWINPUT_MEDIA_PREVIOUSTRACK): button = RemoteControlButton.PreviousTrack; break;
					case (RAWINPUT_MEDIA_STOP): button = RemoteControlButton.Stop; break;
					case (RAWINPUT_MEDIA_PLAY): button = RemoteControlButton.Play; break;
					case (RAWINPUT_MEDIA_PAUSE): button = RemoteControlButton.Pause; break;
					case (RAWINPUT_MEDIA_RECORD): button = RemoteControlButton.Record; break;
					case (RAWINPUT_MEDIA_FAST_FORWARD): button = RemoteControlButton.FastForward; break;
					case (RAWINPUT_MEDIA_REWIND): button = RemoteControlButton.Rewind; break;
					case (RAWINPUT_MEDIA_CHANNEL_UP): button = RemoteControlButton.ChannelUp; break;
					case (RAWINPUT_MEDIA_CHANNEL_DOWN): button = RemoteControlButton.ChannelDown; break;
					case (RAWINPUT_RED): button = RemoteControlButton.Red; break;
					case (RAWINPUT_GREEN): button = RemoteControlButton.Green; break;
					case (RAWINPUT_YELLOW): button = RemoteControlButton.Yellow; break;
					case (RAWINPUT_BLUE): button = RemoteControlButton.Blue; break;
					case (RAWINPUT_DETAILS): button = RemoteControlButton.Details; break;
					case (RAWINPUT_GUIDE): button = RemoteControlButton.Guide; break;
					case (RAWINPUT_TVJUMP): button = RemoteControlButton.TVJump; break;
					case (RAWINPUT_STANDBY): button = RemoteControlButton.StandBy; break;
				}

				try
				{
					logger.Log(log4net.Core.Level.Debug, "Remote control button pressed " + (button).ToString(), null);

				// As for app commands, the button is sent whenever a proxy exists; a dead receiver
				// surfaces as the exception logged just after.
				if ((button != RemoteControlButton.Unknown)
						&& (remoteOperation != null))
					{
							remoteOperation.RemoteButtonPressed((int)button);

					}
				}
				catch (Exception ex)
				{
					logger.Log(log4net.Core.Level.Error, "Error during the transmission of the remote control command to the receiver (" + button + ")", ex);
				}






			}
			catch (Exception ex)
			{
				logger.Log(log4net.Core.Level.Error, "Error while analyzing raw input data", ex);
			}

		}

		/// <summary>
		/// Classifies an app command lParam by its device bits: 0x1000 is OEM, 0x8000 is mouse, and
		/// any other value, including 0, counts as a key.
		/// </summary>
		private InputDevice GetDevice(int param)
		{
			InputDevice device;

			switch ((ushort)(param >> 16) & FAPPCOMMAND_MASK)
			{
				case FAPPCOMMAND_OEM:
					device = InputDevice.OEM;
					break;
				case FAPPCOMMAND_MOUSE:
					device = InputDevice.Mouse;
					break;
				default:
					device = InputDevice.Key;
					break;
			}

			return device;
		}

		#endregion


		public delegate void RemoteControlDeviceEventHandler(object sender, RemoteControlEventArgs e);
	}
}
