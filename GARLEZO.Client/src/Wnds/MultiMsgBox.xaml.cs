/*
 * A message box that pages through MsgList one message at a time. The pager's SelectedIndex is
 * 1-based. Each page change calls ResetMsg, which rebuilds the title, the text and the action
 * buttons for that message's type. MsgList must hold at least one item before the template is
 * applied, because ResetMsg indexes into it right away. A static reference lets CloseAll close the
 * box from elsewhere.
 */
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Client.Views.UCs;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using GARLEZO.Basic.Services.App;
using GARLEZO.Renders.Services.Extends;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// MultiMsgBox.xaml 的交互逻辑
    /// </summary>
    public partial class MultiMsgBox : Window
    {
        #region 成员变量

        /// <summary>
        /// Only the most recently constructed instance is tracked, so CloseAll reaches just that
        /// one.
        /// </summary>
        static MultiMsgBox current;
        public List<MsgModel> MsgList { get; set; }
        #endregion 成员变量

        public MultiMsgBox()
        {
            InitializeComponent();
            MultiMsgBox.current = this;
        }

        #region 事件重写
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Sets the pager to page 1, which maps to MsgList[0].
            this.pages.SelectedIndex = 1;
            this.pages.GotoNext += this.Pages_GotoNext;
            this.pages.GotoPrev += this.Pages_GotoPrev;

            this.ResetMsg();
        }
        #endregion

        #region 事件处理
        private void Pages_GotoPrev(object sender, System.EventArgs e)
        {
            this.ResetMsg();
        }

        private void Pages_GotoNext(object sender, System.EventArgs e)
        {
            this.ResetMsg();
        }

        /// <summary>
        /// Creates a 70×24 button styled with the application resource BtnDefault and wires the
        /// given click handler to it.
        /// </summary>
        private Button Build(string content, RoutedEventHandler clickEvent)
        {
            var btn = new Button()
            {
                Content = content,
                Style = Application.Current.FindResource("BtnDefault") as Style,
                Width = 70,
                Height = 24
            };
            btn.Click += clickEvent;
            return btn;
        }

        /// <summary>
        /// 重算消息列表
        /// </summary>
        private void ResetMsg()
        {
            // Total is refreshed on every call so the pager knows its upper bound. For example,
            // with 3 messages and SelectedIndex 2, MsgList[1] is shown and the title reads 消息(2 /
            // 3).
            this.pages.Total = this.MsgList.Count;
            var msg = this.MsgList[this.pages.SelectedIndex - 1];
            // With a single message the pager is hidden and the title has no counter.
            if (this.MsgList.Count == 1)
            {
                this.Title = "消息";
                this.pages.Visibility = Visibility.Collapsed;
            }
            else
                this.Title = $"消息({this.pages.SelectedIndex.ToString()} / {this.MsgList.Count.ToString()})";

            this.txtContent.Text = msg.Content;
            // Old buttons are removed first so they don't pile up when paging between messages.
            this.msgHandles.Children.Clear();

            switch (msg.MsgType)
            {
                case MsgType.Balance:
                    this.msgHandles.Children.Add(this.Build("去充值", this.ToRecharge_Click));
                    break;

                case MsgType.Vips:
                    this.msgHandles.Children.Add(this.Build("去官网", this.GotoVip_Click));
                    // An empty 10-pixel-wide rectangle acts as a spacer between the two buttons.
                    this.msgHandles.Children.Add(new Rectangle() { Width = 10 });
                    this.msgHandles.Children.Add(this.Build("联系客服", this.ToQQ_Click));
                    break;

                // Other message types show their text with no action buttons.
                default:
                    break;
            }
        }

        private void ToQQ_Click(object sender, RoutedEventArgs e)
        {
            new WeChat().Call();
        }

        private void GotoVip_Click(object sender, RoutedEventArgs e)
        {
            string url;
            // The sandbox flag selects which portal address is opened.
            if (System.Windows.Application.Current.GetApp().IsSandBox)
                url = "https://sandbox2.vipportal.example/home/index.html#/vip/new-vip";
            else
                url = "https://www.vipportal.example/home/index.html#/vip/new-vip";
            WebSiteStart.Start(url, "VIP", false, true);
            this.Close();
        }

        private void ToRecharge_Click(object sender, RoutedEventArgs e)
        {
            ((Application.Current.MainWindow as GARLEZO.Renders.Services.App.IMainWnd)).GotoUC(typeof(RechargeUC), null);
            this.Close();
        }


        #endregion

        /// <summary>
        /// Does nothing if no box has been constructed.
        /// </summary>
        public static void CloseAll()
        {
            if (current != null)
                current.Close();
        }
    }

    /// <summary>
    /// One entry in the box: MsgType decides which buttons appear, and Content is the text shown.
    /// </summary>
    public class MsgModel
    {
        public MsgType MsgType { get; set; }
        public string Content { get; set; }
    }
}
