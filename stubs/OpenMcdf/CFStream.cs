// Stand-in of OpenMcdf 2.x's CFStream (not the real 2.x library): hands on to OpenMcdf 3.3.0's
// CfbStream.
namespace OpenMcdf
{
    public class CFStream
    {
        readonly CfbStream stream;

        internal CFStream(CfbStream stream)
        {
            this.stream = stream;
        }

        /// <summary>The whole content of the stream.</summary>
        public byte[] GetData()
        {
            var data = new byte[stream.Length];
            stream.Position = 0;
            int read = 0;
            while (read < data.Length)
            {
                int n = stream.Read(data, read, data.Length - read);
                if (n == 0)
                {
                    break;
                }
                read += n;
            }
            return data;
        }
    }
}
