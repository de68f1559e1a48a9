/*
 * Shows an image's size and its available extra outputs, lets the user choose a new width between
 * 1.1 and 4 times the original, and derives the height from the original aspect ratio. OkBtn_Click
 * then sends a CreateAiExtendTaskItem request with the chosen outputs and size. Loaded reads
 * ChangeImage, so it must be set before the window loads.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.WebItems.Tasks;
using System.Windows;
using GARLEZO.Basic.Services.Languages;


namespace GARLEZO.Pictures.Views.Wnds

{
    /// <summary>
    /// 图像修复的提交窗口
    /// </summary>
    public partial class AiChangeImageSubmitWnd : Window
    {
        public AiChangeImageModel ChangeImage { get; set; }
        public AiChangeImageSubmitWnd()
        {
            InitializeComponent();
            this.Loaded += AiChangeImageSubmitWnd_Loaded;
        }

        

        /// <summary>
        /// Last accepted size, set by txtSizeWidth_LostFocused and sent unchanged by OkBtn_Click.
        /// </summary>
        int NewHeight, NewWidth;
        double aspectRatio;
        private void AiChangeImageSubmitWnd_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化所有数据
            txtCamera.Text = ChangeImage.Camera;
            txtFilename.Text = ChangeImage.Filename;
            txtSize.Text = $"{ChangeImage.Width} * {ChangeImage.Height}";
            aspectRatio = ChangeImage.Width * 1.0 / ChangeImage.Height;
            // The starting width is the minimum allowed. For a 1000 by 500 image this gives 1100,
            // and the call below sets the height to 550.
            txtSizeWidth.Text = ((int)(ChangeImage.Width * 1.1)).ToString();
            txtSizeWidth_LostFocused(null, null);
            // An output can be checked only if the source image has it.
            cbAO.IsChecked= cbAO.IsEnabled=ChangeImage.HasAO;
            cbColor.IsChecked = cbColor.IsEnabled = ChangeImage.HasColor;
            cbMtl.IsChecked= cbMtl.IsEnabled=ChangeImage.HasMtl;

            cbAO.Click += cbOutputCheckedChanged;
            cbColor.Click += cbOutputCheckedChanged;
            cbMtl.Click += cbOutputCheckedChanged;
            cbOutputCheckedChanged(null, null);
        }

        private void cbOutputCheckedChanged(object sender, RoutedEventArgs e)
        {
            // Starts at 1 for the main image and adds one per checked output, so all three checked
            // shows 4.
            int cnt = 1;
            cnt += cbAO.IsChecked == true ? 1 : 0;
            cnt += cbColor.IsChecked == true ? 1 : 0;
            cnt += cbMtl.IsChecked == true ? 1 : 0;
            txtImgCount.Text = cnt.ToString();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            CreateAiExtendTaskItem item = new CreateAiExtendTaskItem()
            {
                SendData = new CreateAiExtendTaskModel()
                {
                    Id = ChangeImage.Id,
                    AoEnable= cbAO.IsChecked == true,
                    ColorEnable= cbColor.IsChecked == true,
                    MtlEnable= cbMtl.IsChecked == true,
                    Height= NewHeight,
                    Width= NewWidth
                }
            };
            item.Complated += CreateAiExtendTaskItem_Complated;
            item.Start();
        }

        private void CreateAiExtendTaskItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            // Closes the dialog with a true result once the request completes.
            Dispatcher.Invoke(() => 
            {
                this.DialogResult = true;
            });
        }

        /// <summary>
        /// Non-numeric text leaves the previous size. An out-of-range width is clamped and the
        /// method runs again. For example, for a 1000 by 500 image, typing 5000 first sets 5000 by
        /// 2500, then clamps to 4000 and recomputes 4000 by 2000, while typing 900 becomes 1100 by
        /// 550.
        /// </summary>
        private void txtSizeWidth_LostFocused(object sender, RoutedEventArgs e)
        {
            if(int.TryParse(txtSizeWidth.Text, out int w))
            {
                NewWidth = w;
                NewHeight = (int)(w / aspectRatio);
                txtSizeHeight.Text = NewHeight.ToString();
                bool clamped = false;
                if (w< (int)(ChangeImage.Width * 1.1))
                {
                    clamped=true;
                    w = (int)(ChangeImage.Width * 1.1);
                }
                if (w > ChangeImage.Width * 4)
                {
                    w= ChangeImage.Width * 4;
                    clamped = true;
                }
                if (clamped)
                {
                    txtSizeWidth.Text = w.ToString();
                    txtSizeWidth_LostFocused(null, null);
                }
            }
        }
    }

    public class AiChangeImageModel : IdModel
    {
        public string Filename { get; set; }
        public string Camera { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool HasAO { get; set; }
        public bool HasColor { get; set; }
        public bool HasMtl { get; set; }
    }
}
