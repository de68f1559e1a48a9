namespace GARLEZO.Renders.Models.Optionals
{
    /// <summary>
    /// Declared order gives values 0 to 3, which IpLocker.LineSelector casts to; reordering changes
    /// that mapping.
    /// </summary>
    public enum LineCate
    {
        电信,
        联通,
        移动,
        自动
    }
}
