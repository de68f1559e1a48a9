/*
 * Computes an MD5 digest of a byte array or a stream. Each instance holds the chaining words A–D
 * and, for streams, a partial-block cache, so one instance serves one input. MD5Array first stores
 * the bit length, then either pads the whole input in memory (MD5_Append) or feeds 64-byte blocks
 * through Append and finishes with ComplateCalc. Every block goes through Calc, and Change turns
 * A–D into the 16 digest bytes, which ArrayToHexString can render as text.
 */
using System;
using System.Collections;
using System.IO;

namespace GARLEZO.Basic.Services.Third
{
    internal class MD5X
    {
        /// <summary>
        /// These are running chaining words: Calc adds each block's result into them, and only the
        /// constructor sets them, so a second digest on the same instance continues from the first.
        /// </summary>
        private UInt32 A;
        private UInt32 B;
        private UInt32 C;
        private UInt32 D;

        /// <summary>
        /// Per-step left-rotation amounts: Sxy is used in round x, cycling through its four values
        /// every four steps.
        /// </summary>
        private const int S11 = 7;
        private const int S12 = 12;
        private const int S13 = 17;
        private const int S14 = 22;
        private const int S21 = 5;
        private const int S22 = 9;
        private const int S23 = 14;
        private const int S24 = 20;
        private const int S31 = 4;
        private const int S32 = 11;
        private const int S33 = 16;
        private const int S34 = 23;
        private const int S41 = 6;
        private const int S42 = 10;
        private const int S43 = 15;
        private const int S44 = 21;

        private static UInt32 F(UInt32 x, UInt32 y, UInt32 z)
        {
            return (x & y) | ((~x) & z);
        }
        private static UInt32 G(UInt32 x, UInt32 y, UInt32 z)
        {
            return (x & z) | (y & (~z));
        }
        private static UInt32 H(UInt32 x, UInt32 y, UInt32 z)
        {
            return x ^ y ^ z;
        }
        private static UInt32 I(UInt32 x, UInt32 y, UInt32 z)
        {
            return y ^ (x | (~z));
        }

        /// <summary>
        /// Each step adds the round function, the message word and the step constant to a, rotates
        /// left by s (4–23 here, so neither shift reaches 32), then adds b.
        /// </summary>
        private static void FF(ref UInt32 a, UInt32 b, UInt32 c, UInt32 d, UInt32 mj, int s, UInt32 ti)
        {
            a = a + F(b, c, d) + mj + ti;
            a = (a << s) | (a >> (32 - s));
            a = a + b;
        }

        private static void GG(ref UInt32 a, UInt32 b, UInt32 c, UInt32 d, UInt32 mj, int s, UInt32 ti)
        {
            a = a + G(b, c, d) + mj + ti;
            a = (a << s) | (a >> (32 - s));
            a = a + b;
        }

        private static void HH(ref UInt32 a, UInt32 b, UInt32 c, UInt32 d, UInt32 mj, int s, UInt32 ti)
        {
            a = a + H(b, c, d) + mj + ti;
            a = (a << s) | (a >> (32 - s));
            a = a + b;
        }

        private static void II(ref UInt32 a, UInt32 b, UInt32 c, UInt32 d, UInt32 mj, int s, UInt32 ti)
        {
            a = a + I(b, c, d) + mj + ti;
            a = (a << s) | (a >> (32 - s));
            a = a + b;
        }

        /// <summary>
        /// Standard MD5 starting chaining values, which also means a fresh instance is needed for
        /// each digest.
        /// </summary>
        public MD5X()
        {
            this.A = 0x67452301;
            this.B = 0xEFCDAB89;
            this.C = 0x98BADCFE;
            this.D = 0x10325476;
        }

        /// <summary>
        /// Holds the input length in bits as eight little-endian bytes, which become the last 8
        /// bytes of the final padded block.
        /// </summary>
        byte[] lastBuf = new byte[8];
        private void InitInputLength(long length)
        {
            ulong mylen;
            // Bytes times 8: for example, a 3-byte input gives 24 bits, so lastBuf[0] is 0x18 and
            // the other seven bytes are zero.
            mylen = (ulong)(length * 8);
            lastBuf[0] = (byte)(mylen & 0x00000000000000FF);
            lastBuf[1] = (byte)((mylen & 0x000000000000FF00) >> 8);
            lastBuf[2] = (byte)((mylen & 0x0000000000FF0000) >> 16);
            lastBuf[3] = (byte)((mylen & 0x00000000FF000000) >> 24);
            lastBuf[4] = (byte)((mylen & 0x000000FF00000000) >> 32);
            lastBuf[5] = (byte)((mylen & 0x0000FF0000000000) >> 40);
            lastBuf[6] = (byte)((mylen & 0x00FF000000000000) >> 48);
            lastBuf[7] = (byte)((mylen & 0xFF00000000000000) >> 56);
        }

