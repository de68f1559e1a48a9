namespace GARLEZO.Renders.Services.Extends
{
    using System;
    using System.Windows;

    public static class WindowEx
    {
        /// <summary>
        /// A saved minimized state is not restored, so the window never opens minimized; position
        /// and size are applied only when all four saved values are numbers.
        /// </summary>
        public static void LoadMainWndConfig(this Window window)
        {
            if (IRenderAppEx.UIConfigs.MainWndModel.WindowState != WindowState.Minimized)
            {
                window.WindowState = IRenderAppEx.UIConfigs.MainWndModel.WindowState;

                if (!double.IsNaN(IRenderAppEx.UIConfigs.MainWndModel.Height) && !double.IsNaN(IRenderAppEx.UIConfigs.MainWndModel.Width) && !double.IsNaN(IRenderAppEx.UIConfigs.MainWndModel.Top) && !double.IsNaN(IRenderAppEx.UIConfigs.MainWndModel.Left))
                {
                    window.Height = IRenderAppEx.UIConfigs.MainWndModel.Height;
                    window.Width = IRenderAppEx.UIConfigs.MainWndModel.Width;
                    window.Top = IRenderAppEx.UIConfigs.MainWndModel.Top;
                    window.Left = IRenderAppEx.UIConfigs.MainWndModel.Left;
                }
            }

            // Removing before adding keeps one subscription when this is called more than once.
            window.SizeChanged -= Window_StateChanged;
            window.SizeChanged += Window_StateChanged;
        }

        static Size MainWndSize;
        /// <summary>
        /// Records size only in the normal state, keeping the last restored size while the window
        /// is maximized or minimized.
        /// </summary>
        private static void Window_StateChanged(object sender, EventArgs e)
        {
            var wnd = sender as Window;
            switch (wnd.WindowState)
            {
                case WindowState.Normal:
                    MainWndSize.Width = wnd.Width;
                    MainWndSize.Height = wnd.Height;
                    break;
                case WindowState.Minimized:
                    return;
                case WindowState.Maximized:
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// When maximized, saves the last normal size instead of the maximized size, so restoring
        /// from maximized returns to it. If the window was never normal this session, MainWndSize
        /// is zero.
        /// </summary>
        public static void SaveMainWndConfig(this Window window)
        {
            IRenderAppEx.UIConfigs.MainWndModel = new Models.Optionals.MainWndModel()
            {
                Width = window.WindowState == WindowState.Maximized ? MainWndSize.Width : window.Width,
                Height = window.WindowState == WindowState.Maximized ? MainWndSize.Height : window.Height,
                Left = window.Left,
                Top = window.Top,
                WindowState = window.WindowState
            };
        }

        /// <summary>
        /// Collapses the template part named "__txtTitle" when the template has one; nothing
        /// happens otherwise.
        /// </summary>
        public static void HideTitle(this Window window)
        {
            if (window.Template.FindName("__txtTitle", window) is FrameworkElement txt && txt != null)
            {
                txt.Visibility = Visibility.Collapsed;
            }
        }
    }
}
