/*
 * Wraps user32 keyboard calls. The Keys overload reports whether a key is currently held down by
 * testing the high-order bit (0x8000) of GetKeyState's result.
 */
using System;
using System.Windows.Forms;

using System.Runtime.InteropServices;

namespace ElneTor.Utils
{
    public class KeyboardUtil
    {
        public const int KeyeventfKeyup = 2;

        [DllImport("user32.dll")]
        public static extern int GetKeyState(int nVirtKey);

        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);
        public static Boolean GetKeyState(Keys keys) 
        {
            return (GetKeyState((int)keys) & 0x8000) != 0;
        }
    }
}
