/*
 * Edits the resolution override and note of one or more camera view models, writing directly into
 * the CamVM objects in CamList. With a single camera it loads that camera's values, or the
 * ResWidth/ResHeight defaults when it has no override. With several cameras it shows only the
 * count and applies whatever is checked to all of them. CamList, plus the defaults for the single
 * case, must be set before the window loads.
 */
using GARLEZO.RenderConfig.Commons;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Pictures.RenderConfig
{
    /// <summary>
    /// CamModifyWnd.xaml 的交互逻辑
    /// </summary>
    public partial class CamModifyWnd : Window
    {
        /// <summary>
        /// Default resolution that is shown when the single camera has no override.
        /// </summary>
        public double ResWidth { get; set; }
        public double ResHeight { get; set; }
        /// <summary>
        /// Must be set before Loaded, and its count selects the mode: exactly one camera gives
        /// single mode, and any other count, including 0, gives batch mode.
        /// </summary>
        public List<CamVM> CamList { get; internal set; }
        /// <summary>
        /// Assigned only in single mode; SaveBtn_Click treats null as batch mode.
        /// </summary>
        private CamVM Current;
        private bool isChangedRes;
        public CamModifyWnd()
        {
            InitializeComponent();
            Loaded += CamModifyWnd_Loaded;
        }

        private void CamModifyWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (CamList.Count == 1)
            {
                txtm.Visibility = Visibility.Collapsed;
                Current = CamList[0];
                cbSize.IsChecked = isChangedRes = Current.IsChangedResolution;
                if(Current.IsChangedResolution)
                {
                    txtHeight.Text = Current.Resolution.Height.ToString();
                    txtWidth.Text = Current.Resolution.Width.ToString();
                }
                else
                {
                    txtHeight.Text = ResHeight.ToString();
                    txtWidth.Text = ResWidth.ToString();
                }
                cbNote.IsChecked = !string.IsNullOrEmpty(Current.Note);
                txtNote.Text = Current.Note;
            }
            else
                camcount.Text = CamList.Count.ToString();
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Current != null)
            {
                double width = 0, height = 0;
                string note = string.Empty;
                bool isChanged = false;
                // Width and height are parsed as short and must be positive, e.g. "1920" passes,
                // but "40000" or "abc" returns without saving or closing.
                if (cbSize.IsChecked == true)
                {
                    if (!short.TryParse(txtWidth.Text, out var w) || !(w > 0))
                        return;
                    if (!short.TryParse(txtHeight.Text, out var h) || !(h > 0))
                        return;
                    // width and height are still 0 here and w and h are positive, so isChanged is
                    // set whenever the size box is checked.
                    if (width != w || height != h)
                        isChanged = true;
                    width = w;
                    height = h;
                }
                else if (width == 0 && height == 0)
                {
                    isChanged = false;
                }

                if (cbNote.IsChecked == true)
                {
                    note = txtNote.Text;
                }
                // In single mode, unchecked boxes clear the camera: the resolution becomes
                // Size(0,0) with no override, and the note becomes empty.
                Current.IsChangedResolution = isChanged;
                Current.Note = note;
                Current.Resolution = new Size(width, height);
            }
            else
            {
                if (cbSize.IsChecked == true)
                {
                    if (!short.TryParse(txtWidth.Text, out var w) || !(w > 0))
                        return;
                    if (!short.TryParse(txtHeight.Text, out var h) || !(h > 0))
                        return;
                    // In batch mode, checked boxes overwrite every camera, and unchecked boxes
                    // leave the existing values untouched.
                    foreach (var cam in CamList)
                    {
                        cam.IsChangedResolution = true;
                        cam.Resolution = new Size(w, h);
                    }
                }

                if (cbNote.IsChecked == true)
                {
                    foreach (var cam in CamList)
                    {
                        cam.Note = txtNote.Text;
                    }
                }
            }

            // Setting DialogResult closes the window, and ShowDialog returns false even after a
            // save.
            DialogResult = false;
        }

        /// <summary>
        /// A double left-click on the disabled note box enables the note checkbox, not the text box
        /// itself.
        /// </summary>
        private void txtNote_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (txtNote.IsEnabled == false)
            {

                if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
                {
                    cbNote.IsEnabled = true;
                }
            }
        }
    }
}
