namespace MediaAPI.FFDShowAPI
{
	/// <summary>
	/// ffdshow's remote-control numbers.
	/// </summary>
	public class FFDShowConstants
	{
		/// <summary>
		/// Parameter ids (IDFF_...) read and written through the remote control
		/// </summary>
		public enum FFDShowDataId
		{
			IDFF_isPostproc = 106,
			IDFF_lumGain = 201,
			IDFF_lumOffset = 202,
			IDFF_hue = 203,
			IDFF_saturation = 204,
			IDFF_isPictProp = 205,
			IDFF_isSharpen = 401,
			IDFF_isNoise = 501,
			IDFF_isResize = 701,
			IDFF_resizeDx = 702,
			IDFF_isAspect = 704,
			IDFF_resizeDy = 705,
			IDFF_isCropNzoom = 712,
			/// <summary>
			/// cropNzoomMode: 0 zoom, 1 crop, 2 pan and scan, 3 to 5 auto-crop
			/// </summary>
			IDFF_autoCropMethod = 713,
			IDFF_cropLeft = 715,
			IDFF_cropRight = 716,
			IDFF_cropTop = 717,
			IDFF_cropBottom = 718,
			IDFF_resizeMode = 728,
			IDFF_isSubtitles = 801,
			IDFF_fontSizeP = 803,
			IDFF_subPosX = 810,
			IDFF_subPosY = 811,
			IDFF_subDelay = 812,
			IDFF_subFilename = 821,
			IDFF_isDeinterlace = 1401,
			IDFF_videoDelay = 1801,
			IDFF_grabPath = 2004,
			IDFF_grabPrefix = 2005
		}
	}

	/// <summary>
	/// ffdshow play state (GETSTATE answer)
	/// </summary>
	public enum PlayState
	{
		NotAvailable = -1,
		Stop = 0,
		Pause = 1,
		Run = 2
	}

	/// <summary>
	/// An audio or subtitle stream of an ffdshow instance
	/// </summary>
	public class Stream
	{
		public int id;
		public string name;
		public string languageName;
		public bool enabled;
	}

	/// <summary>
	/// A running ffdshow instance: its remote-control window and the file it plays
	/// </summary>
	public class FFDShowInstance
	{
		public int handle;
		public string fileName;
	}
}
