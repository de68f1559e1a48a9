/*
 * Shows one mail conversation in its own window and lets the user reply to it. On load the window
 * requests the message history, builds a content model for each message by type, and binds the
 * list. Text, emoji and uploaded images appear at once in a Sending state. Each send is tracked by
 * a negative local id, and its request callback switches the bubble to Normal or Errored. A static
 * map keeps one window per mail id, and static handlers hooked up in SelectedWnd route arriving
 * messages and close notices to the matching window. Images are cached under a month folder, and
 * missing ones are queued for a one-second timer that downloads each distinct URL once and then
 * swaps the loading placeholders.
 */
using Microsoft.Win32;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Services.WebSockets;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Services.Emojis;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Mails;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GARLEZO.Client.Views.Mails
{
    /// <summary>
    /// 邮件消息提示窗口
    /// </summary>
    public partial class MailMsgWnd : Window
    {
        /// <summary>
        /// 子条目集合
        /// </summary>
        private ObservableCollection<MsgItemVMBase> MsgListVM { get; set; } = new ObservableCollection<MsgItemVMBase>();

        /// <summary>
        /// 所有本地临时生成的消息ID，都是负数递进，以区分服务器传来的ID
        /// </summary>
        private long nextSendMsgId = -1;

        /// <summary>
        /// 存储响应状态需要改变的消息对象们
        /// </summary>
        private Dictionary<long, MsgItemVM> WaitMsgStatusChangedMap = new Dictionary<long, MsgItemVM>();

        /// <summary>
        /// 表情包标签头样式
        /// </summary>
        private static Style myEmojiHeaderStyle = null;

        /// <summary>
        /// 已打开的邮件窗口集合
        /// </summary>
        private static Dictionary<long, MailMsgWnd> MailWndMap = new Dictionary<long, MailMsgWnd>();

        /// <summary>
        /// 缓存的邮件消息ID集合
        /// </summary>
        private static HashSet<long> ShowedIdList = new HashSet<long>();

        /// <summary>
        /// 邮件消息id
        /// </summary>
        private long VmId;
        /// <summary>
        /// 邮件标题
        /// </summary>
        private string VmTitle;
        /// <summary>
        /// 邮件状态
        /// </summary>
        private int VmStatus;
        /// <summary>
        /// 等待下载的图片集合
        /// </summary>
        private List<ImageLoaderModel> imageLoaderList = new List<ImageLoaderModel>();
        /// <summary>
        /// 消息里的图片超过这个时长未下载，就视为过期
        /// </summary>
        private static TimeSpan ImageTimeoutTimespan = TimeSpan.FromDays(14);
        /// <summary>
        /// 下载消息图片
        /// </summary>
        private System.Timers.Timer imageLoaderTimer;

        /// <summary>
        /// 构造
        /// </summary>
        public MailMsgWnd()
        {
            InitializeComponent();
            // The Loaded handler reads VmId, VmTitle and VmStatus, which SelectedWnd sets in an
            // object initializer after this constructor returns, so that work has to wait for
            // Loaded.
            Loaded += MailMsgWnd_Loaded;
            Closed += MailMsgWnd_Closed;
        }

        private void MailMsgWnd_Closed(object sender, EventArgs e)
        {
            // Dropping the entry means the next SelectedWnd for this mail id builds a new window,
            // because a WPF window cannot be shown again once it is closed.
            lock (MailWndMap)
            {
                MailWndMap.Remove(VmId);
            }
        }

        /// <summary>
        /// 关闭状态
        /// </summary>
        private void MailStatusToClosed()
        {
            // Disables sending, quick handles and the text box, and shows the closed placeholder
            // text. It is used both when a mail is already closed at load and when a close notice
            // arrives while the window is open.
            bd.BorderBrush = Brushes.Gray;
            btnSend.IsEnabled = false;
            spQuickHandles.IsEnabled = false;
            txt.IsEnabled = false;
            tPlaceholder.Text = "已关闭";
        }

        private void MailMsgWnd_Loaded(object sender, RoutedEventArgs e)
        {
            this.HideTitle();
            Title = txtTitle.Text = VmTitle;

            // The history request starts before the status check, so a closed mail still loads its
            // messages; the early return only skips the emoji setup.
            GetMailMsgListItem getMailMsgListItem = new GetMailMsgListItem { MailId = VmId.ToString() };
            getMailMsgListItem.Complated += GetMailMsgListItem_Complated;
            getMailMsgListItem.Start();
            // A status of 1 puts the window into the closed state; the history callback also
            // checks this value to append the closed marker.
            if (VmStatus == 1)
            {
                MailStatusToClosed();
                return;
            }

            var emojiPacketList = EmojiService.EmojiPacketList;

            //多于1个，就要显示tab头
            if (emojiPacketList.Count > 1)
            {
                if (myEmojiHeaderStyle == null)
                {
                    // The header style is looked up once and cached in a static field that every
                    // window shares.
                    myEmojiHeaderStyle = FindResource("myEmojiHeaderStyle") as Style;
                }
                RadioButton defRb = null;
                foreach (var item in emojiPacketList)
                {
                    RadioButton rb = new RadioButton { Content = item.Name, Tag = item, Style = myEmojiHeaderStyle };
                    rb.Checked += Rb_Checked;
                    spTabHeaders.Children.Add(rb);
                    if (defRb == null)
                    {
                        defRb = rb;
                    }
                }
                defRb.IsChecked = true;
            }
            else if (emojiPacketList.Count == 0)
            {
                this.emoji.IsEnabled = false;
            }
            else
            {
                FillEmojiList(emojiPacketList.First());
            }
        }

        private void SendEmojiClick(object sender, RoutedEventArgs e)
        {
            var emojiVM = (sender as Border).DataContext as EmojiItemVM;
            var packet = lstEmoji.DataContext as EmojiPacketModel;
            // The sent value joins the packet key and the emoji key with a slash, e.g. packet "p1"
            // and emoji "smile" give "p1/smile"; the packet is read from the list's DataContext,
            // which FillEmojiList set.
            string content = packet.Key + "/" + emojiVM.Item.Key;
            AddNewSenderWatcher(content, (int)MsgContentModelType.表情);

            emoji.IsChecked = false;
        }

        /// <summary>
        /// 展示表情列表
        /// </summary>
        /// <param name="emojiPacketModel"></param>
        private void FillEmojiList(EmojiPacketModel emojiPacketModel)
        {
            // Select is deferred, so the emoji view models are created when the list enumerates
            // ItemsSource, not here.
            var emojiItems = EmojiService.GetEmojiList(emojiPacketModel.Key).Select(m => new EmojiItemVM
            {
                Item = m,
                Filename = EmojiService.GetEmojiFilename(emojiPacketModel.Key, m),
                Name = m.Name
            });
            // The packet is kept as the list's DataContext so SendEmojiClick can read its Key when
            // an emoji is picked.
            lstEmoji.DataContext = emojiPacketModel;
            lstEmoji.ItemsSource = emojiItems;
        }

        private void Rb_Checked(object sender, RoutedEventArgs e)
        {
            var packet = (sender as RadioButton).Tag as EmojiPacketModel;
            FillEmojiList(packet);
        }

        private void txtContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text changes raised before the window has loaded are ignored. After that, the
            // placeholder shows only while the box is empty.
            if (!IsLoaded)
            {
                return;
            }
            if (string.IsNullOrEmpty(txt.Text))
            {
                tPlaceholder.Visibility = Visibility.Visible;
            }
            else
            {
                tPlaceholder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 响应获取邮件消息列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void GetMailMsgListItem_Complated(object sender, ApiEventArgs<ApiResultBasic<MailItemPageModel<MsgItemModel>>> e)
        {
            // Walking the server list from its end while inserting at a rising index reverses its
            // order. For example, [A,B,C] inserts C at 0, B at 1, then A at 2, giving [C,B,A].
            // Inserting rather than appending also keeps the history ahead of any messages added
            // while it was being built.
            int insertAt = 0;
            for (int i = e.ResultData.Data.List.Count - 1; i >= 0; i--)
            {
                MsgItemModel msg = e.ResultData.Data.List[i];

                MsgListVM.Insert(insertAt++, new MsgItemVM
                {
                    LeftOrRight = msg.Direction == (int)MsgDirection.customer,
                    Time = msg.CreateTime,
                    Content = await BuildMsgContent(msg.Content, msg.Type, msg.CreateTime)
                });
            }
            if (VmStatus == 1)
            {
                // The closed marker is appended after the whole history, so it ends up last.
                MsgListVM.Add(new ClosedItemVM());
            }
            Dispatcher.Invoke(() =>
            {
                // The list is bound only once the history is in, then scrolled to its newest item.
                lstMsg.ItemsSource = MsgListVM;
                sv.ScrollToEnd();
            });
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToSendText_Click(object sender, RoutedEventArgs e)
        {
            // Only empty text is rejected; whitespace-only text is still sent.
            if (string.IsNullOrEmpty(txt.Text))
            {
                return;
            }
            AddNewSenderWatcher(txt.Text, (int)MsgContentModelType.文字);
            txt.Text = string.Empty;
        }

        /// <summary>
        /// 回车发送消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtContent_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Both arguments are passed as null, which the send handler accepts because it
                // reads neither.
                ToSendText_Click(null, null);
            }
        }

        /// <summary>
        /// 追加一条消息到末尾，并处理自动滑到底部
        /// </summary>
        /// <param name="msg"></param>
        private void AddNewMsgToList(MsgItemVMBase msg)
        {
            bool autoScroll = false;
            // Whether to follow is decided before the add. With ScrollableHeight 500, an offset of
            // 499 counts as at the bottom and scrolls. An offset of 300 leaves the view in place,
            // so someone reading older messages is not pulled down.
            if (sv.ContentVerticalOffset >= sv.ScrollableHeight - 2)
            {
                autoScroll = true;
            }
            MsgListVM.Add(msg);
            if (autoScroll)
            {
                sv.ScrollToEnd();
            }
        }

        /// <summary>
        /// 追加刚发出的消息和监视
        /// </summary>
        /// <param name="content"></param>
        /// <param name="type"></param>
        private void AddNewSenderWatcher(string content, int type)
        {
            // The bubble is shown as the user's own (true side) in Sending state, stamped with the
            // server-adjusted current time.
            MsgItemVM msgItemVM = new MsgItemVM
            {
                LeftOrRight = true,
                Status = MsgStatus.Sending,
                Time = DateTimeEx.GetServerTime(DateTime.Now),
            };

            string sentContent = "";

            switch (type)
            {
                case (int)MsgContentModelType.文字:
                    msgItemVM.Content = new MsgContent_TextModel
                    {
                        TextContent = content
                    };
                    sentContent = content;
                    break;
                case (int)MsgContentModelType.表情:
                    // The emoji bubble is built from the combined packet/emoji key made in
                    // SendEmojiClick.
                    var emojiFile = EmojiService.GetEmojiFilename(content);
                    msgItemVM.Content = new MsgContent_EmojiModel
                    {
                        Filename = emojiFile.Filename,
                        ShowSize = emojiFile.ShowSize,
                        Name = emojiFile.Name
                    };
                    sentContent = content;
                    break;
                case (int)MsgContentModelType.链接:
                    {
                        try
                        {
                            // A deserialization failure is swallowed, which leaves Content unset
                            // on the bubble.
                            msgItemVM.Content = JsonConvert.DeserializeObject<MsgContent_LinkModel>(content);
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }
                default:
                    break;
            }

            // The bubble is added before the request starts, so the user sees it immediately.
            AddNewMsgToList(msgItemVM);

            SendMsgToMail(msgItemVM, type, sentContent);
        }

        /// <summary>
        /// 发送消息到服务器
        /// </summary>
        /// <param name="msgItemVM"></param>
        /// <param name="type"></param>
        /// <param name="content"></param>
        private void SendMsgToMail(MsgItemVM msgItemVM, int type, string content)
        {
            // NewMsgId takes the current counter and then decrements it. The first send gets -1,
            // the next -2, and so on, so in-flight sends stay distinct and never share a value
            // with positive server ids.
            var send = new SendMsgToMailItem
            {
                SendData = new ReplayMailModel
                {
                    MailId = VmId,
                    ContentType = type,
                    Content = content
                },
                NewMsgId = nextSendMsgId--
            };
            send.Complated += SendMsgToMailItem_Complated;
            send.Errored += SendMsgToMailItem_Errored;
            // The bubble is registered before Start, so a callback that fires at once still finds
            // it.
            WaitMsgStatusChangedMap[send.NewMsgId] = msgItemVM;
            send.Start();
        }

        /// <summary>
        /// 响应报错
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SendMsgToMailItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            CallMsgStatusChanged(sender, MsgStatus.Errored);
        }
        /// <summary>
        /// 响应发送完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SendMsgToMailItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            // The switch to Normal waits 500 ms, so the Sending state stays visible at least that
            // long even when the reply is fast.
            await Task.Delay(500);
            CallMsgStatusChanged(sender, MsgStatus.Normal);
        }

        /// <summary>
        /// 找到消息对象，并改变显示状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="status"></param>
        private void CallMsgStatusChanged(object sender, MsgStatus status)
        {
            MsgItemVM itemVM = null;
            // The sender is expected to be the SendMsgToMailItem created in SendMsgToMail; its
            // NewMsgId is the key to the waiting bubble.
            var id = (sender as SendMsgToMailItem).NewMsgId;
            lock (WaitMsgStatusChangedMap)
            {
                // The entry is removed when found, so any later callback for the same id finds
                // nothing and leaves the status alone.
                if (WaitMsgStatusChangedMap.TryGetValue(id, out itemVM))
                {
                    WaitMsgStatusChangedMap.Remove(id);
                }
            }
            if (itemVM != null)
            {
                // The status is written through Dispatcher.Invoke, so the bound property changes
                // on the window's UI thread.
                Dispatcher.Invoke(() =>
                {
                    itemVM.Status = status;
                });
            }
        }

        internal static void SelectedWnd(long id, string title, int status, bool init = false)
        {
            // With init set, a mail already opened once in this session is not reopened.
            // ShowedIdList is cleared neither by closing a window nor by ClearMailWnd.
            if (init && ShowedIdList.Contains(id))
            {
                return;
            }
            // Removing before adding keeps exactly one subscription of each static handler,
            // however often SelectedWnd runs.
            NotifyController.MailMsgArriveChanged -= NotifyController_MailMsgArriveChanged;
            NotifyController.MailMsgArriveChanged += NotifyController_MailMsgArriveChanged;

            NotifyController.MailClosed -= NotifyController_MailClosed;
            NotifyController.MailClosed += NotifyController_MailClosed;

            MailMsgWnd wnd = null;
            lock (MailWndMap)
            {
                // A window is created only when none is open for this id. Its fields are filled in
                // the initializer before it is shown, so Loaded sees them.
                if (!MailWndMap.TryGetValue(id, out wnd))
                {
                    wnd = new MailMsgWnd
                    {
                        Owner = Application.Current.MainWindow,
                        VmId = id,
                        VmTitle = title,
                        VmStatus = status
                    };
                    MailWndMap.Add(id, wnd);
                    if (!ShowedIdList.Contains(id))
                    {
                        ShowedIdList.Add(id);
                    }
                }
            }
            // New and existing windows alike are shown and focused, which brings an already open
            // window forward.
            wnd.Show();
            wnd.Focus();
        }

        private static void NotifyController_MailClosed(object sender, long e)
        {
            MailMsgWnd wnd = null;
            lock (MailWndMap)
            {
                // If no window is open for the mail id, wnd stays null and the notice is ignored.
                MailWndMap.TryGetValue(e, out wnd);
            }
            wnd?.MailClosed();
        }

        private void MailClosed()
        {
            // Appends the closed marker, scrolls to it and disables input, matching what a mail
            // that was already closed shows at load.
            MsgListVM.Add(new ClosedItemVM());
            sv.ScrollToEnd();
            MailStatusToClosed();
        }

        /// <summary>
        /// 收到消息了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void NotifyController_MailMsgArriveChanged(object sender, MailMsgArriveModel e)
        {
            MailMsgWnd wnd = null;
            lock (MailWndMap)
            {
                // Arrivals are routed by mail id. The add runs on that window's dispatcher because
                // it changes the bound list.
                MailWndMap.TryGetValue(e.Id, out wnd);
            }
            wnd?.Dispatcher.Invoke(() =>
            {
                wnd.AddNewMsg(e);
            });
        }

        private async void AddNewMsg(MailMsgArriveModel e)
        {
            // Incoming messages go on the other side (false). Both their display time and the
            // month used for the image cache come from the server-adjusted current time, not from
            // a time carried by the message.
            MsgItemVM msgItemVM = new MsgItemVM
            {
                Content = await BuildMsgContent(e.Content, e.Type, DateTimeEx.GetServerTime(DateTime.Now)),
                LeftOrRight = false,
                Time = DateTimeEx.GetServerTime(DateTime.Now)
            };
            AddNewMsgToList(msgItemVM);
        }

        /// <summary>
        /// 获取消息图片的本地路径。
        /// 按消息月份分目录，以图片地址的哈希作为文件名
        /// </summary>
        /// <param name="content"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        private string GetImageFilename(string content, long time)
        {
            // The path is LocalAppData/Mail/Files/<message month yyyy-MM>/<MD5 of the URL's UTF-8
            // bytes><URL extension>. For example, a URL ending in "a.png" maps to "<hash>.png".
            // The same URL in the same month always maps to the same file, which is how a
            // downloaded image is found again. The month folder is created as a side effect.
            var date = DateTimeEx.GetDateTime(time);
            string dirroot = Path.Combine(Application.Current.GetApp().LocalAppData, "Mail", "Files", date.ToString("yyyy-MM"));
            if (!Directory.Exists(dirroot))
            {
                Directory.CreateDirectory(dirroot);
            }
            var filehash = GARLEZO.Basic.Services.Third.MD5Hash.Hash(Encoding.UTF8.GetBytes(content), true);
            string ext = Path.GetExtension(content);

            return Path.Combine(dirroot, filehash + ext);
        }

        /// <summary>
        /// 根据时间、URL等信息，生成图片对象
        /// 分3种状态：已下载、等待下载、已过期
        /// 如果未下载过，会启动timer下载，下载过的图片就不会再次下载了
        /// 已过期的，就不会再下载了
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private MsgContentModel BuildImageMsgContent(string content, long time)
        {
            // The regex is not anchored, so any http or https URL found inside the content passes;
            // empty content or content without one gives an error item.
            if (string.IsNullOrEmpty(content) || !Regex.IsMatch(content, @"(http|https):\/\/[\w\-_]+(\.[\w\-_]+)+([\w\-\.,@?^=%&:/~\+#]*[\w\-\@?^=%&/~\+#])?"))
            {
                return new MsgContent_ImageErrorModel
                {
                    ErrorInfo = "图片错误"
                };
            }
            string filename = GetImageFilename(content, time);

            //已经下载过了，就直接用
            if (File.Exists(filename))
            {
                // An existing file of zero bytes gives an error item with ErrorInfo "404" rather
                // than an image.
                if (new FileInfo(filename).Length == 0)
                {
                    return new MsgContent_ImageErrorModel
                    {
                        ErrorInfo = "404"
                    };
                }
                return new MsgContent_ImageModel
                {
                    ImgFilepath = filename
                };
            }

            //还未下载，就判断是否过期了
            if (DateTime.Now - DateTimeEx.GetDateTime(time) > ImageTimeoutTimespan)
            {
                return new MsgContent_ImageErrorModel
                {
                    ErrorInfo = "图片过期"
                };
            }

            //如果未过期，则加入下载列表
            long id = MsgContent_ImageLoadingModel.GetNextImageId();
            // The lock is shared with ImageLoaderTimer_Elapsed, which System.Timers.Timer raises
            // on a thread-pool thread. The timer is created once per window with a one-second
            // interval and started on each add, so entries queued close together are handled in
            // one pass.
            lock (imageLoaderList)
            {
                imageLoaderList.Add(new ImageLoaderModel
                {
                    Id = id,
                    Filename = filename,
                    Content = content
                });

                if (imageLoaderTimer == null)
                {
                    imageLoaderTimer = new System.Timers.Timer();
                    imageLoaderTimer.Interval = 1000;
                    imageLoaderTimer.Elapsed += ImageLoaderTimer_Elapsed;
                    imageLoaderTimer.Start();
                }
                else
                {
                    imageLoaderTimer.Start();
                }
            }
            //记录下载列表，以ID区分（因为可能重复),
            //下载完成后，根据ID更改内容，如果是错误，也根据ID修改为错误状态
            //返回等待中的内容
            return new MsgContent_ImageLoadingModel
            {
                ImageId = id
            };
        }

        /// <summary>
        /// 开始下载图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageLoaderTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            List<ImageLoaderModel> list = new List<ImageLoaderModel>();
            lock (imageLoaderList)
            {
                // The queue is copied and cleared, and the timer stopped, under the same lock. An
                // entry added afterwards restarts the timer and lands in the next pass instead of
                // being lost.
                list.AddRange(imageLoaderList);
                imageLoaderList.Clear();
                imageLoaderTimer.Stop();
            }

            //合并下载地址 url  filename
            Dictionary<string, string> urlFilenames = new Dictionary<string, string>();
            Dictionary<string, List<long>> urlImageIds = new Dictionary<string, List<long>>();
            foreach (var m in list)
            {
                if (urlImageIds.TryGetValue(m.Content, out List<long> ids))
                {
                    ids.Add(m.Id);
                }
                else
                {
                    urlImageIds.Add(m.Content, new List<long> { m.Id });
                    urlFilenames.Add(m.Content, m.Filename);
                }
            }

            foreach (var url in urlFilenames.Keys)
            {
                string filename = urlFilenames[url];

                var client = new MyWebClient
                {
                    Filename = filename,
                    ImageId = urlImageIds[url]
                };
                client.DownloadFileCompleted += Client_DownloadFileCompleted;
                // Each download gets its own client carrying the file name and every placeholder
                // id for its URL, which the completion handler reads back.
                client.DownloadFileAsync(new Uri(url), filename);
            }
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Every list item is scanned on the UI thread. Each loading placeholder whose id is in
            // this client's list becomes the image on success, or an error item when the download
            // reports an error.
            Dispatcher.Invoke(() =>
            {
                MyWebClient client = (MyWebClient)sender;

                foreach (var item in MsgListVM)
                {
                    if (item is MsgItemVM itemVM)
                    {
                        if (itemVM.Content is MsgContent_ImageLoadingModel modelImg && client.ImageId.Contains(modelImg.ImageId))
                        {
                            if (e.Error == null)
                            {
                                //下载成功了
                                itemVM.Content = new MsgContent_ImageModel
                                {
                                    ImgFilepath = client.Filename
                                };
                            }
                            else
                            {
                                itemVM.Content = new MsgContent_ImageErrorModel
                                {
                                    ErrorInfo = "下载失败"
                                };
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 按消息类型生成内容
        /// </summary>
        /// <param name="content"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private async Task<MsgContentModel> BuildMsgContent(string content, int type, long time)
        {
            MsgContentModel model = null;
            // System and text types both become plain text; any other type not listed returns
            // null.
            switch (type)
            {
                case (int)MsgContentModelType.系统:
                case (int)MsgContentModelType.文字:
                    model = new MsgContent_TextModel
                    {
                        TextContent = content
                    };
                    break;
                case (int)MsgContentModelType.图片:
                    model = BuildImageMsgContent(content, time);
                    break;
                case (int)MsgContentModelType.表情:
                    var emojiFile = EmojiService.GetEmojiFilename(content);
                    if (emojiFile != null)
                    {
                        model = new MsgContent_EmojiModel
                        {
                            Filename = emojiFile.Filename,
                            ShowSize = emojiFile.ShowSize,
                            Name = emojiFile.Name
                        };
                    }
                    else
                    {
                        // An emoji key the service cannot resolve is shown as text: a fixed label
                        // followed by the raw key.
                        model = new MsgContent_TextModel
                        {
                            TextContent = "未知表情：" + content
                        };
                    }
                    break;
                case (int)MsgContentModelType.链接:
                    // The link content is JSON and is deserialized straight into the link model.
                    model = JsonConvert.DeserializeObject<MsgContent_LinkModel>(content);
                    break;
                default:
                    break;
            }
            return model;
        }

        /// <summary>
        /// 清除所有邮件的窗口缓存
        /// </summary>
        public static void ClearMailWnd()
        {
            lock (MailWndMap)
            {
                // Emptying the map and removing both static handlers means arrivals and close
                // notices reach no window until SelectedWnd subscribes again; the windows
                // themselves are not closed here.
                MailWndMap.Clear();
            }
            NotifyController.MailMsgArriveChanged -= NotifyController_MailMsgArriveChanged;
            NotifyController.MailClosed -= NotifyController_MailClosed;
        }

        private void btnMiniWnd_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 选择图片文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnImageFile_Click(object sender, RoutedEventArgs e)
        {
            // Flow: pick one jpg or png, show a Sending placeholder, upload the file as a
            // multipart form field named "File", then on success cache it under the returned URL
            // and send that URL as an image message.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "图片|*.jpg;*.png",
                Multiselect = false,
                Title = "选择图片"
            };

            var ok = openFileDialog.ShowDialog();
            if (ok.GetValueOrDefault())
            {
                MsgItemVM msgItemVM = new MsgItemVM
                {
                    Time = DateTimeEx.GetServerTime(DateTime.Now),
                    LeftOrRight = true,
                    Content = new MsgContent_ImageLoadingModel(),
                    Status = MsgStatus.Sending
                };
                MsgListVM.Add(msgItemVM);

                HttpClient client = new HttpClient(new HttpClientHandler
                {
                    UseCookies = false
                });
                var boundary = Guid.NewGuid();
                var multiContentForm = new MultipartFormDataContent(boundary.ToString("N"));

                //url
                string path = "";

                // Each default query pair is URL-encoded as "&k=v", then the leading "&" is
                // swapped for "?". For example, {a:1, b:2} gives "&a=1&b=2", which becomes
                // "?a=1&b=2"; with no pairs the path stays empty.
                if (ApiBasic.BuilderDefaultQueryFunc != null)
                {
                    var queryParams = ApiBasic.BuilderDefaultQueryFunc();
                    StringBuilder sb = new StringBuilder();
                    foreach (var param in queryParams)
                    {
                        sb.AppendFormat("&{0}={1}", WebUtility.UrlEncode(param.Key), WebUtility.UrlEncode(param.Value));
                    }
                    path = sb.ToString();
                    if (path.Length > 0)
                    {
                        path = path.Substring(1);
                        path = "?" + path;
                    }
                }

                // The port depends on whether the app runs in sandbox mode.
                int port = Application.Current.GetApp().IsSandBox ? 6889 : 6888;
                string url = $"http://mail.api.example:{port}/client/mail/user/image" + path;
                // The setting GARLEZO_API_HOST, when set, takes the place of the mail host and port.
                if (ApiBasic.SettingHost != null)
                {
                    url = ApiBasic.SettingHost + "client/mail/user/image" + path;
                }

                //加入其它头
                HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);
                // UseCookies is off on the handler, so this hand-built Cookie header is what is
                // sent, not a cookie container.
                httpRequestMessage.Headers.Add("Cookie", ApiBasic.Cookies);
                if (ApiBasic.DefaultUserAgent != null)
                {
                    httpRequestMessage.Headers.Add("User-Agent", ApiBasic.DefaultUserAgent);
                }
                if (ApiBasic.BuilderDefaultHeadersFunc != null)
                {
                    foreach (var header in ApiBasic.BuilderDefaultHeadersFunc())
                    {
                        httpRequestMessage.Headers.Add(header.Key, header.Value);
                    }
                }

                //内容
                multiContentForm.Add(new StreamContent(File.OpenRead(openFileDialog.FileName)), "File", Path.GetFileName(openFileDialog.FileName));
                httpRequestMessage.Content = multiContentForm;
                var response = await client.SendAsync(httpRequestMessage);
                // The response body is parsed as ApiResultBasic<string>. On success its Data is
                // the image URL the server stored, used both as the cache key and as the message
                // content.
                var apiResult = JsonConvert.DeserializeObject<ApiResultBasic<string>>(await response.Content.ReadAsStringAsync());
                if (apiResult.IsSuccess())
                {
                    // The picked file is copied to the cache path for the returned URL. A later
                    // load of this message, hashed from the same URL in the same month, then finds
                    // it on disk instead of downloading it.
                    string filename = GetImageFilename(apiResult.Data, DateTimeEx.GetServerTime(DateTime.Now));
                    if (!File.Exists(filename))
                    {
                        File.Copy(openFileDialog.FileName, filename);
                    }
                    msgItemVM.Content = new MsgContent_ImageModel
                    {
                        ImgFilepath = filename
                    };
                    // The same bubble is passed on, so the send's completion or error updates its
                    // status like any other sent message.
                    SendMsgToMail(msgItemVM, (int)MsgContentModelType.图片, apiResult.Data);
                }
                else
                {
                    // When the upload fails, no message is sent; the bubble shows an error and the
                    // Errored status.
                    msgItemVM.Content = new MsgContent_ImageErrorModel
                    {
                        ErrorInfo = "发送失败"
                    };
                    msgItemVM.Status = MsgStatus.Errored;
                }
            }
        }

        private void MsgLinkClick(object sender, RoutedEventArgs e)
        {
            // The clicked border's DataContext is the link model; its Url, Title and Ask are
            // passed to WebSiteStart.Start.
            var link = (sender as Border).DataContext as MsgContent_LinkModel;
            GARLEZO.Basic.Services.Shell.WebSiteStart.Start(link.Url, link.Title, link.Ask, false);
        }
    }

    /// <summary>
    /// 消息项VM
    /// </summary>
    public class MsgItemVMBase : GARLEZO.Basic.ViewModels.VmBase
    {
    }

    /// <summary>
    /// 消息项VM
    /// </summary>
    public class MsgItemVM : MsgItemVMBase
    {
        private MsgContentModel _content;
        private MsgStatus _status;

        /// <summary>
        /// 消息时间
        /// </summary>
        public long Time { get; set; }
        /// <summary>
        /// 消息方向
        /// </summary>
        public bool LeftOrRight { get; set; }
        /// <summary>
        /// 内容模型
        /// </summary>
        public MsgContentModel Content
        {
            get { return _content; }
            // Content and Status are replaced after the item is already on screen (by image
            // downloads and send results), so they are written through the base Set helper. Time
            // and LeftOrRight are only set at creation.
            set { Set(ref _content, value, nameof(Content)); }
        }
        /// <summary>
        /// 消息显示状态
        /// </summary>
        public MsgStatus Status
        {
            get { return _status; }
            set { Set(ref _status, value, nameof(Status)); }
        }
    }

    /// <summary>
    /// 表示已闭的结束条目
    /// </summary>
    public class ClosedItemVM : MsgItemVMBase
    {
    }

    /// <summary>
    /// 重写的WC，以附加参数
    /// </summary>
    public class MyWebClient : WebClient
    {
        /// <summary>
        /// 因为下载相同地址的图片时，URL相同，不能只用一个ID记录状态
        /// </summary>
        public List<long> ImageId { get; set; }
        /// <summary>
        /// 要保存到的文件
        /// </summary>
        public string Filename { get; set; }
    }

    /// <summary>
    /// 图片下载信息
    /// </summary>
    public class ImageLoaderModel : IdModel
    {
        /// <summary>
        /// url
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 要保存到的文件
        /// </summary>
        public string Filename { get; set; }
    }

    /// <summary>
    /// 消息内容模型基类
    /// </summary>
    public class MsgContentModel
    {
    }

    /// <summary>
    /// 文本消息模型
    /// </summary>
    public class MsgContent_TextModel : MsgContentModel
    {
        /// <summary>
        /// 文本内容
        /// </summary>
        public string TextContent { get; set; }
    }

    /// <summary>
    /// 图片消息模型
    /// </summary>
    public class MsgContent_ImageModel : MsgContentModel
    {
        /// <summary>
        /// 图片本地路径
        /// </summary>
        public string ImgFilepath { get; set; }
    }
}
