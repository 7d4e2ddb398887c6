/*
 * Sets the row height of a native tree view by sending TVM_SETITEMHEIGHT, which is TV_FIRST plus
 * 27, to the control's window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Welneza
{
    public class Api
    {
        private const uint TV_FIRST = 0x1100;
        private const uint TVM_SETITEMHEIGHT = TV_FIRST + 27;

        [DllImport("User32.DLL")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        public static void TreeView_SetItemHeight(IntPtr hWnd, int height)
        {
            // The height goes in wParam and lParam is unused; the value SendMessage returns is
            // discarded.
            SendMessage(hWnd, TVM_SETITEMHEIGHT, height, 0);
        }
    }
}
