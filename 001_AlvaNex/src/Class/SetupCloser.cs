/*
 * Finds the top-level window with a fixed setup title and its child button captioned "&Close",
 * then posts a click to that button without waiting for it to be handled.
 */
using System;
using System.Runtime.InteropServices;

namespace AlvaNex.Class
{
    static class SetupCloser
    {
        [DllImport("User32")]
        public static extern IntPtr FindWindow(IntPtr lpClassName, String lpWindowName);

        [DllImport("User32")]
        public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// The Win32 button-click message code.
        /// </summary>
        public const int BM_CLICK = 0x00F5;

        public static void Close()
        {
            IntPtr h;
            IntPtr cl;

            h = FindWindow(IntPtr.Zero, "JalreVio VPN Setup");
            cl = FindWindowEx(h, IntPtr.Zero, "Button", "&Close");

            NativeMethods.PostMessage(cl, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
