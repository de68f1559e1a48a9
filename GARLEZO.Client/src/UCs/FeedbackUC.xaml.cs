/*
 * A WPF panel with two tabs, a rated feedback form (index 0) and a complaint form that needs a
 * contact (index 1). Each tab has a text box and up to five attached pictures. On load, five star
 * check boxes fill in one by one until the user clicks a star. Submitting goes through
 * CommitFeedback, which first posts any pictures as multipart form data, then sends the returned
 * picture ids with the text as a second request. A per-tab flag blocks sending the same unchanged
 * data twice; any edit sets it again.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GARLEZO.Basic.Converters;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using SolreRa.Shared.Recorder;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// FeedbackUC.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackUC : UserControl, IContentUC
    {
        /// <summary>
        /// Tab captions used in every message; the submit type (0 or 1) is the index into this
        /// array and into feedchangedarr.
        /// </summary>
        private static string[] typearr = { "反馈", "投诉" };
        //记录页签数据是否改变，是否提交成功
        private bool[] feedchangedarr = { true, true };

        /// <summary>
        /// The five star boxes in order s1 to s5, so a box's list index is its rating position
        /// minus one.
        /// </summary>
        private List<CheckBox> StarList;

        public FeedbackUC()
        {
            InitializeComponent();
            Loaded += FeedbackUC_Loaded;
        }

        /// <summary>
        /// Set by the first star click; it stops the opening star animation so it doesn't overwrite
        /// the user's choice.
        /// </summary>
        private bool clicked;

        private async void FeedbackUC_Loaded(object sender, RoutedEventArgs e)
        {
            var app = Application.Current.GetIApp();
            if (app?.GetClientType() == ClientTypes.MiniPayPay)
            {
                this.Resources["BKX"] = bd.Background = WebColor2SolidColorBrush.FromWebColorToBrush("#2c3542");
            }

            //联动效果
            StarList = new List<CheckBox> { s1, s2, s3, s4, s5 };
            foreach (var item in StarList)
            {
                item.Click += Item_Click;
            }

            // After a short pause the stars are checked one at a time, 200 ms apart; the clicked
            // flag is tested before each step, so a click during the animation ends it.
            await Task.Delay(500);

            foreach (var item in StarList)
            {
                if (clicked)
                {
                    break;
                }

                item.IsChecked = true;
                await Task.Delay(200);
            }
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            clicked = true;

            // Clicking a star checks it and every star before it and unchecks the rest; for
            // example, clicking s3 (index 2) leaves s1 to s3 checked and s4, s5 unchecked.
            var index = StarList.IndexOf((CheckBox)sender);
            for (var i = 0; i < StarList.Count; i++)
            {
                if (index >= i)
                {
                    StarList[i].IsChecked = true;
                }
                else
                {
                    StarList[i].IsChecked = false;
                }
            }

            // A new rating counts as a change, so the feedback tab may be submitted again.
            feedchangedarr[0] = true;
        }

        /// <summary>
        /// Required by IContentUC; this panel ignores the parameter.
        /// </summary>
        public void Change(string param)
        {
        }

        //点击添加凭证的加号按钮
        private void AddImageBtn_Click(object sender, RoutedEventArgs e)
        {
            // Defaults to the feedback tab; the complaint tab's upload button swaps in its own
            // panel and counter update.
            Panel imagePanel = spImages;
            //按钮更新函数
            Action updateAddBtn = UpdateAddBtnStatus;
            if (sender == btnUpload2)
            {
                imagePanel = spImages2;
                updateAddBtn = UpdateAddBtnStatus2;
            }

            var openfile = new OpenFileDialog
            {
                Title = "选择图片",
                Filter = "图片|*.jpg;*.png;*.bmp",
                Multiselect = true
            };
            // A cancelled or closed dialog (false or null) returns without changes.
            if (!openfile.ShowDialog() ?? true)
            {
                return;
            }

            // Each panel holds at most five pictures: with 3 already shown, choosing 3 or more
            // files returns without adding any and without a message.
            if (openfile.FileNames.Length > 5 - imagePanel.Children.Count)
            {
                return;
            }
            //图片大小
            foreach (var item in openfile.FileNames)
            {
                var info = new FileInfo(item);
                // The limit is 1,048,576 bytes; one oversized file rejects the whole selection
                // before anything is added.
                if (info.Length > 1024 * 1024)
                {
                    this.ShowMsg("图片大小不可大于1MB");
                    return;
                }
            }

            foreach (var item in openfile.FileNames)
            {
                // ImagePlus keeps the file path because the upload reopens the file from disk
                // later.
                imagePanel.Children.Add(new ImagePlus
                {
                    Content = new Image
                    {
                        Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(item, UriKind.RelativeOrAbsolute))
                    },
                    Filename = item
                });
            }

            updateAddBtn();
        }

        //点每一个图片右上角的叉叉
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The close button's DataContext is taken to be the picture element itself, so it is
            // removed from whichever panel holds it.
            var item = (UIElement)((Button)sender).DataContext;
            if (spImages.Children.Contains(item))
            {
                spImages.Children.Remove(item);
                UpdateAddBtnStatus();
            }
            else
            {
                spImages2.Children.Remove(item);
                UpdateAddBtnStatus2();
            }
        }

        //更新上传界面的文字、按钮状态
        private void UpdateAddBtnStatus()
        {
            // Adding or removing a picture marks the feedback tab as changed; at five pictures the
            // add button hides so no more can be chosen.
            feedchangedarr[0] = true;

            txtFileCount.Text = spImages.Children.Count.ToString();
            if (spImages.Children.Count >= 5)
            {
                btnUpload.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnUpload.Visibility = Visibility.Visible;
            }
        }
        private void UpdateAddBtnStatus2()
        {
            // Same as UpdateAddBtnStatus, but for the complaint tab's panel, counter and button.
            feedchangedarr[1] = true;

            txtFileCount2.Text = spImages2.Children.Count.ToString();
            if (spImages2.Children.Count >= 5)
            {
                btnUpload2.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnUpload2.Visibility = Visibility.Visible;
            }
        }

        private void txtContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // One handler serves both content boxes, told apart by the control name; it toggles
            // the placeholder hint and marks that tab changed.
            if ((sender as TextBox).Name == "txtContent")
            {
                tips.Visibility = txtContent.Text.Length > 0 ? Visibility.Collapsed : Visibility.Visible;
                feedchangedarr[0] = true;
            }
            else
            {
                tips2.Visibility = txtContent2.Text.Length > 0 ? Visibility.Collapsed : Visibility.Visible;
                feedchangedarr[1] = true;
            }
        }

        //点击提交按钮
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            //计算几个按钮选中了
            var count = 0;
            // Counts checked stars from the first until the first unchecked one; because clicks
            // keep the checked stars contiguous, this is the rating. Four stars give a grade of
            // 400.
            foreach (var item in StarList)
            {
                if (item.IsChecked != true)
                    break;
                count++;
            }
            // Feedback is sent as type 0 with no contact.
            CommitFeedback(txtContent.Text, 0, null, count * 100, spImages);
        }
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // A complaint needs a contact before sending; it is sent as type 1 with grade 0.
            if (string.IsNullOrWhiteSpace(txtConnect2.Text))
            {
                this.ShowMsg("请输入联系方式");
                return;
            }

            CommitFeedback(txtContent2.Text, 1, txtConnect2.Text, 0, spImages2);
        }

        //处理提交的数据
        private async void CommitFeedback(string content, int type, string connect, int grade, StackPanel images)
        {
            // Empty or whitespace content and unchanged data are both rejected with a message
            // before the loading overlay is shown.
            if (string.IsNullOrWhiteSpace(content))
            {
                this.ShowMsg($"请填写{typearr[type]}具体内容");
                return;
            }

            //数据是否改变，不可重复提交
            if (!feedchangedarr[type])
            {
                this.ShowMsg($"您的{typearr[type]}已提交");
                return;
            }

            loading.Visibility = Visibility.Visible;
            //构建提交的数据
            var feedback = new FeedbackModel
            {
                Context = content,
                Connect = connect,
                Type = type,
                AppType = Application.Current.GetIApp().GetClientType(),
                Grade = grade
            };
            // Pictures are uploaded in a separate request first; its returned ids are attached to
            // the feedback, so a failed upload stops the whole submission.
            if (images.Children.Count > 0)
            {
                //如果有图片，则先上传
                var client = new HttpClient(new HttpClientHandler { UseCookies = false })
                {
                    // The request URI is relative, so it resolves against the default host set
                    // here.
                    BaseAddress = new Uri(ApiBasic.BuilderDefaultHost())
                };
                var multipartFormDataContent = new MultipartFormDataContent($"{Guid.NewGuid():N}");
                var query = "";
                // Default query parameters are URL-encoded and joined with '&'; the leading '&' is
                // then dropped and '?' added. For example, {a:1, b:2} gives "&a=1&b=2", then
                // "?a=1&b=2". No parameters give an empty query.
                if (ApiBasic.BuilderDefaultQueryFunc != null)
                {
                    var queryParams = ApiBasic.BuilderDefaultQueryFunc();
                    var sb = new System.Text.StringBuilder();
                    // ReSharper disable once LoopCanBeConvertedToQuery
                    foreach (var item in queryParams)
                    {
                        sb.Append($"&{WebUtility.UrlEncode(item.Key)}={WebUtility.UrlEncode(item.Value)}");
                    }
                    query = sb.ToString();
                    if (query.Length > 0)
                    {
                        query = query.Substring(1);
                        query = $"?{query}";
                    }
                }
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri($@"api/v1/pay/feedback/img{query}", UriKind.Relative)
                };
                // Automatic cookie handling is off, so the shared cookie string is sent as a plain
                // header.
                request.Headers.Add("Cookie", ApiBasic.Cookies);

                if (ApiBasic.DefaultUserAgent != null)
                {
                    request.Headers.Add("User-Agent", ApiBasic.DefaultUserAgent);
                }

                if (ApiBasic.BuilderDefaultHeadersFunc != null)
                {
                    foreach (var item in ApiBasic.BuilderDefaultHeadersFunc())
                    {
                        request.Headers.Add(item.Key, item.Value);
                    }
                }
                var index = 0;
                foreach (ImagePlus item in images.Children)
                {
                    // Files go into form fields File0, File1, … in panel order, each with its file
                    // name.
                    multipartFormDataContent.Add(new StreamContent(File.OpenRead(item.Filename)), $"File{index}", Path.GetFileName(item.Filename));
                    index++;
                }

                request.Content = multipartFormDataContent;
                ApiResultBasic<List<ResultModel>> result = null;
                try
                {
                    var response = await client.SendAsync(request);
                    // A non-success status and any exception both leave result null, which shows
                    // the failure message and returns before the add call.
                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        result = JsonConvert.DeserializeObject<ApiResultBasic<List<ResultModel>>>(json);
                    }
                }
                catch (Exception)
                {
                    result = null;
                }
                if (result?.Data == null)
                {
                    loading.Visibility = Visibility.Collapsed;
                    this.ShowMsg(typearr[type] + "失败");
                    return;
                }
                // Only the ids from the upload reply are kept, in the order they were returned.
                feedback.img_ids = result.Data.Select(m => m.Id).ToList();
            }

            var commitItem = new ApiBasicItemJson<FeedbackModel>
            {
                SendData = feedback,
                Url = "api/v1/pay/feedback/add"
            };
            IRecorderHasCallerEx.LogFast(Logger.Info, "feedback commit:", new LoggerArgs(new object[] { JsonConvert.SerializeObject(feedback) }));

            var commitResult = await commitItem.StartAsync();
            // A null reply counts as failure, the same as a reply that reports no success.
            var ok = commitResult != null && commitResult.IsSuccess();

            //更改状态
            if (ok)
            {
                // The flag is cleared only on success, so after a failure the same data can be
                // sent again without editing it.
                feedchangedarr[type] = false;
            }
            loading.Visibility = Visibility.Collapsed;

            var resultText = typearr[type] + (ok ? $"成功" : $"失败");
            this.ShowMsg(resultText);
        }

        private void txtConnect2_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Shows the contact hint only while the box is empty; any edit marks the complaint tab
            // as changed.
            tipConnect2.Visibility = string.IsNullOrEmpty(txtConnect2.Text) ? Visibility.Visible : Visibility.Hidden;
            feedchangedarr[1] = true;
        }
    }
}
