using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using log4net.Core;
using Microsoft.Win32;

namespace MediaAPI
{
	/// <summary>
	/// How a title is matched against the file an ffdshow instance plays
	/// </summary>
	public enum FileNameMode
	{
		/// <summary>
		/// The title is contained in the file name
		/// </summary>
		Partial
	}

	/// <summary>
	/// Media control of one ffdshow instance: playback, bookmarks, audio devices, graphs.
	/// </summary>
	public class MediaAPI : IDisposable
	{
		#region Variables
		private const string productKey = @"SOFTWARE\RallaTo\MediaControl";
		private const string bookmarksKey = productKey + @"\Bookmarks";
		/// <summary>
		/// Streams are read through GraphAPI instead of ffdshow
		/// </summary>
		public static bool useGraph = false;
		private int handle;
		private string title;
		private FFDShowAPI.FFDShowAPI ffdshow = new FFDShowAPI.FFDShowAPI(0);
		/// <summary>
		/// File name -> ArrayList of "seconds" or "seconds;imagepath"
		/// </summary>
		private Hashtable bookmarks;
		#endregion

		#region Constructors
		/// <summary>
		/// Controls the first running ffdshow instance (no caller sets the flags)
		/// </summary>
		public MediaAPI(bool option1, bool option2)
		{
		}

		/// <summary>
		/// Controls the ffdshow instance owning this remote window
		/// </summary>
		public MediaAPI(int handle)
		{
			this.handle = handle;
		}

		/// <summary>
		/// Controls the ffdshow instance whose source file matches the title
		/// </summary>
		public MediaAPI(string title, FileNameMode mode)
		{
			this.title = title;
		}

		/// <summary>
		/// Finds the ffdshow instance to control; false when there is none
		/// </summary>
		public bool load()
		{
			foreach (FFDShowAPI.FFDShowInstance instance in FFDShowAPI.FFDShowAPI.getFFDShowInstances())
			{
				if (handle != 0 ? instance.handle == handle
					: title == null || (instance.fileName != null && instance.fileName.IndexOf(title, StringComparison.OrdinalIgnoreCase) >= 0))
				{
					ffdshow = new FFDShowAPI.FFDShowAPI(instance.handle);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Stops controlling the instance
		/// </summary>
		public void Dispose()
		{
			ffdshow = new FFDShowAPI.FFDShowAPI(0);
		}
		#endregion

		#region ffdshow
		/// <summary>
		/// The controlled instance (handle 0 when none)
		/// </summary>
		public FFDShowAPI.FFDShowAPI FFDShow
		{
			get { return ffdshow; }
		}

		public bool isFFDShowActive
		{
			get { return ffdshow.checkFFDShowStillActive(); }
		}

		public string getFileName()
		{
			return ffdshow.getFileName();
		}

		/// <summary>
		/// Position in seconds
		/// </summary>
		public long getCurrentTime()
		{
			return ffdshow.getCurrentTime();
		}

		public void setCurrentTime(int seconds)
		{
			ffdshow.setCurrentTime(seconds);
		}

		public void enableROTRegistration()
		{
			ffdshow.setAddToROT(true);
		}

		public void releaseROTRegistration()
		{
			ffdshow.setAddToROT(false);
		}

		/// <summary>
		/// Installation folder of the product
		/// </summary>
		public string ApplicationPath
		{
			get
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(productKey))
					return (string)key.GetValue("InstallDir");
			}
		}
		#endregion

		#region Bookmarks
		/// <summary>
		/// Bookmarks of every file: file name -> ArrayList of "seconds" or "seconds;imagepath"
		/// </summary>
		public Hashtable Bookmarks
		{
			get
			{
				if (bookmarks == null)
				{
					bookmarks = new Hashtable();
					using (RegistryKey key = Registry.CurrentUser.CreateSubKey(bookmarksKey))
						foreach (string file in key.GetValueNames())
							bookmarks[file] = new ArrayList((string[])key.GetValue(file));
				}
				return bookmarks;
			}
		}

		/// <summary>
		/// Bookmarks the playing file at this position with a snapshot of the frame. Returns the
		/// image path, or null without image.
		/// </summary>
		public string setBookmark(int seconds)
		{
			string file = getFileName();
			if (file == null)
				return null;
			string folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MediaControl"), "Bookmarks");
			string prefix = Path.GetFileNameWithoutExtension(file) + "_" + seconds + "_";
			Directory.CreateDirectory(folder);
			string[] before = Directory.GetFiles(folder, prefix + "*.bmp");
			ffdshow.captureImage(folder, prefix);
			// ffdshow writes the image with the next frame: wait up to a second for it
			string image = null;
			for (int i = 0; i < 10 && image == null; i++)
			{
				foreach (string f in Directory.GetFiles(folder, prefix + "*.bmp"))
					if (Array.IndexOf(before, f) < 0)
						image = f;
				if (image == null)
					Thread.Sleep(100);
			}
			ArrayList list = (ArrayList)Bookmarks[file] ?? new ArrayList();
			list.Add(image == null ? seconds.ToString() : seconds + ";" + image);
			bookmarks[file] = list;
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(bookmarksKey))
				key.SetValue(file, list.ToArray(typeof(string)), RegistryValueKind.MultiString);
			return image;
		}

