/*
 * Declares kernel32 functions to load a native library, look up an exported function by name, and
 * release the library.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnonia.EmojiAssist.WinEmoji
{
    public class Win32DLL
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
