// Stands in for DirectShowLib (the DirectShow interop library): declarations only of the structs, enums and
// helpers that GraphAPI uses, with the layouts and values of the DirectShow SDK.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
	/// <summary>AM_MEDIA_TYPE</summary>
	[StructLayout(LayoutKind.Sequential)]
	public class AMMediaType
	{
		public Guid majorType;
		public Guid subType;
		[MarshalAs(UnmanagedType.Bool)] public bool fixedSizeSamples;
		[MarshalAs(UnmanagedType.Bool)] public bool temporalCompression;
		public int sampleSize;
		public Guid formatType;
		public IntPtr unkPtr;
		public int formatSize;
		public IntPtr formatPtr;
	}

	/// <summary>FILTER_INFO</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct FilterInfo
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string achName;
		public IFilterGraph pGraph;
	}

	/// <summary>PIN_INFO</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct PinInfo
	{
		public IBaseFilter filter;
		public PinDirection dir;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string name;
	}

	/// <summary>CAUUID: counted array of property page class ids</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DsCAUUID
	{
		public int cElems;
		public IntPtr pElems;
	}

	/// <summary>PIN_DIRECTION</summary>
	public enum PinDirection { Input, Output }

	/// <summary>FILTER_STATE</summary>
	public enum FilterState { Stopped, Paused, Running }

	/// <summary>AM_SEEKING_SEEKING_CAPABILITIES</summary>
	[Flags]
	public enum AMSeekingSeekingCapabilities
	{
		CanSeekAbsolute = 0x1,
		CanSeekForwards = 0x2,
		CanGetDuration = 0x20
	}

	/// <summary>AMSTREAMSELECTINFO flags</summary>
	[Flags]
	public enum AMStreamSelectInfoFlags
	{
		Disabled = 0x0,
		Enabled = 0x1,
		Exclusive = 0x2
	}

	/// <summary>AMSTREAMSELECTENABLE flags (0 disables the group's streams)</summary>
	[Flags]
	public enum AMStreamSelectEnableFlags
	{
		Disable = 0x0,
		Enable = 0x1
	}

	/// <summary>CDEF_* flags of ICreateDevEnum</summary>
	[Flags]
	public enum CDef
	{
		DevmonFilter = 0x80
	}

	/// <summary>HRESULT checks</summary>
	public static class DsError
	{
		/// <summary>Throws the exception of a failure HRESULT.</summary>
		public static void ThrowExceptionForHR(int hr)
		{
			if (hr < 0)
				Marshal.ThrowExceptionForHR(hr);
		}
	}

	/// <summary>Freeing of DirectShow structures</summary>
	public static class DsUtils
	{
		/// <summary>Frees the format block and the IUnknown of a media type.</summary>
		public static void FreeAMMediaType(AMMediaType mediaType)
		{
			if (mediaType.formatSize != 0)
				Marshal.FreeCoTaskMem(mediaType.formatPtr);
			if (mediaType.unkPtr != IntPtr.Zero)
				Marshal.Release(mediaType.unkPtr);
			mediaType.formatSize = 0;
			mediaType.formatPtr = IntPtr.Zero;
			mediaType.unkPtr = IntPtr.Zero;
		}

		/// <summary>Releases the filter held by a pin info.</summary>
		public static void FreePinInfo(PinInfo pinInfo)
		{
			if (pinInfo.filter != null)
				Marshal.ReleaseComObject(pinInfo.filter);
		}
	}
}
