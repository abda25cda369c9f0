/*
 * Declares user32 messaging functions and registers three named window messages, so separate
 * processes of the application can signal one another.
 */
using System;
using System.Runtime.InteropServices;

namespace AlvaNex.Class {
    class NativeMethods {

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32")]
        public static extern bool SendMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);

        public const int HWND_BROADCAST = 0xffff;
        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string to every process in the
        /// session, so a message posted to HWND_BROADCAST by one instance is recognised by another.
        /// The ids are obtained when the class's static fields are first initialised.
        /// </summary>
        public static readonly int WM_JALREVIO_SHOWME = RegisterWindowMessage("WM_JALREVIO_SHOWME");
        public static readonly int WM_JALREVIO_SHUTDOWN = RegisterWindowMessage("WM_JALREVIO_SHUTDOWN");
        public static readonly int WM_JALREVIO_LOGOUT = RegisterWindowMessage("WM_JALREVIO_LOGOUT");

        // Send message aborts if the receiving process hangs.
        [DllImport("user32")]
        public static extern bool
           SendMessageTimeout(
            IntPtr hwnd,
            int msg,
            IntPtr wparam,
            IntPtr lparam,
            int fuFlags,
            int uTimeout,
            out IntPtr lpdwResult
         );

        /// <summary>
        /// Flag values for the fuFlags argument of SendMessageTimeout. They are separate bits and
        /// can be combined with the | operator.
        /// </summary>
        public const int SMTO_ABORTIFHUNG = 0x2;
        public const int SMTO_BLOCK = 0x1;
        public const int SMTO_NORMAL = 0x0;
        public const int SMTO_NOTIMEOUTIFNOTHUNG = 0x8;
        public const int SMTO_ERRORONEXIT = 0x20;
    }
}
