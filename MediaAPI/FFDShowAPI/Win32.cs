/*
 * Declares the user32 and kernel32 calls FFDShowAPI uses to talk to ffdshow's remote window.
 * Numeric commands travel as a registered message through SendMessageTimeout, strings go both ways
 * as WM_COPYDATA, and replies arrive at a hidden window built from WNDCLASS.
 */
using System;
using System.Runtime.InteropServices;

namespace MediaAPI.FFDShowAPI
{
	/// <summary>
	/// Win32 calls used to talk to ffdshow through window messages.
	/// </summary>
	public class Win32
	{
		/// <summary>
		/// WM_COPYDATA
		/// </summary>
		public const int WM_COPYDATA = 0x004A;

		/// <summary>
		/// SendMessageTimeout flags
		/// </summary>
		[Flags]
		public enum SendMessageTimeoutFlags : uint
		{
			SMTO_NORMAL = 0x0,
			/// <summary>
			/// FFDShowAPI sends every message with this flag and a 2000 ms timeout, so a hung
			/// ffdshow makes the call return instead of blocking the caller.
			/// </summary>
			SMTO_ABORTIFHUNG = 0x2
		}

		/// <summary>
		/// Data sent with WM_COPYDATA
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT
		{
			/// <summary>
			/// Fields keep the order Windows defines; dwData carries the PUTPARAMSTR or
			/// SETACTIVEPRESET code, and cbData counts bytes including the terminator.
			/// </summary>
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		}

		/// <summary>
		/// Window procedure
		/// </summary>
		public delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Window class
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WNDCLASS
		{
			public uint style;
			/// <summary>
			/// Marshaled as a function pointer, so the delegate must stay referenced while the
			/// window exists; FFDShowAPI holds it in a static field.
			/// </summary>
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

		[DllImport("user32.dll")]
		public static extern int FindWindow(string lpClassName, string lpWindowName);

		/// <summary>
		/// Passing the last window found as hwndChildAfter walks every top-level window of a class;
		/// getFFDShowInstances loops until this returns zero.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

		[DllImport("user32.dll")]
		public static extern int IsWindow(int hWnd);

		/// <summary>
		/// The same string yields the same number in every process, which is how ffdshow and this
		/// code agree on the remote message.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern uint RegisterWindowMessage(string lpString);

		[DllImport("user32.dll")]
		public static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam,
			SendMessageTimeoutFlags fuFlags, uint uTimeout, out IntPtr lpdwResult);

		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

		[DllImport("user32.dll")]
		public static extern ushort RegisterClass(ref WNDCLASS lpWndClass);

		[DllImport("user32.dll")]
		public static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle,
			int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

		[DllImport("user32.dll")]
		public static extern IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetModuleHandle(string lpModuleName);
	}
}
