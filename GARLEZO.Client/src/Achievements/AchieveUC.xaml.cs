using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Services.Achieves;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Achievements
{
    /// <summary>
    /// The achievements page: the badges of the current user, filtered by type, with the rewards
    /// of completed ones to claim.
    /// </summary>
    public partial class AchieveUC : UserControl
    {
        /// <summary>
        /// Raised with the number of completed achievements whose reward is not yet claimed, each
        /// time the page has read them; the left menu shows it as a badge.
        /// </summary>
        public static event EventHandler<int> WaitGetCountChanged;

        private List<AchievementVM> AllList = new List<AchievementVM>();

        public AchieveUC()
        {
            InitializeComponent();
            Loaded += AchieveUC_Loaded;
        }

        private void AchieveUC_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private async void Refresh()
        {
            var list = await new GetAchieveListItem().StartAsync();
            var mine = await new GetMyAchieveListItem().StartAsync();
            if (list == null || !list.IsSuccess() || mine == null || !mine.IsSuccess()) return;

            AllList = AchievementVM.BuildList(list.Data, mine.Data?.achievement_info, DateTime.Now.GetServerTime());
            var waitCount = AllList.Count(m => m.CanClaim);
            foreach (var tab in new[] { tabNormal, tabChallenge })
            {
                var count = AllList.Count(m => m.CanClaim && m.AType == tab.AType);
                tab.Point = count == 0 ? (int?)null : count;
            }
            ShowList();
            WaitGetCountChanged?.Invoke(this, waitCount);
        }

        private void ShowList()
        {
            var type = tabChallenge.IsChecked == true ? tabChallenge.AType : tabNormal.AType;
            lstAchieves.ItemsSource = AllList.Where(m => m.AType == type).ToList();
        }

        private void Tab_Checked(object sender, RoutedEventArgs e)
        {
            if (IsLoaded) ShowList();
        }

        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private async void ClaimBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;
            var vm = btn.DataContext as AchievementVM;
            if (vm == null) return;
            btn.IsEnabled = false;
            var result = await new GetCompletedRewardItem { SendData = new IdModel { Id = vm.Id } }.StartAsync();
            btn.IsEnabled = true;
            if (result != null && result.IsSuccess())
            {
                Refresh();
            }
        }
    }
}
