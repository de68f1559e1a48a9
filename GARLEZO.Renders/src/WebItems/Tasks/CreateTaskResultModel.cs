using GARLEZO.Basic.Services.WebApis;
namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 创建任务结果
    /// </summary>
    public class CreateTaskResultModel : ApiResultBasic
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        public long Id { get; set; }
    }
}
