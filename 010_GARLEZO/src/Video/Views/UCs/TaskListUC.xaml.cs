using System.Windows.Controls;

namespace GARLEZO.Video.Views.UCs
{
    /// <summary>
    /// The video client's task list page, which MainWindow.ShowCurrentTaskList opens. Its list
    /// and task actions are not written yet: the page is empty.
    /// </summary>
    public partial class TaskListUC : UserControl
    {
        public TaskListUC()
        {
            this.InitializeComponent();
        }
    }
}
