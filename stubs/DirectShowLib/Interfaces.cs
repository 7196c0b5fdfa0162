// Stands in for DirectShowLib (the DirectShow interop library): declarations only of the COM interfaces that
// GraphAPI uses, with their real IIDs and their methods in vtable order up to the last one GraphAPI calls.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
	/// <summary>
	/// Declares no methods, unlike DirectShowLib's IFilterGraph, which declares the filter graph's
	/// methods; here it only types FilterInfo.pGraph, which DirectShowUtil releases without calling
	/// anything on it.
	/// </summary>
	[ComImport, Guid("56a8689f-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IFilterGraph
	{
	}

	/// <summary>
	/// Derives from no interface here, while DirectShowLib's IGraphBuilder derives from
	/// IFilterGraph; in this stub an IGraphBuilder becomes an IFilterGraph only through a runtime
	/// cast (a QueryInterface), not implicitly.
	/// </summary>
	[ComImport, Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IGraphBuilder
	{
		// IFilterGraph
		[PreserveSig] int AddFilter([In] IBaseFilter pFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);
		[PreserveSig] int RemoveFilter([In] IBaseFilter pFilter);
		[PreserveSig] int EnumFilters(out IEnumFilters ppEnum);
	}

	[ComImport, Guid("56a86893-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IEnumFilters
	{
		[PreserveSig] int Next([In] int cFilters, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IBaseFilter[] ppFilter, [In] IntPtr pcFetched);
		[PreserveSig] int Skip([In] int cFilters);
		[PreserveSig] int Reset();
	}

	[ComImport, Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IBaseFilter
	{
		// IPersist
		[PreserveSig] int GetClassID(out Guid pClassID);
		// IMediaFilter
		[PreserveSig] int Stop();
		[PreserveSig] int Pause();
		[PreserveSig] int Run([In] long tStart);
		[PreserveSig] int GetState([In] int dwMilliSecsTimeout, out FilterState filtState);
		[PreserveSig] int SetSyncSource([In] IntPtr pClock);
		[PreserveSig] int GetSyncSource(out IntPtr pClock);
		// IBaseFilter
		[PreserveSig] int EnumPins(out IEnumPins ppEnum);
		[PreserveSig] int FindPin([In, MarshalAs(UnmanagedType.LPWStr)] string Id, out IPin ppPin);
		[PreserveSig] int QueryFilterInfo(out FilterInfo pInfo);
	}

	[ComImport, Guid("56a86892-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IEnumPins
	{
		[PreserveSig] int Next([In] int cPins, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IPin[] ppPins, [In] IntPtr pcFetched);
	}

	[ComImport, Guid("56a86891-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPin
	{
		[PreserveSig] int Connect([In] IPin pReceivePin, [In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
		[PreserveSig] int ReceiveConnection([In] IPin pReceivePin, [In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
		[PreserveSig] int Disconnect();
		[PreserveSig] int ConnectedTo(out IPin ppPin);
		[PreserveSig] int ConnectionMediaType([Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
		[PreserveSig] int QueryPinInfo(out PinInfo pInfo);
		[PreserveSig] int QueryDirection(out PinDirection pPinDir);
		[PreserveSig] int QueryId([MarshalAs(UnmanagedType.LPWStr)] out string Id);
	}

	[ComImport, Guid("56a868a6-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IFileSourceFilter
	{
		[PreserveSig] int Load([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
		[PreserveSig] int GetCurFile([MarshalAs(UnmanagedType.LPWStr)] out string pszFileName, [Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
	}

	[ComImport, Guid("36b73880-c2c8-11cf-8b46-00805f6cef60"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMediaSeeking
	{
		[PreserveSig] int GetCapabilities(out AMSeekingSeekingCapabilities pCapabilities);
		[PreserveSig] int CheckCapabilities(ref AMSeekingSeekingCapabilities pCapabilities);
		[PreserveSig] int IsFormatSupported([In, MarshalAs(UnmanagedType.LPStruct)] Guid pFormat);
		[PreserveSig] int QueryPreferredFormat(out Guid pFormat);
		[PreserveSig] int GetTimeFormat(out Guid pFormat);
		[PreserveSig] int IsUsingTimeFormat([In, MarshalAs(UnmanagedType.LPStruct)] Guid pFormat);
		[PreserveSig] int SetTimeFormat([In, MarshalAs(UnmanagedType.LPStruct)] Guid pFormat);
		[PreserveSig] int GetDuration(out long pDuration);
	}

	[ComImport, Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IMediaControl
	{
		[PreserveSig] int Run();
		[PreserveSig] int Pause();
		[PreserveSig] int Stop();
		[PreserveSig] int GetState([In] int msTimeout, out FilterState pfs);
	}

	[ComImport, Guid("56a868b2-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IMediaPosition
	{
		[PreserveSig] int get_Duration(out double pLength);
		[PreserveSig] int put_CurrentPosition([In] double llTime);
		[PreserveSig] int get_CurrentPosition(out double pllTime);
	}

	/// <summary>
	/// Declares no methods, unlike DirectShowLib's IMediaEventEx with its event queue and
	/// notification methods; here the graph's event interface can be obtained by a cast, but no
	/// events can be read or waited on.
	/// </summary>
	[ComImport, Guid("56a868c0-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IMediaEventEx
	{
	}

	/// <summary>
	/// Empty like the next two declarations, whereas DirectShowLib declares the methods of the
	/// video window, audio and video interfaces; a cast to any of them succeeds when the graph
	/// supports it, but nothing can be called through it.
	/// </summary>
	[ComImport, Guid("56a868b4-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IVideoWindow
	{
	}

	[ComImport, Guid("56a868b3-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IBasicAudio
	{
	}

	[ComImport, Guid("56a868b5-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IBasicVideo
	{
	}

	[ComImport, Guid("329bb360-f6ea-11d1-9038-00a0c9697298"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IBasicVideo2
	{
		// IBasicVideo
		[PreserveSig] int get_AvgTimePerFrame(out double pAvgTimePerFrame);
		[PreserveSig] int get_BitRate(out int pBitRate);
		[PreserveSig] int get_BitErrorRate(out int pBitErrorRate);
		[PreserveSig] int get_VideoWidth(out int pVideoWidth);
		[PreserveSig] int get_VideoHeight(out int pVideoHeight);
		[PreserveSig] int put_SourceLeft(int SourceLeft);
		[PreserveSig] int get_SourceLeft(out int pSourceLeft);
		[PreserveSig] int put_SourceWidth(int SourceWidth);
		[PreserveSig] int get_SourceWidth(out int pSourceWidth);
		[PreserveSig] int put_SourceTop(int SourceTop);
		[PreserveSig] int get_SourceTop(out int pSourceTop);
		[PreserveSig] int put_SourceHeight(int SourceHeight);
		[PreserveSig] int get_SourceHeight(out int pSourceHeight);
		[PreserveSig] int put_DestinationLeft(int DestinationLeft);
		[PreserveSig] int get_DestinationLeft(out int pDestinationLeft);
		[PreserveSig] int put_DestinationWidth(int DestinationWidth);
		[PreserveSig] int get_DestinationWidth(out int pDestinationWidth);
		[PreserveSig] int put_DestinationTop(int DestinationTop);
		[PreserveSig] int get_DestinationTop(out int pDestinationTop);
		[PreserveSig] int put_DestinationHeight(int DestinationHeight);
		[PreserveSig] int get_DestinationHeight(out int pDestinationHeight);
		[PreserveSig] int SetSourcePosition(int Left, int Top, int Width, int Height);
		[PreserveSig] int GetSourcePosition(out int pLeft, out int pTop, out int pWidth, out int pHeight);
		[PreserveSig] int SetDefaultSourcePosition();
		[PreserveSig] int SetDestinationPosition(int Left, int Top, int Width, int Height);
		[PreserveSig] int GetDestinationPosition(out int pLeft, out int pTop, out int pWidth, out int pHeight);
		[PreserveSig] int SetDefaultDestinationPosition();
		[PreserveSig] int GetVideoSize(out int pWidth, out int pHeight);
	}

	[ComImport, Guid("FA2AA8F9-8B62-11D0-A520-000000000000"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IAMExtendedSeeking
	{
		[PreserveSig] int get_ExSeekCapabilities(out int pExCapabilities);
		[PreserveSig] int get_MarkerCount(out int pMarkerCount);
		[PreserveSig] int get_CurrentMarker(ref int pCurrentMarker);
		[PreserveSig] int GetMarkerTime([In] int MarkerNum, out double pMarkerTime);
		[PreserveSig] int GetMarkerName([In] int MarkerNum, [MarshalAs(UnmanagedType.BStr)] out string pbstrMarkerName);
	}

	[ComImport, Guid("B196B28B-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISpecifyPropertyPages
	{
		[PreserveSig] int GetPages(out DsCAUUID pPages);
	}

	[ComImport, Guid("b79bb0b1-33c1-11d1-abe1-00a0c905f375"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IFilterMapper3
	{
		// IFilterMapper2
		[PreserveSig] int CreateCategory([In, MarshalAs(UnmanagedType.LPStruct)] Guid clsidCategory, [In] int dwCategoryMerit, [In, MarshalAs(UnmanagedType.LPWStr)] string Description);
		[PreserveSig] int UnregisterFilter([In, MarshalAs(UnmanagedType.LPStruct)] Guid pclsidCategory, [In, MarshalAs(UnmanagedType.LPWStr)] string szInstance, [In, MarshalAs(UnmanagedType.LPStruct)] Guid Filter);
		[PreserveSig] int RegisterFilter([In, MarshalAs(UnmanagedType.LPStruct)] Guid clsidFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string Name, [In] IntPtr ppMoniker,
			[In, MarshalAs(UnmanagedType.LPStruct)] Guid pclsidCategory, [In, MarshalAs(UnmanagedType.LPWStr)] string szInstance, [In] IntPtr prf2);
		[PreserveSig] int EnumMatchingFilters(out IEnumMoniker ppEnum, [In] int dwFlags, [In, MarshalAs(UnmanagedType.Bool)] bool bExactMatch, [In] int dwMerit,
			[In, MarshalAs(UnmanagedType.Bool)] bool bInputNeeded, [In] int cInputTypes, [In] IntPtr pInputTypes, [In] IntPtr pMedIn, [In] IntPtr pPinCategoryIn,
			[In, MarshalAs(UnmanagedType.Bool)] bool bRender, [In, MarshalAs(UnmanagedType.Bool)] bool bOutputNeeded, [In] int cOutputTypes, [In] IntPtr pOutputTypes,
			[In] IntPtr pMedOut, [In] IntPtr pPinCategoryOut);
		// IFilterMapper3
		[PreserveSig] int GetICreateDevEnum(ref ICreateDevEnum ppEnum);
	}

	[ComImport, Guid("29840822-5B84-11D0-BD3B-00A0C911CE86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICreateDevEnum
	{
		[PreserveSig] int CreateClassEnumerator([In, MarshalAs(UnmanagedType.LPStruct)] Guid pType, out IEnumMoniker ppEnumMoniker, [In] CDef dwFlags);
	}

	[ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPropertyBag
	{
		[PreserveSig] int Read([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [MarshalAs(UnmanagedType.Struct)] out object pVar, [In, MarshalAs(UnmanagedType.IUnknown)] object pErrorLog);
	}
}
