namespace GARLEZO.Renders.Services.Tasks
{
    /// <summary>
    /// Explicit values 0 to 2; keep them stable if the number is stored or sent.
    /// </summary>
    public enum ZipCategory
    {
        ZipStandard = 0,
        Zip7 = 1,
        Zip7Exe = 2
    }
}
