using System;
using System.Runtime.InteropServices;

namespace ZenvoTra.ModelCreator
{
    class WindowsMessaging
    {
        [DllImport("user32.dll")]
        static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Posts the message to the window's queue and returns without waiting for it to be handled.
        /// </summary>
        public static void PostWindowsMessage(int hwnd, int msg, int wParam, int lParam)
        {
            PostMessage(new IntPtr(hwnd), (uint)msg, new IntPtr(wParam), new IntPtr(lParam));
        }
    }
}
