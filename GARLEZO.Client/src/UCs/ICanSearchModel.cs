using System.Collections.Generic;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// A model a text search can match: the texts it is found by.
    /// </summary>
    public interface ICanSearchModel
    {
        ICollection<string> RawTextList { get; }
    }
}
