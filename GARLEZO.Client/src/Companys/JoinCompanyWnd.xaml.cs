/*
 * Lets the user look up a company by the ID typed into txtId and then apply to join it. A search
 * request fills CompanyId and the shown name. It switches the visible button from search to join
 * only when a company was found. The join button asks for confirmation, then sends an application
 * with the stored CompanyId. On success the dialog closes with DialogResult true, so the caller
 * can read CompanyId afterwards.
 */
using System;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GARLEZO.Client.Views.Companys
{
    /// <summary>
    /// 加入公司窗口
    /// </summary>
    public partial class JoinCompanyWnd : Window
    {
        /// <summary>
        /// Set only by a search response; zero means no company was found. The join request sends
        /// this value.
        /// </summary>
        public long CompanyId { get; private set; }

        public JoinCompanyWnd()
        {
            InitializeComponent();
        }

        private void ToSearchBtn_Click(object sender, RoutedEventArgs e)
        {
            // Empty or whitespace-only input is rejected before any request is made.
            if (string.IsNullOrWhiteSpace(txtId.Text))
            {
                MsgBoxEx.ShowMsg(this, "公司ID不能为空");
                return;
            }
            var item = new SearchCompanyItem()
            {
                CompanyId = txtId.Text,
            };
            item.Complated += SearchCompanyItem_Complated;
            item.Start();
        }

        private void SearchCompanyItem_Complated(object sender, ApiEventArgs<ApiResultBasic<CompanyInfoModel>> e)
        {
            // The handler changes controls, so the updates run through the Dispatcher.
            Dispatcher.Invoke(() =>
            {
                var name = "";
                // A CompanyId of 0 in the response counts as not found. The stored id is reset and
                // the search button stays visible, so the join path stays hidden.
                if(e.ResultData.Data.CompanyId == 0)
                {
                    name = "[无]";
                    CompanyId = 0;
                    btnJoin.Visibility = Visibility.Collapsed;
                    btnSearch.Visibility = Visibility.Visible;
                }
                else
                {
                    name = e.ResultData.Data.CompanyName;
                    CompanyId = e.ResultData.Data.CompanyId;
                    btnJoin.Visibility = Visibility.Visible;
                    btnSearch.Visibility = Visibility.Collapsed;
                }
                txtCompanyName.Text = name;
            });
        }

        private void ToJoinBtn_Click(object sender, RoutedEventArgs e)
        {
            MsgBoxEx.ShowMsg(this, "确定要申请加入" + txtCompanyName.Text + "吗？", "", new List<MsgHandler>()
            {
                new MsgHandler("申请", () =>
                {
                    var item = new JoinCompanyItem()
                    {
                      SendData = new ApplyToCompanyModel()
                      {
                          company_id = CompanyId,
                      }
                    };
                    // Errors from the join request go to the handler below, which turns known
                    // codes into messages.
                    item.Errored += SearchCompanyItem_Errored;
                    item.Complated += JoinCompanyItem_Complated;
                    item.Start();
                }),
                new MsgHandler("取消", null),
            });
        }

        private void SearchCompanyItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            var message = "";
            if(e.ResultData.Code == 85)
            {
                message = "用户已入职，无需再次申请";
            }           
            else if (e.ResultData.Code == 86)
            {
                message = "用户申请时间小于7天，不能再次申请";
            }
            else if (e.ResultData.Code == 87)
            {
                message = "7天内连续两次拒绝，请7天后再次申请";
            }
            // Any code other than 85, 86 or 87 leaves message empty, so no box is shown.
            if (message != "")
            {
                MsgBoxEx.ShowMsg(this, message);
            }
        }

        private void JoinCompanyItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            Dispatcher.Invoke(() =>
            {
                MsgBoxEx.ShowMsg(this, "已发出申请");
                // Setting DialogResult closes the modal window and reports success to the caller.
                this.DialogResult = true;
            });
        }
    }
}