        /// <summary>
        /// Pads a whole in-memory input and hashes it: the input, one 0x80 byte, N zero bytes, then
        /// lastBuf. The total, split_count, is a multiple of 64 whose last 8 bytes hold the length.
        /// </summary>
        private UInt32[] MD5_Append(Byte[] input)
        {
            long curLen = 0;
            long N = 0;
            Int32 flag = 1;
            long split_count = 0;

            curLen = input.Length % 64;

            // With 3 bytes, curLen is 3, so N = 52 and split_count = 64: 3 + 1 + 52 + 8 = 64,
            // which is one block.
            if (curLen < 56)
            {
                N = 55 - curLen;
                split_count = input.Length - curLen + 64;
            }
            else if (curLen == 56)
            {
                // At exactly 56 the length no longer fits after the 0x80 byte, so a whole block is
                // added: 56 + 1 + 63 + 8 = 128.
                N = 63;

                split_count = input.Length + 72;
            }
            else // > 56
            {
                // Above 56 the padding also spills into a second block; for example, 60 bytes
                // gives N = 59, and 60 + 1 + 59 + 8 = 128.
                N = 63 - curLen + 56;
                split_count = input.Length + 64 - curLen + 64;
            }

            ArrayList tailList = new ArrayList(input);
            if (flag == 1)
            {
                tailList.Add((Byte)0x80);
            }


            for (int i = 0; i < N; i++)
            {
                tailList.Add((Byte)0x00);
            }

            tailList.AddRange(lastBuf);

            Byte[] data = (Byte[])tailList.ToArray(typeof(Byte));
            // BitConverter reads four bytes per word in the machine's byte order, little-endian on
            // x86/x64, so 64 bytes make the 16 words one Calc consumes.
            UInt32[] wordLen = new UInt32[split_count / 4];

            long j = 0;
            long k = 0;
            for (; j < split_count; j += 4)
            {
                wordLen[k] = BitConverter.ToUInt32(data, (int)j);
                k++;
            }

            // Blocks are folded into A–D in order, 16 words per call, starting at index i.
            for (int i = 0; i < wordLen.Length; i = i + 16)
            {
                Calc(wordLen, i);
            }

            UInt32[] result = new UInt32[4] { A, B, C, D };
            return result;
        }

