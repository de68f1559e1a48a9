/*
 * Dialog that collects a mail address and asks the server to send the render results of every id
 * in TaskIds to it. On load it reads recently used addresses from maillist.json in the app data
 * folder. Typing in the address box filters that list and highlights the match. Saving validates
 * the address, moves it to the front of the list (kept to eight entries) and rewrites the file,
 * then starts one RenderResultSavedItem per task id. Each item's completion or error is recorded
 * in complatedList. Once every id has reported, TaskIds is cut down to the succeeded ids and the
 * dialog closes with DialogResult true.
 */
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Client.Properties;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Tasks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using GARLEZO.Renders.Services.App;
using GARLEZO.Client.Models;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Media;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// ToSendMailWnd.xaml 的交互逻辑
    /// </summary>
    [DesignTimeVisible(true)]
    public partial class ToSendMailWnd : Window
    {
        /// <summary>
        /// Maps each task id to its result code: 0 for success, otherwise the error code reported.
        /// It is filled from the send callbacks and compared with TaskIds.Count to detect
        /// completion.
        /// </summary>
        Dictionary<long, int> complatedList = new Dictionary<long, int>();

        /// <summary>
        /// Set by the caller before saving. When all sends finish it is refilled in place with only
        /// the successful ids, so the caller reads the outcome from it.
        /// </summary>
        public List<long> TaskIds { get; set; }
        public string OutputFormat { get; set; }

        public string EMail { get; set; }

        public List<string> MailList { get; set; }

        const string mailjsonname = "maillist.json";

        /// <summary>
        /// Tag of the checked radio button in spDisk, passed as SendType. It is null when the
        /// checked button has no Tag.
        /// </summary>
        string diskName;

        public ToSendMailWnd()
        {
            InitializeComponent();
            Loaded += ToSendMailWnd_Loaded;
        }

        private void ToSendMailWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsInDesignMode())
            {
                return;
            }
            var app = Application.Current.GetApp();
            // A zero or negative balance disables sending for the rest of this window's life.
            if (app.GetBlance() <= 0)
            {
                btnToSend.IsEnabled = false;
                btnToSend.Content = "余额不足";
            }

            var jsonFile = Path.Combine(app.LocalAppData, mailjsonname);
            if (File.Exists(jsonFile))
            {
                // A missing or unreadable file leaves MailList null, and the check below turns
                // that into an empty list.
                try
                {
                    MailList = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(jsonFile));
                }
                catch (Exception)
                {

                }
            }
            if (MailList == null)
                MailList = new List<string>();
            rbTypeLink.IsChecked = true;
            // Every child of spDisk must be a RadioButton, or the cast throws.
            foreach (var item in spDisk.Children)
            {
                ((RadioButton)item).Checked += Item_Checked;
            }
            RefreshList(from m in MailList select new MailListItem { Mail = m });
        }

        private void Item_Checked(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            if (rb.Tag == null)
            {
                diskName = null;
            }
            else
            {
                diskName = rb.Tag.ToString();
            }
        }

        private void UseThisBtn_Click(object sender, RoutedEventArgs e)
        {
            txtMail.Text = (string)(sender as Button).Tag;
            // Setting the text first raises txtMail_TextChanged, which may check ckD again;
            // unchecking it afterwards wins.
            ckD.IsChecked = false;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            var mail = txtMail.Text.Trim();
            if (string.IsNullOrWhiteSpace(mail))
            {
                MsgBoxEx.ShowMsg(this, "邮箱地址不可为空");
                return;
            }

            if (!Regex.IsMatch(mail, @"^[A-Za-z0-9\u4e00-\u9fa5\._-]+@[a-zA-Z0-9_-]+(\.[a-zA-Z0-9_-]+)+$"))
            {
                MsgBoxEx.ShowMsg(this, "邮箱地址不符合规则");
                return;
            }
            // Removing and then inserting moves an existing address to the top instead of
            // duplicating it. With nine entries, the one at index 8 is dropped, so at most eight
            // are kept.
            MailList.Remove(mail);
            MailList.Insert(0, mail);
            if (MailList.Count > 8)
            {
                MailList.RemoveAt(8);
            }
            File.WriteAllText(Path.Combine(Application.Current.GetApp().LocalAppData, mailjsonname), JsonConvert.SerializeObject(MailList));

            EMail = mail;
            // The button stays disabled; the window closes only once every task has reported back.
            btnToSend.IsEnabled = false;
            // Each task id gets its own request. Ids must be distinct because RefreshItems adds
            // each one as a dictionary key.
            foreach (var taskId in TaskIds)
            {
                RenderResultSavedItem savedItem = new RenderResultSavedItem
                {
                    SendData = new RenderResultSavedModel
                    {
                        EMail = EMail,
                        Id = taskId,
                        Format = OutputFormat,
                        AutoDownload = !cbNotAutoDownload.IsChecked.GetValueOrDefault(),
                        SendType = diskName
                    }
                };
                savedItem.Errored += RenderResultSavedItem_Errored;
                savedItem.Complated += RenderResultSavedItem_Complated;
                savedItem.Start();
            }
        }

        private void RenderResultSavedItem_Errored(object sender, Basic.Services.WebApis.ApiEventArgs<Basic.Services.WebApis.ApiResultBasic> e)
        {
            RefreshItems(sender as RenderResultSavedItem, e.ResultData.Code);
        }

        private void RenderResultSavedItem_Complated(object sender, Basic.Services.WebApis.ApiEventArgs<Basic.Services.WebApis.ApiResultBasic> e)
        {
            RefreshItems(sender as RenderResultSavedItem, 0);
        }

        private void RefreshItems(RenderResultSavedItem savedItem, int code)
        {
            int sucCount;
            bool allDone;
            // The lock keeps Add and the count check together, so only the callback that records
            // the last id sees allDone true, even when callbacks run on different threads.
            lock (this)
            {
                complatedList.Add(savedItem.SendData.Id, code);
                allDone = complatedList.Count == TaskIds.Count;
            }
            if (allDone)
            {
                sucCount = complatedList.Where(m => m.Value == 0).Count();
                // Dispatcher.Invoke runs the list rewrite and the DialogResult change on the UI
                // thread.
                Dispatcher.Invoke(() =>
                {
                    // For example, three tasks with codes 0, 0 and 5 leave two ids in TaskIds.
                    TaskIds.Clear();
                    foreach (var item in complatedList)
                    {
                        if (item.Value == 0)
                        {
                            TaskIds.Add(item.Key);
                        }
                    }
                    this.DialogResult = true;
                });
            }
        }

        private void RemoveMailItem_Click(object sender, RoutedEventArgs e)
        {
            // The sender is the remove button inside the item button's template, so
            // TemplatedParent gives the list entry whose Tag holds the address.
            var btn = (sender as Button).TemplatedParent as Button;
            var mail = btn.Tag as string;
            lst.Children.Remove(btn);
            // Only the in-memory list changes; the file is rewritten on the next save.
            MailList.Remove(mail);
            // Marking the click handled stops ancestors' Click handlers from also running.
            e.Handled = true;
        }

        private void txtMail_TextChanged(object sender, TextChangedEventArgs e)
        {
            var mail = txtMail.Text;
            if (!string.IsNullOrWhiteSpace(mail))
            {
                List<MailListItem> subMailList = new List<MailListItem>();
                foreach (var item in MailList)
                {
                    if (item != mail && item.Contains(mail))
                    {
                        var index = item.IndexOf(mail);
                        subMailList.Add(new MailListItem
                        {
                            Mail = item
                            ,
                            HighLight = new List<string>
                            {
                                item.Substring(0,index)
                                ,mail
                                ,item.Substring(index+mail.Length)
                            }
                        });
                    }
                }
                if (subMailList.Count > 0)
                {
                    RefreshList(subMailList);
                    ckD.IsChecked = true;
                    return;
                }
            }
            // Empty text or no matches restore the full list and uncheck ckD.
            RefreshList(from m in MailList select new MailListItem { Mail = m });
            ckD.IsChecked = false;
        }

        private void RefreshList(IEnumerable<MailListItem> list)
        {
            lst.Children.Clear();
            foreach (var item in list)
            {
                object content = null;
                if (item.HighLight == null)
                {
                    content = item.Mail;
                }
                else
                {
                    var tb = new TextBlock();
                    // HighLight always holds three parts (before, match, after); the middle one is
                    // drawn green and the others gray.
                    for (int i = 0; i < 3; i++)
                    {
                        tb.Inlines.Add(new Run
                        {
                            Text = item.HighLight[i],
                            Foreground = i == 1 ? Brushes.Green : Brushes.Gray
                        });
                    }
                    content = tb;
                }

                // Tag holds the plain address even when Content is a highlighted TextBlock,
                // because the click handlers read the address from Tag.
                lst.Children.Add(new Button
                {
                    Content= content,
                    Tag= item.Mail
                });
            }
        }
    }
}
