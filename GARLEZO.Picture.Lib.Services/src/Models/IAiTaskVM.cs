using System.Collections.Generic;

namespace GARLEZO.Picture.Lib.Models
{
    /// <summary>
    /// An AI extend task as its download sees it: the output files on the server.
    /// </summary>
    public interface IAiTaskVM
    {
        long Id { get; }

        string ShowId { get; }

        string FileName { get; }

        int DataCenter { get; }

        List<string> Output { get; }
    }
}
