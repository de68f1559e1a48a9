namespace GARLEZO.Renders.Services.Tasks
{
    /// <summary>
    /// A sign paired with content and an int Last.
    /// </summary>
    internal struct SignContent
    {
        public string Sign;

        public string Content;

        public int Last;
    }
}
