using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Globalization;
using System.Management;

using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;

using DirectShowLib;

using System.Windows.Forms;


namespace MediaAPI
{
	/// <summary>
	/// Access to running DirectShow graphs.
	/// </summary>
	public class GraphAPI : IDisposable
	{
		/// <summary>
		/// Maximum streams to keep
		/// </summary>
		protected const int MAX_STREAMS = 100;
		/// <summary>
		/// Main ffdshow decoder Filter Name
		/// </summary>
		private static String ffdshowVideoDecoderName  = "ffdshow MPEG-4 Video Decoder";

		/// <summary>
		/// Main ffdshow decoder Filter Name
		/// </summary>
		private static string ffdshowVideoDecoderName2 = "ffdshow Video Decoder";

		/// <summary>
		/// ffdshow raw decoder Filter Name
		/// </summary>
		private static String ffdshowRawVideoName = "ffdshow raw video filter";
        /// <summary>
        /// Window event message
        /// </summary>
        protected const int WM_GRAPHNOTIFY = 0x8000 + 1;	// message from graph
        /// <summary>
        /// Window event type
        /// </summary>
        protected const int WS_CHILD = 0x40000000;	// attributes:child window
        /// <summary>
        /// Clipping for children
        /// </summary>
        protected const int WS_CLIPCHILDREN = 0x02000000;
        /// <summary>
        /// Clipping for siblings
        /// </summary>
        protected const int WS_CLIPSIBLINGS = 0x04000000;
        /// <summary>
        /// Logging variables
        /// </summary>
        static private Logger logger=null;

        /// <summary>
        /// Global disposal cleanup
        /// </summary>
        private DisposalCleanup gdc = new DisposalCleanup();
        #region Structs
		/// <summary>
		/// Chapter information
		/// </summary>
		public struct ChapterInfo
		{
			/// <summary>
			/// Name of the chapter
			/// </summary>
			public string	Name;
			/// <summary>
			/// Position in seconds
			/// </summary>
			public double	Position;
			/// <summary>
			/// Curent Chapter position
			/// </summary>
			public bool		isCurrent;
			/// <summary>
			/// Source filter
			/// </summary>
			public string	Filter;
		}
        #endregion

		/// <summary>
		/// Strings.
		/// </summary>
		public class Strings
		{
			/// <summary>
			/// Unknown language name
			/// </summary>
			public static readonly string Unknown = "unknown";
		}

        #region imports

		/// <summary>
		/// Connecting to the COM System
		/// </summary>
		/// <param name="clsid"></param>
		/// <param name="inner"></param>
		/// <param name="context"></param>
		/// <param name="uuid"></param>
		/// <param name="rReturnedComObject"></param>
		/// <returns></returns>
		[DllImport("ole32.Dll")]
		public static extern uint CoCreateInstance(
			ref Guid clsid,
			[MarshalAs(UnmanagedType.IUnknown)] object inner,
			CLSCTX context,
			ref Guid uuid,
			[MarshalAs(UnmanagedType.IUnknown)] out object rReturnedComObject);

		/// <summary>
		/// CLSCTX.
		/// </summary>
		public enum CLSCTX : uint
		{
			/// <summary>
			/// CLSCTX_INPROC_SERVER
			/// </summary>
			CLSCTX_INPROC_SERVER			= 0x1,
			/// <summary>
			/// CLSCTX_INPROC_HANDLER
			/// </summary>
			CLSCTX_INPROC_HANDLER			= 0x2,
			/// <summary>
			/// CLSCTX_LOCAL_SERVER
			/// </summary>
			CLSCTX_LOCAL_SERVER				= 0x4,
			/// <summary>
			/// CLSCTX_INPROC_SERVER16
			/// </summary>
			CLSCTX_INPROC_SERVER16			= 0x8,
			/// <summary>
			/// CLSCTX_REMOTE_SERVER
			/// </summary>
			CLSCTX_REMOTE_SERVER			= 0x10,
			/// <summary>
			/// CLSCTX_INPROC_HANDLER16
			/// </summary>
			CLSCTX_INPROC_HANDLER16			= 0x20,
			/// <summary>
			/// CLSCTX_RESERVED1
			/// </summary>
			CLSCTX_RESERVED1				= 0x40,
			/// <summary>
			/// CLSCTX_RESERVED2
			/// </summary>
			CLSCTX_RESERVED2				= 0x80,
			/// <summary>
			/// CLSCTX_RESERVED3
			/// </summary>
			CLSCTX_RESERVED3				= 0x100,
			/// <summary>
			/// CLSCTX_RESERVED4
			/// </summary>
			CLSCTX_RESERVED4				= 0x200,
			/// <summary>
			/// CLSCTX_NO_CODE_DOWNLOAD
			/// </summary>
			CLSCTX_NO_CODE_DOWNLOAD			= 0x400,
			/// <summary>
			/// CLSCTX_RESERVED5
			/// </summary>
			CLSCTX_RESERVED5				= 0x800,
			/// <summary>
			/// CLSCTX_NO_CUSTOM_MARSHAL
			/// </summary>
			CLSCTX_NO_CUSTOM_MARSHAL		= 0x1000,
			/// <summary>
			/// CLSCTX_ENABLE_CODE_DOWNLOAD
			/// </summary>
			CLSCTX_ENABLE_CODE_DOWNLOAD		= 0x2000,
			/// <summary>
			/// CLSCTX_NO_FAILURE_LOG
			/// </summary>
			CLSCTX_NO_FAILURE_LOG			= 0x4000,
			/// <summary>
			/// CLSCTX_DISABLE_AAA
			/// </summary>
			CLSCTX_DISABLE_AAA				= 0x8000,
			/// <summary>
			/// CLSCTX_ENABLE_AAA
			/// </summary>
			CLSCTX_ENABLE_AAA				= 0x10000,
			/// <summary>
			/// CLSCTX_FROM_DEFAULT_CONTEXT
			/// </summary>
			CLSCTX_FROM_DEFAULT_CONTEXT		= 0x20000,
			/// <summary>
			/// CLSCTX_ACTIVATE_32_BIT_SERVER
			/// </summary>
			CLSCTX_ACTIVATE_32_BIT_SERVER	= 0x40000,
			/// <summary>
			/// CLSCTX_ACTIVATE_64_BIT_SERVER
			/// </summary>
			CLSCTX_ACTIVATE_64_BIT_SERVER	= 0x80000,
			/// <summary>
			/// CLSCTX_ENABLE_CLOAKING
			/// </summary>
			CLSCTX_ENABLE_CLOAKING			= 0x100000,
			/// <summary>
			/// CLSCTX_PS_DLL
			/// </summary>
			CLSCTX_PS_DLL					= 0x80000000,
			/// <summary>
			/// CLSCTX_INPROC
			/// </summary>
			CLSCTX_INPROC					= CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
			/// <summary>
			/// CLSCTX_ALL
			/// </summary>
			CLSCTX_ALL						= CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER
		}

