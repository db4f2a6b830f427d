/*
 * Wraps user32's UnregisterHotKey so a hot key registered for a window handle and id can be
 * released; the result is discarded.
 */
using System;
using System.Runtime.InteropServices;

namespace ObdaNor
{
    public class HotKey
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public static void UnRegKey(IntPtr hWnd, int id)
        {
            UnregisterHotKey(hWnd, id);
        }
    }
}
