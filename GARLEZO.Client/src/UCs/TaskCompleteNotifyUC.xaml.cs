/*
 * Shows one task-completion notice in a notification list. When the control loads, it reads
 * NotifyContent as a task item, shows the task name and, when the task's VIP level is below the
 * current user's level, shows an upgrade hint and button. The remove button raises ItemRemove with
 * the control as sender.
 */
using GARLEZO.Basic.Models;
using GARLEZO.Basic.Services.App;
using GARLEZO.Client.ViewModels;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// Payload expected in NotifyContent: the task's VIP level, its name and the amount shown in
    /// the hint.
    /// </summary>
    public class TaskNotifyItemModel
    {
        public int VipLevel { get; set; }
        public string TaskName { get; set; }
        public long Account { get; set; }
    }

    public partial class TaskCompleteNotifyUC : UserControl, INotifyItemUC
    {
        #region INotifyItemUC
        public object NotifyContent { get; set; }

        public event EventHandler ItemRemove;
        #endregion

        public TaskCompleteNotifyUC()
        {
            InitializeComponent();
            // NotifyContent is read in the Loaded handler, so it must be set before the control
            // loads.
            Loaded += TaskCompleteNotifyUC_Loaded;
        }
        /// <summary>
        /// A SCENEClient reads the user's videolevel2; every other client type reads picturelevel2.
        /// </summary>
        private int GetLevel()
        {
            var vm = IRenderAppEx.GetApp(Application.Current).CurrentUser;
            if (IRenderAppEx.GetApp(Application.Current).GetClientType()== ClientType.SCENEClient)
            {
                return vm.videolevel2;
            }
            return vm.picturelevel2;
        }
        private void TaskCompleteNotifyUC_Loaded(object sender, RoutedEventArgs e)
        {
            // If NotifyContent is null or another type, nothing is filled in and the hint keeps
            // its XAML visibility.
            if (NotifyContent is TaskNotifyItemModel vm)
            {
                this.txtTaskName.Text = vm.TaskName;
                var level=GetLevel();
                // The check is strictly less-than: VipLevel 1 against level 3 shows the hint,
                // while equal levels do not.
                if (vm.VipLevel<level)
                {
                    this.txtInfo.Visibility = Visibility.Visible;
                    this.btnUpgrade.Visibility = Visibility.Visible;
                    // With Account 50 the text reads "升级贵宾卡可省50元".
                    this.txtInfo.Text = string.Format("升级贵宾卡可省{0}元",vm.Account);
                }
            }
        }

        void RemoveMeBtn_Click(object sender, RoutedEventArgs e)
        {
            this.ItemRemove?.Invoke(this, EventArgs.Empty);
        }
    }
}
