/*
 * Shows a step-by-step tutorial in which each TeachingModel in InfoList supplies one image and one
 * text, and the user pages through them with previous and next buttons. The first time Visibility
 * turns Visible, InitShow builds one title TextBlock per entry and an image cache of the same
 * length filled with nulls, and then RefreshShow draws the current page. RefreshShow loads each
 * page's image on first view and stores it in the cache, so a revisited page reuses it. InfoList
 * must be filled before the control is first shown, because entries added later get no title and
 * no cache slot.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// ShowTeachingUC.xaml 的交互逻辑
    /// </summary>
    public partial class ShowTeachingUC : UserControl
    {
        /// <summary>
        /// Zero-based index of the page on screen, used to index InfoList, imageList and
        /// spTitle.Children in parallel.
        /// </summary>
        private int pageIndex = 0;
        /// <summary>
        /// InitShow takes the character at each entry's index as that step's number, one character
        /// per step.
        /// </summary>
        private const string PageIndexArr = "一二三四五六七八九十";
        /// <summary>
        /// InitShow sets this once, so later visibility changes do not add a second set of titles.
        /// </summary>
        private bool initShows=false;
        /// <summary>
        /// Image cache parallel to InfoList; a null slot means that page's image has not been
        /// loaded yet.
        /// </summary>
        private List<BitmapImage> imageList;
        public List<TeachingModel> InfoList
        {
            get { return (List<TeachingModel>)GetValue(InfoListProperty); }
            set { SetValue(InfoListProperty, value); }
        }
        public static readonly DependencyProperty InfoListProperty =
           DependencyProperty.Register("InfoList", typeof(List<TeachingModel>), typeof(ShowTeachingUC), new PropertyMetadata(null));
        public double ContentWidth
        {
            get { return (double)GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }
        public static readonly DependencyProperty ContentWidthProperty =
           DependencyProperty.Register("ContentWidth", typeof(double), typeof(ShowTeachingUC), new PropertyMetadata(0.0));

        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }
        public static readonly DependencyProperty ContentHeightProperty =
           DependencyProperty.Register("ContentHeight", typeof(double), typeof(ShowTeachingUC), new PropertyMetadata(0.0));
        public ShowTeachingUC()
        {
            // The registered default is null, so each instance gets its own empty list and
            // InfoList.Count works before any entries are set.
            InfoList = new List<TeachingModel>();
            InitializeComponent();
            this.Loaded += ShowTeachingUC_Loaded;
        }

        /// <summary>
        /// Setup is tied to the control turning Visible, not to Loaded, so the InfoList set before
        /// showing is what gets rendered. Once initShows is true, later showings skip both InitShow
        /// and RefreshShow and keep the current page.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
            {
                if ((Visibility)e.NewValue == Visibility.Visible)
                {
                    if (initShows==false)
                    {
                        InitShow();
                        RefreshShow();
                    }
                }
            }
        }
        private void ShowTeachingUC_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing each handler before adding it keeps exactly one handler per button, even if
            // Loaded fires more than once.
            btnLast.Click -= btnLast_Click;
            btnNext.Click -= btnNext_Click;
            btnLast.Click += btnLast_Click;
            btnNext.Click += btnNext_Click;
        }
        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            // No bounds check here; RefreshShow disables this button on page 0, and that button
            // state is what keeps the index in range.
            pageIndex--;
            RefreshShow();
        }
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            pageIndex++;
            RefreshShow();
        }
        private void btnClosed_Click(object sender, RoutedEventArgs e)
        {
            // Because initShows stays true, making the control visible again resumes on the same
            // page without rebuilding the titles.
            Visibility = Visibility.Hidden;
        }
        private void RefreshShow()
        {
            // Both button states are recomputed from pageIndex on every refresh; with a single
            // entry both are disabled, because index 0 is also the last page.
            btnLast.IsEnabled = pageIndex != 0;

            btnNext.IsEnabled = pageIndex != (InfoList.Count - 1);
            // The close button's caption is replaced by the literal below once the last page is
            // reached.
            if ((InfoList.Count - 1) == pageIndex)
            {
                btnClosed.Content = "关闭";
            }
            gridContent.Width = ContentWidth;
            gridContent.Height = ContentHeight;
            var bitmapImage = imageList[pageIndex];
            if (bitmapImage==null)
            {
                bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                string imageStr = InfoList[pageIndex].Image;
                // A path that starts with "." has the dot dropped and the rest appended to the
                // application base directory, which makes it absolute.
                if (imageStr.StartsWith("."))
                {
                    imageStr = AppDomain.CurrentDomain.BaseDirectory + imageStr.Substring(1);
                }
                // RelativeOrAbsolute lets values without the dot be absolute paths or URIs as well
                // as relative ones.
                bitmapImage.UriSource = new System.Uri(imageStr, UriKind.RelativeOrAbsolute);
                bitmapImage.EndInit();
                imageList[pageIndex] = bitmapImage;
            }
            // Paints the current step's title with the theme brush from application resources and
            // all other titles white. This relies on spTitle holding only the TextBlocks that
            // InitShow added.
            for (int i = 0; i < spTitle.Children.Count; i++)
            {
                var item = spTitle.Children[i] as TextBlock;
                if (pageIndex == i)
                {
                    item.Foreground = Application.Current.FindResource("Brush_ThemeLight") as Brush;
                }
                else
                {
                    item.Foreground = Brushes.White;
                }
            }
            imageContent.Source = bitmapImage;
            txtContent.Text = InfoList[pageIndex].Text;
        }
        private void InitShow()
        {
            initShows = true;
            imageList = new List<BitmapImage>();
            for (int i = 0; i < InfoList.Count; i++)
            {
                // Titles and null cache slots are added in the same loop, so spTitle.Children,
                // imageList and InfoList share indexes.
                spTitle.Children.Add(new TextBlock { Text = string.Format("第{0}步",  PageIndexArr[i]), Margin =new Thickness(20,0,20,0)  });
                imageList.Add(null);
            }
        }
    }
    public class TeachingModel
    {
        public string Image { get; set; }
        public string Text { get; set; }
    }
}
