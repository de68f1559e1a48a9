namespace GARLEZO.Renders.Services.Tasks
{
    /// <summary>
    /// Explicit values 0 to 2; keep them stable if the number is stored or sent.
    /// </summary>
    public enum ZipCategory
    {
        ZipStandard = 0,
        Zip7 = 1,
        Zip7Exe = 2,

        /// <summary>
        /// The client's own 7-Zip (7z\7z.exe), the default choice.
        /// </summary>
        Zip7_Default = Zip7Exe,

        /// <summary>
        /// A standard zip made with .NET's own zip support.
        /// </summary>
        DotNetZip = ZipStandard
    }
}