		/// <summary>
		/// Deletes the bookmarks (and their images) of a file, of every file when file is null
		/// </summary>
		public void deleteBookmarks(string file)
		{
			Hashtable all = Bookmarks;
			ArrayList files = new ArrayList(file == null ? all.Keys : (ICollection)new string[] { file });
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(bookmarksKey))
				foreach (string f in files)
				{
					foreach (string bookmark in (ArrayList)all[f] ?? new ArrayList())
					{
						string[] parts = bookmark.Split(';');
						if (parts.Length > 1 && File.Exists(parts[1]))
							File.Delete(parts[1]);
					}
					all.Remove(f);
					key.DeleteValue(f, false);
				}
		}
		#endregion

		#region Audio devices
		private List<string> soundDevices(string property)
		{
			List<string> list = new List<string>();
			try
			{
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SoundDevice"))
					foreach (ManagementObject device in searcher.Get())
						list.Add((string)device[property]);
			}
			catch (Exception e)
			{
				if (GraphAPI.Logger != null)
					GraphAPI.Logger.Log(Level.Error, "Cannot list the audio devices", e);
			}
			return list;
		}

		/// <summary>
		/// Names of the system's audio devices
		/// </summary>
		public List<string> AudioDevices
		{
			get { return soundDevices("Name"); }
		}

		/// <summary>
		/// Descriptions of the system's audio devices, in the order of AudioDevices
		/// </summary>
		public List<string> AudioDevicesDescription
		{
			get { return soundDevices("Description"); }
		}

		/// <summary>
		/// Index in AudioDevices of the device used from the next start of Media Center
		/// </summary>
		public int DefaultAudioDevice
		{
			get
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(productKey))
					return (int)key.GetValue("DefaultAudioDevice", 0);
			}
			set
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(productKey))
					key.SetValue("DefaultAudioDevice", value, RegistryValueKind.DWord);
			}
		}
		#endregion

		#region Graphs and windows
		/// <summary>
		/// Puts ffdshow into every running graph; returns how many got it (0 without Running Object Table)
		/// </summary>
		public static int addFFDShowToGraphs()
		{
			int count = 0;
			using (DisposalCleanup cleanup = new DisposalCleanup())
			{
				try
				{
					foreach (List<GraphAPI.GraphInfo> graphs in GraphAPI.GetAllRunningObjectTable(cleanup).Values)
						foreach (GraphAPI.GraphInfo graph in graphs)
							if (GraphAPI.addFFDShowToGraph(graph))
								count++;
				}
				catch (Exception e)
				{
					if (GraphAPI.Logger != null)
						GraphAPI.Logger.Log(Level.Error, "Cannot add ffdshow to the running graphs", e);
				}
			}
			return count;
		}

		/// <summary>
		/// Minimizes then restores the Media Center window
		/// </summary>
		public static void MinimizeMaximizeWMC()
		{
			foreach (Process process in Process.GetProcessesByName("ehshell"))
			{
				Win32.ShowWindow(process.MainWindowHandle, 6);
				Win32.ShowWindow(process.MainWindowHandle, 9);
			}
		}
		#endregion
	}
}
