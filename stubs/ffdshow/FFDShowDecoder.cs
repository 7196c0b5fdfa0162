// Stand-in for the ffdshow video decoder's remote control: one window of class "ffdshow_remote_class"
// per decoder, answering ffdshow's remote API (see shared/ffdshow-remote-api.md) from this object's state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Microsoft.Win32;

namespace FFDShowStandIn
{
    /// <summary>
    /// An audio or subtitle stream of the playing file.
    /// </summary>
    public class FFDShowStream
    {
        public int Id;
        public string Name;
        public string Language;
        public bool Enabled;
    }

    /// <summary>
    /// One ffdshow decoder instance with remote control on. String answers are sent back as WM_COPYDATA
    /// with the machine's string marshaling (Marshal.StringToHGlobalAuto): the receiver reads lpData
    /// with Marshal.PtrToStringAuto.
    /// </summary>
    public class FFDShowDecoder : IDisposable
    {
        #region Win32
        private delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct WNDCLASS
        {
            public uint style;
            public WndProc lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll")]
        private static extern ushort RegisterClass(ref WNDCLASS wndClass);

        [DllImport("user32.dll")]
        private static extern IntPtr CreateWindowEx(uint exStyle, string className, string windowName, uint style,
            int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        private static extern uint RegisterWindowMessage(string name);

        private const uint WM_COPYDATA = 0x004A;
        #endregion

        private const string ClassName = "ffdshow_remote_class";
        private static readonly string[] SubtitleExtensions = { ".srt", ".sub", ".ssa", ".ass", ".idx", ".smi", ".txt" };
        private const int IDFF_subFilename = 821, IDFF_grabPath = 2004, IDFF_grabPrefix = 2005;

        /// <summary>
        /// The class window procedure, kept alive here; it hands each message to the decoder owning the window.
        /// </summary>
        private static WndProc windowProcedure;
        private static uint remoteMessage;
        private static readonly Dictionary<IntPtr, FFDShowDecoder> decoders = new Dictionary<IntPtr, FFDShowDecoder>();

        private int paramId;
        private string activePreset;

        public IntPtr Handle { get; private set; }
        public string SourceFile { get; set; }
        public int Duration { get; set; }
        public int Position { get; set; }
        public int State { get; set; }
        public int FrameRate { get; set; }
        public bool InRunningObjectTable { get; private set; }
        public List<string> Presets { get; } = new List<string>();
        /// <summary>
        /// The preset in use; ffdshow keeps its name as activePreset in its video settings.
        /// </summary>
        public string ActivePreset
        {
            get { return activePreset; }
            set
            {
                activePreset = value;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\GNU\ffdshow"))
                    key.SetValue("activePreset", value);
            }
        }
        public Dictionary<int, int> IntParams { get; } = new Dictionary<int, int>();
        public Dictionary<int, string> StringParams { get; } = new Dictionary<int, string>();
        public List<FFDShowStream> AudioStreams { get; } = new List<FFDShowStream>();
        public List<FFDShowStream> SubtitleStreams { get; } = new List<FFDShowStream>();

        public FFDShowDecoder()
        {
            lock (decoders)
            {
                if (windowProcedure == null)
                {
                    windowProcedure = Dispatch;
                    WNDCLASS wc = new WNDCLASS { lpfnWndProc = windowProcedure, lpszClassName = ClassName };
                    if (RegisterClass(ref wc) == 0)
                        throw new InvalidOperationException("RegisterClass failed for " + ClassName);
                    remoteMessage = RegisterWindowMessage("ffdshow_remote_message");
                }
                Handle = CreateWindowEx(0, ClassName, "ffdshow", 0, 0, 0, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                decoders[Handle] = this;
            }
        }

        public void Dispose()
        {
            lock (decoders)
                decoders.Remove(Handle);
            DestroyWindow(Handle);
        }

        private static IntPtr Dispatch(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            FFDShowDecoder decoder;
            lock (decoders)
                decoders.TryGetValue(hWnd, out decoder);
            if (decoder != null)
            {
                if (msg == remoteMessage)
                    return new IntPtr(decoder.Command((int)wParam.ToInt64(), (int)lParam.ToInt64()));
                string reply = decoder.StringAnswer(msg, (int)lParam.ToInt64());
                if (reply != null)
                {
                    decoder.Reply(wParam, msg, reply);
                    return new IntPtr(1);
                }
                if (msg == WM_COPYDATA)
                {
                    COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                    return new IntPtr(decoder.CopyData(cds.dwData.ToInt64(), Marshal.PtrToStringAuto(cds.lpData)) ? 1 : 0);
                }
            }
            return DefWindowProc(hWnd, msg, wParam, lParam);
        }

        /// <summary>
        /// Commands sent with the registered "ffdshow_remote_message" (wParam = command, lParam = argument).
        /// </summary>
        private int Command(int command, int argument)
        {
            switch (command)
            {
                case 0: paramId = argument; return 1;                       // SETPARAM_ID
                case 1: IntParams[paramId] = argument; return 1;            // PUTPARAM
                case 2: return IntParam(paramId);                           // GETPARAM
                case 3: return IntParam(argument);                          // GETPARAM2
                case 4: State = 1; return 1;                                // STOP (pause)
                case 5: State = 2; return 1;                                // RUN
                case 6: return State;                                       // GETSTATE
                case 7: return Duration;                                    // GETDURATION
                // Position moves only when SETCURTIME or the shell sets it, and it does not
                // advance while State is 2, unlike a real ffdshow decoder, whose current time
                // follows playback.
                case 8: return Position;                                    // GETCURTIME
                case 11: return StepPreset(-1);                             // PREVPRESET
                case 12: return StepPreset(1);                              // NEXTPRESET
                case 13: Position = argument; return 1;                     // SETCURTIME
                // Only a flag is recorded. Nothing is registered in the Running Object Table,
                // whereas real ffdshow adds its filter graph there when asked.
                case 14: InRunningObjectTable = argument != 0; return 1;    // SETADDTOROT
                case 18: return CaptureImage() ? 1 : 0;                     // CAPTUREIMAGE
                // Nothing in the shell sets FrameRate, so this answers 0 unless a test assigns it.
                // Real ffdshow reports the frame rate of the video it decodes.
                case 24: return FrameRate;                                  // GET_FRAMERATE
                case 25: return EnableStream(AudioStreams, argument);       // SET_AUDIO_STREAM
                case 26: return EnableStream(SubtitleStreams, argument);    // SET_SUBTITLE_STREAM
            }
            return 0;
        }

        /// <summary>
        /// The text answering a string request, or null when msg is none.
        /// </summary>
        private string StringAnswer(uint msg, int argument)
        {
            switch (msg)
            {
                case 19: return StringParam(argument);                      // GETPARAMSTR
                case 20: return StringParam(IDFF_subFilename);              // GET_CURRENT_SUBTITLES
                case 21: return string.Join(";", Presets);                  // GET_PRESETLIST
                case 22: return SourceFile ?? "";                           // GET_SOURCEFILE
                case 23: return string.Join(";", SubtitleFiles());          // GET_SUBTITLEFILESLIST
                case 300: return StreamsXml(AudioStreams);                  // GET_AUDIOSTREAMSLIST
                case 301: return StreamsXml(SubtitleStreams);               // GET_SUBTITLESTREAMSLIST
            }
            return null;
        }

        /// <summary>
        /// WM_COPYDATA from a client: 9 PUTPARAMSTR, 10 SETACTIVEPRESET.
        /// </summary>
        private bool CopyData(long code, string text)
        {
            if (code == 9)
                StringParams[paramId] = text;
            else if (code == 10 && Presets.Contains(text))
                ActivePreset = text;
            else
                return false;
            return true;
        }

        /// <summary>
        /// Sends text to the caller's window as WM_COPYDATA with dwData = the request code.
        /// </summary>
        private void Reply(IntPtr target, uint code, string text)
        {
            COPYDATASTRUCT cds = new COPYDATASTRUCT();
            cds.dwData = new IntPtr(code);
            cds.lpData = Marshal.StringToHGlobalAuto(text);
            cds.cbData = Marshal.SystemDefaultCharSize == 2 ? (text.Length + 1) * 2 : Encoding.UTF8.GetByteCount(text) + 1;
            try
            {
                SendMessage(target, WM_COPYDATA, Handle, ref cds);
            }
            finally
            {
                Marshal.FreeHGlobal(cds.lpData);
            }
        }

        private int IntParam(int id)
        {
            int value;
            return IntParams.TryGetValue(id, out value) ? value : 0;
        }

        private string StringParam(int id)
        {
            string value;
            return StringParams.TryGetValue(id, out value) && value != null ? value : "";
        }

        /// <summary>
        /// Moves the active preset one step through the list, wrapping around.
        /// </summary>
        private int StepPreset(int step)
        {
            if (Presets.Count == 0)
                return 0;
            int index = Presets.IndexOf(ActivePreset);
            index = index < 0 ? 0 : (index + step + Presets.Count) % Presets.Count;
            ActivePreset = Presets[index];
            return 1;
        }

        private static int EnableStream(List<FFDShowStream> streams, int id)
        {
            if (!streams.Exists(s => s.Id == id))
                return 0;
            foreach (FFDShowStream stream in streams)
                stream.Enabled = stream.Id == id;
            return 1;
        }

        private static string StreamsXml(List<FFDShowStream> streams)
        {
            StringBuilder xml = new StringBuilder();
            foreach (FFDShowStream s in streams)
                xml.Append("<stream><id>").Append(s.Id).Append("</id><name>").Append(SecurityElement.Escape(s.Name ?? ""))
                   .Append("</name><language_name>").Append(SecurityElement.Escape(s.Language ?? ""))
                   .Append("</language_name><enabled>").Append(s.Enabled ? "true" : "false").Append("</enabled></stream>");
            return xml.ToString();
        }

        /// <summary>
        /// Subtitle files beside the movie whose names start with the movie's name, as full paths.
        /// </summary>
        private List<string> SubtitleFiles()
        {
            List<string> files = new List<string>();
            string folder = string.IsNullOrEmpty(SourceFile) ? null : Path.GetDirectoryName(Path.GetFullPath(SourceFile));
            if (folder == null || !Directory.Exists(folder))
                return files;
            string movie = Path.GetFileNameWithoutExtension(SourceFile);
            foreach (string file in Directory.GetFiles(folder))
                if (Path.GetFileName(file).StartsWith(movie, StringComparison.OrdinalIgnoreCase)
                    && Array.IndexOf(SubtitleExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0)
                    files.Add(file);
            files.Sort(StringComparer.OrdinalIgnoreCase);
            return files;
        }

        /// <summary>
        /// Writes the current frame (a small gray 24-bit bitmap: no video is decoded here) as
        /// grabPath\grabPrefix + next free 5-digit number + ".bmp".
        /// </summary>
        private bool CaptureImage()
        {
            string folder = StringParam(IDFF_grabPath);
            if (folder.Length > 0)
                Directory.CreateDirectory(folder);
            string file;
            int number = 0;
            do
                file = Path.Combine(folder, StringParam(IDFF_grabPrefix) + (number++).ToString("00000") + ".bmp");
            while (File.Exists(file));

            // Real ffdshow saves the frame it has decoded. Here every capture has the same 16x9
            // mid-gray pixels, whatever file plays and whatever the position.
            const int width = 16, height = 9, rowSize = (width * 3 + 3) & ~3, pixelBytes = rowSize * height;
            using (BinaryWriter bmp = new BinaryWriter(File.Create(file)))
            {
                bmp.Write((ushort)0x4D42); bmp.Write(14 + 40 + pixelBytes); bmp.Write(0); bmp.Write(14 + 40);
                bmp.Write(40); bmp.Write(width); bmp.Write(height); bmp.Write((ushort)1); bmp.Write((ushort)24);
                bmp.Write(0); bmp.Write(pixelBytes); bmp.Write(2835); bmp.Write(2835); bmp.Write(0); bmp.Write(0);
                byte[] pixels = new byte[pixelBytes];
                for (int i = 0; i < pixels.Length; i++)
                    pixels[i] = 0x80;
                bmp.Write(pixels);
            }
            return true;
        }
    }
}
