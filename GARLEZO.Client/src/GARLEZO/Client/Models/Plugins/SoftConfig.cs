namespace GARLEZO.Client.Models.Plugins
{
    /// <summary>
    /// A 3D program the user picked by its exe: its version number (Id), name, folder and kind.
    /// </summary>
    public class SoftConfig
    {
        /// <summary>
        /// The program's version: the product major for 3ds Max and Cinema 4D, the year for Maya.
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public SoftType SoftType { get; set; }
    }
}
