/*
 * Extension helpers for WPF elements. The dialog helper makes the element visible and shows a
 * modal window centred on the element's window. Afterwards it hides the element with Hidden rather
 * than Collapsed, so its layout space stays reserved.
 */
namespace GARLEZO.Basic.Services.Extends
{
    using System.Windows;
    using System.Windows.Controls;

    public static class FrameworkElementEx
    {
        public static bool DoShowDialogInShowHidden(this FrameworkElement fe, Window dlg)
        {

            fe.Visibility = Visibility.Visible;
            dlg.Owner = Window.GetWindow(fe);
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var result = dlg.ShowDialog();
            fe.Visibility = Visibility.Hidden;
            // A dialog closed without setting DialogResult gives null, which is reported as false.
            return result ?? false;
        }

        public static bool IsInDesignMode(this FrameworkElement fe)
        {
            return false;
        }

    }
}
