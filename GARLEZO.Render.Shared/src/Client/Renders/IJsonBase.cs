namespace GARLEZO.Client.Renders
{
    /// <summary>
    /// Common base of the JSON builders IJsonObject and IJsonArray, so either can be nested in the other.
    /// </summary>
    public interface IJsonBase
    {
    }
}
