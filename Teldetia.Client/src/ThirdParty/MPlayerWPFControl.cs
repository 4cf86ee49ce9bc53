/*
 * Hosts a native child window inside WPF layout. BuildWindowCore creates an HwndSource as a
 * visible child of the parent handle WPF supplies, gives it an empty Grid as content and returns
 * its handle. DestroyWindowCore passes that handle to NativeMethods.DestroyWindow when WPF tears
 * the host down.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Teldetia.Client.ThirdParty
{
    public class MPlayerWPFControl : HwndHost
    {

        /// <summary>
        /// Combined in BuildWindowCore: WS_CHILD embeds the window in the parent, and WS_VISIBLE
        /// shows it at creation.
        /// </summary>
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_CHILD = 0x40000000;
        private int Height;
        private int Width;

        private IntPtr _hwndListBox = IntPtr.Zero;
        private HwndSource _source;

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            HwndSourceParameters param = new HwndSourceParameters
            {
                ParentWindow = hwndParent.Handle,
                WindowStyle = WS_VISIBLE | WS_CHILD,
            };

            param.SetSize(100, 100);
            _source = new HwndSource(param);
                var grid = new Grid();
            _source.RootVisual = grid;

            return new HandleRef(null, _source.Handle);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            NativeMethods.DestroyWindow(hwnd.Handle);
        }
    }
}