		/// <summary>
		/// GetLocaleInfo.
		/// kernel32.dll
		/// </summary>
		/// <param name="Locale"></param>
		/// <param name="LCType"></param>
		/// <param name="lpLCData"></param>
		/// <param name="cchData"></param>
		/// <returns></returns>
		[DllImportAttribute("kernel32.dll", EntryPoint = "GetLocaleInfo", CharSet = CharSet.Unicode)]
		public static extern int GetLocaleInfo(int Locale, int LCType, [In, MarshalAs(UnmanagedType.LPWStr)]string lpLCData, int cchData);
		/// <summary>
		/// LC Language Info.
		/// </summary>
		public static int LOCALE_ILANGUAGE       = int.Parse("1",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_SLANGUAGE
		/// </summary>
		public static int LOCALE_SLANGUAGE       = int.Parse("2",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_SENGLANGUAGE
		/// </summary>
		public static int LOCALE_SENGLANGUAGE    = int.Parse("1001",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_SABBREVLANGNAME
		/// </summary>
		public static int LOCALE_SABBREVLANGNAME = int.Parse("3",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_SNATIVELANGNAME
		/// </summary>
		public static int LOCALE_SNATIVELANGNAME = int.Parse("4",NumberStyles.HexNumber);
		/// <summary>
		/// LC Country Info.
		/// </summary>
		public static int LOCALE_ICOUNTRY        = int.Parse("5",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_SCOUNTRY
		/// </summary>
		public static int LOCALE_SCOUNTRY        = int.Parse("6",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_SENGCOUNTRY
		/// </summary>
		public static int LOCALE_SENGCOUNTRY     = int.Parse("1002",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_SABBREVCTRYNAME
		/// </summary>
		public static int LOCALE_SABBREVCTRYNAME = int.Parse("7",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_SNATIVECTRYNAME
		/// </summary>
		public static int LOCALE_SNATIVECTRYNAME = int.Parse("8",NumberStyles.HexNumber);
		/// <summary>
		/// LC Currency Info
		/// </summary>
		public static int LOCALE_SintLSYMBOL        = int.Parse("16",NumberStyles.HexNumber);
		/// <summary>
		/// LC Misc Info.
		/// </summary>
		public static int LOCALE_IDEFAULTLANGUAGE   = int.Parse("9",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_IDEFAULTCOUNTRY
		/// </summary>
		public static int LOCALE_IDEFAULTCOUNTRY    = int.Parse("A",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_IDEFAULTCODEPAGE
		/// </summary>
		public static int LOCALE_IDEFAULTCODEPAGE   = int.Parse("B",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_IDEFAULTANSICODEPAGE
		/// </summary>
		public static int LOCALE_IDEFAULTANSICODEPAGE=int.Parse("1004",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_IDEFAULTMACCODEPAGE
		/// </summary>
		public static int LOCALE_IDEFAULTMACCODEPAGE= int.Parse("1011",NumberStyles.HexNumber);
		/// <summary>
		/// LOCALE_IMEASURE
		/// </summary>
		public static int LOCALE_IMEASURE  = int.Parse("D",NumberStyles.HexNumber);

		/// <summary>
		/// GetRunningObjectTable.
		/// Ole32.dll
		/// </summary>
		/// <param name="reserved"></param>
		/// <param name="prot"></param>
		/// <returns></returns>
		[DllImport("ole32.dll")]
		public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

		/// <summary>
		/// CreateBindCtx.
		/// </summary>
		/// <param name="reserved"></param>
		/// <param name="ppbc"></param>
		/// <returns></returns>
		[DllImport("ole32.dll")]
		public static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);

		/// <summary>
		/// NetMessageBufferSend.
		/// NetApi32.dll
		/// </summary>
		/// <param name="servername"></param>
		/// <param name="msgname"></param>
		/// <param name="fromname"></param>
		/// <param name="buf"></param>
		/// <param name="buflen"></param>
		/// <returns></returns>
		[DllImport("Netapi32", CharSet = CharSet.Unicode)]
		private static extern int NetMessageBufferSend([MarshalAs(UnmanagedType.LPWStr)]string servername,
												[MarshalAs(UnmanagedType.LPWStr)]string msgname,
												[MarshalAs(UnmanagedType.LPWStr)]string fromname,
												[MarshalAs(UnmanagedType.LPWStr)]string buf,
												int buflen);

		/// <summary>
		/// OleCreatePropertyFrame
		/// </summary>
		/// <param name="hwndOwner"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="lpszCaption"></param>
		/// <param name="cObjects"></param>
		/// <param name="ppUnk"></param>
		/// <param name="cPages"></param>
		/// <param name="lpPageClsID"></param>
		/// <param name="lcid"></param>
		/// <param name="dwReserved"></param>
		/// <param name="lpvReserved"></param>
		/// <returns></returns>
		[DllImport("olepro32.dll")]
		public static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y,
												[MarshalAs(UnmanagedType.LPWStr)]string lpszCaption, int cObjects,
												[MarshalAs(UnmanagedType.Interface, ArraySubType = UnmanagedType.IUnknown)] ref object ppUnk,
												int cPages, IntPtr lpPageClsID, int lcid, int dwReserved, IntPtr lpvReserved);

		[DllImport("MMShellHook.dll")]
		private static extern IBaseFilter CreateFFDShowDecoder(IGraphBuilder graph);

		#endregion

		#region CLSID

		/// <summary>
		/// CLSID_VideoRenderer
		/// </summary>
		public static Guid CLSID_VideoRenderer				= new Guid( 0x70E102B0, 0x5556, 0x11CE, 0x97, 0xC0, 0x00, 0xAA, 0x00, 0x55, 0x59, 0x5A );
	
		/// <summary>
		/// CLSID_VideoRendererDefault
		/// </summary>
		public static Guid CLSID_VideoRendererDefault		= new Guid( 0x6BC1CFFA, 0x8FC1, 0x4261, 0xAC, 0x22, 0xCF, 0xB4, 0xCC, 0x38, 0xDB, 0x50 );	
	
		/// <summary>
		/// CLSID_VideoMixingRenderer
		/// </summary>
		public static Guid CLSID_VideoMixingRenderer		= new Guid( 0xB87BEB7B, 0x8D29, 0x423F, 0xAE, 0x4D, 0x65, 0x82, 0xC1, 0x01, 0x75, 0xAC );

		/// <summary>
		/// CLSID_VideoMixingRenderer9
		/// </summary>
		public static Guid CLSID_VideoMixingRenderer9		= new Guid( 0x51B4ABF3, 0x748F, 0x4E3B, 0xA2, 0x76, 0xC8, 0x28, 0x33, 0x0E, 0x92, 0x6A );
	
		/// <summary>
		/// CLSID_EnhancedVideoRenderer
		/// </summary>
		public static Guid CLSID_EnhancedVideoRenderer		= new Guid( 0xfa10746c, 0x9b63, 0x4b6c, 0xbc, 0x49, 0xfc, 0x30, 0xe, 0xa5, 0xf2, 0x56 );
		/// <summary>
		/// CLSID_FFDShowVideo
		/// </summary>
		public static Guid CLSID_FFDShowVideo				= new Guid( "04FE9017-F873-410E-871E-AB91661A4EF7" );
		/// <summary>
		/// CLSID_LegacyAmFilterCategory
		/// </summary>
		public static Guid CLSID_LegacyAmFilterCategory		= new Guid( "083863F1-70DE-11d0-BD40-00A0C911CE86" );
		/// <summary>
		/// IID_IffDecoder
		/// </summary>
		public static Guid IID_IffDecoder					= new Guid("00F99063-70D5-4bcc-9D88-3801F3E3881B");
		#endregion

		/// <summary>
		/// Logger object for class
		/// </summary>
		public static Logger Logger
		{
			get { return GraphAPI.logger; }
			set { GraphAPI.logger = value; }
		}

		#region IffDecoder

		/// <summary>
		/// IffDecoder.
		/// </summary>
		[System.Runtime.InteropServices.GuidAttribute("00F99063-70D5-4bcc-9D88-3801F3E3881B")]
		[System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
		public interface IffDecoder
		{
			/// <summary>
			/// compat_getParam
			/// </summary>
			/// <param name="paramID"></param>
			/// <param name="value"></param>
			/// <returns></returns>
			int compat_getParam(uint paramID, out int value);

			/// <summary>
			/// compat_getParam2
			/// </summary>
			/// <param name="paramID"></param>
			/// <returns></returns>
			int compat_getParam2(uint paramID);

			/// <summary>
			/// compat_putParam
			/// </summary>
			/// <param name="paramID"></param>
			/// <param name="value"></param>
			/// <returns></returns>
			int compat_putParam(uint paramID, int value);

			/// <summary>
			/// compat_getNumPresets
			/// </summary>
			/// <param name="value"></param>
			/// <returns></returns>
			int compat_getNumPresets(out uint value);

			/// <summary>
			/// compat_getPresetName
			/// </summary>
			/// <param name="i"></param>
			/// <param name="buf"></param>
			/// <param name="len"></param>
			/// <returns></returns>
			unsafe int compat_getPresetName(uint i, out string buf, uint len);
		
			/// <summary>
			/// compat_getActivePresetName
			/// </summary>
			/// <param name="buf"></param>
			/// <param name="len"></param>
			/// <returns></returns>
			unsafe int compat_getActivePresetName(out string buf, uint len);

			/// <summary>
			/// compat_setActivePreset
			/// </summary>
			/// <param name="name"></param>
			/// <param name="create"></param>
			/// <returns></returns>
			unsafe int compat_setActivePreset(String name, int create);

			/// <summary>
			/// compat_getAVIdimensions
			/// </summary>
			/// <param name="x"></param>
			/// <param name="y"></param>
			/// <returns></returns>
			int compat_getAVIdimensions(out uint x, out uint y);

			/// <summary>
			/// compat_getAVIfps
			/// </summary>
			/// <param name="fps1000"></param>
			/// <returns></returns>
			int compat_getAVIfps(out uint fps1000);

			/// <summary>
			/// compat_saveActivePreset
			/// </summary>
			/// <param name="name"></param>
			/// <returns></returns>
			unsafe int compat_saveActivePreset(string name);

			/// <summary>
			/// compat_saveActivePresetToFile
			/// </summary>
			/// <param name="flnm"></param>
			/// <returns></returns>
			unsafe int compat_saveActivePresetToFile(string flnm);

			/// <summary>
			/// compat_loadActivePresetFromFile
			/// </summary>
			/// <param name="flnm"></param>
			/// <returns></returns>
			unsafe int compat_loadActivePresetFromFile(string flnm);

			/// <summary>
			/// compat_removePreset
			/// </summary>
			/// <param name="name"></param>
			/// <returns></returns>
			unsafe int compat_removePreset(string name);
		
			/// <summary>
			/// compat_notifyParamsChanged
			/// </summary>
			/// <returns></returns>
			int compat_notifyParamsChanged();

			/// <summary>
			/// compat_getAVcodecVersion
			/// </summary>
			/// <param name="buf"></param>
			/// <param name="len"></param>
			/// <returns></returns>
			unsafe int compat_getAVcodecVersion(out string buf, uint len);

			/// <summary>
			/// compat_getPPmode
			/// </summary>
			/// <param name="ppmode"></param>
			/// <returns></returns>
			int compat_getPPmode(out uint ppmode);

			/// <summary>
			/// compat_getRealCrop
			/// </summary>
			/// <param name="left"></param>
			/// <param name="top"></param>
			/// <param name="right"></param>
			/// <param name="bottom"></param>
			/// <returns></returns>
			int compat_getRealCrop(out uint left, out uint top, out uint right, out uint bottom);

			/// <summary>
			/// compat_getMinOrder2
			/// </summary>
			/// <returns></returns>
			int compat_getMinOrder2();

			/// <summary>
			/// compat_getMaxOrder2
			/// </summary>
			/// <returns></returns>
			int compat_getMaxOrder2();

			/// <summary>
			/// compat_saveGlobalSettings
			/// </summary>
			/// <returns></returns>
			int compat_saveGlobalSettings();

			/// <summary>
			/// compat_loadGlobalSettings
			/// </summary>
			/// <returns></returns>
			int compat_loadGlobalSettings();

			/// <summary>
			/// compat_saveDialogSettings
			/// </summary>
			/// <returns></returns>
			int compat_saveDialogSettings();

			/// <summary>
			/// compat_loadDialogSettings
			/// </summary>
			/// <returns></returns>
			int compat_loadDialogSettings();

			/// <summary>
			/// compat_savePresets
			/// </summary>
			/// <returns></returns>
			int compat_savePresets();

			/// <summary>
			/// compat_renameActivePreset
			/// </summary>
			/// <param name="newName"></param>
			/// <returns></returns>
			unsafe int compat_renameActivePreset(String newName);

			/// <summary>
			/// compat_setOnChangeMsg
			/// </summary>
			/// <param name="wnd"></param>
			/// <param name="msg"></param>
			/// <returns></returns>
			int compat_setOnChangeMsg(IntPtr wnd, uint msg);

			/// <summary>
			/// compat_setOnFrameMsg
			/// </summary>
			/// <param name="wnd"></param>
			/// <param name="msg"></param>
			/// <returns></returns>
			int compat_setOnFrameMsg(IntPtr wnd, uint msg);

			/// <summary>
			/// compat_isDefaultPreset
			/// </summary>
			/// <param name="presetName"></param>
			/// <returns></returns>
			unsafe int compat_isDefaultPreset(string presetName);

			/// <summary>
			/// compat_showCfgDlg
			/// </summary>
			/// <param name="owner"></param>
			/// <returns></returns>
			int compat_showCfgDlg(IntPtr owner);

			/// <summary>
			/// compat_getXvidVersion
			/// </summary>
			/// <param name="buf"></param>
			/// <param name="len"></param>
			/// <returns></returns>
			unsafe int compat_getXvidVersion(out string buf, uint len);

			/// <summary>
			/// compat_getOutputDimensions
			/// </summary>
			/// <param name="x"></param>
			/// <param name="y"></param>
			/// <returns></returns>
			int compat_getOutputDimensions(out uint x, out uint y);

			/// <summary>
			/// compat_getCpuUsage2
			/// </summary>
			/// <returns></returns>
			int compat_getCpuUsage2();

			/// <summary>
			/// compat_getOutputFourcc
			/// </summary>
			/// <param name="buf"></param>
			/// <param name="len"></param>
			/// <returns></returns>
			unsafe int compat_getOutputFourcc(out string buf, uint len);

			/// <summary>
			/// compat_getInputBitrate2
			/// </summary>
			/// <returns></returns>
			int compat_getInputBitrate2();

			/// <summary>
			/// compat_getHistogram
			/// </summary>
			/// <param name="dst"></param>
			/// <returns></returns>
			int compat_getHistogram(uint[] dst);

			/// <summary>
			/// compat_setFilterOrder
			/// </summary>
			/// <param name="filterID"></param>
			/// <param name="newOrder"></param>
			/// <returns></returns>
			int compat_setFilterOrder(uint filterID, uint newOrder);

			/// <summary>
			/// compat_cpuSupportsMMX
			/// </summary>
			/// <returns></returns>
			int compat_cpuSupportsMMX();

			/// <summary>
			/// compat_cpuSupportsMMXEXT
			/// </summary>
			/// <returns></returns>
			int compat_cpuSupportsMMXEXT();

			/// <summary>
			/// compat_cpuSupportsSSE
			/// </summary>
			/// <returns></returns>
			int compat_cpuSupportsSSE();

			/// <summary>
			/// compat_cpuSupportsSSE2
			/// </summary>
			/// <returns></returns>
			int compat_cpuSupportsSSE2();

			/// <summary>
			/// compat_cpuSupportsSSE3
			/// </summary>
			/// <returns></returns>
			int compat_cpuSupportsSSE3();

			/// <summary>
			/// compat_cpuSupportsSSSE3
			/// </summary>
			/// <returns></returns>
			int compat_cpuSupportsSSSE3();

			/// <summary>
			/// compat_cpuSupports3DNOW
			/// </summary>
			/// <returns></returns>
			int compat_cpuSupports3DNOW();

			/// <summary>
			/// compat_cpuSupports3DNOWEXT
			/// </summary>
			/// <returns></returns>
			int compat_cpuSupports3DNOWEXT();

			/// <summary>
			/// compat_getAVIfps1000_2
			/// </summary>
			/// <returns></returns>
			int compat_getAVIfps1000_2();
		
			/// <summary>
			/// compat_getParamStr
			/// </summary>
			/// <param name="paramID"></param>
			/// <param name="buf"></param>
			/// <param name="buflen"></param>
			/// <returns></returns>
			unsafe int compat_getParamStr(uint paramID,out string buf, uint buflen);

			/// <summary>
			/// compat_putParamStr
			/// </summary>
			/// <param name="paramID"></param>
			/// <param name="buf"></param>
			/// <returns></returns>
			unsafe int compat_putParamStr(uint paramID, string buf);

			/// <summary>
			/// compat_invParam
			/// </summary>
			/// <param name="paramID"></param>
			/// <returns></returns>
			int compat_invParam(uint paramID);

			/// <summary>
			/// compat_getInstance
			/// </summary>
			/// <param name="hi"></param>
			/// <returns></returns>
			int compat_getInstance(IntPtr hi);

			/// <summary>
			/// compat_saveKeysSettings
			/// </summary>
			/// <returns></returns>
			int compat_saveKeysSettings();

			/// <summary>
			/// compat_loadKeysSettings
			/// </summary>
			/// <returns></returns>
			int compat_loadKeysSettings();

			/// <summary>
			/// compat_seek
			/// </summary>
			/// <param name="seconds"></param>
			/// <returns></returns>
			int compat_seek(int seconds);

			/// <summary>
			/// compat_tell
			/// </summary>
			/// <param name="seconds"></param>
			/// <returns></returns>
			int compat_tell(out int seconds);

			/// <summary>
			/// compat_getDuration
			/// </summary>
			/// <param name="seconds"></param>
			/// <returns></returns>
			int compat_getDuration(out int seconds);

			/// <summary>
			/// compat_getKeyParamCount2
			/// </summary>
			/// <returns></returns>
			int compat_getKeyParamCount2();

			/// <summary>
			/// compat_getKeyParamDescr
			/// </summary>
			/// <param name="i"></param>
			/// <param name="descr"></param>
			/// <returns></returns>
			unsafe int compat_getKeyParamDescr(uint i, String[] descr);

			/// <summary>
			/// compat_getKeyParamKey2
			/// </summary>
			/// <param name="i"></param>
			/// <returns></returns>
			int compat_getKeyParamKey2(uint i);

			/// <summary>
			/// compat_setKeyParamKey
			/// </summary>
			/// <param name="i"></param>
			/// <param name="key"></param>
			/// <returns></returns>
			int compat_setKeyParamKey(uint i, int key);

			/// <summary>
			/// compat_getQuant
			/// </summary>
			/// <param name="quantPtr"></param>
			/// <returns></returns>
			unsafe int compat_getQuant(out int[] quantPtr);

			/// <summary>
			/// compat_calcNewSize
			/// </summary>
			/// <param name="inDx"></param>
			/// <param name="inDy"></param>
			/// <param name="outDx"></param>
			/// <param name="outDy"></param>
			/// <returns></returns>
			int compat_calcNewSize(uint inDx, uint inDy, out uint outDx, out uint outDy);

			/// <summary>
			/// compat_grabNow
			/// </summary>
			/// <returns></returns>
			int compat_grabNow();

			/// <summary>
			/// compat_getOverlayControlCapability
			/// </summary>
			/// <param name="idff"></param>
			/// <returns></returns>
			int compat_getOverlayControlCapability(int idff);

			/// <summary>
			/// compat_getParamName
			/// </summary>
			/// <param name="i"></param>
			/// <param name="buf"></param>
			/// <param name="len"></param>
			/// <returns></returns>
			unsafe int compat_getParamName(uint i, out string buf, uint len);
		
			/// <summary>
			/// compat_getIffDecoderVersion2
			/// </summary>
			/// <returns></returns>
			int compat_getIffDecoderVersion2();

			/// <summary>
			/// compat_drawOSD
			/// </summary>
			/// <param name="px"></param>
			/// <param name="py"></param>
			/// <param name="text"></param>
			/// <returns></returns>
			unsafe int compat_drawOSD(int px, int py, string text);

			/// <summary>
			/// compat_lock
			/// </summary>
			/// <param name="lockId"></param>
			/// <returns></returns>
			int compat_lock(int lockId);

			/// <summary>
			/// compat_unlock
			/// </summary>
			/// <param name="lockId"></param>
			/// <returns></returns>
			int compat_unlock(int lockId);

			/// <summary>
			/// compat_getInstance2
			/// </summary>
			/// <returns></returns>
			int compat_getInstance2();

			/// <summary>
			/// compat_getGraph
			/// </summary>
			/// <param name="graphPtr"></param>
			/// <returns></returns>
			unsafe int compat_getGraph(out IFilterGraph graphPtr);

			/// <summary>
			/// compat_initDialog
			/// </summary>
			/// <returns></returns>
			int compat_initDialog();

			/// <summary>
			/// compat_initPresets
			/// </summary>
			/// <returns></returns>
			int compat_initPresets();

			/// <summary>
			/// compat_calcMeanQuant
			/// </summary>
			/// <param name="quant"></param>
			/// <returns></returns>
			int compat_calcMeanQuant(float quant);

			/// <summary>
			/// compat_initKeys
			/// </summary>
			/// <returns></returns>
			int compat_initKeys();

			/// <summary>
			/// compat_createTempPreset
			/// </summary>
			/// <param name="presetName"></param>
			/// <returns></returns>
			unsafe int compat_createTempPreset(string presetName);

			/// <summary>
			/// compat_getParamStr2
			/// </summary>
			/// <param name="paramID"></param>
			/// <returns></returns>
			unsafe int compat_getParamStr2(uint paramID);

			/// <summary>
			/// compat_findAutoSubflnm2
			/// </summary>
			/// <returns></returns>
			unsafe int compat_findAutoSubflnm2();

			/// <summary>
			/// compat_getCurrentFrameTime
			/// </summary>
			/// <param name="sec"></param>
			/// <returns></returns>
			int compat_getCurrentFrameTime(out uint sec);

			/// <summary>
			/// compat_getFrameTime
			/// </summary>
			/// <param name="framenum"></param>
			/// <param name="sec"></param>
			/// <returns></returns>
			int compat_getFrameTime(uint framenum, out uint sec);

			/// <summary>
			/// compat_getCurTime2
			/// </summary>
			/// <returns></returns>
			int compat_getCurTime2();

			/// <summary>
			/// compat_stop
			/// </summary>
			/// <returns></returns>
			int compat_stop();

			/// <summary>
			/// compat_run
			/// </summary>
			/// <returns></returns>
			int compat_run();

			/// <summary>
			/// compat_getState2
			/// </summary>
			/// <returns></returns>
			int compat_getState2();

			/// <summary>
			/// compat_resetFilter
			/// </summary>
			/// <param name="filterID"></param>
			/// <returns></returns>
			int compat_resetFilter(uint filterID);

			/// <summary>
			/// compat_resetFilterEx
			/// </summary>
			/// <param name="filterID"></param>
			/// <param name="filterPageId"></param>
			/// <returns></returns>
			int compat_resetFilterEx(uint filterID, uint filterPageId);

			/// <summary>
			/// compat_getFilterTip
			/// </summary>
			/// <param name="filterID"></param>
			/// <param name="buf"></param>
			/// <param name="buflen"></param>
			/// <returns></returns>
			unsafe int compat_getFilterTip(uint filterID, out string buf, uint buflen);

			/// <summary>
			/// compat_getFilterTipEx
			/// </summary>
			/// <param name="filterID"></param>
			/// <param name="filterPageId"></param>
			/// <param name="buf"></param>
			/// <param name="buflen"></param>
			/// <returns></returns>
			unsafe int compat_getFilterTipEx(uint filterID, uint filterPageId, out string buf, uint buflen);

			/// <summary>
			/// compat_filterHasReset
			/// </summary>
			/// <param name="filterID"></param>
			/// <returns></returns>
			int compat_filterHasReset(uint filterID);

			/// <summary>
			/// compat_filterHasResetEx
			/// </summary>
			/// <param name="filterID"></param>
			/// <param name="filterPageId"></param>
			/// <returns></returns>
			int compat_filterHasResetEx(uint filterID, uint filterPageId);

			/// <summary>
			/// compat_shortOSDmessage
			/// </summary>
			/// <param name="msg"></param>
			/// <param name="duration"></param>
			/// <returns></returns>
			unsafe int compat_shortOSDmessage(string msg, uint duration);

			/// <summary>
			/// compat_registerSelectedMediaTypes
			/// </summary>
			/// <returns></returns>
			int compat_registerSelectedMediaTypes();

			/// <summary>
			/// compat_getFrameTimes
			/// </summary>
			/// <param name="start"></param>
			/// <param name="stop"></param>
			/// <returns></returns>
			int compat_getFrameTimes(out double start, out double stop);

			/// <summary>
			/// compat_getSubtitleTimes
			/// </summary>
			/// <param name="start"></param>
			/// <param name="stop"></param>
			/// <returns></returns>
			int compat_getSubtitleTimes(out double start, out double stop);

			/// <summary>
			/// compat_resetSubtitleTimes
			/// </summary>
			/// <returns></returns>
			int compat_resetSubtitleTimes();

			/// <summary>
			/// compat_setFrameTimes
			/// </summary>
			/// <param name="start"></param>
			/// <param name="stop"></param>
			/// <returns></returns>
			int compat_setFrameTimes(double start, double stop);
		}
		#endregion

		#region IAMStreamSelect
        /// <summary>
        /// IAMStreamSelect
        /// </summary>
        [ComImport]
        [System.Runtime.InteropServices.GuidAttribute("c1960960-17f5-11d1-abe1-00a0c905f375")]
        [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
        public interface IAMStreamSelect
        {
            /// <summary>
            /// Count
            /// </summary>
            /// <param name="pcStreams"></param>
            /// <returns></returns>
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]   
            int Count(out int pcStreams);
		
            /// <summary>
            /// Info
            /// </summary>
            /// <param name="lIndex"></param>
            /// <param name="ppmt"></param>
            /// <param name="pdwFlags"></param>
            /// <param name="plcid"></param>
            /// <param name="pdwGroup"></param>
            /// <param name="ppszName"></param>
            /// <param name="ppObject"></param>
            /// <param name="ppUnk"></param>
            /// <returns></returns>
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]   
            int Info([In] int lIndex, out AMMediaType ppmt, out AMStreamSelectInfoFlags pdwFlags, out int plcid, out int pdwGroup, out IntPtr ppszName,
                [MarshalAs(UnmanagedType.IUnknown)] out object ppObject, [MarshalAs(UnmanagedType.IUnknown)] out object ppUnk);

            /// <summary>
            /// Enable
            /// </summary>
            /// <param name="lIndex"></param>
            /// <param name="dwFlags"></param>
            /// <returns></returns>
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]   
            int Enable([In] int lIndex, [In] AMStreamSelectEnableFlags dwFlags);
        }
        #endregion

        #region structs
		/// <summary>
		/// FilterStreams.
		/// </summary>
		protected class FilterStreams
		{
			/// <summary>
			/// array
			/// </summary>
			FilterStreamInfos[] Streams;
			/// <summary>
			/// integer
			/// </summary>
			int cStreams;

			/// <summary>
			/// Constructor.
			/// </summary>
			public FilterStreams()
			{
				cStreams=0;
				Streams = new FilterStreamInfos[MAX_STREAMS];
			}

			/// <summary>
			/// GetStreamInfos
			/// </summary>
			/// <param name="Type"></param>
			/// <param name="Id"></param>
			/// <returns></returns>
			public FilterStreamInfos GetStreamInfos(int Type, int Id)
			{
				FilterStreamInfos StreamInfos = new FilterStreamInfos();
				for (int iStream=0;iStream<cStreams;iStream++)
				{
					// Id counts only entries of the requested Type. Id 1 of type 2 is the second
					// type-2 entry, however many other types lie between.
					if (Type==Streams[iStream].Type)
					{
						if (Id==0) return Streams[iStream];
						Id--;
					}
				}

				// An out-of-range Id returns a default entry with a null Name and Filter, Type 0
				// and Current false. It does not throw.
				return StreamInfos;
			}

			/// <summary>
			/// GetStreamCount
			/// </summary>
			/// <param name="Type"></param>
			/// <returns></returns>
			public int GetStreamCount(int Type)
			{
				int Count=0;
				for (int iStream=0;iStream<cStreams;iStream++) if (Type==Streams[iStream].Type) Count++;
				return Count;
			}
			/// <summary>
			/// AddStreamInfos
			/// </summary>
			/// <param name="StreamInfos"></param>
			/// <returns></returns>
			public bool AddStreamInfos(FilterStreamInfos StreamInfos)
			{
				// Entries beyond MAX_STREAMS are dropped and false is returned.
				if (cStreams==MAX_STREAMS) return false;
				Streams[cStreams]=StreamInfos;
				cStreams++;
				return true;
			}
			/// <summary>
			/// SetCurrentValue
			/// </summary>
			/// <param name="Type"></param>
			/// <param name="Id"></param>
			/// <param name="Value"></param>
			/// <returns></returns>
			public bool SetCurrentValue(int Type, int Id, bool Value)
			{
				for (int iStream=0;iStream<cStreams;iStream++)
				{
					if (Type==Streams[iStream].Type)
					{
						if (Id==0) 
						{
							Streams[iStream].Current=Value;
							return true;
						}
						Id--;
					}
				}
				return false;
			}
			/// <summary>
			/// GetCurrentValue
			/// </summary>
			/// <param name="Type"></param>
			/// <returns></returns>
			public int GetCurrentValue(int Type)
			{
				int Id=0;
				for (int iStream=0;iStream<cStreams;iStream++)
				{
					if (Type==Streams[iStream].Type)
					{
						// This returns the position among entries of this type of the first one
						// marked current, or -1 if none is.
						if (!Streams[iStream].Current) Id++;
						else return Id;
					}
				}
				return -1;
			}
			/// <summary>
			/// DeleteAllStreams
			/// </summary>
			public void DeleteAllStreams()
			{
				// Only the count is reset. Old entries stay in the array and are overwritten by
				// later adds.
				cStreams=0;
			}

		}

		/// <summary>
		/// FilterStreamInfos.
		/// </summary>
		public struct FilterStreamInfos
		{
			/// <summary>
			/// Id
			/// </summary>
			public int	Id;
			/// <summary>
			/// Name
			/// </summary>
			public string Name;
			/// <summary>
			/// Name2
			/// </summary>
			public string Name2;
			/// <summary>
			/// current
			/// </summary>
			public bool	Current;
			/// <summary>
			/// Filter
			/// </summary>
			public string	Filter;
			/// <summary>
			/// Type
			/// </summary>
			public int    Type;
		}

		/// <summary>
		/// BITMAPFILEHEADER.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		class BITMAPFILEHEADER
		{
			/// <summary>
			/// Type
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
			public char[] Type;
			/// <summary>
			///  Size
			/// </summary>
			public int Size;
			/// <summary>
			/// reserved1
			/// </summary>
			public short reserved1;
			/// <summary>
			/// reserved2
			/// </summary>
			public short reserved2;
			/// <summary>
			/// OffBits
			/// </summary>
			public int OffBits;
		}

		/// <summary>
		/// BITMAPINFOHEADER.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=2)]
		class BITMAPINFOHEADER 
		{
			/// <summary>
			/// biSize
			/// </summary>
			public int biSize;
			/// <summary>
			/// biWidth
			/// </summary>
			public int biWidth;
			/// <summary>
			/// biHeight
			/// </summary>
			public int biHeight;
			/// <summary>
			/// biPlanes
			/// </summary>
			public short biPlanes;
			/// <summary>
			/// biBitCount
			/// </summary>
			public short biBitCount;
			/// <summary>
			/// biCompression
			/// </summary>
			public int biCompression;
			/// <summary>
			/// biSizeImage
			/// </summary>
			public int biSizeImage;
			/// <summary>
			/// biXPelsPerMeter
			/// </summary>
			public int biXPelsPerMeter;
			/// <summary>
			/// biYPelsPerMeter
			/// </summary>
			public int biYPelsPerMeter;
			/// <summary>
			/// biClrUsed
			/// </summary>
			public int biClrUsed;
			/// <summary>
			/// biClrImportant
			/// </summary>
			public int biClrImportant;
		}

		/// <summary>
		/// GraphInfo.
		/// </summary>
		public struct GraphInfo
		{
			/// <summary>
			/// IMoniker
			/// </summary>
			public IMoniker			moniker;
			/// <summary>
			/// IGraphBuilder
			/// </summary>
			public IGraphBuilder	graph;
		}

		/// <summary>
		/// FileNameMode.
		/// </summary>
		public enum FileNameMode
		{
			/// <summary>
			/// FullPath
			/// </summary>
			FullPath=0,
			/// <summary>
			/// FileName
			/// </summary>
			FileName=1,
			/// <summary>
			/// FileNameWithoutExtension
			/// </summary>
			FileNameWithoutExtension=2,
		}

		/// <summary>
		/// PlayStates
		/// </summary>
		public enum PlayState
		{
			/// <summary>
			/// Init
			/// </summary>
			Init,
			/// <summary>
			/// Playing
			/// </summary>
			Playing,
			/// <summary>
			/// Paused
			/// </summary>
			Paused,
			/// <summary>
			/// Ended
			/// </summary>
			Ended
		}

		#endregion

		#region variables
		/// <summary>
		/// String filename
		/// </summary>
		private string fileName;
		/// <summary>
		/// Movie length in seconds
		/// </summary>
		private Int64 Length;
		/// <summary>
		/// Running graph.
		/// </summary>
		private Dictionary<int, List<object>> runningGraphs;
		/// <summary>
		/// The Graph.
		/// </summary>
		private IGraphBuilder  graph;
		/// <summary>
		/// The Seeking.
		/// </summary>
		IMediaSeeking  seeking;
		/// <summary>
		/// Window's handle
		/// </summary>
		private Int32 handle;
		/// <summary>
		/// Avoid multiple calls to dispose
		/// </summary>
		private bool alreadyDisposed = false;
		/// <summary>
		/// Graph streams dictionnary.
		/// </summary>
		Dictionary<string, List<FilterStreamInfos>> graphStreams;
		/// <summary>
		/// Template chapters
		/// </summary>
		List<ChapterInfo> chapters;
		#region properties
		/// <summary>
		/// Chapters.
		/// </summary>
		public List<ChapterInfo> Chapters
		{
			get
			{
				return chapters;
			}
		}

		/// <summary>
		/// MediaControl
		/// </summary>
		public IMediaControl MediaControl
		{
			get
			{
				return mediaCtrl;
			}
		}
		/// <summary>
		/// MediaSeeking
		/// </summary>
		public IMediaSeeking MediaSeeking
		{
			get
			{
				return mediaSeek;
			}
		}
		/// <summary>
		/// MediaPosition
		/// </summary>
		public IMediaPosition MediaPosition
		{
			get
			{
				return mediaPos;
			}
		}
		/// <summary>
		/// Graph
		/// </summary>
		public IGraphBuilder Graph
		{
			get
			{
				return graph;
			}
		}
		/// <summary>
		/// FileName
		/// </summary>
		public String FileName
		{
			get{ return fileName ;}
		}

		/// <summary>
		/// CurrentPicture
		/// </summary>
		public Bitmap CurrentPicture
		{
			get
			{
				if (basicVideo1 == null) return null;
				if (MediaControl==null) return null;

				FilterState state;
				MediaControl.GetState(500, out state);
				if (state == FilterState.Stopped)
					return null;
				if (state == FilterState.Running)
					MediaControl.Pause();

				Bitmap currentPicture=null;

				if (state == FilterState.Running)
					MediaControl.Run();

				return currentPicture;
			}
		}

		/// <summary>
		/// Handle
		/// </summary>
		public int Handle
		{
			set
			{
				handle = value;
			}
			get
			{
				return handle;
			}
		}

		#region Dimensions
		/// <summary>
		/// Duration
		/// </summary>
		public Int64 Duration
		{
			get{return Length;}
		}
		/// <summary>
		/// CurrentTime
		/// </summary>
		public Int64 CurrentTime
		{
			get
			{
				double  dt = new double();

				//check if DirectX media is loaded
				if (MediaPosition!=null) 
				{
					// The position is in seconds as a double and is rounded to the nearest whole
					// second.
					MediaPosition.get_CurrentPosition(out dt);
				}

				return Convert.ToInt64(dt);
			}
			set
			{
				//check if DirectX media is loaded
				if ((seeking!=null) && (MediaPosition!=null)) 
				{
					MediaPosition.put_CurrentPosition((double)value);
				}
			}
		}
		#endregion
		#endregion
		#endregion

		#region locals
		/// <summary>
		/// window width
		/// </summary>
		protected int       			m_iWidth = 200;
		/// <summary>
		/// window height
		/// </summary>
		protected int       			m_iHeight=100;
		/// <summary>
		/// Movie width
		/// </summary>
		protected int       			m_iVideoWidth=100;
		/// <summary>
		/// Movie height
		/// </summary>
		protected int       			m_iVideoHeight=100;
		/// <summary>
		/// renderer position X
		/// </summary>
		protected int       			m_iPositionX = 0;
		/// <summary>
		/// renderer position Y
		/// </summary>
		protected int       			m_iPositionY = 0;
		/// <summary>
		/// aspect ratio X
		/// </summary>
		protected int					m_aspectX = 1;
		/// <summary>
		/// aspect ratio Y
		/// </summary>
		protected int					m_aspectY = 1;
		/// <summary>
		/// update needed
		/// </summary>
		protected bool							_updateNeeded;
		/// <summary>
		/// current movie filename
		/// </summary>
		protected string					m_strCurrentFile="";
		/// <summary>
		/// current movie position
		/// </summary>
		protected double						m_dCurrentPos;
		/// <summary>
		/// movie duration
		/// </summary>
		protected double						m_dDuration;
		/// <summary>
		/// is video fullscreen
		/// </summary>
		protected bool						m_bFullScreen=true;
		/// <summary>
		/// is movie started
		/// </summary>
		protected bool						m_bStarted=false;
		/// <summary>
		/// Volume
		/// </summary>
		protected int	            m_iVolume = 100;

		/// <summary>
		/// playback rate
		/// </summary>
		protected long						m_speedRate = 10000;// normal speed

		/// <summary>
		/// Direct X Media Control
		/// </summary>
		protected IMediaControl	    mediaCtrl = null;
		/// <summary>
		/// Direct X Media Event
		/// </summary>
		protected IMediaEventEx	    mediaEvt = null;
		/// <summary>
		/// Direct X Media seeking
		/// </summary>
		protected IMediaSeeking	    mediaSeek = null;
		/// <summary>
		/// Direct X Media seeking
		/// </summary>
		protected IMediaPosition	    mediaPos = null;
		/// <summary>
		/// Direct X video window
		/// </summary>
		protected IVideoWindow      videoWin = null;
		/// <summary>
		/// Direct X Basic video
		/// </summary>
		protected IBasicVideo2	    basicVideo = null;
		/// <summary>
		/// Direct X Basic video
		/// </summary>
		protected IBasicVideo	    basicVideo1 = null;
		/// <summary>
		/// IDirectVobSub
		/// </summary>
		protected IDirectVobSub     vobSub = null;
		/// <summary>
		/// Direct X Basic volume
		/// </summary>
		protected IBasicAudio	    basicAudio = null;

		/// <summary>
		/// Video & Video window state
		/// </summary>
		protected bool	            m_bVisible = false;

		/// <summary>
		/// last movie position update
		/// </summary>
		protected DateTime          updateTimer;

		/// <summary>
		/// elapsed time reference
		/// </summary>
		private DateTime            elapsedTimer = DateTime.Now;

		/// <summary>
		/// Video FilterStream
		/// </summary>
		protected FilterStreams VideoFStreams;
		/// <summary>
		/// Audio FilterStream
		/// </summary>
		protected FilterStreams AudioFStreams;
		/// <summary>
		/// Subtitle FilterStream
		/// </summary>
		protected FilterStreams SubtitleFStreams;
		#endregion

		#region ctor/dtor

		/// <summary>
		/// Standard Constructor.
		/// </summary>
		public GraphAPI( ) 
		{
		}
		
		/// <summary>
		/// This method should be called explicitly (dll.Dispose)
		/// </summary>
		/// <param name="explicitCall">true, if the method is called by the program.</param>
		public void Dispose(bool explicitCall)
		{
			//If we haven't been already disposed:
			if (!alreadyDisposed) 
			{
				//If we were called explicitly:
				if (explicitCall) 
				{
					// Loop over and deal with all IDisposable fields:
					using (DisposalCleanup cleanup = new DisposalCleanup()) 
					{
						// Make sure that we are disposed after any managed resources (i.e., fields implementing IDisposable)
						// that we are (most likely) using
						if ( seeking != null)
						{
							// Both fields are nulled after being queued, so a second explicit call
							// finds nothing to release.
							cleanup.Add(seeking);
							seeking = null;
						}
						if ( runningGraphs != null)
						{
							cleanup.Add(runningGraphs);
							runningGraphs = null;
						}
					}
				}
			}

			// This is set even on the finalizer path, so a later explicit Dispose does nothing.
			alreadyDisposed=true;
		}
		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			// Call the overridden Dispose method.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// This destructor will run only if Dispose is not called
		/// explicitly. It gives your base class the opportunity to 
		/// finalize.
		/// </summary>
		~GraphAPI()
		{
			Dispose(false);
		}
		#endregion

		#region load

		/// <summary>
		/// Finds the owner for the token.
		/// </summary>
		/// <param name="pid"></param>
		/// <param name="token"></param>
		/// <returns></returns>
		public bool load(int pid, string token)
		{
			return load(pid, token, null, FileNameMode.FileName);
		}

		/// <summary>
		/// Finds the owner for the token.
		/// We find back our graph in the Graphs Running Object Table.
		/// </summary>
		/// <param name="pid"></param>
		/// <param name="token"></param>
		/// <param name="sourceFile"></param>
		/// <param name="fileNameMode"></param>
		/// <returns></returns>
		public bool load(int pid, string token, string sourceFile, FileNameMode fileNameMode)
		{
			using (DisposalCleanup cleanup = new DisposalCleanup())
			{
				// Dispose oldies after remaking runningGraph list
				if (runningGraphs != null)
					cleanup.Add(runningGraphs);
				// The old table is added to cleanup before it is replaced, so its COM objects are
				// released only when this using block ends, after the new table is built.
				runningGraphs=GetRunningObjectTable(gdc, token);
				graph=null;
				List<object> l = null;
				// A pid of -1 takes the first entry that dictionary enumeration yields. That order
				// is not guaranteed to be the order of the table.
				if (pid == -1)
				{
					foreach (KeyValuePair<int, List<object>> kvp in runningGraphs)
					{
						l = kvp.Value;
						break;				// pick the first one
					}
				}
				else 
				{
					if (runningGraphs.ContainsKey(pid))
						l=runningGraphs[pid];
					else
						return false;
				}
				if (l == null)
					return false;
			
				bool ok=false;
				// Each candidate graph is made current in turn. getSourceInfo fills fileName and
				// Length from that graph's file source.
				for (int i = 0; i < l.Count && !ok; i++) 
				{
					graph = l[i] as IGraphBuilder;

					// we explore sources to identify the one containing the file
					getSourceInfo(sourceFile, fileNameMode);
					// With no sourceFile, the first graph in the list is accepted without
					// comparing names.
					if (sourceFile == null) 
						break;
					#region Compare statements
					// A FileName match compares only the name with its extension, for example
					// "movie.avi". FileNameWithoutExtension cuts at the last dot, so "a.b.avi"
					// becomes "a.b".
					if (fileName != null)
					{
						switch (fileNameMode)
						{
							// any internals are reused (for external subtitle extension)
							case FileNameMode.FullPath:
								if (fileName.Equals(sourceFile))
									ok=true;
								break;
							// any directory or extension is reused (movie resume)
							case FileNameMode.FileName:
								FileInfo fileInfo = new FileInfo(fileName);
								if (sourceFile.Equals(fileInfo.Name))
									ok=true;
								break;
							case FileNameMode.FileNameWithoutExtension:
								fileInfo = new FileInfo(fileName);
								string tmpName = fileInfo.Name;
								if (tmpName.LastIndexOf('.') != -1)
									tmpName = tmpName.Substring(0, (tmpName.LastIndexOf('.')));
								if (sourceFile.Equals(tmpName))
									ok=true;
								break;
						}
						if (logger != null)
							logger.Log(log4net.Core.Level.Debug, "GraphAPI : found graph (" + fileName + ") compared to " + sourceFile + " : " + ok.ToString(), null);
					}
					#endregion
				}
				#region Return if no graph
				// graph holds the last candidate tried even when no name matched, so this check
				// only fails when the list was empty or held no IGraphBuilder.
				if (graph == null) return false;
				#endregion
				#region Init
				m_speedRate = 10000;
				m_bVisible = false;
				m_iVolume = 100;
				m_strCurrentFile = FileName;
				m_bFullScreen = true;
				_updateNeeded = true;
				// The old interfaces are dropped before new ones are queried, so nothing from a
				// previous graph survives a reload.
				CloseInterfaces();
				// The collection finalizes released COM wrappers before the new interfaces are
				// obtained.
				GC.Collect(); // Opening, by the audiorenderer, a DirectShow sound
				// device that was previously closed can cause the CPU to run 
				// at 100% for a few seconds. This workaround fixes this.:-(
				m_bStarted = false;
				// Failing to get the interfaces still returns true. It only clears the current
				// file, so callers cannot tell this apart from a successful load.
				if (!GetInterfaces())
				{
					m_strCurrentFile = "";
					return true;
				}

				int result=0;
				if (basicVideo != null) 
				{
					// A negative HRESULT from GetVideoSize drops the interfaces. The method still
					// reports true.
					result = basicVideo.GetVideoSize(out m_iVideoWidth, out m_iVideoHeight);
					if (result < 0) 
					{
						m_strCurrentFile = "";
						CloseInterfaces();
						return true;
					}
				}
				_updateNeeded = true;
				// mediaPos is dereferenced without a null check. GetInterfaces assigns it with a
				// hard cast, which throws inside its own try if the cast fails.
				mediaPos.get_Duration(out m_dDuration);
				AnalyseStreams();
				#endregion
			}
			return true;
		}

		/// <summary>
		/// Analyse the passed graph for info ...
		/// </summary>
		/// <param name="graph">IGraphBuilder</param>
		/// <returns>true or false</returns>
		public bool load(IGraphBuilder graph)
		{
			using (DisposalCleanup cleanup = new DisposalCleanup())
			{
				// Dispose oldies after remaking runningGraph list
				if (this.runningGraphs != null)
					cleanup.Add(this.runningGraphs);
				// Unlike load(pid, ...), this overload builds no table, so getFilterByName finds
				// nothing until the other overload has run.
				this.graph=graph;
				getSourceInfo(null, FileNameMode.FileName);
				#region Init
				m_speedRate = 10000;
				m_bVisible = false;
				m_iVolume = 100;
				m_strCurrentFile = FileName;
				m_bFullScreen = true;
				_updateNeeded = true;
				CloseInterfaces();
				GC.Collect(); // Opening, by the audiorenderer, a DirectShow sound
				// device that was previously closed can cause the CPU to run 
				// at 100% for a few seconds. This workaround fixes this.:-(
				m_bStarted = false;
				if (!GetInterfaces())
				{
					m_strCurrentFile = "";
					return true;
				}

				int result=0;
				if (basicVideo != null) 
				{
					result = basicVideo.GetVideoSize(out m_iVideoWidth, out m_iVideoHeight);
					if (result < 0) 
					{
						m_strCurrentFile = "";
						CloseInterfaces();
						return true;
					}
				}
				_updateNeeded = true;
				mediaPos.get_Duration(out m_dDuration);
				AnalyseStreams();
				#endregion
			}
			return true;
		}
		/// <summary>
		/// GetRunningObjectTable
		/// </summary>
		/// <param name="dc"></param>
		/// <param name="token"></param>
		/// <returns></returns>
		public static Dictionary<int, List<object>> GetRunningObjectTable(DisposalCleanup dc, string token)
		{
			Dictionary<int, List<object>> dicGraphs = new Dictionary<int, List<object>>();

			IntPtr fetched = System.IntPtr.Zero;
			IRunningObjectTable		rot;
			IEnumMoniker			monikerEnumerator;
			IMoniker[]				monikers=new IMoniker[1];

			GetRunningObjectTable( 0, out rot );

			rot.EnumRunning( out monikerEnumerator );
			dc.Add(rot);
			dc.Add(monikerEnumerator);

			monikerEnumerator.Reset();

			// The enumerator is asked for one moniker at a time; a non-zero result (S_FALSE) ends
			// the enumeration.
			while (monikerEnumerator.Next(1, monikers, fetched) == 0)
			{
				// Every moniker and bind context goes into the caller's cleanup list, so they stay
				// alive until that list is disposed. The returned graph objects depend on this.
				dc.Add(monikers[0]);

				IBindCtx	ctx;
				CreateBindCtx(0, out ctx );
				dc.Add(ctx);
				string runningObjectName;
				monikers[0].GetDisplayName( ctx, null, out runningObjectName );

				// A null token keeps every moniker. Otherwise the display name only has to contain
				// the token, not equal it.
				if (token == null || runningObjectName.Contains(token))
				{
					#region search for FiltergraphCode equal to owner
					// A player may use 2 differents graph, one for the GUI, the other one for radio or tv
					// For each graph, system is creating a moniker, in ROT watch appears FilterGraph pid
					// After that, we can read the pid for each moniker
					if (runningObjectName.StartsWith("!FilterGraph")) 
					{
						object comObject;
						rot.GetObject( monikers[0], out comObject );

						// The graph object is owned by the caller's cleanup list. Disposing that
						// list invalidates the dictionary this method returns.
						dc.Add(comObject);
					
						// We have a graph moniker, the the pid into the tag
						int iObjectIdx = runningObjectName.IndexOf("pid");
						// If there is no pid marker or it will not parse, the graph is stored
						// under key 0. Callers passing pid -1 take whichever list the dictionary
						// enumerates first.
						int value = 0;
						if (iObjectIdx >= 0)
						{
							try
							{
								// The pid text starts four characters after the "pid" marker and
								// runs up to the next space or the end of the name. It is parsed as
								// hexadecimal, so "pid 1a2c " gives 0x1A2C, which is 6700.
								string pidStr = runningObjectName.Substring(iObjectIdx + 4);
								if (pidStr.Contains(" "))
									pidStr = pidStr.Substring(0, pidStr.IndexOf(" "));
								value = Int32.Parse(pidStr, NumberStyles.HexNumber);
							}
							catch(FormatException)
							{
							}
						}

						List<object> gList = null;
						if (!dicGraphs.ContainsKey(value)) 
						{
							gList=new List<object>();
							dicGraphs[value]=gList;
						}
						else 
						{
							gList=dicGraphs[value];
						}
						gList.Add(comObject);
					}
					#endregion
				}
			}
			return dicGraphs;
		}
		/// <summary>
		/// GetAllRunningObjectTable
		/// </summary>
		/// <param name="gdc"></param>
		/// <returns></returns>
		public static Dictionary<int, List<GraphInfo>> GetAllRunningObjectTable(DisposalCleanup gdc)
		{
			Dictionary<int, List<GraphInfo>> dicGraphs = new Dictionary<int, List<GraphInfo>>();
			using (DisposalCleanup cleanup = new DisposalCleanup())
			{
				IntPtr fetched = System.IntPtr.Zero;
				IRunningObjectTable rot;
				IEnumMoniker monikerEnumerator;
				IMoniker[] monikers = new IMoniker[1];

				GetRunningObjectTable(0, out rot);

				rot.EnumRunning(out monikerEnumerator);
				cleanup.Add(rot);
				cleanup.Add(monikerEnumerator);

				monikerEnumerator.Reset();

				while (monikerEnumerator.Next(1, monikers, fetched) == 0)
				{
					// Monikers go into the long-lived list rather than the local one, because
					// GraphInfo keeps them for later use by addFFDShowToGraph.
					gdc.Add(monikers[0]);

					IBindCtx ctx;
					CreateBindCtx(0, out ctx);
					cleanup.Add(ctx);
					string runningObjectName;
					monikers[0].GetDisplayName(ctx, null, out runningObjectName);

					#region search for FiltergraphCode equal to owner
					// A player may use 2 differents graph, one for the GUI, the other one for radio or tv
					// For each graph, system is creating a moniker, in ROT watch appears FilterGraph pid
					// After that, we can read the pid for each moniker
					if (runningObjectName.StartsWith("!FilterGraph"))
					{
						object comObject;
						rot.GetObject(monikers[0], out comObject);
						// The graph is kept in the long-lived list so that it outlives this
						// method's local cleanup.
						gdc.Add(comObject);

						IGraphBuilder graph=comObject as IGraphBuilder;
						GraphInfo graphInfo=new GraphInfo();
						graphInfo.moniker=monikers[0];
						graphInfo.graph=graph;

						// We have a graph moniker, the the pid into the tag
						int iObjectIdx = runningObjectName.IndexOf("pid");
						if (iObjectIdx >= 0)
						{
							try
							{
								string pidStr = runningObjectName.Substring(iObjectIdx + 4);
								// Unlike GetRunningObjectTable, a pid that runs to the end of the
								// display name is accepted as it is.
								if (pidStr.Contains(" ")) 
									pidStr = pidStr.Substring(0, pidStr.IndexOf(" "));
								int value = Int32.Parse(pidStr, NumberStyles.HexNumber);
								List<GraphInfo> gList = null;
								if (!dicGraphs.ContainsKey(value))
								{
									gList = new List<GraphInfo>();
									dicGraphs[value] = gList;
								}
								else
								{
									gList = dicGraphs[value];
								}
								gList.Add(graphInfo);
							}
							catch (FormatException)
							{
								// A pid that will not parse is filed under key 0, so the graph is
								// still listed.
								List<GraphInfo> gList = null;
								if (!dicGraphs.ContainsKey(0))
								{
									gList = new List<GraphInfo>();
									dicGraphs[0] = gList;
								}
								else
								{
									gList = dicGraphs[0];
								}
								gList.Add(graphInfo);
							}
						}
						else
						{
							// Monikers without a pid marker also go under key 0. Key 0 therefore
							// mixes graphs from different processes.
							List<GraphInfo> gList = null;
							if (!dicGraphs.ContainsKey(0))
							{
								gList = new List<GraphInfo>();
								dicGraphs[0] = gList;
							}
							else
							{
								gList = dicGraphs[0];
							}
							gList.Add(graphInfo);
						}
						#endregion
					}
				}
			}
			return dicGraphs;
		}

		/// <summary>
		/// Verb
		/// </summary>
		/// <param name="filter"></param>
		private void getPropertyPages(IBaseFilter filter)
		{
			int hr=0;

			// Query for the ISpecifiyPropertyPages interface.
			ISpecifyPropertyPages pProp = filter as ISpecifyPropertyPages;
			if (pProp == null)
				return;

			// Get the filter's name and IUnknown pointer.
			FilterInfo filterInfo;
			hr = filter.QueryFilterInfo(out filterInfo);
			DsError.ThrowExceptionForHR(hr);

			// Get the propertypages from the property bag
			DsCAUUID caGUID;
			hr = pProp.GetPages(out caGUID);
			DsError.ThrowExceptionForHR(hr);

			// Create and display the OlePropertyFrame
			object oDevice = filter;
			try
			{
				// The property frame is modal and owned by the window in Handle. Failures are
				// ignored, but the page list and graph reference are still freed afterwards.
				hr = OleCreatePropertyFrame(new IntPtr(Handle), 0, 0, filterInfo.achName, 1, ref oDevice, caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero);
				DsError.ThrowExceptionForHR(hr);
			}
			catch (System.Exception)
			{
				// Failed
			}

			// Release COM objects.
			Marshal.FreeCoTaskMem(caGUID.pElems);
			Marshal.ReleaseComObject(filterInfo.pGraph);
		}

		/// <summary>
		/// getSourceInfo.
		/// </summary>
		/// <param name="sourceFile"></param>
		/// <param name="fileNameMode"></param>
		/// <returns></returns>
		private bool getSourceInfo(string sourceFile, FileNameMode fileNameMode)
		{
			// fileName is cleared first, so a graph without any IFileSourceFilter leaves it null.
			// load relies on this when it compares names.
			fileName = null;
			if (graph == null) return false;
			using (DisposalCleanup cleanup = new DisposalCleanup())
			{
				IEnumFilters enumFilters = null;
				graph.EnumFilters(out enumFilters);
				cleanup.Add(enumFilters);
				IBaseFilter[] filters = new IBaseFilter[1];
				bool foundFilter = false;
				// The loop stops at the first file source filter, whether or not its name matched,
				// or when the filters run out.
				do
				{
					// One filter is asked for at a time, so no fetch count is needed.
					IntPtr fetched = IntPtr.Zero;
					if (enumFilters.Next(1, filters, fetched) != 0) 
						break;
					bool delete = true;
					IFileSourceFilter ifsf = filters[0] as IFileSourceFilter;
					if (ifsf != null) 
					{
						foundFilter = true;

						#region Get OpenFileName
						AMMediaType mediaType = new AMMediaType();
						try
						{
							// GetCurFile may allocate a format block. It is freed in finally so it
							// is not leaked when the call throws.
							ifsf.GetCurFile(out fileName, mediaType);
						}
						finally
						{
							if (mediaType.formatPtr != IntPtr.Zero)
							{
								Marshal.FreeCoTaskMem(mediaType.formatPtr);
								mediaType.formatPtr = IntPtr.Zero;
							}
						}
						#endregion
						bool ok=false;
						if (sourceFile == null)
						{
							// no sourceFile filter -> any graph
							ok=true;
						}
						else if (fileName != null)
						{
							#region Test stamement depeding on filenamemode
							switch (fileNameMode)
							{
								// any internals are reused (for external subtitle extension)
								case FileNameMode.FullPath:
									if (fileName.Equals(sourceFile))
										ok=true;
									break;
								// any directory or extension is reused (movie resume)
								case FileNameMode.FileName:
									FileInfo fileInfo = new FileInfo(fileName);
									if (sourceFile.Equals(fileInfo.Name))
										ok=true;
									break;
								case FileNameMode.FileNameWithoutExtension:
									fileInfo = new FileInfo(fileName);
									string tmpName = fileInfo.Name;
									if (tmpName.LastIndexOf('.') != -1)
										tmpName = tmpName.Substring(0, (tmpName.LastIndexOf('.')));
									if (sourceFile.Equals(tmpName))
										ok=true;
									break;
							}
							#endregion
						}
						#region finally, we keep this graph and get out!
						if (ok)
						{
							Int64 duration = 0;

							IMediaSeeking seek = ifsf as IMediaSeeking;
							if (CanGetDuration(seek))
							{
								seek.GetDuration(out duration);
								// GetDuration reports 100-nanosecond units, so dividing by
								// 10,000,000 gives whole seconds. For example, 54,000,000,000
								// becomes 5400 seconds, which is 90 minutes.
								Length = duration / 10000000;
							}
							else
								Length = 0;

							// The seeking interface is kept only when absolute or forward seeking
							// is possible. In that case the filter moves to the long-lived cleanup
							// list instead of being released here.
							if (CanSetTime(seek))
							{
								seeking = seek;
								delete = false;
							}
						}
						#endregion
					}
					// Filters that are not kept are released when this method's cleanup ends.
					if (delete)
						cleanup.Add(filters[0]);
					else
						gdc.Add(filters[0]);

				} while (!foundFilter);
			}
			return true;
		}

		/// <summary>
		/// getFilterByName.
		/// </summary>
		/// <param name="filterName"></param>
		/// <returns></returns>
		public IBaseFilter getFilterByName(string filterName)
		{
			#region Find the running graph owned by player
			if (this.runningGraphs == null) return null;
			IDictionaryEnumerator de = this.runningGraphs.GetEnumerator();
			while (de.MoveNext())
			{
				// we take the first one ... should be enough hopefuly!
				List<object> graphList = de.Value as List<object>;
				// Only the first list from the table is used, and only its first graph. This
				// replaces the current graph as a side effect.
				if (graphList != null && graphList.Count > 0)
					this.graph = graphList[0] as IGraphBuilder;
				break;
			}
			if (this.graph == null)
				return null;
			#endregion

			#region Enumerate all its filters
			using (DisposalCleanup cleanup = new DisposalCleanup())
			{
				IEnumFilters enumFilters = null;
				this.graph.EnumFilters(out enumFilters);
				cleanup.Add(enumFilters);
				IBaseFilter[] filters = new IBaseFilter[1];
				IntPtr fetched;
				while (true) 
				{
					fetched = Marshal.AllocCoTaskMem(4);
					// Filters that do not match go to local cleanup and are released when the
					// using block ends.
					if (enumFilters.Next(filters.Length, filters, fetched) != 0)
						break;
					FilterInfo pInfo;
					int hr = filters[0].QueryFilterInfo(out pInfo);
					if (hr == 0)
					{
						if (pInfo.pGraph != null)
							Marshal.ReleaseComObject(pInfo.pGraph);
						// The match is a substring test, so the first filter whose name contains
						// filterName is returned. It stays alive in the long-lived cleanup list.
						if (pInfo.achName.Contains(filterName))
						{
							gdc.Add(filters[0]);
							return filters[0];
						}
						// not good filter ...
					}
					cleanup.Add(filters[0]);
				}
			}
			#endregion
			return null;
		}

		/// <summary>
		/// CanGetDuration
		/// </summary>
		/// <param name="seeking"></param>
		/// <returns></returns>
		static private bool CanGetDuration(IMediaSeeking seeking)
		{
			if (seeking == null) return false;

			AMSeekingSeekingCapabilities caps;
			seeking.GetCapabilities(out caps);

			// we need to be able to get the duration
			if ((caps & AMSeekingSeekingCapabilities.CanGetDuration) !=
				AMSeekingSeekingCapabilities.CanGetDuration) return false;

			return true;
		}
		#endregion

		#region streams
        /// <summary>
        /// CanSetTime
        /// </summary>
        /// <param name="seeking"></param>
        /// <returns></returns>
		static private bool CanSetTime(IMediaSeeking seeking)
		{
			if (seeking == null) return false;

			AMSeekingSeekingCapabilities caps;
			seeking.GetCapabilities(out caps);

			// we need to be able to set the current position
			// and get the current position
			if (((caps & AMSeekingSeekingCapabilities.CanSeekAbsolute) ==
				AMSeekingSeekingCapabilities.CanSeekAbsolute) ||
				((caps & AMSeekingSeekingCapabilities.CanSeekForwards) ==
				AMSeekingSeekingCapabilities.CanSeekForwards)) return true;

			return false;
		}

		/// <summary>
		/// GraphStreams
		/// </summary>
		/// <returns></returns>
		public Dictionary<string, List<FilterStreamInfos>> GraphStreams
		{
			get
			{
				return graphStreams;
			}
		}

		/// <summary>
		/// getLanguage
		/// </summary>
		/// <param name="sPLCid"></param>
		/// <returns></returns>
		public string getLanguage(int sPLCid) 
		{
			// The buffer is pre-filled with 256 spaces and GetLocaleInfo writes into the string's
			// memory in place. The text is then cut at the first NUL.
			string info = new String(' ', 256);
			GetLocaleInfo(sPLCid, LOCALE_SLANGUAGE, info, 256);
			if (info != null) 
			{
				// If GetLocaleInfo wrote nothing, there is no NUL and the name is empty.
				info = info.Substring(0,Math.Max(info.IndexOf('\0'), 0));
				// try to take off country zone
				if (info.IndexOf("(") > 0)
					info = info.Substring(0,info.IndexOf("(")-1);
				return info ;
			}
			return "Undetermined";		// undetermined !
		}

		/// <summary>
		/// Stream enumeration
		/// </summary>
		/// <returns></returns>
		public bool AnalyseStreams()
		{
			using (DisposalCleanup cleanup = new DisposalCleanup())
			{
				// Reset our streams ... will be filled as needed while fiterring streams
				#region Streams initialization & check presence of decoders vobsub streams
				if (VideoFStreams == null)
					VideoFStreams = new FilterStreams();
				if (AudioFStreams == null)
					AudioFStreams = new FilterStreams();
				if (SubtitleFStreams == null)
					SubtitleFStreams = new FilterStreams();

				// The three lists are emptied on every call, but their backing arrays are reused.
				VideoFStreams.DeleteAllStreams();
				AudioFStreams.DeleteAllStreams();
				SubtitleFStreams.DeleteAllStreams();
				#endregion

				IAMStreamSelect pSS;
				string filterName;
				FilterInfo pInfo;
				IBaseFilter[] filters = new IBaseFilter[1];
				IEnumFilters enumFilters = null;
				bool sourcefound = false;
				bool videofound = false;

				if (graph != null)
					graph.EnumFilters(out enumFilters);
				if (enumFilters == null)
					return false;

				graphStreams = new Dictionary<string, List<FilterStreamInfos>>();
				// One filter is asked for at a time, so no fetch count is needed.
				IntPtr fetched = IntPtr.Zero;
				while (enumFilters.Next(filters.Length, filters, fetched) == 0) 
				{
					if (filters[0] != null) 
					{
						pSS = filters[0] as IAMStreamSelect;
						#region release unwantned filters
						if(pSS == null)
						{
							// Filters that cannot select streams are released at once and skipped.
							Marshal.ReleaseComObject(filters[0]);
							continue;
						}
						#endregion
						
						#region Get Dshow filter informations
						pInfo = new FilterInfo();
                        filters[0].QueryFilterInfo(out pInfo);
                        if (pInfo.pGraph != null)
                            Marshal.ReleaseComObject(pInfo.pGraph);
                        pInfo.pGraph = null;

						filterName = pInfo.achName;
						#endregion
						#region select our source streams
						// When a filter's name equals the current file name, streams collected
						// from earlier filters are discarded. The enumeration stops after this
						// filter's streams are processed, so the source filter's streams take
						// precedence.
						if (filterName != null && filterName.Equals(m_strCurrentFile))
						{
							// kill other reading of same source
							VideoFStreams.DeleteAllStreams();
							AudioFStreams.DeleteAllStreams();
							SubtitleFStreams.DeleteAllStreams();
							sourcefound = true;
							// if video filter is not droped, it will be after source filters ...
							videofound = true;
						}
						#endregion
						#region Get chapters
						IAMExtendedSeeking extSeek = filters[0] as IAMExtendedSeeking;
						if(extSeek != null)
						{
							int MarkerCount = 0;
							extSeek.get_MarkerCount(out MarkerCount);
							if (MarkerCount > 0)
							{
								int CurrentMarker = 0;
								extSeek.get_CurrentMarker(ref CurrentMarker);
								// chapters is replaced only when a filter reports markers. A later
								// filter with markers overrides an earlier one, and a graph
								// without markers keeps the previous list.
								chapters= new List<ChapterInfo>();
								// Marker indices are 1-based. The marker whose index equals
								// CurrentMarker is flagged as the current chapter.
								for (int i0 = 1; i0 <= MarkerCount; i0++)
								{
									string cName = "";
									double cValue = 0;
									extSeek.GetMarkerName(i0, out cName);
									extSeek.GetMarkerTime(i0, out cValue);
									ChapterInfo cInfo = new ChapterInfo();
									cInfo.Filter=filterName;
									cInfo.Name=cName;
									cInfo.Position=cValue;
									if (i0 == CurrentMarker)
										cInfo.isCurrent=true;
									else	
										cInfo.isCurrent=false;
									chapters.Add(cInfo);
								}
							}
						}
						#endregion
						#region Enumerate pins of the filters
						int cStreams = 0;
						pSS.Count(out cStreams);
						// A filter with one stream or fewer offers no choice, and ffdshow's own
						// filters are skipped, so none of their streams are recorded.
						if (cStreams <= 1
							|| filterName.Equals(ffdshowVideoDecoderName)
							|| filterName.Equals(ffdshowVideoDecoderName2)
							|| filterName.Equals(ffdshowRawVideoName))
						{
							// nothing to play with - release filter.
							Marshal.ReleaseComObject(filters[0]);
							if (pInfo.pGraph != null)
								Marshal.ReleaseComObject(pInfo.pGraph);
						}
						else
						{
							#region For each pin
							for (int i0 = 0; i0 < cStreams; i0++) 
							{
								AMStreamSelectInfoFlags flag = AMStreamSelectInfoFlags.Disabled;
								AMMediaType mt;
								int group;
								int lcid;
								IntPtr ppszName;
								object ppObject;
								object ppUnk;

								pSS.Info(i0, out mt, out flag, out lcid, out group, out ppszName, out ppObject, out ppUnk);

								string streamName = Marshal.PtrToStringUni(ppszName);
								Marshal.FreeCoTaskMem(ppszName);
								if (ppObject != null)
									Marshal.ReleaseComObject(ppObject);
								if (ppUnk != null)
									Marshal.ReleaseComObject(ppUnk);
								string streamName2;

								// With an LCID, the locale's language name goes into Name2. It
								// also replaces an empty stream name.
								if (lcid != 0)
								{
									// findout if the decoder gave us the language
									streamName2 = getLanguage(lcid);
									if (streamName.Equals("")) 
										streamName=streamName2;
								}
								else
									streamName2 = "";


								FilterStreamInfos streamInfo = new FilterStreamInfos();
								// Enabled, Exclusive or both together count as the current stream.
								// Any other flag combination does not.
								streamInfo.Current = (flag == AMStreamSelectInfoFlags.Enabled
									|| flag == AMStreamSelectInfoFlags.Exclusive || flag == (AMStreamSelectInfoFlags.Enabled | AMStreamSelectInfoFlags.Exclusive));
								streamInfo.Filter = filterName;
								streamInfo.Name = streamName;
								streamInfo.Name2 = streamName2;
								streamInfo.Id = i0;
								// unknown
								streamInfo.Type = -1;
								#region add stream infos to graphstream
								// graphStreams records every stream of every selecting filter,
								// including those with no guessed type.
								if (!graphStreams.ContainsKey(filterName))
									graphStreams[filterName]=new List<FilterStreamInfos>();
								graphStreams[filterName].Add(streamInfo);
								#endregion
								
								#region guess stream type
								// guess stream type from gategory guid
								if (videofound)
								{
									// AM to be used AFTER source
									if (group == 0)
										streamInfo.Type = 0; // video
									else if (group == 1)
									{
										streamInfo.Type = 1; // audio
										if (lcid == 0) streamInfo.Name2 = "Undetermined (" + i0 + ")";		// undetermined !
									}
									else if (group == 2 || group == 6590033)
									{
										streamInfo.Type = 2; // subtitle
										// A subtitle stream with no format block is labelled
										// "Disabled".
										if (mt.formatPtr.Equals(IntPtr.Zero))
											streamInfo.Name2 = "Disabled";
										else if (lcid == 0) streamInfo.Name2 = "Undetermined (" + i0 + ")";		// undetermined !
									}
								}
								else {
									if (group == 0)
										streamInfo.Type = 0; // video
									else if (group == 1)
										streamInfo.Type = 1; // audio
									else 
									{
										// Without a found source, group 2 names containing "off",
										// "Hide ", "No " or "Miscellaneous " are not normal
										// subtitles. The "off" and "No " ones become type 3, hide
										// entries. In group 6590033, names with "Hide " become
										// type 3 and names with "Show " become type 4.
										if (group == 2
											// exclude audio/video ifo streams
											&& streamName.LastIndexOf("off") == -1
											&& streamName.LastIndexOf("Hide ") == -1
											&& streamName.LastIndexOf("No ") == -1
											&& streamName.LastIndexOf("Miscellaneous ") == -1)
												streamInfo.Type = 2; // subtitle
										else if (group == 2 
											&& (streamName.LastIndexOf("off") != -1
											|| streamName.LastIndexOf("No ") != -1)
											|| (group == 6590033 && streamName.LastIndexOf("Hide ") != -1))
												streamInfo.Type = 3; // vobsub hide base
										else if (group == 6590033 && streamName.LastIndexOf("Show ") != -1)
											streamInfo.Type = 4; // vobsub show base
									}
								}
								#endregion

								// Streams of unknown type, or with names shorter than two
								// characters, are kept only in graphStreams.
								if (streamInfo.Type != -1 && streamInfo.Name.Length >= 2) 
								{
									switch(streamInfo.Type)
									{
										case 0:
											// Set First Video stream :-)
											if (VideoFStreams.GetStreamCount(streamInfo.Type) == 0)
												streamInfo.Current = true;
											VideoFStreams.AddStreamInfos(streamInfo);
											break;
										case 1:
											AudioFStreams.AddStreamInfos(streamInfo);
											break;
										case 2:
										case 3:
										case 4:
											// Types 2, 3 and 4 share the subtitle list. Per-type
											// lookups keep them apart, because indices count only
											// entries of the requested type.
											SubtitleFStreams.AddStreamInfos(streamInfo);
											break;
									}
								}
								DsUtils.FreeAMMediaType(mt);
							} 
							// graph is not selected ... release
							if (pInfo.pGraph != null)
								Marshal.ReleaseComObject(pInfo.pGraph);
							Marshal.ReleaseComObject(filters[0]);
							#region Break if sourcefound
							// Filters after the source are ignored once the source's streams are
							// read.
							if (sourcefound == true)
								break;
							#endregion
							#endregion
						}
						#endregion
					}
				}
				Marshal.ReleaseComObject(enumFilters);
			}
			return true;
		}

		/// <summary>
		/// AudioStreams
		/// </summary>
		public int AudioStreams
		{
			get
			{
				if (AudioFStreams != null)
					return(AudioFStreams.GetStreamCount(1));
				else
					return 0;
			}
		}


		/// <summary>
		/// CurrentAudioStream
		/// </summary>
		public int CurrentAudioStream
		{
			get
			{
				for (int i0 = 0; i0 < AudioFStreams.GetStreamCount(1) ; i0++)
					if (AudioFStreams.GetStreamInfos(1,i0).Current)
						return i0;
				return 0;
			}
			set
			{
				// Every audio stream is unmarked first. An out-of-range value leaves them all
				// unmarked and changes nothing in the graph.
				for (int i0 = 0; i0 < AudioFStreams.GetStreamCount(1) ; i0++)
					if (AudioFStreams.GetStreamInfos(1,i0).Current)
						AudioFStreams.SetCurrentValue(1, i0, false);
				if (value >= AudioFStreams.GetStreamCount(1))
					return;
				AudioFStreams.SetCurrentValue(1, value, true);
				// do the job ...
				EnableStream(AudioFStreams.GetStreamInfos(1,value).Id, AMStreamSelectEnableFlags.Enable, AudioFStreams.GetStreamInfos(1,value).Filter);
			}
		}

		/// <summary>
		/// Enable Stream
		/// </summary>
		/// <param name="Id"></param>
		/// <param name="dwFlags"></param>
		/// <param name="Filter"></param>
		/// <returns></returns>
		public bool	EnableStream(int Id, AMStreamSelectEnableFlags dwFlags, string Filter)
		{
			try
			{
				IBaseFilter filter = null;
				// The filter is looked up by the name stored with the stream. If that name is not
				// unique, the helper decides which filter is used.
				if (graph != null) filter=DShowNET.Helper.DirectShowUtil.GetFilterByName(graph, Filter);
				if (filter!=null)
				{
					IAMStreamSelect pTVSst=filter as IAMStreamSelect;
					if (pTVSst!=null) pTVSst.Enable(Id, dwFlags);
                    pTVSst = null;
					Marshal.ReleaseComObject(filter);
				}
			} 
			catch { return false; }

			return true;
		}

		/// <summary>
		/// AudioLanguage
		/// </summary>
		/// <param name="iStream"></param>
		/// <returns></returns>
		public string AudioLanguage(int iStream)
		{
			return AudioFStreams.GetStreamInfos(1,iStream).Name;
		}

		/// <summary>
		/// AudioLanguage2
		/// </summary>
		/// <param name="iStream"></param>
		/// <returns></returns>
		public string AudioLanguage2(int iStream)
		{
			return AudioFStreams.GetStreamInfos(1,iStream).Name2;
		}

		/// <summary>
		/// SubtitleStreams
		/// </summary>
		public int SubtitleStreams
		{
			get
			{
				// When vobSub is set, subtitle counts and selection come from it instead of the
				// enumerated streams.
				if (vobSub!=null)
				{
					int iCount=0;
					vobSub.get_LanguageCount(out iCount);
					return iCount;
				}
				else
				{
					if (SubtitleFStreams!=null)
						return(SubtitleFStreams.GetStreamCount(2));
					else
						return 0;
				}
			}
		}

		/// <summary>
		/// CurrentSubtitleStream
		/// </summary>
		public int CurrentSubtitleStream
		{
			get
			{				
				if (vobSub!=null)
				{
					int iLanguage = 0;
					vobSub.get_SelectedLanguage(out iLanguage);
					return iLanguage;
				}
				else
				{
					for (int i0 = 0; i0 < SubtitleFStreams.GetStreamCount(2) ; i0++)
						if (SubtitleFStreams.GetStreamInfos(2, i0).Current)
							return i0;
					return 0;
				}
			}
			set
			{
				int cStreams;
				#region vobsub
				if (vobSub!=null)
				{
					cStreams=0;
					vobSub.get_LanguageCount(out cStreams);

					// A value at or past the language count hides subtitles instead of selecting a
					// language.
					if (value >= cStreams)
					{
						vobSub.put_HideSubtitles(true);
						return;
					}
					vobSub.put_HideSubtitles(false);
					vobSub.put_SelectedLanguage(value);
				}
				#endregion
				#region usual subs/avi filter
				else
				{
					// The current id is read before everything is unmarked, so an out-of-range
					// value can still disable the stream that was active.
					int CurrentId=SubtitleFStreams.GetCurrentValue(2);
					for (int i0 = 0; i0 < SubtitleFStreams.GetStreamCount(2) ; i0++)
						SubtitleFStreams.SetCurrentValue(2, i0, false);
					// find special case to disable the stream ...
					if (value >= SubtitleFStreams.GetStreamCount(2) && CurrentId!=-1)
					{
						EnableStream(SubtitleFStreams.GetStreamInfos(2,CurrentId).Id, AMStreamSelectEnableFlags.Disable, SubtitleFStreams.GetStreamInfos(2,CurrentId).Filter);
						return;
					}
					SubtitleFStreams.SetCurrentValue(2, value, true);
					// it s time to do the job ...
					EnableStream(SubtitleFStreams.GetStreamInfos(2,value).Id, AMStreamSelectEnableFlags.Enable, SubtitleFStreams.GetStreamInfos(2,value).Filter);
				}
				#endregion
			}
		}


		/// <summary>
		/// SubtitleLanguage
		/// </summary>
		/// <param name="iStream"></param>
		/// <returns></returns>
		public string SubtitleLanguage(int iStream)
		{
			#region vobsub
			if (vobSub!=null)
			{
				string langName=Strings.Unknown;
				IntPtr ppszName;
				vobSub.get_LanguageName(iStream, out ppszName);
				if (ppszName!=IntPtr.Zero)
				{
					langName=Marshal.PtrToStringUni(ppszName);
					Marshal.FreeCoTaskMem(ppszName);
				}
				return langName;
			}
			#endregion
			else
				return SubtitleFStreams.GetStreamInfos(2,iStream).Name;
		}
		/// <summary>
		/// SubtitleLanguage2
		/// </summary>
		/// <param name="iStream"></param>
		/// <returns></returns>
		public string SubtitleLanguage2(int iStream)
		{
			if (vobSub!=null)
				return "";
			else
				return SubtitleFStreams.GetStreamInfos(2,iStream).Name2;
		}


		/// <summary>
		/// EnableSubtitle.
		/// </summary>
		public bool EnableSubtitle
		{
			get
			{
				bool bIsEnabled = false;
				if (vobSub!=null)
				{
					int hr = vobSub.get_HideSubtitles(out bIsEnabled);
					if (hr == 0) 
						bIsEnabled = !bIsEnabled;
				}
				else
					return !SubtitleFStreams.GetStreamInfos(3,0).Current;

				return bIsEnabled;
			}
				
			set
			{
				// make sure that we do not call it while IDirectVobSub::put_HideSubtitles(FALSE) if it has never been called.
				// the dll seems to crash (exit)
				#region vobsub
				if (vobSub!=null)
				{
					// hide subtitles
					bool bHide = !value;
					vobSub.put_HideSubtitles(bHide);
				}
				#endregion
				else
				{
					int iCurStream = CurrentSubtitleStream;

					// This needs at least one type-2 subtitle stream. CurrentSubtitleStream
					// returns 0 when none is marked, so the first one is used.
					if (iCurStream >= 0 && SubtitleFStreams.GetStreamCount(2) >= 1)
					{
						// Enabling subtitles disables every hide entry and enables the current
						// subtitle and the first show entry. Disabling does the reverse.
						SubtitleFStreams.SetCurrentValue(3, 0, !value);
						for (int i0 = 0; i0 < SubtitleFStreams.GetStreamCount(3) ; i0++)
							EnableStream(SubtitleFStreams.GetStreamInfos(3,i0).Id, value?AMStreamSelectEnableFlags.Disable:AMStreamSelectEnableFlags.Enable,SubtitleFStreams.GetStreamInfos(3,i0).Filter);

						// enable if required the current stream
						EnableStream(SubtitleFStreams.GetStreamInfos(2,iCurStream).Id, value?AMStreamSelectEnableFlags.Enable:AMStreamSelectEnableFlags.Disable, SubtitleFStreams.GetStreamInfos(2,iCurStream).Filter);
						
						if (SubtitleFStreams.GetStreamCount(4) > 0)
							EnableStream(SubtitleFStreams.GetStreamInfos(4, 0).Id, value?AMStreamSelectEnableFlags.Enable:AMStreamSelectEnableFlags.Disable, SubtitleFStreams.GetStreamInfos(4,0).Filter);
					}
				}
			}
		}
		#endregion

		#region Graph

		/// <summary>
		/// addFFDShowToGraph
		/// </summary>
		/// <param name="graphInfo"></param>
		/// <returns></returns>
		public static bool addFFDShowToGraph(GraphInfo graphInfo)
		{
			IGraphBuilder graph = graphInfo.graph;
			IFilterMapper3 filterMapper = graph as IFilterMapper3;
			IMoniker moniker = graphInfo.moniker;
			if (graph == null || moniker == null) 
				return false;
			try
			{
				IBaseFilter renderer=null;
				
				// Search renderer & current ffdshow
				IEnumFilters filterEnumerator = null;
				graph.EnumFilters(out filterEnumerator);
				if (filterEnumerator == null)
					return false;
				filterEnumerator.Reset();
				IBaseFilter[] filter = new IBaseFilter[1];
				IBaseFilter decoder=null;
				bool found = false;
				bool DShowSplitter = false;
				IEnumPins pinEnum = null;
				IPin[] pin = new DirectShowLib.IPin[1];
				IntPtr fetched = IntPtr.Zero;
				IntPtr fetchedDecoder = IntPtr.Zero;
				FilterInfo filterInfo;
				Guid clsid;
				while (filterEnumerator.Next(1, filter, fetchedDecoder) == 0)
				{
					if (filter[0] != null)
					{
						filterInfo = new FilterInfo();
						filter[0].QueryFilterInfo(out filterInfo);
						if (filterInfo.pGraph != null)
							Marshal.ReleaseComObject(filterInfo.pGraph);

						clsid = new Guid();
						filter[0].GetClassID(out clsid);

						// The last video renderer found by class ID is the one that is rewired.
						if (clsid.Equals(CLSID_EnhancedVideoRenderer)
							|| clsid.Equals(CLSID_VideoMixingRenderer)
							|| clsid.Equals(CLSID_VideoMixingRenderer9)
							|| clsid.Equals(CLSID_VideoRenderer)
							|| clsid.Equals(CLSID_VideoRendererDefault))
						{
							renderer = filter[0];
						}
						else
						{
							// An ffdshow filter already in the graph is reused. If any of its pins
							// is connected, the graph is left unchanged and false is returned.
							if (filterInfo.achName.Equals(ffdshowVideoDecoderName)
								|| filterInfo.achName.Equals(ffdshowVideoDecoderName2)
								|| filterInfo.achName.Equals(ffdshowRawVideoName)
							   )
							{ // common decoders ...
								decoder = filter[0];
								DShowSplitter = true;
								// verify if it s not a graph with some internal stream filter as DivxDecoderFilter
								pinEnum = null;
								decoder.EnumPins(out pinEnum);
								while (pinEnum.Next(1, pin, fetched) == 0)
								{
									IPin pinTo;
									if (pin[0].ConnectedTo(out pinTo) == 0)
									{
										found = true;
										Marshal.ReleaseComObject(pinTo);
										Marshal.ReleaseComObject(pin[0]);
										break;
									}
									Marshal.ReleaseComObject(pin[0]);
								}
								Marshal.ReleaseComObject(pinEnum);
								if (found == true)
								{
									// Not dshow splitter filter ... release filters and return
									Marshal.ReleaseComObject(filter[0]);
									if (renderer != null)
									{
										Marshal.ReleaseComObject(renderer);
										Marshal.ReleaseComObject(filterEnumerator);
									}
									return false;
								}
							}
							else
								Marshal.ReleaseComObject(filter[0]);
						}
					}
				}
				Marshal.ReleaseComObject(filterEnumerator);
				// no renderer, or no ffdshow and no filter mapper to find one ? leave the graph as it is
				if ( renderer == null || (decoder == null && filterMapper == null))
					return false;

				double dOffset = 0;
				IMediaPosition pos = ((IMediaPosition)graph);
				IMediaControl mc = ((IMediaControl)graph);
				if (mc == null)
					return false;

				FilterState state= FilterState.Running;
				// The state is read before stopping so that it can be restored afterwards. If
				// GetState fails, the preset Running is kept and the graph will be run again.
				mc.GetState(2000, out state);

				// The graph must be stopped before pins can be disconnected and reconnected.
				mc.Stop();
				// get player initial values
				if (pos != null)
					pos.get_CurrentPosition(out dOffset);

				// We have a renderer, get its input pin
				pinEnum = null;
				renderer.EnumPins(out pinEnum);
				IPin inputPin = null;
				PinDirection pinDirection;
				while (pinEnum.Next(1, pin, fetched) == 0)
				{
					pin[0].QueryDirection(out pinDirection);
					if (pinDirection == PinDirection.Input)
					{
						// The first input pin of the renderer is used. Its upstream pin is the
						// decoder output that ffdshow will be placed after.
						inputPin = pin[0];
						break;
					}
					Marshal.ReleaseComObject(pin[0]);
				}
				Marshal.ReleaseComObject(pinEnum);

				if (inputPin == null)
					return false;

				string rendererPinName;
				IPin decoderPinTo;
				AMMediaType rendererPinAMMediaType = new AMMediaType();
				inputPin.QueryId(out rendererPinName);
				inputPin.ConnectedTo(out decoderPinTo);
				// The media type of the existing connection is reused for both new connections, so
				// ffdshow is offered the format the renderer already accepted.
				inputPin.ConnectionMediaType(rendererPinAMMediaType);

				renderer.Stop();
				inputPin.Disconnect();

				PinInfo pPinInfo = new PinInfo();
				decoderPinTo.QueryPinInfo(out pPinInfo);
				decoderPinTo.Disconnect();

				// Get an ffdshow instance if ffdshow is not already in graph
				object comObj = null;
				if (decoder == null)
				{
					ICreateDevEnum devEnum = null;
					IEnumMoniker classEnumerator;
					filterMapper.GetICreateDevEnum(ref devEnum);
					// The legacy filter category is searched by friendly name for the ffdshow raw
					// video filter. If none is found, decoder stays null and the splitter is
					// connected back to the renderer.
					devEnum.CreateClassEnumerator(CLSID_LegacyAmFilterCategory, out classEnumerator, CDef.DevmonFilter);

					IMoniker[] monikers = new IMoniker[1];

					classEnumerator.Reset();

					IntPtr fetchedCount = new IntPtr(0);

					while (classEnumerator.Next(1, monikers, fetchedCount) == 0)
					{
						if (monikers[0] != null)
						{
							Guid guid = typeof(IPropertyBag).GUID;
							object obj = null;
							monikers[0].BindToStorage(null, null, ref guid, out obj);
							IPropertyBag bag = obj as IPropertyBag;
							object ratingObj = null;
							bag.Read("FriendlyName", out ratingObj, null);
							string strName = ratingObj as string;
							Marshal.ReleaseComObject(obj);
							if (strName.Equals(ffdshowRawVideoName))
							{
								guid = typeof(IBaseFilter).GUID;
								comObj = null;
								monikers[0].BindToObject(null, null, ref guid, out comObj);
								decoder = comObj as IBaseFilter;
								graph.AddFilter(decoder, ffdshowRawVideoName);
								Marshal.ReleaseComObject(monikers[0]);
								break;
							}
							else
								Marshal.ReleaseComObject(monikers[0]);
						}
					}
					Marshal.ReleaseComObject(devEnum);
					Marshal.ReleaseComObject(classEnumerator);
				}

				// connect ffdshow between splitter & renderer
				IEnumPins pinEnum2 = null;
				if (decoder == null)
					decoderPinTo.Connect(inputPin, rendererPinAMMediaType);
				else
					decoder.EnumPins(out pinEnum2);
				IPin[] pin2 = new DirectShowLib.IPin[1];
				bool pause = false;
				PinDirection direction;
				while (pinEnum2 != null && pinEnum2.Next(1, pin2, fetched) == 0)
				{
					pin2[0].QueryDirection(out direction);
					// first connect splitter to ffdshow input
					if (direction == PinDirection.Input && pause == false)
					{
						decoderPinTo.Connect(pin2[0], rendererPinAMMediaType);
						pause = true;
					}
					// connect ffdshow output to renderer
					else if (direction == PinDirection.Output)
					{
						pin2[0].Connect(inputPin, rendererPinAMMediaType);
					}
					Marshal.ReleaseComObject(pin2[0]);
				}

				//restore graph state
				// reset initial position
				if (pos != null)
					pos.put_CurrentPosition(dOffset);
				// restart graph
				if (state == FilterState.Running)
					mc.Run();
				else if (state == FilterState.Paused)
					mc.Pause();

				Marshal.ReleaseComObject(renderer);
				Marshal.ReleaseComObject(decoderPinTo);
				Marshal.ReleaseComObject(inputPin);
				// A reused ffdshow is released through decoder. A newly created one is released
				// through its original COM object.
				if (DShowSplitter == true)
					Marshal.ReleaseComObject(decoder);
				else if (comObj != null)
					Marshal.ReleaseComObject(comObj);
				if (pinEnum2 != null)
					Marshal.ReleaseComObject(pinEnum2);
				DsUtils.FreeAMMediaType(rendererPinAMMediaType);
				DsUtils.FreePinInfo(pPinInfo);
				if (decoder == null)
					return false;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
		#endregion

		#region GetInterfaces
		/// <summary>
		/// GetInterfaces
		/// </summary>
		/// <returns></returns>
        protected virtual bool GetInterfaces()
        {
			try 
			{
				IBaseFilter fSrc;
				// This class ID is passed to the lookup, but the filter it finds is not used
				// afterwards.
				Guid ffdClass=new Guid(0x9852A670, 0xF845, 0x491B, 0x9b, 0xe6, 0xeb, 0xd8, 0x41, 0xb8, 0xa6, 0x13);

				DShowNET.Helper.DirectShowUtil.FindFilterByClassID(graph, ffdClass, out fSrc);
				// The hard casts throw when the graph lacks a control, seeking or position
				// interface, and GetInterfaces then returns false. The video and audio interfaces
				// are optional and may be null.
				mediaCtrl = (IMediaControl)graph;
				mediaSeek = (IMediaSeeking)graph;
				mediaPos = (IMediaPosition)graph;
				videoWin = graph as IVideoWindow;
				basicVideo = graph as IBasicVideo2;
				basicVideo1 = graph as IBasicVideo;
				basicAudio = graph as IBasicAudio;

				return true;
			}
			catch (Exception) 
			{
				return false;
			}
		} //of method GetInterfaces()

		/// <summary>
		/// AUXILIARY FUNCTIONS
		/// Close all instances and release the COM-interfaces.
		/// </summary>
        protected virtual void CloseInterfaces()
        {
			if( graph == null )
				return;

			try 
			{
				// Release and zero DirectShow interfaces
				mediaEvt = null;
				m_bVisible = false;
				videoWin = null;
				mediaSeek = null;
				mediaPos = null;
				basicVideo = null;
				basicAudio = null;

				if (vobSub!=null)
				{
                    while (Marshal.ReleaseComObject(vobSub) > 0) ;
					vobSub=null;
				}
                // A collection is forced so that released wrappers are finalized now rather than
                // later.
                GC.Collect();
            }
			catch (Exception)
			{
			}
		} //of method CloseInterfaces()
		#endregion
	}
}
