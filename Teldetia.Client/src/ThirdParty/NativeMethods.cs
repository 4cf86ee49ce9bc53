/*
 * Declares Win32 DestroyWindow; when it returns false, Marshal.GetLastWin32Error gives the failure
 * code.
 */
using System;
using System.Runtime.InteropServices;

namespace Teldetia.Client.ThirdParty
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DestroyWindow(IntPtr hwnd);
    }
}
