namespace GARLEZO.Renders.Services.App
{
    using System;

    /// <summary>
    /// Flags: All equals Video | Pictures (1 | 2 = 3).
    /// </summary>
    [Flags]
    public enum KxClientType
    {
        AllHidden = 0,
        Video = 1,
        Pictures = 2,
        All = 3,
        None = AllHidden
    }
}
