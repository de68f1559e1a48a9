namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// One row of the 3ds Max version change list; every column is text.
    /// </summary>
    public class VersionExchangeTaskVM
    {
        public string ShowId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The versions, as "from=>to".
        /// </summary>
        public string Info { get; set; }

        public string Status { get; set; }

        public string TimeSpan { get; set; }

        public string CreateTime { get; set; }

        public string Gross { get; set; }
    }
}
