using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// Asks whether the task with the given id still exists on the service with its files (its
    /// scene can be rendered again); an error reply means it cannot be cloned.
    /// </summary>
    public class CheckTaskExistItem : ApiBasicItemJson<IdModel>
    {
        public CheckTaskExistItem()
        {
            Url = "api/v1/quavera/task/exist";
        }
    }
}
