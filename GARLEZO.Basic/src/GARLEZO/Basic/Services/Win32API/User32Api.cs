using System;
using System.Runtime.InteropServices;

namespace GARLEZO.Basic.Services.Win32API
{
    public static class User32Api
    {
        [DllImport("user32.dll")]
        public static extern bool IsWindowEnabled(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);
    }
}