        /// <summary>
        /// Runs the 64 steps on the 16 words at output[k..k+15], working on copies AA–DD so the
        /// starting values can be added back at the end.
        /// </summary>
        private void Calc(UInt32[] output, int k)
        {
            UInt32 AA = A;
            UInt32 BB = B;
            UInt32 CC = C;
            UInt32 DD = D;

            // Round 1 takes the words in order 0–15, and the later rounds use fixed permutations
            // of the same 16 words.
            FF(ref AA, BB, CC, DD, output[k + 0], S11, 0xd76aa478); /* 1 */
            FF(ref DD, AA, BB, CC, output[k + 1], S12, 0xe8c7b756); /* 2 */
            FF(ref CC, DD, AA, BB, output[k + 2], S13, 0x242070db); /* 3 */
            FF(ref BB, CC, DD, AA, output[k + 3], S14, 0xc1bdceee); /* 4 */
            FF(ref AA, BB, CC, DD, output[k + 4], S11, 0xf57c0faf); /* 5 */
            FF(ref DD, AA, BB, CC, output[k + 5], S12, 0x4787c62a); /* 6 */
            FF(ref CC, DD, AA, BB, output[k + 6], S13, 0xa8304613); /* 7 */
            FF(ref BB, CC, DD, AA, output[k + 7], S14, 0xfd469501); /* 8 */
            FF(ref AA, BB, CC, DD, output[k + 8], S11, 0x698098d8); /* 9 */
            FF(ref DD, AA, BB, CC, output[k + 9], S12, 0x8b44f7af); /* 10 */
            FF(ref CC, DD, AA, BB, output[k + 10], S13, 0xffff5bb1); /* 11 */
            FF(ref BB, CC, DD, AA, output[k + 11], S14, 0x895cd7be); /* 12 */
            FF(ref AA, BB, CC, DD, output[k + 12], S11, 0x6b901122); /* 13 */
            FF(ref DD, AA, BB, CC, output[k + 13], S12, 0xfd987193); /* 14 */
            FF(ref CC, DD, AA, BB, output[k + 14], S13, 0xa679438e); /* 15 */
            FF(ref BB, CC, DD, AA, output[k + 15], S14, 0x49b40821); /* 16 */

            GG(ref AA, BB, CC, DD, output[k + 1], S21, 0xf61e2562); /* 17 */
            GG(ref DD, AA, BB, CC, output[k + 6], S22, 0xc040b340); /* 18 */
            GG(ref CC, DD, AA, BB, output[k + 11], S23, 0x265e5a51); /* 19 */
            GG(ref BB, CC, DD, AA, output[k + 0], S24, 0xe9b6c7aa); /* 20 */
            GG(ref AA, BB, CC, DD, output[k + 5], S21, 0xd62f105d); /* 21 */
            GG(ref DD, AA, BB, CC, output[k + 10], S22, 0x2441453); /* 22 */
            GG(ref CC, DD, AA, BB, output[k + 15], S23, 0xd8a1e681); /* 23 */
            GG(ref BB, CC, DD, AA, output[k + 4], S24, 0xe7d3fbc8); /* 24 */
            GG(ref AA, BB, CC, DD, output[k + 9], S21, 0x21e1cde6); /* 25 */
            GG(ref DD, AA, BB, CC, output[k + 14], S22, 0xc33707d6); /* 26 */
            GG(ref CC, DD, AA, BB, output[k + 3], S23, 0xf4d50d87); /* 27 */
            GG(ref BB, CC, DD, AA, output[k + 8], S24, 0x455a14ed); /* 28 */
            GG(ref AA, BB, CC, DD, output[k + 13], S21, 0xa9e3e905); /* 29 */
            GG(ref DD, AA, BB, CC, output[k + 2], S22, 0xfcefa3f8); /* 30 */
            GG(ref CC, DD, AA, BB, output[k + 7], S23, 0x676f02d9); /* 31 */
            GG(ref BB, CC, DD, AA, output[k + 12], S24, 0x8d2a4c8a); /* 32 */

            HH(ref AA, BB, CC, DD, output[k + 5], S31, 0xfffa3942); /* 33 */
            HH(ref DD, AA, BB, CC, output[k + 8], S32, 0x8771f681); /* 34 */
            HH(ref CC, DD, AA, BB, output[k + 11], S33, 0x6d9d6122); /* 35 */
            HH(ref BB, CC, DD, AA, output[k + 14], S34, 0xfde5380c); /* 36 */
            HH(ref AA, BB, CC, DD, output[k + 1], S31, 0xa4beea44); /* 37 */
            HH(ref DD, AA, BB, CC, output[k + 4], S32, 0x4bdecfa9); /* 38 */
            HH(ref CC, DD, AA, BB, output[k + 7], S33, 0xf6bb4b60); /* 39 */
            HH(ref BB, CC, DD, AA, output[k + 10], S34, 0xbebfbc70); /* 40 */
            HH(ref AA, BB, CC, DD, output[k + 13], S31, 0x289b7ec6); /* 41 */
            HH(ref DD, AA, BB, CC, output[k + 0], S32, 0xeaa127fa); /* 42 */
            HH(ref CC, DD, AA, BB, output[k + 3], S33, 0xd4ef3085); /* 43 */
            HH(ref BB, CC, DD, AA, output[k + 6], S34, 0x4881d05); /* 44 */
            HH(ref AA, BB, CC, DD, output[k + 9], S31, 0xd9d4d039); /* 45 */
            HH(ref DD, AA, BB, CC, output[k + 12], S32, 0xe6db99e5); /* 46 */
            HH(ref CC, DD, AA, BB, output[k + 15], S33, 0x1fa27cf8); /* 47 */
            HH(ref BB, CC, DD, AA, output[k + 2], S34, 0xc4ac5665); /* 48 */

            II(ref AA, BB, CC, DD, output[k + 0], S41, 0xf4292244); /* 49 */
            II(ref DD, AA, BB, CC, output[k + 7], S42, 0x432aff97); /* 50 */
            II(ref CC, DD, AA, BB, output[k + 14], S43, 0xab9423a7); /* 51 */
            II(ref BB, CC, DD, AA, output[k + 5], S44, 0xfc93a039); /* 52 */
            II(ref AA, BB, CC, DD, output[k + 12], S41, 0x655b59c3); /* 53 */
            II(ref DD, AA, BB, CC, output[k + 3], S42, 0x8f0ccc92); /* 54 */
            II(ref CC, DD, AA, BB, output[k + 10], S43, 0xffeff47d); /* 55 */
            II(ref BB, CC, DD, AA, output[k + 1], S44, 0x85845dd1); /* 56 */
            II(ref AA, BB, CC, DD, output[k + 8], S41, 0x6fa87e4f); /* 57 */
            II(ref DD, AA, BB, CC, output[k + 15], S42, 0xfe2ce6e0); /* 58 */
            II(ref CC, DD, AA, BB, output[k + 6], S43, 0xa3014314); /* 59 */
            II(ref BB, CC, DD, AA, output[k + 13], S44, 0x4e0811a1); /* 60 */
            II(ref AA, BB, CC, DD, output[k + 4], S41, 0xf7537e82); /* 61 */
            II(ref DD, AA, BB, CC, output[k + 11], S42, 0xbd3af235); /* 62 */
            II(ref CC, DD, AA, BB, output[k + 2], S43, 0x2ad7d2bb); /* 63 */
            II(ref BB, CC, DD, AA, output[k + 9], S44, 0xeb86d391); /* 64 */

            // Feed-forward: each block's output is added to the chaining words rather than
            // replacing them.
            A += AA;
            B += BB;
            C += CC;
            D += DD;
        }

