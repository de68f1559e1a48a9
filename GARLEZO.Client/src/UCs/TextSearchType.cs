using System;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// The ways a text may match a search, combined as flags: the whole text, the search inside
    /// it, any of its space-separated words, or any of its characters; each also ignoring case.
    /// </summary>
    [Flags]
    public enum TextSearchType
    {
        Equals = 1,
        EqualsIgnoreCase = 2,
        Include = 4,
        IncludeIgnoreCase = 8,
        SpaceWordHas = 16,
        SpaceWordHasIgnoreCase = 32,
        CharHas = 64,
        CharHasIgnoreCase = 128,
    }
}
