using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;
using DataId = MediaAPI.FFDShowAPI.FFDShowConstants.FFDShowDataId;

namespace MediaAPI.FFDShowAPI
{
	/// <summary>
	/// Remote control of one ffdshow instance through its window messages. Numeric answers are the
	/// messages' return values; string answers come back as WM_COPYDATA to a receiving window.
	/// </summary>
	public class FFDShowAPI
	{
		#region Constants
		private const string remoteClass = "ffdshow_remote_class";
		private const string receiverClass = "MediaAPI_ffdshow_receiver";
		private const string audioKey = @"Software\GNU\ffdshow_audio";
		private const string videoKey = @"Software\GNU\ffdshow";
		private const string activePresetValue = "activePreset";
		private const uint timeout = 2000;

		// wParam commands sent with the registered message
		private const int SETPARAM_ID = 0, PUTPARAM = 1, GETPARAM2 = 3, STOP = 4, RUN = 5, GETSTATE = 6,
			GETDURATION = 7, GETCURTIME = 8, SETCURTIME = 13, SETADDTOROT = 14, CAPTUREIMAGE = 18,
			SET_AUDIO_STREAM = 25, SET_SUBTITLE_STREAM = 26;
		// Messages answered with WM_COPYDATA
		private const uint GET_CURRENT_SUBTITLES = 20, GET_PRESETLIST = 21, GET_SOURCEFILE = 22,
			GET_SUBTITLEFILESLIST = 23, GET_AUDIOSTREAMSLIST = 300, GET_SUBTITLESTREAMSLIST = 301;
		// WM_COPYDATA codes sent to ffdshow
		private const int PUTPARAMSTR = 9, SETACTIVEPRESET = 10;
		#endregion

		#region Variables
		private static readonly uint remoteMessage = Win32.RegisterWindowMessage("ffdshow_remote_message");
		/// <summary>
		/// Serializes the requests: one receive buffer is shared
		/// </summary>
		private static readonly object requestLock = new object();
		/// <summary>
		/// Kept here so the window procedure is not collected
		/// </summary>
		private static readonly Win32.WndProc receiveProc = receive;
		private static string received;
		/// <summary>
		/// Receiving window of the calling thread (ffdshow's reply is delivered on that thread)
		/// </summary>
		[ThreadStatic]
		private static IntPtr receiver;
		private int handle;
		#endregion

		/// <summary>
		/// Controls the ffdshow instance owning the remote window handle (0: none)
		/// </summary>
		public FFDShowAPI(int handle)
		{
			this.handle = handle;
		}

		#region Messages
		private int send(int command, int argument)
		{
			IntPtr result;
			Win32.SendMessageTimeout(new IntPtr(handle), remoteMessage, new IntPtr(command), new IntPtr(argument),
				Win32.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, timeout, out result);
			return (int)result.ToInt64();
		}

		private static IntPtr receive(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
		{
			if (msg != Win32.WM_COPYDATA)
				return Win32.DefWindowProc(hWnd, msg, wParam, lParam);
			Win32.COPYDATASTRUCT cds = (Win32.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32.COPYDATASTRUCT));
			received = Marshal.PtrToStringAuto(cds.lpData);
			return new IntPtr(1);
		}

		/// <summary>
		/// Sends a request answered with WM_COPYDATA; null when no answer came
		/// </summary>
		private string request(uint msg, int argument)
		{
			lock (requestLock)
			{
				if (receiver == IntPtr.Zero)
				{
					Win32.WNDCLASS wc = new Win32.WNDCLASS();
					wc.lpfnWndProc = receiveProc;
					wc.hInstance = Win32.GetModuleHandle(null);
					wc.lpszClassName = receiverClass;
					Win32.RegisterClass(ref wc);
					receiver = Win32.CreateWindowEx(0, receiverClass, receiverClass, 0, 0, 0, 0, 0, IntPtr.Zero, IntPtr.Zero, wc.hInstance, IntPtr.Zero);
				}
				received = null;
				IntPtr result;
				Win32.SendMessageTimeout(new IntPtr(handle), msg, receiver, new IntPtr(argument),
					Win32.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, timeout, out result);
				return received;
			}
		}

