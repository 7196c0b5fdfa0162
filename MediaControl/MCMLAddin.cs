/*
 * Runs a Windows Media Center MCML add-in whose pages read and change ffdshow filter settings,
 * audio and subtitle streams, bookmarks, audio devices and messenger text, mostly through the
 * MediaAPI.MediaAPI instance held in Media. Launch stores the host, sets up the shared logger,
 * builds Media from the current playback title and opens a resource page in a
 * HistoryOrientedPageSession, passing this object under the key "MCMLAddin" so page bindings reach
 * the properties here. The crop, resize, picture and filter toggle properties return a default and
 * ignore writes while ffdshow is inactive. Stream lists are snapshots filled by getFFDShowStreams.
 * The Bookmarks and AllBookmarks getters each set the other's list to null, so whichever ran last
 * decides how loadBookmark, setBookmark and getBookmarkImage behave.
 */
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;
using System.Diagnostics;
using MediaAPI;
using MediaAPI.FFDShowAPI;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace MediaControl
{
	/// <summary>
	/// This is the MCML addin used to display streams and bookmarks from media control
	/// </summary>
	public class MCMLAddin : Microsoft.MediaCenter.UI.ModelItem, IAddInModule, IAddInEntryPoint
	{
        /// <summary>
        /// Placeholder used as the first entry of FFDShowInstances, the last entry of
        /// SubtitleFilesList, and the only entry of a stream list when ffdshow reports no streams;
        /// ShowAudioStreams and ShowSubtitleStreams test for it.
        /// </summary>
        private const string noSubtitleFile = "None";
        /// <summary>
        /// Passed as the lParam when loadBookmark messages the "Remote Control Hook" window before
        /// starting playback of another file.
        /// </summary>
        private const int APPCOMMAND_BOOKMARK_LOADED = 1000;
        /// <summary>
        /// Static, so the most recent Launch on any instance replaces the shared session.
        /// </summary>
        private static HistoryOrientedPageSession s_session;
        private AddInHost _host;
        /// <summary>
        /// Guards the delay reads and writes in AudioDelay and SubtitleDelay; every acquire passes
        /// -1, so it waits without a time limit.
        /// </summary>
        private readonly ReaderWriterLock rwl = new ReaderWriterLock();
        private string logFileName = "";
        /// <summary>
        /// Public and replaced whole by Launch and by the FFDShowActiveInstance setter; many
        /// members dereference it without a null check, so they rely on a Launch having run first.
        /// </summary>
        public MediaAPI.MediaAPI Media = null;

        // Page properties
        private Dictionary<string, object> properties = new Dictionary<string, object>();
        /// <summary>
        /// Full paths last read from ffdshow by SubtitleFilesList, ActiveSubtitleFile or
        /// SubtitleFileIndex; SubtitleFileIndex indexes into this cache, so positions line up with
        /// the list the page displayed.
        /// </summary>
        private string[] subtitleFiles;
        /// <summary>
        /// Cache written by the SubtitleDelay getter while it holds the writer lock.
        /// </summary>
        private int subtitlesDelay;

        // Logging properties
        private int logLevel;
        /// <summary>
        /// Static, filled by loadPreferences from MediaControl.logger and shared by every instance,
        /// including the calls written as MCMLAddin.logger.
        /// </summary>
        public static Logger logger = null;

        // Bookmarks
        private bool showAllBookmarks = false;

        // Audio devices
        private List<string> audioDevicesDescription;
        /// <summary>
        /// Refreshed together with audioDevicesDescription by the AudioDevices getter; the two
        /// lists are read in parallel, so the description at position n belongs to the device at
        /// position n.
        /// </summary>
        private List<string> audioDevices;

        // Graph
        private bool graphEnabled = false;
        /// <summary>
        /// Snapshot taken by the FFDShowInstances getter; FFDShowActiveInstance and its setter
        /// index into it, so the page must have read the instance list first.
        /// </summary>
        private List<FFDShowInstance> ffDShowInstances;
        /// <summary>
        /// Maps a position in the displayed audio list to the ffdshow stream key, in ascending key
        /// order.
        /// </summary>
        private List<int> AudioStreamsIndexFFDShow = new List<int>();
        private List<int> SubtitleStreamsIndexFFDShow = new List<int>();
        /// <summary>
        /// Handle of the ffdshow instance Media is bound to; 0 means Media was built without
        /// choosing a specific instance.
        /// </summary>
        private int FFDShowInstanceHandle = 0;

        // Remote control hook
        private int remoteControlHookHandle = 0;

        // Messenger
        public string eMail;
        /// <summary>
        /// Set by the first Launch overload when the page is "Messenger" and at least four
        /// parameters are passed; in that case Media is not created.
        /// </summary>
        private bool isMessenger = false;
        /// <summary>
        /// Created by Launch for messenger pages only; SendText does nothing while it is null.
        /// </summary>
        private MCMLCommunicator mcmlCommunicator;
        /// <summary>
        /// Cached by bringToFront on first use.
        /// </summary>
        private Process mediaCenterProcess;
        private string userFrom = "";
        private string receivedText = "";
        /// <summary>
        /// Accumulated rich text without its closing brace; SendText appends to it and publishes it
        /// with "}" added through ReceivedText.
        /// </summary>
        public string receivedTextUnclosed = "";
        /// <summary>
        /// Time of the last send that passed the two-second throttle in SendText.
        /// </summary>
        private DateTime lastSentText = DateTime.Now;

        // Preferences
        private bool preferencesLoaded = false;

        // Properties
        private bool exiting = false;
        /// <summary>
        /// Page name from the last Launch, logged by Uninitialize.
        /// </summary>
        private string page;
        private int audioDelay;
        List<string> audioStreams;
        List<string> subtitleStreams;
        /// <summary>
        /// Language name for each displayed stream name, filled by getFFDShowStreams and read by
        /// AudioStreams2 and SubtitleStreams2 with Indexer as the key.
        /// </summary>
        private Dictionary<string, string> audioStreams2;
        private Dictionary<string, string> subtitleStreams2;
        /// <summary>
        /// A position in audioStreams, not an ffdshow stream key.
        /// </summary>
        private int currentAudioStream;
        private int currentSubtitleStream;
        /// <summary>
        /// Streams keyed by ffdshow index; being sorted, the keys come out in ascending order,
        /// which getFFDShowStreams relies on to keep list positions and keys aligned.
        /// </summary>
        private SortedDictionary<int, MediaAPI.FFDShowAPI.Stream> AudioStreamsFFDShow = null;
        private SortedDictionary<int, MediaAPI.FFDShowAPI.Stream> SubtitleStreamsFFDShow = null;

        /// <summary>
        /// File name of the current media as last read by the Bookmarks getter.
        /// </summary>
        private string fileName;

        /// <summary>
        /// Bookmark seconds for the current file, filled by Bookmarks and set to null by
        /// AllBookmarks; non-null means the single-file view was built last.
        /// </summary>
        private ArrayList bookmarksList;
        /// <summary>
        /// Images keyed both by int seconds and by the formatted "HH:MM:SS" text, so
        /// getBookmarkImage can look them up by the string the page shows.
        /// </summary>
        private Hashtable bookmarksImagesList;
        /// <summary>
        /// One ListItem per file, filled by AllBookmarks and set to null by Bookmarks; non-null
        /// means the all-files view was built last.
        /// </summary>
        private ArrayList allBookmarksList;        
        /// <summary>
        /// Key the page sets before reading AudioStreams2, SubtitleStreams2 or
        /// AudioDeviceDescription.
        /// </summary>
        private string indexer = "";

		/// <summary>
		/// Status of ffdshow
		/// </summary>
		public string FFDShowActive
		{
			// Returns one of two fixed display strings depending on Media.isFFDShowActive.
			get
			{
				if (Media.isFFDShowActive)
					return "FFDShow 正处于活动状态";
				else
					return "FFDShow 未处于活动状态";
			}
		}
		public bool isFFDShowActive
		{
			get { return Media.isFFDShowActive; }
		}

        /// <summary>
        /// Does nothing when the host reports no MediaExperience.
        /// </summary>
        public void GotoFullScreen()
        {
            MediaExperience Mx = _host.MediaCenterEnvironment.MediaExperience;
            if (Mx != null)
            {
                Mx.GoToFullScreen();
            }
        }
        /// <summary>
        /// Restarts the first process named RemoteControlHook from its own executable path at
        /// below-normal priority; nothing happens when none is running. The path is read before
        /// Kill so the replacement can be started from it, and any failure is logged rather than
        /// thrown.
        /// </summary>
        public void RelaunchHook()
        {
            try
            {
                Process[] proc = Process.GetProcessesByName("RemoteControlHook");
                if (proc.Length > 0)
                {
                    MCMLAddin.logger.Log(Level.Debug, "Relaunch remote control hook application...", null);
                    string path = proc[0].MainModule.FileName;
                    proc[0].Kill();
                    Process hook = new Process();
                    hook.StartInfo.FileName = path;
                    hook.Start();
                    hook.PriorityClass = ProcessPriorityClass.BelowNormal;
                    MCMLAddin.logger.Log(Level.Debug, "Remote control hook application relaunched successfully", null);
                }
            }
            catch (Exception e)
            {
                MCMLAddin.logger.Log(Level.Error, "Error while relaunching the remote control hook", e);
            }
        }
        /// <summary>
        /// Starts MCERelaunch.exe from Media.ApplicationPath without waiting for it; Media must
        /// already exist.
        /// </summary>
        public void RelaunchWMC()
        {
            string exePath = Media.ApplicationPath + @"\MCERelaunch.exe";
            Process process = new Process();
            process.StartInfo.FileName = exePath;
            process.Start();
        }
        /// <summary>
        /// Makes the page read FFDShowInstances again, which also refreshes the cached
        /// ffDShowInstances snapshot.
        /// </summary>
        public void RefreshFFDShowInstances()
        {
            FirePropertyChanged("FFDShowInstances");
        }
        public IList FFDShowInstances
        {
            get
            {
                // Position 0 is the None entry, so instance i appears at position i + 1. An
                // instance whose file name is null or shorter than two characters is shown as
                // "TV/DVD (i)".
                ffDShowInstances = FFDShowAPI.getFFDShowInstances();
                List<string> list = new List<string>();
                list.Add(noSubtitleFile);
                for (int i = 0; i < ffDShowInstances.Count; i++)
                {
                    if ((ffDShowInstances[i].fileName == null) || (ffDShowInstances[i].fileName.Length < 2))
                        list.Add("TV/DVD (" + i + ")");
                    else
                    {
                        FileInfo fii = new FileInfo(ffDShowInstances[i].fileName);
                        string name = fii.Name;
                        // Only the last extension is removed: C:\Videos\Movie.part1.mkv is shown
                        // as Movie.part1, and a name without a dot is shown unchanged.
                        if (name.LastIndexOf('.') != -1)
                            name = name.Substring(0, name.LastIndexOf('.'));
                        list.Add(name);
                    }
                }
                return list;
            }
        }
        public int FFDShowActiveInstance
        {
            get
            {
                // Returns the display position i + 1 of the bound instance, or 0 when none is
                // bound or its handle is not in the last snapshot.
                if (FFDShowInstanceHandle == 0)
                    return 0;
                for (int i = 0; i < ffDShowInstances.Count; i++)
                {
                    if (ffDShowInstances[i].handle == FFDShowInstanceHandle)
                        return i + 1;
                }
                return 0;
            }
            set
            {
                // Disposes the current Media and rebuilds it: 0 uses the (false, false) form, and
                // n binds to ffDShowInstances[n - 1] by handle, so value 2 selects the second
                // instance in the snapshot. Stream data is reloaded when graphEnabled is set,
                // because the new binding may expose different streams.
                Media.Dispose();
                FFDShowInstanceHandle = 0;
                if (value == 0)
                {
                    MCMLAddin.logger.Log(Level.Debug, "Reloading media control library...", null);
                    Media = new MediaAPI.MediaAPI(false, false);
                }
                else
                {
                    MCMLAddin.logger.Log(Level.Debug, "Reloading media control library (" + ffDShowInstances[value - 1].fileName + ")...", null);
                    FFDShowInstanceHandle = ffDShowInstances[value - 1].handle;
                    Media = new MediaAPI.MediaAPI(FFDShowInstanceHandle);
                }
                Media.load();
                if (graphEnabled)
                    enableGraphData();
                MCMLAddin.logger.Log(Level.Debug, "Media control library reloaded", null);
            }
        }

		/// <summary>
		/// Provides the presets names.
		/// </summary>
		public IList presetsList
		{
			get
			{
                // Returns null when Media is null or the call fails; failures are logged.
                try
                {
                    if (Media != null)
                        return Media.FFDShow.getPresetList();

                    return null;
                }
                catch (Exception e)
                {
                    MCMLAddin.logger.Log(Level.Error, "Error while getting presets list", e);
                    return null;
                }
			}
		}
        public IList audioPresetsList
        {
            get
            {
                try
                {
                    // Comes from a static FFDShowAPI member and does not depend on Media.
                    return FFDShowAPI.AudioPresets;
                }
                catch (Exception e)
                {
                    MCMLAddin.logger.Log(Level.Error, "Error while getting audio presets list", e);
                    return null;
                }
            }
        }
        public string ActivePreset
        {
            get
            {
                try
                {
                    return Media.FFDShow.ActivePreset;
                }
                catch (Exception e)
                {
                    MCMLAddin.logger.Log(Level.Error, "Error while getting active preset", e);
                    return null;
                }
            }
            set
            {
                // Only a running filter is paused, but startVideo is called afterwards in every
                // case, so setting a preset while paused resumes playback.
                if (Media.FFDShow.getState() == PlayState.Run)
                    Media.FFDShow.pauseVideo();
                Media.FFDShow.ActivePreset = value;
                Media.FFDShow.startVideo();
            }
        }
        public string ActiveAudioPreset
        {
            get
            {
                try
                {
                    return Media.FFDShow.ActiveAudioPreset;
                }
                catch (Exception e)
                {
                    MCMLAddin.logger.Log(Level.Error, "Error while getting active audio preset", e);
                    return null;
                }
            }
            set
            {
                // Same pause, set and start sequence as the ActivePreset setter.
                if (Media.FFDShow.getState() == PlayState.Run)
                    Media.FFDShow.pauseVideo();
                Media.FFDShow.ActiveAudioPreset = value;
                Media.FFDShow.startVideo();
            }
        }
        public float AudioDelay
        {
            get
            {
                // Returns 0 while ffdshow is inactive. Otherwise it refreshes the shared
                // audioDelay field from ffdshow while holding the writer lock and returns that
                // cached value.
                if (!Media.isFFDShowActive)
                    return 0;
                rwl.AcquireWriterLock(-1);
                try
                {
                    audioDelay = Media.FFDShow.AudioDelay;
                }
                finally
                {
                    rwl.ReleaseWriterLock();
                }
                return audioDelay;
            }
            set
            {
                // The float from the page is truncated toward zero by the int cast, so 12.7 is
                // written as 12; the write happens while the reader lock is held.
                if (!Media.isFFDShowActive)
                    return;
                rwl.AcquireReaderLock(-1);
                try
                {
                    Media.FFDShow.AudioDelay = (int)value;
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
        }
        public IList SubtitleFilesList
        {
            get
            {
                // Returns file names without directories followed by the None entry: C:\a.srt and
                // C:\b.ass give a.srt, b.ass, None. With no Media or no files the list is just
                // None. It also refreshes the subtitleFiles cache that SubtitleFileIndex uses.
                if (Media != null)
                {
                    subtitleFiles = Media.FFDShow.SubtitleFiles;
                    if ((subtitleFiles == null) || (subtitleFiles.Length == 0))
                        return new string[1] { noSubtitleFile };
                    else
                    {
                        string[] ret = new string[subtitleFiles.Length + 1];
                        for (int i = 0; i < subtitleFiles.Length; i++)
                        {
                            FileInfo fi = new FileInfo(subtitleFiles[i]);
                            ret[i] = fi.Name;
                        }
                        ret[subtitleFiles.Length] = noSubtitleFile;
                        return ret;
                    }
                }
                else
                    return new string[1] { noSubtitleFile };
            }
        }
        public string ActiveSubtitleFile
        {
            get
            {
                // Reports a name only when ffdshow's current subtitle path exactly equals one of
                // the listed paths; any other path, including an empty one, is shown as None.
                if (Media != null)
                {
                    subtitleFiles = Media.FFDShow.SubtitleFiles;
                    string subtitles = Media.FFDShow.CurrentSubtitles;
                    if ((subtitleFiles == null) || (subtitleFiles.Length == 0) ||
                        (subtitles == null) || (subtitles.Equals("")))
                        return noSubtitleFile;
                    for (int i = 0; i < subtitleFiles.Length; i++)
                    {
                        if (subtitles.Equals(subtitleFiles[i]))
                        {
                            FileInfo fi = new FileInfo(subtitles);
                            return fi.Name;
                        }
                    }
                    return noSubtitleFile;
                }
                else
                    return noSubtitleFile;
            }
            set
            {
                if (Media != null)
                {
                    // The value is handed to ffdshow as given.
                    Media.FFDShow.CurrentSubtitles = value;
                }
            }
        }
        public int SubtitleFileIndex
        {
            set
            {
                if (Media == null)
                    return;
                // Uses the cached paths when present, otherwise reads them now; value is a
                // position in the list last shown by SubtitleFilesList.
                if (subtitleFiles == null)
                    subtitleFiles = Media.FFDShow.SubtitleFiles;
                if ((subtitleFiles == null) || (subtitleFiles.Length == 0))
                    return;
                Media.FFDShow.CurrentSubtitles = subtitleFiles[value];
            }
        }
        public bool EnableSubtitleFile
        {
            get
            {
                if (Media == null)
                    return false;
                return (Media.FFDShow.DoShowSubtitles);
            }
            set
            {
                if (Media != null)
                {
                    Media.FFDShow.DoShowSubtitles = value;
                }
            }
        }
        public float SubtitleDelay
        {
            get
            {
                // Same locking pattern as AudioDelay, caching the value in subtitlesDelay.
                if (!Media.isFFDShowActive)
                    return 0;
                rwl.AcquireWriterLock(-1);
                try
                {
                    subtitlesDelay = Media.FFDShow.SubtitlesDelay;
                }
                finally
                {
                    rwl.ReleaseWriterLock();
                }
                return subtitlesDelay;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                rwl.AcquireReaderLock(-1);
                try
                {
                    Media.FFDShow.SubtitlesDelay = (int)value;
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }
            }
        }
        public float SubtitleHorizontalPosition
        {
            get
            {
                // The position and font-size properties read as 0 while ffdshow is inactive and
                // truncate float input to int on write.
                if (!Media.isFFDShowActive)
                    return 0;
                return Media.FFDShow.SubtitleHorizontalPosition;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.SubtitleHorizontalPosition = (int)value;
            }
        }
        public float SubtitleVerticalPosition
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return 0;
                return Media.FFDShow.SubtitleVerticalPosition;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.SubtitleVerticalPosition = (int)value;
            }
        }
        public float SubtitleFontSize
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return 0;
                return Media.FFDShow.SubtitleFontSize;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.SubtitleFontSize = (int)value;
            }
        }
        public bool ShowAudioStreams
        {
            get
            {
                // True only when getFFDShowStreams found at least one audio stream; with none it
                // stores the single None placeholder, and before any call the list is null.
                if ((audioStreams != null) && (audioStreams.Count > 0) && (!audioStreams[0].Equals(noSubtitleFile)))
                    return true;
                else
                    return false;
            }
        }
        public bool ShowSubtitleStreams
        {
            get
            {
                // Same test as ShowAudioStreams, applied to the subtitle list.
                if ((subtitleStreams != null) && (subtitleStreams.Count > 0) && (!subtitleStreams[0].Equals(noSubtitleFile)))
                    return true;
                else
                    return false;
            }
        }
        public IList AudioStreams
        {
            get
            {
                // Snapshot from the last getFFDShowStreams call; null until that runs.
                return audioStreams;
            }
        }
        public IList SubtitleStreams
        {
            get
            {
                return subtitleStreams;
            }
        }
        public string Indexer { get { return indexer; } set { indexer = value; } }
        public string SubtitleStreams2
        {
            get
            {
                // Looks up the language for the display name held in Indexer; returns an empty
                // string when Indexer is null or is not a listed name.
                if ((indexer == null) || (!subtitleStreams2.ContainsKey(indexer)))
                    return "";
                return subtitleStreams2[indexer];
            }
        }
        public string AudioStreams2
        {
            get
            {
                // Same lookup as SubtitleStreams2, using the audio language map.
                if ((indexer == null) || (!audioStreams2.ContainsKey(indexer)))
                    return "";
                return audioStreams2[indexer];
            }
        }
        public int CurrentAudioStream
        {
            get
            {
                return currentAudioStream;
            }
            set
            {
                try
                {
                    if (Media != null)
                    {
                        // With the graph option on, the stream is set through a GraphAPI loaded
                        // for the ffdshow filter while Media holds its ROT registration; the
                        // finally block disposes the graph and releases the registration even when
                        // the load or set fails. Otherwise the UI position is mapped to an ffdshow
                        // key.
                        if (MediaAPI.MediaAPI.useGraph)
                        {
                            Media.enableROTRegistration();
                            GraphAPI graphAPI = new GraphAPI();
                            try
                            {
                                graphAPI.load(-1, "ffdshow");
                                graphAPI.CurrentAudioStream = value;
                            }
                            finally
                            {
                                graphAPI.Dispose();
                                Media.releaseROTRegistration();
                            }
                            currentAudioStream = value;
                        }
                        else if (Media.FFDShow.checkFFDShowStillActive())
                        {
                            MCMLAddin.logger.Log(Level.Debug, "Select audio stream : " + value, null);
                            // An out-of-range position is logged, yet it is still stored in
                            // currentAudioStream below.
                            if ((AudioStreamsIndexFFDShow == null) || (value >= AudioStreamsIndexFFDShow.Count))
                                MCMLAddin.logger.Log(Level.Error, "Audio stream index out of range : " + value, null);
                            else
                            {
                                // With keys {3, 5} in the map, value 1 selects ffdshow stream 5.
                                Media.FFDShow.AudioStream = AudioStreamsIndexFFDShow[value];
                            }
                            currentAudioStream = value;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Every failure is logged, and the setter never throws to the page.
                    MCMLAddin.logger.Log(Level.Error, "Error", e);
                }
            }
        }
        public int CurrentSubtitleStream
        {
            get
            {
                return currentSubtitleStream;
            }
            set
            {
                try
                {
                    if (Media != null)
                    {
                        // Mirrors CurrentAudioStream, using SubtitleStreamsIndexFFDShow to map
                        // positions to ffdshow keys.
                        if (MediaAPI.MediaAPI.useGraph)
                        {
                            Media.enableROTRegistration();
                            GraphAPI graphAPI = new GraphAPI();
                            try
                            {
                                graphAPI.load(-1, "ffdshow");
                                graphAPI.CurrentSubtitleStream = value;
                            }
                            finally
                            {
                                graphAPI.Dispose();
                                Media.releaseROTRegistration();
                            }
                        }
                        else if(Media.FFDShow.checkFFDShowStillActive())
                        {
                            MCMLAddin.logger.Log(Level.Debug, "Select subtitle stream : " + value, null);
                            if ((SubtitleStreamsIndexFFDShow == null) || (value >= SubtitleStreamsIndexFFDShow.Count))
                                MCMLAddin.logger.Log(Level.Error, "Subtitle stream index out of range : " + value, null);
                            else
                            {
                                Media.FFDShow.SubtitleStream = SubtitleStreamsIndexFFDShow[value];
                            }
                            currentSubtitleStream = value;
                        }
                    }
                }
                catch (Exception e)
                {
                    MCMLAddin.logger.Log(Level.Error, "Error", e);
                }
            }
        }
        public ArrayList Bookmarks
        {
            get
            {
                try
                {
                    if (Media.isFFDShowActive)
                    {
                        // Clearing allBookmarksList makes the single-file view the active one for
                        // loadBookmark, setBookmark and getBookmarkImage.
                        allBookmarksList = null;
                        fileName = Media.getFileName();
                        if (fileName == null)
                            return null;
                        bookmarksImagesList = new Hashtable();
                        if (Media.Bookmarks.ContainsKey(fileName))
                        {
                            ArrayList list = (ArrayList)Media.Bookmarks[fileName];
                            bookmarksList = (ArrayList)list.Clone();
                            for (int i = 0; i < bookmarksList.Count; i++)
                            {
                                string[] tmpTable = ((string)bookmarksList[i]).Split(';');
                                bookmarksList[i] = int.Parse(tmpTable[0]);
                                if (tmpTable.Length > 1)
                                {
                                    Microsoft.MediaCenter.UI.Image img = new Microsoft.MediaCenter.UI.Image("file://" + tmpTable[1]);
                                    bookmarksImagesList[bookmarksList[i]] = img;
                                }
                            }
                            // Sorting happens after the int parse, so the order is numeric and 90
                            // comes before 600.
                            bookmarksList.Sort();
                            ArrayList retVal = (ArrayList)bookmarksList.Clone();
                            for (int i = 0; i < retVal.Count; i++)
                            {
                                int Pos = (int)retVal[i];
                                TimeSpan ts = new TimeSpan(0, 0, Pos);
                                // Formats seconds as HH:MM:SS, so 3725 becomes 01:02:05; the image
                                // is copied under that string key because the page looks images up
                                // by the text it displays.
                                retVal[i] = ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00");
                                if (bookmarksImagesList.ContainsKey(Pos))
                                    bookmarksImagesList[retVal[i]] = bookmarksImagesList[Pos];
                            }
                            return retVal;
                        }
                    }
                    // When ffdshow is inactive or the file has no bookmarks, a one-item list
                    // holding a placeholder string is returned and bookmarksList keeps its earlier
                    // contents; parse errors end in the same placeholder after being logged.
                    return new ArrayList(new string[] { "没有书签" });
                }
                catch (Exception e)
                {
                    MCMLAddin.logger.Log(Level.Error, "Error with bookmarks", e);
                    return new ArrayList(new string[] { "没有书签" });
                }
            }
        }
        public bool ShowAllBookmarks
        {
            get
            {
                // Reading this has a side effect: while ffdshow is inactive it switches the
                // all-files view on if it was off, which also fires an AllBookmarks change, and
                // then reports true.
                if (!Media.isFFDShowActive)
                {
                    if (!showAllBookmarks)
                        toggleAllBookmarks();
                    return true;
                }
                else
                    return false;
            }
        }
        public ArrayList AllBookmarks
        {
            get
            {
                try
                {
                    // With the all-files flag off, only the key equal to the playing file is
                    // included; when ffdshow is inactive, partialFileName stays empty, so only an
                    // empty key could match.
                    string partialFileName = "";
                    if ((!showAllBookmarks) && (Media.isFFDShowActive))
                    {
                        partialFileName = Media.getFileName();
                    }
                    ICollection keys = Media.Bookmarks.Keys;
                    ArrayList filesList = new ArrayList(keys);
                    // Files are listed in sorted order of their names.
                    filesList.Sort();
                    allBookmarksList = new ArrayList();
                    // Clearing bookmarksList makes the all-files view the active one for
                    // loadBookmark, setBookmark and getBookmarkImage.
                    bookmarksList = null;
                    for (int i = 0; i < filesList.Count; i++)
                    {
                        string fileName = (string)filesList[i];
                        if ((fileName.Equals(partialFileName)) || (showAllBookmarks))
                        {
                            ArrayList list = (ArrayList)Media.Bookmarks[fileName];
                            ArrayList list2 = (ArrayList)list.Clone();
                            // Each file becomes a ListItem whose Description is the full file
                            // name, whose Items are the formatted times, and whose Images are
                            // keyed both by seconds and by formatted time, parsed the same way as
                            // in Bookmarks.
                            ListItem lItem = new ListItem();
                            lItem.Images = new Hashtable();
                            lItem.Description = fileName;
                            for (int j = 0; j < list2.Count; j++)
                            {
                                string[] tmpTable = ((string)list2[j]).Split(';');
                                list2[j] = int.Parse(tmpTable[0]);
                                if (tmpTable.Length > 1)
                                {
                                    Microsoft.MediaCenter.UI.Image img = new Microsoft.MediaCenter.UI.Image("file://" + tmpTable[1]);
                                    lItem.Images[list2[j]] = img;
                                }
                            }
                            list2.Sort();
                            ArrayList retVal = (ArrayList)list2.Clone();
                            for (int k = 0; k < retVal.Count; k++)
                            {
                                int Pos = (int)retVal[k];
                                TimeSpan ts = new TimeSpan(0, 0, Pos);
                                retVal[k] = ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00");
                                if (lItem.Images.ContainsKey(Pos))
                                    lItem.Images[retVal[k]] = lItem.Images[Pos];
                            }
                            lItem.Items = retVal;
                            allBookmarksList.Add(lItem);
                        }
                    }
                    // When nothing matched, one item with a blank description and a placeholder
                    // entry is added, so the page always has a group to show.
                    if (allBookmarksList.Count == 0)
                    {
                        ListItem lItem = new ListItem();
                        lItem.Description = " ";
                        ArrayList retVal = new ArrayList();
                        retVal.Add("没有书签");
                        lItem.Items = retVal;
                        allBookmarksList.Add(lItem);
                    }
                    return allBookmarksList;
                }
                catch (Exception e)
                {
                    MCMLAddin.logger.Log(Level.Error, "Error with bookmarks", e);
                    // On error a placeholder item is appended to whatever was built so far, so a
                    // partly filled list can be returned.
                    ListItem lItem = new ListItem();
                    lItem.Description = " ";
                    ArrayList retVal = new ArrayList();
                    retVal.Add("没有书签");
                    lItem.Items = retVal;
                    if (allBookmarksList == null)
                        allBookmarksList = new ArrayList();
                    allBookmarksList.Add(lItem);
                    return allBookmarksList;
                }
            }
        }
        public void toggleAllBookmarks()
        {
            // Flips between the current-file and all-files views and makes the page read
            // AllBookmarks again.
            showAllBookmarks = !showAllBookmarks;
            FirePropertyChanged("AllBookmarks");
        }
        public void loadBookmark(ListItem listItem, string Position)
        {
            try
            {
                MediaExperience windowsMedia;
                // Position is the displayed HH:MM:SS text: "01:02:05" gives 1*3600 + 2*60 + 5 =
                // 3725 seconds. Text with fewer than three parts throws, and the exception is
                // logged.
                string[] PositionList = Position.Split(':');
                int PositionSeconds = int.Parse(PositionList[0]) * 3600 + int.Parse(PositionList[1]) * 60 + int.Parse(PositionList[2]);
                // When the single-file view was built last, its file is the one playing, so the
                // method only seeks and goes full screen.
                if ((bookmarksList != null) && (bookmarksList.Count > 0))
                {
                    Media.setCurrentTime(PositionSeconds);
                    windowsMedia = _host.MediaCenterEnvironment.MediaExperience;
                    if (windowsMedia != null)
                    {
                        windowsMedia.GoToFullScreen();
                    }
                }
                else if ((allBookmarksList != null) && (allBookmarksList.Count > 0))
                {
                    // In the all-files view, a bookmark for the file that is already playing is
                    // handled the same way, without restarting playback.
                    if (Media.isFFDShowActive)
                    {
                        string currentFileName = Media.getFileName();
                        if ((currentFileName != null) && (currentFileName.Equals(listItem.Description)))
                        {
                            windowsMedia = _host.MediaCenterEnvironment.MediaExperience;
                            if (windowsMedia != null)
                            {
                                windowsMedia.GoToFullScreen();
                            }
                            Media.setCurrentTime(PositionSeconds);
                            return;
                        }
                    }
                    // The cached hook window handle is looked up again by its title when it is 0
                    // or no longer names a window.
                    if ((remoteControlHookHandle == 0) || (MediaAPI.FFDShowAPI.Win32.IsWindow(remoteControlHookHandle) != 1))
                        remoteControlHookHandle = MediaAPI.FFDShowAPI.Win32.FindWindow(null, "Remote Control Hook");
                    if (remoteControlHookHandle != 0)
                    {
                        IntPtr processResult = new IntPtr(0);
                        // The hook window is told a bookmark is being loaded, with a wait of at
                        // most 500 ms, before playback of the other file starts.
                        MediaAPI.FFDShowAPI.Win32.SendMessageTimeout(new IntPtr(remoteControlHookHandle), 0x0319, IntPtr.Zero, new IntPtr(APPCOMMAND_BOOKMARK_LOADED),
                            MediaAPI.FFDShowAPI.Win32.SendMessageTimeoutFlags.SMTO_NORMAL, 500, out processResult);
                    }
                    // Backslashes in the path are doubled before it is passed to PlayMedia.
                    _host.MediaCenterEnvironment.PlayMedia(MediaType.Video, listItem.Description.Replace("\\", "\\\\"), false);
                    // Waits 1.5 s, then up to 2 s more, for the new media's Title metadata to
                    // equal the item's SimpleDescription; only after a match does it go full
                    // screen and set Transport.Position, so a slower start leaves playback where
                    // it began.
                    Thread.Sleep(1500);
                    windowsMedia = _host.MediaCenterEnvironment.MediaExperience;
                    if (windowsMedia == null || !windowsMedia.MediaMetadata["Title"].Equals(listItem.SimpleDescription))
                    {
                        Thread.Sleep(2000);
                        windowsMedia = _host.MediaCenterEnvironment.MediaExperience;
                    }
                    if (windowsMedia != null && windowsMedia.MediaMetadata["Title"].Equals(listItem.SimpleDescription))
                    {
                        windowsMedia.GoToFullScreen();
                        windowsMedia.Transport.Position = new TimeSpan(0, 0, PositionSeconds);
                    }
                }
            }
            catch (Exception e)
            {
                MCMLAddin.logger.Log(Level.Error, "Error when loading bookmarks", e);
            }
        }
        public bool setBookmark()
        {
            try
            {
                if (!Media.isFFDShowActive)
                {
                    MCMLAddin.logger.Log(Level.Debug, "Cannot set bookmark : FFDShow is not active", null);
                    return false;
                }
                string fileName = Media.getFileName();
                if (fileName == null)
                    return false;
                // The current time is truncated to whole seconds, the unit the stored bookmarks
                // use.
                int Pos = (int)Media.getCurrentTime();
                MCMLAddin.logger.Log(Level.Debug, "Setting bookmark for file " + fileName + ", position " + Pos, null);
                // Media.setBookmark returns a picture path or null; the path is stored by seconds
                // in bookmarksImagesList only while the single-file view is active.
                string picturePath = Media.setBookmark(Pos);
                if ((picturePath != null) && (bookmarksList != null))
                    bookmarksImagesList[Pos] = picturePath;
                // Refreshes whichever bookmark view was built last.
                if (bookmarksList != null)
                    FirePropertyChanged("Bookmarks");
                else
                    FirePropertyChanged("AllBookmarks");
                return true;
            }
            catch (Exception e)
            {
                MCMLAddin.logger.Log(Level.Error, "Error", e);
                return false;
            }
        }
        public bool deleteBookmarks()
        {
            try
            {
                if (!Media.isFFDShowActive)
                    return false;
                // Deletes the bookmarks of the file that is playing now, then refreshes only the
                // AllBookmarks view.
                string fileName = Media.getFileName();
                if (fileName == null)
                    return false;
                Media.deleteBookmarks(fileName);
                FirePropertyChanged("AllBookmarks");
                return true;
            }
            catch (Exception e)
            {
                MCMLAddin.logger.Log(Level.Error, "Error", e);
                return false;
            }
        }
        public bool deleteAllBookmarks()
        {
            try
            {
                // Calls Media.deleteBookmarks with null in place of a file name, then refreshes
                // AllBookmarks.
                Media.deleteBookmarks(null);
                FirePropertyChanged("AllBookmarks");
                return true;
            }
            catch (Exception e)
            {
                MCMLAddin.logger.Log(Level.Error, "Error", e);
                return false;
            }
        }
        public Microsoft.MediaCenter.UI.Image getAllBookmarksImage(ListItem listItem, string Position)
        {
            try
            {
                // Position is the displayed time string, which matches the string keys
                // AllBookmarks adds; the method returns null when no image is found or on error.
                if (listItem != null)
                {
                    if ((listItem.Images != null) && (listItem.Images.ContainsKey(Position)))
                        return (Microsoft.MediaCenter.UI.Image)listItem.Images[Position];
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                MCMLAddin.logger.Log(Level.Error, "Error", e);
            }
            return null;
        }
        public Microsoft.MediaCenter.UI.Image getBookmarkImage(string Position)
        {
            try
            {
                // Returns null unless the single-file view is active and an image exists for the
                // displayed time string.
                if (bookmarksList != null)
                {
                    if ((bookmarksImagesList != null) && (bookmarksImagesList.ContainsKey(Position)))
                        return (Microsoft.MediaCenter.UI.Image)bookmarksImagesList[Position];
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                MCMLAddin.logger.Log(Level.Error, "Error", e);
            }
            return null;
        }
        public bool DoPostProcessing
        {
            get
            {
                // The filter toggles and values from here on read as false or 0 and ignore writes
                // while ffdshow is inactive, except the contrast and saturation defaults noted
                // below; float input is truncated by the int casts.
                if (!Media.isFFDShowActive)
                    return false;
                return Media.FFDShow.DoPostProcessing;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.DoPostProcessing = value;
            }
        }
        public bool DoCropZoom
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return false;
                return Media.FFDShow.DoCropZoom;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.DoCropZoom = value;
            }
        }
        public bool AutoCrop
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return false;
                // Only methods 3 to 5 count as automatic cropping; writing true always selects 3
                // and false selects 0, and then the page is told to read AutoCrop again.
                int algo = Media.FFDShow.getIntParam(FFDShowConstants.FFDShowDataId.IDFF_autoCropMethod);
                return ((algo >= 3) && (algo <= 5));
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                if (value)
                    Media.FFDShow.setIntParam(FFDShowConstants.FFDShowDataId.IDFF_autoCropMethod, 3);
                else
                    Media.FFDShow.setIntParam(FFDShowConstants.FFDShowDataId.IDFF_autoCropMethod, 0);
                FirePropertyChanged("AutoCrop");
            }
        }
        public bool DoResize
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return false;
                return Media.FFDShow.DoResize;
            }
            set
            {
                try
                {
                    if (!Media.isFFDShowActive)
                        return;
                    // Unlike ActivePreset, playback is restarted only if it was running before the
                    // change.
                    PlayState state = Media.FFDShow.getState();
                    if (state == PlayState.Run)
                        Media.FFDShow.pauseVideo();
                    Media.FFDShow.DoResize = value;
                    if (state == PlayState.Run)
                        Media.FFDShow.startVideo();
                }
                catch (Exception e)
                {
                    MCMLAddin.logger.Log(Level.Error, "Error", e);
                }
            }
        }
        public bool ResizeFitToScreen
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return false;
                return Media.FFDShow.ResizeModeFitToScreen;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                // Fires its own change notification so the page reads the value back from ffdshow.
                Media.FFDShow.ResizeModeFitToScreen = value;
                FirePropertyChanged("ResizeFitToScreen");
            }
        }
        public bool ResizeKeepAspectRatio
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return false;
                return Media.FFDShow.ResizeKeepAspectRatio;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                // Same write-then-notify pattern as ResizeFitToScreen.
                Media.FFDShow.ResizeKeepAspectRatio = value;
                FirePropertyChanged("ResizeKeepAspectRatio");
            }
        }
        public float ResizeVertical
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return 0;
                return Media.FFDShow.ResizeVertical;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.ResizeVertical = (int)value;
            }
        }
        public float ResizeHorizontal
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return 0;
                return Media.FFDShow.ResizeHorizontal;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.ResizeHorizontal = (int)value;
            }
        }
        public bool DoPictureProperties
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return false;
                return Media.FFDShow.DoPictureProperties;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.DoPictureProperties = value;
            }
        }
        public float CropVertical
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return 0;
                return Media.FFDShow.CropVertical;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.CropVertical = (int)value;
            }
        }
        public float CropHorizontal
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return 0;
                return Media.FFDShow.CropHorizontal;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.CropHorizontal = (int)value;
            }
        }
        public float PictureHue
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return 0;
                return Media.FFDShow.PictureHue;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.PictureHue = (int)value;
            }
        }
        public float PictureContrast
        {
            get
            {
                // Reads as 128 rather than 0 while ffdshow is inactive.
                if (!Media.isFFDShowActive)
                    return 128;
                return Media.FFDShow.PictureContrast;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.PictureContrast = (int)value;
            }
        }
        public float PictureBrightness
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return 0;
                return Media.FFDShow.PictureBrightness;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.PictureBrightness = (int)value;
            }
        }
        public float PictureSaturation
        {
            get
            {
                // Reads as 64 rather than 0 while ffdshow is inactive.
                if (!Media.isFFDShowActive)
                    return 64;
                return Media.FFDShow.PictureSaturation;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.PictureSaturation = (int)value;
            }
        }
        public bool DoNoiseReduction
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return false;
                return Media.FFDShow.DoNoiseReduction;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.DoNoiseReduction = value;
            }
        }
        public bool DoSharpen
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return false;
                return Media.FFDShow.DoSharpen;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.DoSharpen = value;
            }
        }
        public bool DoDeinterlace
        {
            get
            {
                if (!Media.isFFDShowActive)
                    return false;
                return Media.FFDShow.DoDeinterlace;
            }
            set
            {
                if (!Media.isFFDShowActive)
                    return;
                Media.FFDShow.DoDeinterlace = value;
            }
        }

        private void bringToFront()
        {
            // The Media Center process is found once by the name ehshell and cached; the first
            // match is used.
            if (mediaCenterProcess == null)
            {
                Process[] procs = Process.GetProcessesByName("ehshell");
                mediaCenterProcess = procs[0];
            }

            // Shows its main window, then makes it the foreground window.
            MediaAPI.Win32.ShowWindow(mediaCenterProcess.MainWindowHandle, 1);
            MediaAPI.Win32.SetForegroundWindow(mediaCenterProcess.MainWindowHandle.ToInt32());
        }
        public string AudioDeviceDescription
        {
            get
            {
                // Finds Indexer in audioDevices and returns the description at the same position;
                // audioDevices must have been filled by the AudioDevices getter first.
                if ((indexer != null) && (audioDevices.Contains(indexer)))
                    return audioDevicesDescription[audioDevices.IndexOf(indexer)];
                else
                    return "";
            }
        }
        public int DefaultAudioDevice
        {
            get
            {
                return Media.DefaultAudioDevice;
            }
            set
            {
                // Only a change to a different device is acted on, and positions past the end of
                // the last AudioDevices snapshot are ignored. After the change Media Center is
                // brought to the front and the user is asked whether to restart it through
                // MCERelaunch.exe.
                if (!value.Equals(Media.DefaultAudioDevice))
                {
                    if (audioDevices.Count <= value)
                        return;
                    MCMLAddin.logger.Log(Level.Debug, "Changing default audio device to " + audioDevices[value], null);
                    Media.DefaultAudioDevice = value;
                    bringToFront();
                    MCMLAddin.logger.Log(Level.Debug, "Audio device changed", null);
                    DialogResult result = _host.MediaCenterEnvironment.Dialog("为了使用音频设备 (" + value + "), 需要重新启动媒体中心. 现在你要重启吗 ?",
                        "Restart Media Center",
                        DialogButtons.Yes | DialogButtons.No, 8, true);
                    if (result == DialogResult.Yes)
                    {
                        string exePath = Media.ApplicationPath + @"\MCERelaunch.exe";
                        Process process = new Process();
                        process.StartInfo.FileName = exePath;
                        process.Start();
                    }
                }
            }
        }
        public List<string> AudioDevices
        {
            get
            {
                // Reading the list also refreshes the cached descriptions used by
                // AudioDeviceDescription and the bounds check in the DefaultAudioDevice setter.
                audioDevices = Media.AudioDevices;
                audioDevicesDescription = Media.AudioDevicesDescription;
                return audioDevices;
            }
        }
        public void addFFDShowToGraph()
        {
            // result is the number of graphs changed. For a positive count the user may choose to
            // minimize and restore Media Center, then the instance list is refreshed and playback
            // returns to full screen; zero or less shows a single OK dialog.
            int result = MediaAPI.MediaAPI.addFFDShowToGraphs();
            if (result > 0)
            {
                DialogResult dialogResult = _host.MediaCenterEnvironment.Dialog("Media Control 已将 FFDShow 添加到 " + result + " 图示上了. 你要刷新窗口吗 ?",
                    "Media Control",
                    DialogButtons.Yes | DialogButtons.No, 8, true);
                if (dialogResult == DialogResult.Yes)
                    MediaAPI.MediaAPI.MinimizeMaximizeWMC();
                FirePropertyChanged("FFDShowInstances");
                if (_host.MediaCenterEnvironment.MediaExperience != null)
                    _host.MediaCenterEnvironment.MediaExperience.GoToFullScreen();
            }
            else
                _host.MediaCenterEnvironment.Dialog("Media Control 没有找到需要修改的图示. 原因: 图示已被修改，或是 TV/DVD 没有启动",
                    "Media Control",
                    DialogButtons.Ok, 6, true);                  
        }
        public string UserFrom
        {
            get
            {
                return userFrom;
            }
            set
            {
                // Both messenger properties notify the page on every set.
                userFrom = value;
                FirePropertyChanged("UserFrom");
            }
        }
        public string ReceivedText
        {
            get
            {
                return receivedText;
            }
            set
            {
                receivedText = value;
                FirePropertyChanged("ReceivedText");
            }
        }
        public void SendText(string Text)
        {
            try
            {
                // Sends are throttled: a call within 2 s of the last accepted one is dropped. The
                // timestamp is updated before sending, so a failed send still starts a new 2 s
                // window.
                TimeSpan t = new TimeSpan(DateTime.Now.Ticks - lastSentText.Ticks);
                if (t.TotalSeconds < 2) //To reduce spam
                    return;
                // Update time
                lastSentText = DateTime.Now;
                if (mcmlCommunicator != null)
                {
                    // Removes the "{\rtf" header and the final character: "{\rtf1 hi}" becomes "1
                    // hi".
                    string strToSend = Text.Replace("{\\rtf", "");
                    strToSend = strToSend.Substring(0, strToSend.Length - 1);
                    if (!mcmlCommunicator.sendMessage(strToSend))
                        return;
                    // The sender's friendly name and the message are appended as rich-text
                    // paragraphs; ReceivedText then receives the text closed with "}" and notifies
                    // the page.
                    receivedTextUnclosed += "\\pard\\cf3\\b\\i\\f0" + mcmlCommunicator.MyContact.User.FriendlyName +
                        "\\par\\pard\\cf2\\b0\\i0\\f1" + strToSend + "\\par";
                    ReceivedText = receivedTextUnclosed + "}";
                }
            }
            catch (Exception e)
            {
                MCMLAddin.logger.Log(Level.Error, "Error", e);
            }
        }
        #region Private
        private void loadPreferences()
        {
            // Sets up the shared logger through MediaControl.getLogger only while the static
            // logger is null; later calls do nothing.
            if (logger == null)
            {
                MediaControl.getLogger();
                MCMLAddin.logger = MediaControl.logger;
            }
        }
        #endregion

        #region IAddInEntryPoint Members

        /// <summary>
        /// Nothing is prepared here; all setup is done by Launch.
        /// </summary>
        public void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo)
        {
            
        }

        public void Uninitialize()
        {
            if ((logger != null) && (page != null))
            {
                logger.Log(Level.Debug, "Unloading MCML page " + page, null);
            }
            // Releases Media's ROT registration; a failure while unloading the communicator is
            // swallowed so teardown continues.
            if (Media != null)
                Media.releaseROTRegistration();
            try
            {
                if (mcmlCommunicator != null)
                    mcmlCommunicator.Unload();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Graph
        public bool getFFDShowStreams()
        {
            try
            {
                // Takes a snapshot of ffdshow's streams and rebuilds the display lists, the
                // position-to-key maps and the language maps; while ffdshow is inactive it returns
                // false without touching them.
                if (!Media.isFFDShowActive)
                    return false;

                SubtitleStreamsFFDShow = Media.FFDShow.SubtitleStreams;
                AudioStreamsFFDShow = Media.FFDShow.AudioStreams;

                // Keys come from SortedDictionary in ascending order, the same order the foreach
                // loops use, so list position n and key AudioStreamsIndexFFDShow[n] describe the
                // same stream.
                AudioStreamsIndexFFDShow = new List<int>(AudioStreamsFFDShow.Keys);
                SubtitleStreamsIndexFFDShow = new List<int>(SubtitleStreamsFFDShow.Keys);

                int i = AudioStreamsIndexFFDShow.Count;
                int j = SubtitleStreamsIndexFFDShow.Count;

                audioStreams2 = new Dictionary<string, string>();
                if (i > 0)
                {
                    audioStreams = new List<string>();
                    currentAudioStream = 0;
                    foreach (KeyValuePair<int, MediaAPI.FFDShowAPI.Stream> kvp in AudioStreamsFFDShow)
                    {
                        int streamIndex = kvp.Key;
                        string streamName = kvp.Value.name;
                        string strLanguage = kvp.Value.languageName;
                        // The enabled stream becomes the current position; if several are enabled
                        // the last one wins, and if none is, position 0 is kept.
                        if (kvp.Value.enabled)
                            currentAudioStream = AudioStreamsIndexFFDShow.IndexOf(streamIndex);

                        // Duplicate names get the first free numeric suffix, so three streams
                        // named English become English, English (2) and English (3), which keeps
                        // them distinct as dictionary keys.
                        if (audioStreams.Contains(streamName))
                        {
                            int cpt = 2;
                            while (audioStreams.Contains(streamName + " (" + cpt + ")"))
                                cpt++;
                            streamName = streamName + " (" + cpt + ")";
                        }
                        audioStreams.Add(streamName);
                        audioStreams2[streamName] = strLanguage;
                    }
                }
                else
                    audioStreams = new List<string>(new string[] { noSubtitleFile });
                subtitleStreams2 = new Dictionary<string, string>();
                if (j > 0)
                {
                    subtitleStreams = new List<string>();
                    currentSubtitleStream = 0;
                    foreach (KeyValuePair<int, MediaAPI.FFDShowAPI.Stream> kvp in SubtitleStreamsFFDShow)
                    {
                        int streamIndex = kvp.Key;
                        string streamName = kvp.Value.name;
                        string strLanguage = kvp.Value.languageName;
                        if (kvp.Value.enabled)
                            currentSubtitleStream = SubtitleStreamsIndexFFDShow.IndexOf(streamIndex);

                        // Same de-duplication as for audio stream names.
                        if (subtitleStreams.Contains(streamName))
                        {
                            int cpt = 2;
                            while (subtitleStreams.Contains(streamName + " (" + cpt + ")"))
                                cpt++;
                            streamName = streamName + " (" + cpt + ")";


                        }
                        subtitleStreams.Add(streamName);
                        subtitleStreams2[streamName] = strLanguage;
                    }
                }
                else
                    subtitleStreams = new List<string>(new string[] { noSubtitleFile });
                return true;
            }
            catch (Exception e)
            {
                MCMLAddin.logger.Log(Level.Error, "Error", e);
                return false;
            }
        }
        public bool enableGraphData()
        {
            try
            {
                // Reads stream data from ffdshow only when the graph option is off; when it is on,
                // the method returns false and the lists are not filled.
                if (!MediaAPI.MediaAPI.useGraph)
                {
                    return getFFDShowStreams();
                }
                return false;
            }
            catch(Exception e)
            {
                MCMLAddin.logger.Log(Level.Error, "Error", e);
                return false;
            }
        }
        #endregion

        #region IAddInModule Members
        public void Launch(AddInHost host)
        {
            try
            {
                _host = host;

                // Entry parameters are positional: [0] page name; [1] log file name and [2] log
                // level when there are at least three; [3] the messenger e-mail for page
                // "Messenger", otherwise the graph flag, when there are four or more.
                IList parameters = _host.EntryPointParameters;

                // If there's none, then just leave
                if ((parameters == null) || (parameters.Count == 0))
                {
                    // With no parameters no page is opened and the logger is not set up.
                    return;
                }

                // The logger is set up before the extender check because that branch logs.
                loadPreferences();
                // Don't allow the addin to be used on an Extender
                if ((_host.MediaCenterEnvironment != null) &&
                    !((bool)_host.MediaCenterEnvironment.Capabilities["console"]))
                {
                    logger.Log(Level.Debug, "Called from an extender, exiting...", null);
                    return;
                }
                // graphEnabled stays false unless parameter [3] is given on a page other than
                // Messenger.
                graphEnabled = false;
                page = (string)parameters[0];
                if (parameters.Count >= 4)
                {
                    if (page.Equals("Messenger"))
                    {
                        eMail = (string)parameters[3];
                        isMessenger = true;
                    }
                    else
                        graphEnabled = (bool)parameters[3];
                }
                if (parameters.Count >= 3)
                {
                    logFileName = (string)parameters[1];
                    logLevel = (int)parameters[2];
                }
                if (!isMessenger)
                {
                    logger.Log(Level.Debug, "Loading media control library...", null);
                    // Media is bound to the playing item by its Title metadata in partial
                    // file-name mode when that exists; otherwise it is created with the (false,
                    // false) form.
                    MediaExperience windowsMedia = _host.MediaCenterEnvironment.MediaExperience;
                    string mediaTitle = "";
                    if ((windowsMedia != null) && (windowsMedia.MediaMetadata != null) && (windowsMedia.MediaMetadata.ContainsKey("Title")))
                    {
                        mediaTitle = (string)windowsMedia.MediaMetadata["Title"];
                        Media = new MediaAPI.MediaAPI(mediaTitle, FileNameMode.Partial);
                        Media.load();
                        logger.Log(Level.Debug, "Media control library loaded (" + mediaTitle + ")", null);
                    }
                    else
                    {
                        Media = new MediaAPI.MediaAPI(false, false);
                        Media.load();
                        logger.Log(Level.Debug, "Media control library loaded", null);
                    }
                    // Records the handle so FFDShowActiveInstance can report which instance is
                    // bound.
                    FFDShowInstanceHandle = Media.FFDShow.FFDShowInstanceHandle;
                    if (graphEnabled)
                        enableGraphData();

                    // We don't have any streams
                    if ((page.Equals("Streams")) && (!Media.isFFDShowActive))
                        return;
                }
                else
                {
                    // Messenger pages skip Media entirely and create a communicator that receives
                    // this object.
                    mcmlCommunicator = new MCMLCommunicator(this);
                }
                logger.Log(Level.Debug, "Loading the MCML page : " + page, null);

                // A new local dictionary is used here, so the properties field is left unchanged;
                // the page reaches this object through the "MCMLAddin" key.
                Dictionary<string, object> properties = new Dictionary<string, object>();
                properties["MCMLAddin"] = this;

                s_session = new HistoryOrientedPageSession();
                // The page is loaded by name from the MediaControl.Resources resources of the
                // MediaControl assembly.
                s_session.GoToPage("resx://MediaControl/MediaControl.Resources/" + page, properties);
                logger.Log(Level.Debug, "MCML page " + page + " loaded successfully", null);
            }
            catch (Exception e)
            {
                // Errors are logged and not passed back to the host.
                logger.Log(Level.Error, "Error occurred", e);
            }
        }

        public void Launch(string page)
        {
            // Opens another page with the host stored by an earlier Launch call.
            Launch(_host, page);
        }

        /// <summary>
        /// Opens a page by name for an already running session. It always disposes Media and recreates
        /// it from the current playback title, or with the (false, false) form when there is no title. The
        /// "Streams" page is not opened when ffdshow is inactive. Logger setup runs at most once
        /// per instance, guarded by preferencesLoaded.
        /// </summary>
        public void Launch(AddInHost host, string page)
        {
            try
            {
                _host = host;

                // Init if needed
                if (!preferencesLoaded)
                {
                    // Whether setup has run is tracked per instance by preferencesLoaded, while
                    // the logger it fills is static.
                    loadPreferences();
                    preferencesLoaded = true;
                }

                logger.Log(Level.Debug, "Loading media control library...", null);
                if (Media != null)
                    Media.Dispose();
                MediaExperience windowsMedia = _host.MediaCenterEnvironment.MediaExperience;
                string mediaTitle = "";
                if ((windowsMedia != null) && (windowsMedia.MediaMetadata != null) && (windowsMedia.MediaMetadata.ContainsKey("Title")))
                {
                    mediaTitle = (string)windowsMedia.MediaMetadata["Title"];
                    Media = new MediaAPI.MediaAPI(mediaTitle, FileNameMode.Partial);
                    Media.load();
                    logger.Log(Level.Debug, "Media control library loaded (" + mediaTitle + ")", null);
                }
                else
                {
                    Media = new MediaAPI.MediaAPI(false, false);
                    Media.load();
                    logger.Log(Level.Debug, "Media control library loaded", null);
                }
                // We don't have any streams
                if ((page.Equals("Streams")) && (!Media.isFFDShowActive))
                    return;
                // Unlike the first Launch overload, stream data is not reloaded here, even when
                // graphEnabled is set.
                FFDShowInstanceHandle = Media.FFDShow.FFDShowInstanceHandle;

                // Create a properties dictionary and add the MCML addin object to it so that
                // the UI can access this object. The object can be accessed in the VisualPage at run-time.
                properties.Clear();
                // The properties field is cleared first, so the MCMLAddin entry is the only one
                // passed to the page.
                properties["MCMLAddin"] = this;

                // Stores the name for the Uninitialize log before navigation.
                this.page = page;

                // Display a paged UI with the HistoryOrientedPageSession object
                if (page != null)
                {
                    s_session = new HistoryOrientedPageSession();
                    s_session.GoToPage("resx://MediaControl/MediaControl.Resources/" + page, properties);
                    logger.Log(Level.Debug, "MCML page " + page + " loaded successfully", null);
                    // Only the parameter is cleared; this.page keeps the name.
                    page = null;
                }
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error occurred", e);
            }
        }
        #endregion
    }
}
