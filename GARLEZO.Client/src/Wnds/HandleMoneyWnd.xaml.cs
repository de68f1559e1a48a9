/*
 * Adjusts a sub-account's picture and video balances. OK parses both amounts, rejects negatives
 * and values above 10,000,000, converts them to whole hundredths and starts an add or a subtract
 * request depending on the combo box selection. Both requests use the same model shape and the
 * same completion handler, which closes the dialog. The caller must set SubuserId before OK is
 * pressed.
 */
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Renders.WebItems.Subusers;
using System;
using System.Windows;

namespace GARLEZO.Client.Views.Wnds
{
    public partial class HandleMoneyWnd : Window
    {
        public long SubuserId { get; set; }
        public HandleMoneyWnd()
        {
            this.InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            double balance = 0;
            // Input that does not parse makes OK return silently, with no message and no request.
            if (!double.TryParse(txtPic.Text, out balance)) { return; }
            double balanceV = 0;
            if (!double.TryParse(txtVdo.Text, out balanceV)) { return; }
            if (balance < 0 || balanceV < 0)
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("BlanceMixError"));
                return;
            }
            if (balance > 10000000 || balanceV > 10000000)
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("BlanceMaxError"));
                return;
            }
            // Math.Round uses round-half-to-even by default, so 0.125 becomes 12.5 and rounds to
            // 12, while 0.135 rounds to about 14.
            long pictureGross = (long)Math.Round(balance * 100);
            long videoGross = (long)Math.Round(balanceV * 100);
            // Index 0 adds to the balances; any other index subtracts.
            if (this.com.SelectedIndex == 0)
            {
                

                var item = new AgentMoneyAddItem();
                item.SendData = new MoneyHandleModel
                {
                    BalancePicture = pictureGross,
                    BalanceVideo = videoGross,
                    Note =  txtNote.Text,
                    SubAccountID = SubuserId
                };
                item.Complated += this.AgentMoneyAddItem_Complated;
                item.Start();
            }
            else
            {
                var item = new AgentMoneySubItem();
                item.SendData = new MoneyHandleModel
                {
                    BalancePicture = pictureGross,
                    BalanceVideo = videoGross,
                    Note = txtNote.Text,
                    SubAccountID = SubuserId
                };
                item.Complated += this.AgentMoneyAddItem_Complated;
                item.Start();
            }
        }
        /// <summary>
        /// Shared by both the add and subtract requests; it only closes the dialog, on the UI
        /// thread.
        /// </summary>
        private void AgentMoneyAddItem_Complated(object sender, Basic.Services.WebApis.ApiEventArgs<Basic.Services.WebApis.ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(() => { this.DialogResult = true; });
        }
    }
}