		private void copyData(int code, string text)
		{
			Win32.COPYDATASTRUCT cds = new Win32.COPYDATASTRUCT();
			cds.dwData = new IntPtr(code);
			cds.lpData = Marshal.StringToHGlobalAuto(text);
			cds.cbData = (text.Length + 1) * Marshal.SystemDefaultCharSize;
			try
			{
				Win32.SendMessage(new IntPtr(handle), Win32.WM_COPYDATA, IntPtr.Zero, ref cds);
			}
			finally
			{
				Marshal.FreeHGlobal(cds.lpData);
			}
		}

		private static string[] split(string list)
		{
			return list == null ? null : list.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		}
		#endregion

		#region Instances
		/// <summary>
		/// The running ffdshow instances (one remote window each) with the file each one plays
		/// </summary>
		public static List<FFDShowInstance> getFFDShowInstances()
		{
			List<FFDShowInstance> instances = new List<FFDShowInstance>();
			IntPtr window = IntPtr.Zero;
			while ((window = Win32.FindWindowEx(IntPtr.Zero, window, remoteClass, null)) != IntPtr.Zero)
			{
				FFDShowInstance instance = new FFDShowInstance();
				instance.handle = window.ToInt32();
				instance.fileName = new FFDShowAPI(instance.handle).getFileName();
				instances.Add(instance);
			}
			return instances;
		}

		/// <summary>
		/// Remote window handle of the controlled instance (0: none)
		/// </summary>
		public int FFDShowInstanceHandle
		{
			get { return handle; }
		}

		/// <summary>
		/// True while the controlled instance's remote window exists
		/// </summary>
		public bool checkFFDShowStillActive()
		{
			return handle != 0 && Win32.IsWindow(handle) != 0;
		}
		#endregion

		#region Parameters
		public int getIntParam(DataId id)
		{
			return send(GETPARAM2, (int)id);
		}

		public void setIntParam(DataId id, int value)
		{
			lock (requestLock)
			{
				send(SETPARAM_ID, (int)id);
				send(PUTPARAM, value);
			}
		}

		private bool getBool(DataId id)
		{
			return getIntParam(id) != 0;
		}

		private void setBool(DataId id, bool value)
		{
			setIntParam(id, value ? 1 : 0);
		}

		private void setStringParam(DataId id, string value)
		{
			lock (requestLock)
			{
				send(SETPARAM_ID, (int)id);
				copyData(PUTPARAMSTR, value);
			}
		}

