/*
 * Window helpers for WPF. KeepMeActive polls a loaded window every 500 ms and re-enables it
 * through User32Api if it has become disabled. An attached property turns any element into a drag
 * handle for its window, and AddCommands binds the standard system commands (close, minimize,
 * maximize, restore, system menu) to their SystemCommands actions. Timers live in a static map
 * from window to timer, created on Loaded and stopped and removed on Closed.
 */
using GARLEZO.Basic.Services.Win32API;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace GARLEZO.Basic.Services.Extends
{
    public static class WindowEx
    {
        /// <summary>
        /// One timer per window; the map keeps a reference to each window until its Closed handler
        /// removes the entry.
        /// </summary>
        private static readonly Dictionary<Window, DispatcherTimer> timermap = new Dictionary<Window, DispatcherTimer>();

        /// <summary>
        /// 窗体有时会异常消失 这是就需要让窗体继续保持激活状态
        /// </summary>
        /// <param name="window">需要修复的窗体</param>
        public static void KeepMeActive(this Window window)
        {
            // Only hooks events; polling begins on Loaded, once the window has been shown.
            window.Loaded += Window_Loaded;
            window.Closed += Window_Closed;
        }

        private static void Window_Closed(object sender, EventArgs e)
        {
            if (timermap.ContainsKey(sender as Window))
            {
                timermap[sender as Window].Stop();
                timermap.Remove(sender as Window);
            }
        }

        private static void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The key check keeps a second Loaded event from creating a second timer for the same
            // window.
            if (!timermap.ContainsKey(sender as Window))
            {
                var ti = new DispatcherTimer();
                ti.Interval = TimeSpan.FromMilliseconds(500);
                // The window is stored in Tag so the shared Tick handler can tell which window to
                // check.
                ti.Tag = sender;
                ti.Tick += Timer_Tick;
                ti.Start();
                timermap[sender as Window] = ti;
            }
        }

        private static void Timer_Tick(object sender, EventArgs e)
        {
            if (sender is DispatcherTimer timer)
            {
                if (timer.Tag is Window realwindow)
                {
                    // Runs on the UI thread via the DispatcherTimer; nothing happens while the
                    // window is still enabled.
                    if (!User32Api.IsWindowEnabled(new WindowInteropHelper(realwindow).Handle))
                    {
                        User32Api.EnableWindow(new WindowInteropHelper(realwindow).Handle, true);
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to false; setting it true attaches the MouseMove handler through the change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty UsedDragMeToMoveWindowProperty =
            DependencyProperty.RegisterAttached("UsedDragMeToMoveWindow", typeof(bool), typeof(WindowEx), new PropertyMetadata(false, UsedDragMeToMoveWindowCallBack));

        /// <summary>
        /// 快速用当前这个控件来拖动窗体
        /// </summary>
        public static bool GetUsedDragMeToMoveWindow(DependencyObject obj)
        {
            return (bool)obj.GetValue(UsedDragMeToMoveWindowProperty);
        }

        public static void SetUsedDragMeToMoveWindow(DependencyObject obj, bool value)
        {
            obj.SetValue(UsedDragMeToMoveWindowProperty, value);
        }

        /// <summary>
        /// Only UIElements get the handler; setting the property back to false detaches it again.
        /// </summary>
        private static void UsedDragMeToMoveWindowCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                if ((bool)e.NewValue)
                {
                    element.MouseMove += UsedDragMeToMoveWindowHandler;
                }
                else
                {
                    element.MouseMove -= UsedDragMeToMoveWindowHandler;
                }
            }
        }

        private static void UsedDragMeToMoveWindowHandler(object sender, MouseEventArgs e)
        {
            // DragMove requires the left button to be down, so moves without it are ignored.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The window is looked up from e.Source, the element that raised the mouse event.
                Window.GetWindow(e.Source as UIElement).DragMove();
            }
        }

        /// <summary>
        /// The handlers below cast sender to Window, which holds because the bindings are added to
        /// the window itself.
        /// </summary>
        public static void AddCommands(this Window window)
        {
            window.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, CloseWindow));
            window.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, MiniWindow));
            window.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, MaxWindow));
            window.CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, RestoreWindow));
            window.CommandBindings.Add(new CommandBinding(SystemCommands.ShowSystemMenuCommand, ShowSystemMenu));
        }

        private static void ShowSystemMenu(object sender, ExecutedRoutedEventArgs e)
        {
            Window window = sender as Window;
            // Without a FrameworkElement source there is no height to place the menu against, so
            // nothing is shown.
            if (!(e.OriginalSource is FrameworkElement element)) return;

            // Maximized places the point at the bottom-left of the element; otherwise the window
            // position and border are added. Example: element height 30, window at (100, 50),
            // border 1 gives (101, 81) before the transform.
            Point point = window.WindowState == WindowState.Maximized ?
                new Point(0, element.ActualHeight) :
                new Point(window.Left + window.BorderThickness.Left, element.ActualHeight + window.Top + window.BorderThickness.Top);
            // Maps the point from the element's coordinates into the window's.
            point = element.TransformToAncestor(window).Transform(point);

            SystemCommands.ShowSystemMenu(window, point);
        }

        private static void RestoreWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow((Window)sender);
        }

        private static void MaxWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow((Window)sender);
        }

        private static void MiniWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow((Window)sender);
        }

        private static void CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow((Window)sender);
        }
    }
}
