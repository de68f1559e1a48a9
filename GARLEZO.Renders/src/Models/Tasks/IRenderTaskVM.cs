using System.Collections.Generic;

namespace GARLEZO.Renders.Models.Tasks
{
    /// <summary>
    /// What the download naming needs of a task: its ids, creation time, output name and the
    /// camera, layer and take it renders.
    /// </summary>
    public interface IRenderTaskVM
    {
        long Id { get; }

        string ShowId { get; }

        string TaskName { get; }

        long CreateTime { get; }

        string OutputFilename { get; }

        Dictionary<string, string> Properties { get; set; }

        string Camera { get; set; }

        string Layer { get; set; }

        string Take { get; set; }
    }
}
