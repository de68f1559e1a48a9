/*
 * Lets a WPF window be resized from its own edge elements. Each element's Name must be a
 * ResizeDirection member name. Moving over one sets the matching resize cursor, and dragging with
 * the left button hands the resize to Windows through WM_SYSCOMMAND; leaving restores the arrow.
 */
using GARLEZO.Basic.Services;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace GARLEZO.Basic.Services.SizeBorder
{
    public class SizeBorder
    {
        /// <summary>
        /// Values 1–8 are added to 0xF000 in ResizeWindow to pick the edge or corner, so they must
        /// keep these numbers.
        /// </summary>
        public enum ResizeDirection
        {
            border4 = 1,//left
            border6 = 2,//right
            border8 = 3,//Top
            border7 = 4,//TopLeft
            border9 = 5,//TopRight
            border2 = 6,//Bottom
            border1 = 7,//LeftBottom
            border3 = 8,//RightBottom
        }

        public const int WM_SYSCOMMAND = 0x112;

        [System.Runtime.InteropServices.DllImport("user32.dll",//导入user32.dll组件的Sendmessage函数
                         CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Opposite edges and opposite corners share one double-headed cursor; for example, top and
        /// bottom both use SizeNS.
        /// </summary>
        public static Dictionary<ResizeDirection, Cursor> cursors = new Dictionary<ResizeDirection, Cursor>()
        {
            {ResizeDirection.border8,Cursors.SizeNS},
            {ResizeDirection.border2,Cursors.SizeNS},
            {ResizeDirection.border4,Cursors.SizeWE},
            {ResizeDirection.border6,Cursors.SizeWE},
            {ResizeDirection.border7,Cursors.SizeNWSE},
            {ResizeDirection.border3,Cursors.SizeNWSE},
            {ResizeDirection.border9,Cursors.SizeNESW},
            {ResizeDirection.border1,Cursors.SizeNESW},
        };

        public static void SizeBorder_MouseMove(object sender, MouseEventArgs e)//鼠标移动事件
        {
            FrameworkElement fe = sender as FrameworkElement;
            ResizeDirection rdirection =
                (ResizeDirection)Enum.Parse(typeof(ResizeDirection), fe.Name);
            Window currentWindow = Window.GetWindow(fe);

            // The cursor change and the resize apply only to a normal window, not a maximised or
            // minimised one.
            if (currentWindow.WindowState == WindowState.Normal)
            {
                currentWindow.Cursor = cursors[rdirection];

                if (e.LeftButton == MouseButtonState.Pressed)
                    ResizeWindow(currentWindow, rdirection);
            }
        }

        public static void SizeBorder_MouseLeave(object sender, MouseEventArgs e)//鼠标离开
        {
            Window currentWindow =
                Window.GetWindow(sender as FrameworkElement);
            currentWindow.Cursor = Cursors.Arrow;
        }

        public static void ResizeWindow(Window wnd, ResizeDirection direction)
        {
            var handle = (PresentationSource.FromVisual(wnd) as System.Windows.Interop.HwndSource).Handle;
            // 0xF000 is the system size command, so border3 (8) sends 0xF008 and Windows then
            // tracks a bottom-right resize with the mouse.
            SendMessage(handle, WM_SYSCOMMAND, (IntPtr)(0xF000 + (int)direction), IntPtr.Zero);
        }
    }
}
