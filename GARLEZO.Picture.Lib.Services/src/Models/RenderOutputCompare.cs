using GARLEZO.Renders.WebItems.Tasks;
using System;
using System.Collections.Generic;

namespace GARLEZO.Picture.Lib.Models
{
    /// <summary>
    /// Output files of a task are the same file when they have the same name (path) on the
    /// service; a file listed twice is downloaded once.
    /// </summary>
    public class RenderOutputCompare : IEqualityComparer<RenderOutputFileModel>
    {
        public bool Equals(RenderOutputFileModel x, RenderOutputFileModel y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return string.Equals(x.Name, y.Name, StringComparison.Ordinal);
        }

        public int GetHashCode(RenderOutputFileModel obj)
        {
            return obj?.Name == null ? 0 : obj.Name.GetHashCode();
        }
    }
}
