using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Pictures.Views.UCs;
using GARLEZO.Renders.WebItems.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GARLEZO.Pictures.Views.Wnds
{
    /// <summary>
    /// Changes the queue priority of a queued task (mode 7) through SetTaskPriorityItem.
    /// </summary>
    public partial class ChangePriorityWnd : Window
    {
        /// <summary>
        /// The priority levels the task list shows ("TaskList.Priority0" above 80 down to
        /// "TaskList.Priority4" at 20 and below), each with the value sent for it.
        /// </summary>
        private static readonly int[] LevelValues = { 100, 80, 60, 40, 20 };

        internal TaskVM CurrentVM { get; set; }

        public ChangePriorityWnd()
        {
            InitializeComponent();
            this.Loaded += ChangePriorityWnd_Loaded;
        }

        private void ChangePriorityWnd_Loaded(object sender, RoutedEventArgs e)
        {
            txtTask.Text = CurrentVM.ShowId;
            comPriority.ItemsSource = LevelValues.Select((v, i) => new KeyValuePair<string, int>(LanguageS.GetConstText("TaskList.Priority" + i), v)).ToList();
            // The level the task is in now: the first whose value the priority reaches from above.
            var level = Array.FindLastIndex(LevelValues, v => CurrentVM.Priority <= v);
            comPriority.SelectedIndex = level < 0 ? 0 : level;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (comPriority.SelectedValue == null)
            {
                return;
            }
            var priority = (int)comPriority.SelectedValue;
            btnOK.IsEnabled = false;
            var item = new SetTaskPriorityItem
            {
                SendData = new SetTaskPriorityModel { ID = CurrentVM.Id, JobID = CurrentVM.JobId, Priority = priority },
                DataCenter = CurrentVM.DataCenter,
            };
            item.Complated += (s, ee) => Dispatcher.Invoke(() =>
            {
                CurrentVM.Priority = priority;
                CurrentVM.RefreshProperty(nameof(CurrentVM.Status));
                DialogResult = true;
            });
            item.Errored += (s, ee) => Dispatcher.Invoke(() =>
            {
                MsgBoxEx.ShowMsg(this, ee.ResultData.GetErrorMsg());
                btnOK.IsEnabled = true;
            });
            item.Start();
        }
    }
}
