/*
 * Wraps the Win32 GetCursorPos call, which fills POINT with the mouse position in screen pixels
 * and returns false if it fails.
 */
using System.Windows;
using System.Runtime.InteropServices;

namespace AndroidTransfer.AttachBehavior.SelectionHelper
{
    public class CursorPos
    {
        [DllImport("user32.dll", EntryPoint = "GetCursorPos", CharSet = CharSet.Auto)]

        public static extern bool GetCursorPos(out POINT pt);

        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }
        }
    }

}
