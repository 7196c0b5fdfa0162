// Stands in for DirectShowLib's side of the DirectVobSub filter: declaration only of IDirectVobSub (real IID),
// methods in vtable order up to the last one GraphAPI calls.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
	[ComImport, Guid("EBE1FB08-3957-47ca-AF13-5827E5442E56"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDirectVobSub
	{
		[PreserveSig] int get_FileName([In] IntPtr fn);
		[PreserveSig] int put_FileName([In] IntPtr fn);
		[PreserveSig] int get_LanguageCount(out int nLangs);
		[PreserveSig] int get_LanguageName([In] int iLanguage, out IntPtr ppName);
		[PreserveSig] int get_SelectedLanguage(out int iSelected);
		[PreserveSig] int put_SelectedLanguage([In] int iSelected);
		[PreserveSig] int get_HideSubtitles([MarshalAs(UnmanagedType.I1)] out bool fHideSubtitles);
		[PreserveSig] int put_HideSubtitles([In, MarshalAs(UnmanagedType.I1)] bool fHideSubtitles);
	}
}
