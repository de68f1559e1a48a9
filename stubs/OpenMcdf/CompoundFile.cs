// Stand-in of OpenMcdf 2.x's CompoundFile (not the real 2.x library): opens the file read-only
// through OpenMcdf 3.3.0's RootStorage, which does the reading.
namespace OpenMcdf
{
    public class CompoundFile
    {
        readonly global::OpenMcdf.RootStorage root;

        public CompoundFile(string fileName)
        {
            root = global::OpenMcdf.RootStorage.OpenRead(fileName);
            RootStorage = new CFStorage(root);
        }

        public CFStorage RootStorage { get; }

        public void Close()
        {
            root.Dispose();
        }
    }
}