        /// <summary>
        /// Inputs of at most 64 bytes are read whole and padded in memory, and longer ones are
        /// streamed; both paths need a stream that reports Length.
        /// </summary>
        public byte[] MD5Array(Stream input)
        {
            InitInputLength(input.Length);

            if (input.Length <= 64)
            {
                byte[] data = new byte[input.Length];
                input.Read(data, 0, (int)input.Length);
                return Change(MD5_Append(data));
            }

            // Creates a fresh cache and word buffer for streaming; cacheCount keeps its field
            // value, which is zero on a new instance.
            cacheBuf = new byte[64];
            calcBuf = new UInt32[16];

            // Disposing the BinaryReader also closes the caller's stream on this path, which the
            // short path does not do.
            using (BinaryReader fs = new BinaryReader(input))
            {
                byte[] block = new byte[4096 * 1024];
                while (true)
                {
                    // Reads up to 4 MiB at a time, and a zero-length read is taken as the end of
                    // input, triggering the final padded block or blocks.
                    int rLen = fs.Read(block, 0, 4096 * 1024);
                    if (rLen == 0)
                    {
                        ComplateCalc();

                        break;
                    }
                    Append(block, rLen);
                }
            }
            return Change(new UInt32[4] { A, B, C, D });
        }

        /// <summary>
        /// Streaming state: cacheBuf holds up to 63 bytes left over between reads, cacheCount says
        /// how many, and calcBuf holds the 16 words of the block being hashed.
        /// </summary>
        byte[] cacheBuf;
        int cacheCount;
        UInt32[] calcBuf;
        /// <summary>
        /// Adds rLen bytes from memBuf to the stream state, hashing every full 64-byte block formed
        /// from the cached bytes plus the new ones and caching the rest.
        /// </summary>
        private void Append(byte[] memBuf, int rLen)
        {
            // rLen now counts cached plus new bytes: for example, 20 cached and 100 new give 120,
            // which is one block (20 + 44) followed by 56 cached bytes.
            rLen += cacheCount;

            if (rLen >= 64)
            {
                int buf_offset = 64 - cacheCount;

                Array.Copy(memBuf, 0, cacheBuf, cacheCount, buf_offset);

                //本次循环拷贝到calcBuf
                int calcCount = 0;
                for (int i = 0; i < 64; i += 4)
                {
                    calcBuf[calcCount] = BitConverter.ToUInt32(cacheBuf, i);
                    calcCount++;
                }

                Calc(calcBuf, 0);

                // Each further whole block is copied from memBuf at buf_offset, which advances by
                // 64 per block.
                for (int i = 1; i < rLen / 64; i++)
                {
                    Array.Copy(memBuf, buf_offset, cacheBuf, 0, 64);

                    //本次循环拷贝到calcBuf
                    calcCount = 0;
                    for (int j = 0; j < 64; j += 4)
                    {
                        calcBuf[calcCount] = BitConverter.ToUInt32(cacheBuf, j);
                        calcCount++;
                    }

                    Calc(calcBuf, 0);

                    buf_offset += 64;
                }

                cacheCount = rLen % 64;

                if (cacheCount != 0)
                    Array.Copy(memBuf, buf_offset, cacheBuf, 0, cacheCount);
            }
            else
            {
                // Under 64 bytes in total, the new bytes are only appended to the cache.
                Array.Copy(memBuf, 0, cacheBuf, cacheCount, rLen - cacheCount);

                cacheCount = rLen;
            }

            return;
        }