		public bool DoPostProcessing { get { return getBool(DataId.IDFF_isPostproc); } set { setBool(DataId.IDFF_isPostproc, value); } }
		public bool DoPictureProperties { get { return getBool(DataId.IDFF_isPictProp); } set { setBool(DataId.IDFF_isPictProp, value); } }
		public int PictureContrast { get { return getIntParam(DataId.IDFF_lumGain); } set { setIntParam(DataId.IDFF_lumGain, value); } }
		public int PictureBrightness { get { return getIntParam(DataId.IDFF_lumOffset); } set { setIntParam(DataId.IDFF_lumOffset, value); } }
		public int PictureHue { get { return getIntParam(DataId.IDFF_hue); } set { setIntParam(DataId.IDFF_hue, value); } }
		public int PictureSaturation { get { return getIntParam(DataId.IDFF_saturation); } set { setIntParam(DataId.IDFF_saturation, value); } }
		public bool DoSharpen { get { return getBool(DataId.IDFF_isSharpen); } set { setBool(DataId.IDFF_isSharpen, value); } }
		public bool DoNoiseReduction { get { return getBool(DataId.IDFF_isNoise); } set { setBool(DataId.IDFF_isNoise, value); } }
		public bool DoDeinterlace { get { return getBool(DataId.IDFF_isDeinterlace); } set { setBool(DataId.IDFF_isDeinterlace, value); } }
		public bool DoCropZoom { get { return getBool(DataId.IDFF_isCropNzoom); } set { setBool(DataId.IDFF_isCropNzoom, value); } }
		/// <summary>
		/// Left and right crop (read from the left one)
		/// </summary>
		public int CropHorizontal
		{
			get { return getIntParam(DataId.IDFF_cropLeft); }
			set { setIntParam(DataId.IDFF_cropLeft, value); setIntParam(DataId.IDFF_cropRight, value); }
		}
		/// <summary>
		/// Top and bottom crop (read from the top one)
		/// </summary>
		public int CropVertical
		{
			get { return getIntParam(DataId.IDFF_cropTop); }
			set { setIntParam(DataId.IDFF_cropTop, value); setIntParam(DataId.IDFF_cropBottom, value); }
		}
		public bool DoResize { get { return getBool(DataId.IDFF_isResize); } set { setBool(DataId.IDFF_isResize, value); } }
		public bool ResizeModeFitToScreen { get { return getBool(DataId.IDFF_resizeMode); } set { setBool(DataId.IDFF_resizeMode, value); } }
		public bool ResizeKeepAspectRatio { get { return getBool(DataId.IDFF_isAspect); } set { setBool(DataId.IDFF_isAspect, value); } }
		public int ResizeHorizontal { get { return getIntParam(DataId.IDFF_resizeDx); } set { setIntParam(DataId.IDFF_resizeDx, value); } }
		public int ResizeVertical { get { return getIntParam(DataId.IDFF_resizeDy); } set { setIntParam(DataId.IDFF_resizeDy, value); } }
		public bool DoShowSubtitles { get { return getBool(DataId.IDFF_isSubtitles); } set { setBool(DataId.IDFF_isSubtitles, value); } }
		public int SubtitlesDelay { get { return getIntParam(DataId.IDFF_subDelay); } set { setIntParam(DataId.IDFF_subDelay, value); } }
		public int SubtitleHorizontalPosition { get { return getIntParam(DataId.IDFF_subPosX); } set { setIntParam(DataId.IDFF_subPosX, value); } }
		public int SubtitleVerticalPosition { get { return getIntParam(DataId.IDFF_subPosY); } set { setIntParam(DataId.IDFF_subPosY, value); } }
		public int SubtitleFontSize { get { return getIntParam(DataId.IDFF_fontSizeP); } set { setIntParam(DataId.IDFF_fontSizeP, value); } }
		/// <summary>
		/// Audio delay in ms (ffdshow's video delay)
		/// </summary>
		public int AudioDelay { get { return getIntParam(DataId.IDFF_videoDelay); } set { setIntParam(DataId.IDFF_videoDelay, value); } }
		#endregion

		#region Playback
		public PlayState getState()
		{
			return (PlayState)send(GETSTATE, 0);
		}

		public void pauseVideo()
		{
			send(STOP, 0);
		}

		public void startVideo()
		{
			send(RUN, 0);
		}

		/// <summary>
		/// The file being played, null when the instance does not answer
		/// </summary>
		public string getFileName()
		{
			string file = request(GET_SOURCEFILE, 0);
			return string.IsNullOrEmpty(file) ? null : file;
		}

		/// <summary>
		/// Duration in seconds
		/// </summary>
		public int getDuration()
		{
			return send(GETDURATION, 0);
		}

		/// <summary>
		/// Position in seconds
		/// </summary>
		public int getCurrentTime()
		{
			return send(GETCURTIME, 0);
		}

		public void setCurrentTime(int seconds)
		{
			send(SETCURTIME, seconds);
		}

