using GARLEZO.Basic.Converters;
using GARLEZO.Pictures.ViewModels.Tasks;

namespace GARLEZO.Pictures.Views.UCs
{
    /// <summary>
    /// A task status (int) is rendering: the stop entries of the task menu apply.
    /// </summary>
    internal class StatusIsRenderingConverter : MConverterBasic<int, bool>
    {
        public override bool Convert(int status)
        {
            return status == TaskStatus.Rendering;
        }
    }

    /// <summary>
    /// The delete entry of the task menu is off while the task is still being created (its files
    /// are being uploaded); the delete handler itself asks for a stop before a rendering task goes.
    /// </summary>
    internal class DelBtnStatusConverter : MConverterBasic<TaskVM, bool>
    {
        public override bool Convert(TaskVM data)
        {
            return !(data.Status == TaskStatus.Preview && (data.IsUploadStatus || data.IsTransferingItem));
        }
    }
}
