// Stand-in of OpenMcdf 2.x's CFStorage (not the real 2.x library): hands on to OpenMcdf 3.3.0's
// Storage.
namespace OpenMcdf
{
    public class CFStorage
    {
        readonly Storage storage;

        internal CFStorage(Storage storage)
        {
            this.storage = storage;
        }

        /// <summary>The named stream of this storage, or null when it has none.</summary>
        public CFStream TryGetStream(string streamName)
        {
            return storage.TryOpenStream(streamName, out CfbStream stream) ? new CFStream(stream) : null;
        }
    }
}
