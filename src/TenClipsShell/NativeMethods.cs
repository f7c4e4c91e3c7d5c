/*
 * Declares the Win32 calls and structure used to find another window by its caption and hand it a
 * block of data as a WM_COPYDATA message, without waiting longer than a set timeout.
 */
using System;
using System.Runtime.InteropServices;

namespace TenClipsShell
{
    internal static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct COPYDATASTRUCT
        {
            internal nint dwData; // This is used to pass application specific info.
            internal int cbData;  // Indicates size of data pointed to by lpdata.
            internal nint lpData; // Used to pass words and structures.
        }
        internal const int WM_COPYDATA = 0x004A;

        [Flags]
        internal enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x0001,
            SMTO_ABORTIFHUNG = 0x0002,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x0008,
        }

        /// <summary>
        /// A zero return means failure or timeout, and SetLastError lets Marshal.GetLastWin32Error
        /// report which.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern nint SendMessageTimeout(
            nint windowHandle,
            uint Msg,
            nint wParam,
            ref COPYDATASTRUCT data,
            SendMessageTimeoutFlags flags,
            uint timeout,
            out nint result);

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "FindWindow")]
        internal static extern nint FindWindowByCaption(nint ZeroOnly, string lpWindowName);
    }
}
