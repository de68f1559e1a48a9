using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// Starts an AI extend job on the result image of the task with the given id: the image is
    /// extended to Width * Height, with the chosen passes extended alike.
    /// </summary>
    public class CreateAiExtendTaskItem : ApiBasicItemJson<CreateAiExtendTaskModel>
    {
        public CreateAiExtendTaskItem()
        {
            Url = "api/v1/quavera/task/ai/extend/create";
        }
    }

    public class CreateAiExtendTaskModel
    {
        public long Id { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public bool AoEnable { get; set; }

        public bool ColorEnable { get; set; }

        public bool MtlEnable { get; set; }
    }
}
