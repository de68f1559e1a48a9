/*
 * Sets a shared transfer slow-time flag from user activity: Start launches a background thread
 * that checks once per second. With the main window visible, the flag is on only after more than
 * five minutes without mouse or keyboard input; with it hidden, the flag is on. Nothing changes
 * while no WPF Application exists.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.WebItems.Tasks;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace GARLEZO.Client.Services
{
    public class WatchUserStateService
    {
        //获取键盘/鼠标最后一次输入到现在的时长(单位毫秒)如果为0则接受者不能获取到最后输入的时间
        [DllImport("user32.dll", EntryPoint = "GetLastInputInfo")]
        private static extern bool GetLastInputInfo(ref PLASTINPUTINFO plii);

        [StructLayout(LayoutKind.Sequential)]
        private struct PLASTINPUTINFO
        {
            [MarshalAs(UnmanagedType.U4)]
            public int cbSize;

            [MarshalAs(UnmanagedType.U4)]
            public uint dwTime;
        }

        public void Start()
        {
            // Background, so the endless loop cannot keep the process alive after the app exits.
            new Thread(WatchUserStateProc) { IsBackground = true }.Start();
        }

        private void WatchUserStateProc()
        {
            while (true)
            {
                if (Application.Current != null)
                {
                    if (Application.Current.GetIApp().IsMainWndVisible)
                    {
                        //主窗口可见
                        if (GetNoMouseOrKeyboardOpTime() > 5 * 60 * 1000)
                        {
                            TransferItemStaticConfig.TransferSlowTime = true;
                        }
                        else
                        {
                            TransferItemStaticConfig.TransferSlowTime = false;
                        }
                    }
                    else
                    {
                        //主窗口不可见
                        TransferItemStaticConfig.TransferSlowTime = true;
                    }
                }
                Thread.Sleep(1000);
            }
        }

        private static long GetNoMouseOrKeyboardOpTime()
        {
            PLASTINPUTINFO pLASTINPUTINFO = default;
            // GetLastInputInfo requires cbSize to be set before the call.
            pLASTINPUTINFO.cbSize = Marshal.SizeOf(pLASTINPUTINFO);
            // A failed call returns 0, which reads as recent input. The unchecked uint subtraction
            // survives the tick counter wrapping: TickCount 1000 after wrap minus dwTime
            // 4294966296 gives 2000 ms.
            return !GetLastInputInfo(ref pLASTINPUTINFO) ? 0L : unchecked((uint)Environment.TickCount - pLASTINPUTINFO.dwTime);
        }
    }
}
