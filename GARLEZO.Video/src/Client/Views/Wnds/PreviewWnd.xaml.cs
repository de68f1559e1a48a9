/*
 * Shows one bitmap in a resizable window, where the user can drag it with the mouse and zoom it
 * with the wheel or the fit buttons. ChangeZoom is the one place that sets the zoom factor and
 * resizes imageGrid, and for the fit modes it recentres the grid inside imgBorder. It reads NaN,
 * positive infinity and negative infinity as modes, and any finite value as a wheel step. On
 * close, the window's size, position and state go into static fields, and the next instance reuses
 * them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// PreviewWnd.xaml 的交互逻辑
    /// </summary>
    public partial class PreviewWnd : Window
    {
        /// <summary>
        /// Image shown when the window loads; it must be set before Loaded fires, because
        /// OpenImageFile reads its Width and Height.
        /// </summary>
        public BitmapSource RedayImage { get; set; }
        public long TaskId { get; set; }
        public long FrameId { get; set; }
        public string JobId { get; set; }
        /// <summary>
        /// Static, so the geometry saved by one closing instance is applied to the next one
        /// created; a LastWidth of 0 means nothing has been saved yet.
        /// </summary>
        private static double LastWidth;
        private static double LastHeight;
        private static WindowState LastWindowState;
        private static double LastX;
        private static double LastY;
        /// <summary>
        /// Image size taken from the source; every zoom level is a multiple of these.
        /// </summary>
        private double image_width;
        private double image_height;
        /// <summary>
        /// While true, mouse moves drag imageGrid; spanLeft and spanTop hold the pointer's offset
        /// from the grid's corner at press time.
        /// </summary>
        private bool enableMove;
        private double spanLeft;
        private double spanTop;

        public PreviewWnd()
        {
            InitializeComponent();
            this.Init();
            this.Closing += PreviewWnd_Closing;
            this.Loaded += PreviewWnd_Loaded;
        }

        private void PreviewWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // The title is captured before the first zoom, so ChangeZoom always appends its zoom
            // text to this base title rather than to an earlier zoomed one.
            title = this.Title;
            this.OpenImageFile(RedayImage, 1);
        }

        private void PreviewWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveLast();
        }

        /// <summary>
        /// Runs from the constructor, before the window is shown, so the restored bounds apply on
        /// first display.
        /// </summary>
        private void Init()
        {
            if (LastWidth != 0)
            {
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Width = LastWidth;
                this.Height = LastHeight;
                this.Top = LastY;
                this.Left = LastX;
                this.WindowState = LastWindowState;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        private void SaveLast()
        {
            LastHeight = this.Height;
            LastWidth = this.Width;
            LastX = this.Left;
            LastY = this.Top;
            LastWindowState = this.WindowState;
        }

        /// <summary>
        /// Loads from an absolute path only for the listed extensions, compared in lower case; any
        /// other extension leaves IMG.Source unchanged.
        /// </summary>
        private void PreviewImage(string filename)
        {
            string filenameExtend = System.IO.Path.GetExtension(filename).ToLower();
            if (filenameExtend == ".png" || filenameExtend == ".jpg" ||
                filenameExtend == ".bmp" || filenameExtend == ".ico" || filenameExtend == ".jpeg")
            {
                this.IMG.Source = new BitmapImage(new Uri(filename, UriKind.Absolute));
            }
        }

        private void OpenImageFile(ImageSource image, int index)
        {
            this.IMG.Source = image;
            image_width = image.Width;
            image_height = image.Height;
            // The index picks the mode: 0 gives 100%, 1 gives positive infinity and 2 gives
            // negative infinity; the window opens with 1.
            double[] zoom = new double[] { double.NaN, double.PositiveInfinity, double.NegativeInfinity };
            ChangeZoom(zoom[index]);
        }

        #region 大小控制
        private void AutoSizeBtn_Click(object sender, RoutedEventArgs e)
        {
            ChangeZoom(double.PositiveInfinity);
        }
        
        private void AutoSize2Btn_Click(object sender, RoutedEventArgs e)
        {
            ChangeZoom(double.NegativeInfinity);
        }

        private void Size100Btn_Click(object sender, RoutedEventArgs e)
        {
            ChangeZoom(double.NaN);
        }
        #endregion

        #region 移动拉动
        private void imgBorder_MouseMove(object sender, MouseEventArgs e)
        {
            if (enableMove)
            {
                //当当前元素可以移动时，移动的位置设置
                double left = e.GetPosition(imgBorder).X - spanLeft;
                double top = e.GetPosition(imgBorder).Y - spanTop;
                Canvas.SetLeft(imageGrid, left);
                Canvas.SetTop(imageGrid, top);
            }
        }

        private void imgBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps move and button-up events coming while the pointer is
            // outside the grid.
            imageGrid.CaptureMouse();
            enableMove = true;
            //获取鼠标相对当前元素的位置
            Point point = e.GetPosition(imgBorder);
            double left = Canvas.GetLeft(imageGrid);
            double top = Canvas.GetTop(imageGrid);
            //计算鼠标距离当前元素的距离
            spanLeft = point.X - left;
            spanTop = point.Y - top;
        }

        private void imgBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            imageGrid.ReleaseMouseCapture();
            enableMove = false;
            spanLeft = spanTop = 0;
        }

        private void Grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A wheel notch of 120 gives a step of 0.12 (12 percentage points); a step that would
            // take zoom below 0.1 or above 3 is ignored, not clamped.
            double change = e.Delta * 0.001;
            if ((zoom + change < min)) return;
            if ((zoom + change > max)) return;
            ChangeZoom(change);
        }

        double zoom = 1d;
        double min = 0.1;
        double max = 3d;
        string title = "";

        private void ChangeZoom(double change)
        {
            bool autoPos = false;
            if (double.IsNaN(change))
            {
                zoom = 1d;
                autoPos = true;
            }
            else if (double.IsInfinity(change))
            {
                autoPos = true;
                // The fit modes compare aspect ratios. With imgBorder 800x600 (1.33) and a 400x600
                // image (0.67), negative infinity uses the height, giving zoom 1, so the whole
                // image shows at left 200. Positive infinity uses the width, giving zoom 2, so the
                // 800x1200 image fills the border and overflows by 300 above and below.
                double borderScale = imgBorder.ActualWidth / imgBorder.ActualHeight;
                double imgScale = image_width / image_height;
                imageGrid.Width = imgBorder.ActualWidth;
                imageGrid.Height = imgBorder.ActualHeight;
                if (double.IsNegativeInfinity(change))
                {
                    if (imgScale > borderScale)
                    {
                        zoom = imageGrid.Width / image_width;
                    }
                    else
                    {
                        zoom = imageGrid.Height / image_height;
                    }
                }
                else if (double.IsPositiveInfinity(change))
                {
                    if (imgScale < borderScale)
                    {
                        zoom = imageGrid.Width / image_width;
                    }
                    else
                    {
                        zoom = imageGrid.Height / image_height;
                    }
                }
            }
            else
            {
                zoom = zoom + change;
                // Moving by half the growth keeps the centre fixed: for an image 1000 wide, a 0.12
                // step widens the grid by 120, so it moves 60 to the left.
                Canvas.SetLeft(imageGrid, Canvas.GetLeft(imageGrid) - image_width * change / 2);
                Canvas.SetTop(imageGrid, Canvas.GetTop(imageGrid) - image_height * change / 2);
            }
            // A zoom of 1.12 appends " 缩放：112%"; exactly 1 appends "100%" without the label.
            if (zoom != 1)
            {
                this.Title = title + " 缩放：" + (zoom * 100).ToString("0.##") + "%";
            }
            else
            {
                this.Title = title + "100%";
            }
            imageGrid.Width = image_width * zoom;
            imageGrid.Height = image_height * zoom;
            // NaN and the fit modes centre the grid; a negative offset means the image overflows
            // the border on that axis.
            if (autoPos)
            {
                Canvas.SetLeft(imageGrid, (imgBorder.ActualWidth - imageGrid.Width) / 2);
                Canvas.SetTop(imageGrid, (imgBorder.ActualHeight - imageGrid.Height) / 2);
            }
        }
        #endregion
    }
}