		/// <summary>
		/// Registers (or unregisters) the instance's graph in the Running Object Table
		/// </summary>
		public void setAddToROT(bool register)
		{
			send(SETADDTOROT, register ? 1 : 0);
		}

		/// <summary>
		/// Grabs the current frame into path/prefixNNNNN.bmp
		/// </summary>
		public void captureImage(string path, string prefix)
		{
			setStringParam(DataId.IDFF_grabPath, path);
			setStringParam(DataId.IDFF_grabPrefix, prefix);
			send(CAPTUREIMAGE, 0);
		}
		#endregion

		#region Presets
		/// <summary>
		/// The video presets' names
		/// </summary>
		public List<string> getPresetList()
		{
			string[] presets = split(request(GET_PRESETLIST, 0));
			return presets == null ? new List<string>() : new List<string>(presets);
		}

		/// <summary>
		/// Active video preset, as ffdshow keeps it in its video settings
		/// </summary>
		public string ActivePreset
		{
			get
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(videoKey))
					return (string)key.GetValue(activePresetValue);
			}
			set
			{
				copyData(SETACTIVEPRESET, value);
			}
		}

		/// <summary>
		/// The audio presets: the subkeys of ffdshow's audio settings
		/// </summary>
		public static List<string> AudioPresets
		{
			get
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(audioKey))
					return new List<string>(key.GetSubKeyNames());
			}
		}

		/// <summary>
		/// Active audio preset, kept in ffdshow's audio settings
		/// </summary>
		public string ActiveAudioPreset
		{
			get
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(audioKey))
					return (string)key.GetValue(activePresetValue);
			}
			set
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(audioKey))
					key.SetValue(activePresetValue, value);
			}
		}
		#endregion

		#region Streams and subtitles
		private SortedDictionary<int, Stream> getStreams(uint msg)
		{
			SortedDictionary<int, Stream> streams = new SortedDictionary<int, Stream>();
			string list = request(msg, 0);
			if (string.IsNullOrEmpty(list))
				return streams;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<streams>" + list + "</streams>");
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				Stream stream = new Stream();
				stream.id = int.Parse(node["id"].InnerText);
				stream.name = node["name"].InnerText;
				stream.languageName = node["language_name"].InnerText;
				stream.enabled = node["enabled"].InnerText == "true";
				streams[stream.id] = stream;
			}
			return streams;
		}

		/// <summary>
		/// Audio streams by id
		/// </summary>
		public SortedDictionary<int, Stream> AudioStreams
		{
			get { return getStreams(GET_AUDIOSTREAMSLIST); }
		}

		/// <summary>
		/// Subtitle streams by id
		/// </summary>
		public SortedDictionary<int, Stream> SubtitleStreams
		{
			get { return getStreams(GET_SUBTITLESTREAMSLIST); }
		}

		/// <summary>
		/// Selects the audio stream with this id
		/// </summary>
		public int AudioStream
		{
			set { send(SET_AUDIO_STREAM, value); }
		}

		/// <summary>
		/// Selects the subtitle stream with this id
		/// </summary>
		public int SubtitleStream
		{
			set { send(SET_SUBTITLE_STREAM, value); }
		}

		/// <summary>
		/// Subtitle files found for the movie (null when the instance does not answer)
		/// </summary>
		public string[] SubtitleFiles
		{
			get { return split(request(GET_SUBTITLEFILESLIST, 0)); }
		}

		/// <summary>
		/// The subtitle file in use. A bare file name is taken as one of SubtitleFiles.
		/// </summary>
		public string CurrentSubtitles
		{
			get { return request(GET_CURRENT_SUBTITLES, 0); }
			set
			{
				string file = value;
				string[] files = SubtitleFiles;
				if (files != null)
					foreach (string f in files)
						if (System.IO.Path.GetFileName(f) == value)
							file = f;
				setStringParam(DataId.IDFF_subFilename, file);
			}
		}
		#endregion
	}
}
