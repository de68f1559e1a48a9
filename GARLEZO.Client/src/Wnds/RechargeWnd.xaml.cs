/*
 * Recharge window that, while closing with the balance from GetBlance below NeedBalance, shows a
 * prompt offering to keep recharging or to close.
 */
using System;
using GARLEZO.Basic.Services.App;
using GARLEZO.Renders.Services.Extends;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// RechargeWnd.xaml 的交互逻辑
    /// </summary>
    public partial class RechargeWnd : Window
    {
        public long NeedBalance { get; set; }
        public RechargeWnd()
        {
            InitializeComponent();
            this.Closing += RechargeWnd_Closing;
        }

        private void RechargeWnd_Closing(object sender, CancelEventArgs e)
        {
            if ((Application.Current.GetApp() as IApp).GetBlance() < NeedBalance)
            {
                this.ShowMsg("您还没有充够，确定要关闭充值吗？", "提示", new List<Basic.Models.ShowMsg.MsgHandler>()
                {
                    new Basic.Models.ShowMsg.MsgHandler("继续去充值", ()=>{
                        // Choosing to keep recharging sets Cancel on this closing event; choosing
                        // close adds no action.
                        e.Cancel = true;
                    }),
                    new Basic.Models.ShowMsg.MsgHandler("关闭")
                });
            }
        }
    }
}
