using System.Runtime.InteropServices;
using UnityEngine;


namespace PRIBETRO {
	/// <summary>
	/// Thin user32 bindings; they exist only on Windows, so calling them on another platform fails
	/// at the call.
	/// </summary>
	public class WindowUtil : MonoBehaviour {
		// Used to get the windows handle that Unity is sitting in.
		[DllImport("user32.dll", SetLastError = true)]
		static public extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);
		
		// Find the values for nCmdShow here: http://msdn.microsoft.com/en-us/library/windows/desktop/ms633548(v=vs.85).aspx		
		[DllImport("user32.dll")]
		static public extern bool ShowWindow(System.IntPtr hwnd, int nCmdShow);
		
		/// <summary>
		/// Passing false blocks mouse and keyboard input to that window until it is enabled again.
		/// </summary>
		[DllImport("user32.dll")]
		static public extern bool EnableWindow(System.IntPtr hwnd, bool enabled);
		
		[DllImport("user32.dll")]
		static public extern System.IntPtr GetForegroundWindow();
		
		[DllImport("user32.dll", SetLastError = false)]
		static public extern System.IntPtr SetFocus(System.IntPtr hwnd);
		
		[DllImport("user32.dll", SetLastError = false)]
		static public extern System.IntPtr SetActiveWindow(System.IntPtr hwnd);
	}
}
