/*
 * Console helper that lists top-level windows. Run passes Report to EnumWindows. Report prints
 * each window handle and its title of up to 512 characters, then waits on Console.Read before
 * returning true, which lets the enumeration go on to the next window.
 */
using System;
using System.Runtime.InteropServices;

namespace WormholeIndexService
{
    class WinHandles
    {
        [DllImport("user32")]
        public static extern int EnumWindows(CallBack x, int y);
        [DllImport("user32.dll")]
        public static extern int GetWindowText(IntPtr hWnd, System.Text.StringBuilder lpString, int nMaxCount);

        public static void Run()
        {
            EnumWindows(new CallBack(Report), 0);
        }
        public static bool Report(int hwnd, int lParam)
        {
            System.Text.StringBuilder Title = new System.Text.StringBuilder(512);
            GetWindowText(new IntPtr(hwnd), Title, Title.Capacity);
            Console.Write("Window handle is :");
            Console.WriteLine(hwnd);
            Console.WriteLine(Title);
            Console.Read();
            return true;
        }
    }
}
