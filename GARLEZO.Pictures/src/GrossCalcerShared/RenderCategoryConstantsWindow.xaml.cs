namespace GrossCalcerShared
{
    /// <summary>
    /// Values are fixed explicitly, so the numbers stay stable if members are reordered or stored
    /// as integers.
    /// </summary>
    public enum RenderCate
    {
        CR = 0,
        VR = 1,
        FS = 2,
    }
}
