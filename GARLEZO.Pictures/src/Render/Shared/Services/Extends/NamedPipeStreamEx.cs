/*
 * Sends and receives length-prefixed UTF-8 messages over a pipe stream. WriteMsg sends a 4-byte
 * BitConverter length in machine byte order, then the bytes; ReadMsg reads exactly 4 bytes, then
 * exactly that many bytes. Both ends must use this pair for the framing to match.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace GARLEZO.Render.Shared.Services.Extends
{
    public static class NamedPipeStreamEx
    {
        /// <summary>
        /// Returns "" at end of stream, for a non-positive length, on a short read or on any
        /// exception, so an empty string covers both an empty message and a failure. sizebuf is
        /// created when null and can be reused; bufContent is replaced on each message. Reads use
        /// chunks of at most 81920 bytes: a 100000-byte message takes at least two reads, 81920 and
        /// then 18080.
        /// </summary>
        public static string ReadMsg(this PipeStream pipeStream, ref byte[] sizebuf, ref byte[] bufContent)
        {
            try
            {
                if(sizebuf == null)
                    sizebuf = new byte[4];
                var got = 0;
                while (got < 4)
                {
                    var n = pipeStream.Read(sizebuf, got, 4 - got);
                    if (n <= 0)
                        return "";
                    got += n;
                }
                var size = BitConverter.ToInt32(sizebuf, 0);
                if (size <= 0)
                    return "";
                using (var ms = new MemoryStream())
                {
                    var chunk = new byte[Math.Min(size, 81920)];
                    var remaining = size;
                    while (remaining > 0)
                    {
                        var read = pipeStream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                        if (read <= 0)
                            return "";
                        ms.Write(chunk, 0, read);
                        remaining -= read;
                    }
                    bufContent = ms.ToArray();
                }
                return Encoding.UTF8.GetString(bufContent);
            }
            catch(Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Returns null on success or the exception text on failure. A null msg makes GetBytes
        /// throw, which is caught here. An empty msg sends a zero length, which ReadMsg returns as
        /// "".
        /// </summary>
        public static string WriteMsg(this PipeStream pipeStream, string msg)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(msg);
                var lenbytes = BitConverter.GetBytes(bytes.Length);
                pipeStream.Write(lenbytes, 0, lenbytes.Length);
                pipeStream.Write(bytes, 0, bytes.Length);

                return null;
            }
            catch(Exception e)
            {
                return e.ToString();
            }
        }
    }
}
