/*
 * Declares the Win32 calls the add-in uses for a low-level keyboard hook, for finding, showing and
 * focusing windows, for walking a window's accessibility tree and for synthesizing key presses.
 */
using System;
using System.Runtime.InteropServices;
using Accessibility;

namespace MediaAPI
{
	/// <summary>
	/// Win32 calls used by the add-in: keyboard hook, windows, accessibility, keyboard input.
	/// </summary>
	public class Win32
	{
		#region Hooks
		/// <summary>
		/// Low level keyboard hook procedure
		/// </summary>
		public delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// The delegate passed here is marshaled to a function pointer and must stay referenced
		/// until UnhookWindowsHookEx; SetLastError lets Marshal.GetLastWin32Error explain a zero
		/// result.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool UnhookWindowsHookEx(IntPtr hhk);

		[DllImport("user32.dll")]
		public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetModuleHandle(string lpModuleName);
		#endregion

		#region Windows
		[DllImport("user32.dll")]
		public static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref uint lpdwProcessId);

		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// MinimizeMaximizeWMC calls this with 6 then 9 on each ehshell main window, minimizing and
		/// then restoring it.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(int hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

		[DllImport("user32.dll")]
		public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);
		#endregion

		#region Accessibility
		/// <summary>
		/// Object ids
		/// </summary>
		public enum AccessibleObject
		{
			OBJID_CLIENT = -4
		}

		/// <summary>
		/// Object roles
		/// </summary>
		public enum ObjectRole
		{
			ROLE_SYSTEM_PUSHBUTTON = 0x2B
		}

		/// <summary>
		/// Returns an HRESULT, zero on success; riid names the interface wanted, and ppvObject
		/// receives the IAccessible.
		/// </summary>
		[DllImport("oleacc.dll")]
		public static extern int AccessibleObjectFromWindow(IntPtr hwnd, int dwObjectID, ref Guid riid,
			[In, Out, MarshalAs(UnmanagedType.Interface)] ref IAccessible ppvObject);

		/// <summary>
		/// Fills rgvarChildren with at most cChildren entries, since SizeParamIndex ties the array
		/// length to that argument, and reports the number obtained in pcObtained.
		/// </summary>
		[DllImport("oleacc.dll")]
		public static extern int AccessibleChildren(IAccessible paccContainer, int iChildStart, int cChildren,
			[Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] object[] rgvarChildren, out int pcObtained);
		#endregion
	}
}
