/*
 * Binds the Unicode HtmlHelpW entry point of hhctrl.ocx through P/Invoke, so the program can close
 * the help windows it opened.
 */
using System;
using System.Runtime.InteropServices;

namespace MagRes
{
    public static class Win32APIPinInvoke
    {
        private const int HH_CLOSE_ALL = 0x0012;

        [DllImport("hhctrl.ocx", EntryPoint = "HtmlHelpW", CharSet = CharSet.Unicode)]
        private static extern IntPtr HtmlHelp(IntPtr hwndCaller, string pszFile, int uCommand, IntPtr dwData);

        /// <summary>
        /// Closes every help window that this process opened.
        /// </summary>
        public static void CloseHelp()
        {
            // With HH_CLOSE_ALL, HtmlHelp ignores the caller window and file arguments, so zero
            // and null are passed for them.
            HtmlHelp(IntPtr.Zero, null, HH_CLOSE_ALL, IntPtr.Zero);
        }
    }
}
