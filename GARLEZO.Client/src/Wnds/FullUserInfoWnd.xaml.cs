/*
 * Edits the current user's extra profile details. On load the text boxes are filled from
 * CurrentUser, and one check box is added per SoftwaresUsed entry, ticked when the user's saved
 * keys contain its Key. OK validates the email, gathers the fields and the keys of the ticked
 * boxes into an UpdateOtherInfoModel and starts the request. On completion a message is awaited
 * and the dialog closes. SoftwaresUsed pairs each display name with the key that is compared and
 * sent.
 */
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// FullUserInfoWnd.xaml 的交互逻辑
    /// </summary>
    public partial class FullUserInfoWnd : Window
    {
        public FullUserInfoWnd()
        {
            InitializeComponent();
            this.Loaded += FullUserInfoWnd_Loaded;
        }

        private void FullUserInfoWnd_Loaded(object sender, RoutedEventArgs e)
        {
            var user = Application.Current.GetApp().CurrentUser;
            this.txtCompany.Text = user.Company;
            this.txtFullName.Text = user.FullName;
            this.txtIndustry.Text = user.Industry;
            this.txtPosition.Text = user.Position;
            this.txtWeixin.Text = user.Weixin;
            this.txtMail.Text = user.Email;
            // A null saved list is treated as empty, so no box starts ticked.
            List<string> softKeys= user.SoftwaresUsed == null ? new List<string>() : user.SoftwaresUsed;
            foreach (var one in SoftwaresUsed.SoftwaresUseds)
            {
                // Tag carries the software key; OK reads it back from each box to build the list
                // it sends.
                spSoftware.Children.Add(new CheckBox { Content = one.Name, Tag = one.Key, Margin = new Thickness { Right = 10 }, IsChecked = softKeys.Contains(one.Key) });
            }
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!new Regex("^[A-Za-z0-9\u4e00-\u9fa5\\._-]+@[a-zA-Z0-9_-]+(\\.[a-zA-Z0-9_-]+)+$").IsMatch(this.txtMail.Text))
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Register.CheckMailError"));
                return;
            }
            var item = new UpdateOtherInfoItem();
            item.SendData = new UpdateOtherInfoModel
            {
                Id = Application.Current.GetApp().CurrentUser.Id,
                Fullname = this.txtFullName.Text,
                Company = this.txtCompany.Text,
                Industry = this.txtIndustry.Text,
                Position = this.txtPosition.Text,
                Weixin = this.txtWeixin.Text,
                Email = this.txtMail.Text,
                SoftwaresUsed = new List<string>(),
            };
            // Every child of spSoftware must be a CheckBox, or this cast throws.
            foreach (CheckBox one in spSoftware.Children)
            {
                if (one.IsChecked.GetValueOrDefault())
                {
                    item.SendData.SoftwaresUsed.Add(one.Tag as string);
                }
            }
            // When nothing is ticked, the list carries the single key "__empty__" instead of being
            // sent empty.
            if (item.SendData.SoftwaresUsed.Count == 0)
            {
                item.SendData.SoftwaresUsed.Add("__empty__");
            }
            item.Complated += UpdateOtherInfoItem_Complated;
            item.Start();
        }
        private void UpdateOtherInfoItem_Complated(object sender, Basic.Services.WebApis.ApiEventArgs<Basic.Services.WebApis.ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(async () =>
            {
                // The message is awaited before DialogResult is set, so the dialog stays open
                // while it shows.
                await MsgBoxEx.ShowMsgWait(this, 3000, LanguageS.GetConstText("SaveSuccess"));
                this.DialogResult = true;
            });
        }
    }
    /// <summary>
    /// Fixed list of selectable software in display order; Key is the value matched against the
    /// saved list and sent on save.
    /// </summary>
    class SoftwaresUsed
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public static List<SoftwaresUsed> SoftwaresUseds = new List<SoftwaresUsed>
        {
            new SoftwaresUsed { Name = "Max", Key = "3dsmax" },
            new SoftwaresUsed { Name = "Maya", Key = "maya" },
            new SoftwaresUsed { Name = "Vue", Key = "vue" },
            new SoftwaresUsed { Name = "C4D", Key = "c4d" },
            new SoftwaresUsed { Name = "Blender", Key = "blender" },
            new SoftwaresUsed { Name = "Softimage", Key = "softimage" },
            new SoftwaresUsed { Name = "Houdini", Key = "houdini" },
            new SoftwaresUsed { Name = "Arnold Standalone", Key = "arnold standalone" },
            new SoftwaresUsed { Name = "Lightwave", Key = "lightwave" },
            new SoftwaresUsed { Name = "VR Standalone", Key = "vr standalone" },
            new SoftwaresUsed { Name = "MR Standalone", Key = "mr standalone" },
            new SoftwaresUsed { Name = "sketchup", Key = "sketchup" },
        };
    }
}
