namespace GARLEZO.Client.Models
{
    /// <summary>
    /// How a coupon of the packet shows: not yet activated (the default), in use, used up, given
    /// away, or past its end time.
    /// </summary>
    public enum RenderCardStatus
    {
        NotActive,
        Using,
        Used,
        Transfer,
        EndTime,
    }
}