        /// <summary>
        /// Pads the cached tail and hashes the final block or blocks, using the lastBuf that
        /// InitInputLength filled.
        /// </summary>
        private void ComplateCalc()
        {
            // Below 56 cached bytes, the 0x80 byte, zeros through byte 55 and the length all fit
            // in one block; for example, with 36 cached: 0x80 at 36, 19 zeros, length at 56–63.
            if (cacheCount < 56)
            {
                cacheBuf[cacheCount] = 0x80;

                int nCount = 55 - cacheCount;

                Array.Copy(new byte[nCount], 0, cacheBuf, cacheCount + 1, nCount);

                Array.Copy(lastBuf, 0, cacheBuf, 56, 8);
            }
            else
            {
                // From 56 to 63 cached bytes, 0x80 and zeros complete this block, which is hashed;
                // then a block of 56 zeros plus the length follows.
                cacheBuf[cacheCount] = 0x80;

                byte[] fill = new byte[64];

                Array.Copy(fill, 0, cacheBuf, cacheCount + 1, 63 - cacheCount);

                long i = 0;
                long calcCount = 0;
                for (; i < 64; i += 4)
                {
                    calcBuf[calcCount] = BitConverter.ToUInt32(cacheBuf, (int)i);
                    calcCount++;
                }

                Calc(calcBuf, 0);

                Array.Copy(fill, cacheBuf, 56);

                Array.Copy(lastBuf, 0, cacheBuf, 56, 8);
            }

            // In both cases this hashes the block that carries the length.
            long j = 0;
            long calcCount2 = 0;
            for (; j < 64; j += 4)
            {
                calcBuf[calcCount2] = BitConverter.ToUInt32(cacheBuf, (int)j);
                calcCount2++;
            }

            Calc(calcBuf, 0);
        }

        /// <summary>
        /// Writes each word low byte first, so A–D become 16 bytes with A's lowest byte at index 0.
        /// </summary>
        private byte[] Change(UInt32[] bits)
        {
            byte[] data = new byte[bits.Length * 4];

            int i = 0;
            int j = 0;
            while (i < bits.Length)
            {
                data[j] = (byte)(bits[i] & 0xFF);
                data[j + 1] = (byte)((bits[i] >> 8) & 0xFF);
                data[j + 2] = (byte)((bits[i] >> 16) & 0xFF);
                data[j + 3] = (byte)((bits[i] >> 24) & 0xFF);

                i++;
                j += 4;
            }

            return data;
        }

        /// <summary>
        /// This whole-array variant always takes the in-memory padding path, whatever the size.
        /// </summary>
        public byte[] MD5Array(byte[] input)
        {
            InitInputLength(input.Length);
            return Change(MD5_Append(input));
        }

        /// <summary>
        /// Produces two hex digits per byte, so 16 digest bytes give 32 characters; uppercase picks
        /// X2 over x2.
        /// </summary>
        public static string ArrayToHexString(byte[] array, bool uppercase)
        {
            string tmp = "";
            string formatString = "x2";
            if (uppercase == true)
            {
                formatString = "X2";
            }
            foreach (byte bit in array)
            {
                tmp += bit.ToString(formatString);
            }
            return tmp;
        }
    }
}
