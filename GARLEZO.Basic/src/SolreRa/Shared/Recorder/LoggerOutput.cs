using SolreRa.Shared.Models;
using System.IO;
using System.Linq;
using System.Text;

namespace SolreRa.Shared.Recorder
{
    static class LoggerOutput
    {

        /* 首字节前导1的个数表示其后还有多少字节属于该数字
         * 长度为9时：11111111 xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx
         * 长度为8时：11111110 xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx
         * 长度为7时：1111110x xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx
         * 长度为6时：111110xx xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx
         * 长度为5时：11110xxx xxxxxxxx xxxxxxxx xxxxxxxx xxxxxxxx
         * 长度为4时：1110xxxx xxxxxxxx xxxxxxxx xxxxxxxx
         * 长度为3时：110xxxxx xxxxxxxx xxxxxxxx
         * 长度为2时：10xxxxxx xxxxxxxx
         * 长度为1时：0xxxxxxx
         */
        static ulong[] bs = new ulong[8] {
128,
16384,
2097152,
268435456,
34359738368,
4398046511104,
562949953421312,
72057594037927936,
        };
        /// <summary>
        /// Each bs[i] is 2^(7*(i+1)). A number below bs[i] takes i+1 bytes. Example: 300 falls in
        /// [128, 16384), so it is written as 0x81 0x2C. Numbers of 2^56 or more take 9 bytes: 0xFF
        /// followed by eight bytes.
        /// </summary>
        public static void WriteUIntEx(this Stream stream, ulong number, byte[] cache)
        {

            if(number >= bs.Last())
            {
                stream.Write(new byte[]{ 255 }, 0, 1);
                for (int i = 0; i < 8; i++)
                {
                    cache[i] = (byte)((number >> (i * 8)) % 256);
                }
                stream.Write(cache, 0, 8);
                return;
            }


            for (int i = 0; i < bs.Length; i++)
            {
                if (number < bs[i])
                {
                    // The high bits go into the first byte, below the length marker bits that are
                    // set in the loop.
                    cache[0] = (byte)((number >> (i * 8)));

                    for (int j = 0; j < i; j++)
                    {
                        cache[0].BitSet(7 - j, true);
                        cache[j + 1] = (byte)((number >> (j * 8)) % 256);
                    }
                    stream.Write(cache, 0, i+1);
                    return;
                }
            }
        }

        /// <summary>
        /// Writes the UTF-8 byte length followed by the bytes. It allocates its own cache so it
        /// does not share a caller's buffer.
        /// </summary>
        public static void WriteTextEx(this Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            WriteUIntEx(stream, (ulong)bytes.Length, new byte[8]);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
