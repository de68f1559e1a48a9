using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.UCs
{
    public class DropFileShow : Control
    {

        /// <summary>
        /// Holds the drop-area state and starts as DropStatus.Waiting until a value is set or
        /// bound.
        /// </summary>
        public DropStatus DropStatus
        {
            get { return (DropStatus)GetValue(DropStatusProperty); }
            set { SetValue(DropStatusProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DropStatus.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DropStatusProperty =
            DependencyProperty.Register("DropStatus", typeof(DropStatus), typeof(DropFileShow), new PropertyMetadata(DropStatus.Waiting));

        public DropFileShow()
        {
        }
    }
}
