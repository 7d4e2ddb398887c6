/*
 * Declares the Win32 calls that register and unregister a system-wide hotkey for a window,
 * together with the modifier flags those calls take.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Welneza
{
    public class WinHotKey
    {
        /// <summary>
        /// These bits are not the same as the Keys modifier bits: Control|Shift is 6 here. A Keys
        /// value from GetShortcutKey must therefore be split into modifiers and a key code before
        /// it is passed to RegisterHotKey.
        /// </summary>
        [Flags()]
        public enum KeyModifiers
        {
            None = 0,
            Alt = 1,
            Control = 2,
            Shift = 4,
            Windows = 8
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, Int32 id, KeyModifiers fsModifiers, Keys vk);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, Int32 id);
    }
}
