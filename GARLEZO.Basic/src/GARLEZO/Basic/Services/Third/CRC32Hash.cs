/*
 * Computes a table-driven, bit-reflected CRC-32 over bytes and formats it as eight hex digits. An
 * instance keeps a 256-entry lookup table and a running register. InitCrc32 builds the table and
 * presets the register, AppendBuffer folds bytes in and can be called repeatedly, and CalcCrcValue
 * applies the final XOR. The static helpers run that sequence on a fresh instance.
 */
using System.IO;

namespace GARLEZO.Basic.Services.Third
{
    /// <summary>
    /// CRC32校验码计算
    /// </summary>
    public class CRC32Hash
    {
        /// <summary>
        /// 存储CRC32的多项式
        /// </summary>
        protected ulong[] Crc32Table;
        /// <summary>
        /// CRC32校验码计算过程中的中间值
        /// </summary>
        private ulong Crc32Value;

        /// <summary>
        /// 生成CRC32码表
        /// </summary>
        private void GetCRC32Table()
        {
            // Entry i is the register after shifting byte value i through eight single-bit steps,
            // least significant bit first; for example, i = 0 never has its low bit set, so entry
            // 0 stays 0.
            Crc32Table = new ulong[256];
            int i, j;
            ulong crc;
            for (i = 0; i < 256; i++)
            {
                crc = (ulong)i;
                for (j = 8; j > 0; j--)
                {
                    if ((crc & 1) == 1)
                    {
                        crc = (crc >> 1) ^ 0xEDB88320;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
                Crc32Table[i] = crc;
            }
        }
        /// <summary>
        /// 获取字符串的CRC32校验值
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public ulong GetCRC32Str(byte[] buffer)
        {
            // The register is preset on every call, so one instance can hash several buffers in
            // turn without earlier data carrying over.
            InitCrc32();
            AppendBuffer(buffer, buffer.Length);
            return CalcCrcValue();
        }

        /// <summary>
        /// 添加数据到指定缓冲区
        /// </summary>
        /// <param name="buffer">待添加的数据</param>
        /// <param name="len">数据长度</param>
        public void AppendBuffer(byte[] buffer, int len)
        {
            // InitCrc32 must run first, because Crc32Table is null until then, and len must not
            // exceed buffer.Length. Each step indexes the table with the low register byte XOR the
            // input byte.
            for (int i = 0; i < len; i++)
            {
                Crc32Value = Crc32Table[(Crc32Value & 0xFF) ^ buffer[i]] ^ (Crc32Value >> 8);
            }
        }

        /// <summary>
        /// 计算CRC32值（必须在所有数据添加完成后调用）
        /// </summary>
        /// <returns></returns>
        public ulong CalcCrcValue()
        {
            // For an empty input the register is still 0xFFFFFFFF, so the result is 0.
            return Crc32Value ^ 0xFFFFFFFF;
        }
        /// <summary>
        /// 初始化CRC32
        /// </summary>
        public void InitCrc32()
        {
            GetCRC32Table();
            Crc32Value = 0xFFFFFFFF;
        }
        /// <summary>
        /// CRC32大写
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string GetCRC32(byte[] bytes)
        {
            var crcHash = new CRC32Hash();
            ulong value = crcHash.GetCRC32Str(bytes);
            // Table entries and the register never exceed 32 bits, so X8 always yields exactly
            // eight digits.
            return value.ToString("X8");
        }
        /// <summary>
        /// CRC32小写
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string Getcrc32(byte[] bytes)
        {
            var crcHash = new CRC32Hash();
            ulong value = crcHash.GetCRC32Str(bytes);
            return value.ToString("x8");
        }
        /// <summary>
        /// CRC32小写
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string Getcrc32FromFile(string filename)
        {
            using (var r = File.OpenRead(filename))
            {
                using (var reader = new BinaryReader(r))
                {
                    // The whole file is read into one array before hashing.
                    return Getcrc32(reader.ReadBytes((int)r.Length));
                }
            }
        }
    }
}
