/*
 * Returns the MD5 of a byte array or a stream as a hex string, trying the platform MD5 first and
 * switching to MD5X when that throws. The choice is held in the static flag system, which both
 * overloads share for the rest of the process.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace GARLEZO.Basic.Services.Third
{
	/// <summary>
	/// C# 版 MD5 算法
	/// </summary>
	public class MD5Hash
	{
        /// <summary>
		/// 计算一个byte数组的哈希值
		/// </summary>
		/// <param name="buf">需要计算哈希的数字</param>
		/// <param name="uppercase">哈希值是大写还是小写</param>
		/// <returns>以数字形式的哈希值</returns>
		public static string Hash(byte[] buf, bool uppercase = true)
        {
            // The loop body runs once: success breaks out, and on failure system is cleared and
            // continue ends the loop. Because the assignment never happened, buf still holds the
            // input for the fallback.
            while (system)
            {
                try
                {
                    buf = MD5.Create().ComputeHash(buf);
                }
                catch (Exception)
                {
                    system = false;
                    continue;
                }

                break;
            }
			if (!system)
			{
                buf = new MD5X().MD5Array(buf);
			}
            return MD5X.ArrayToHexString(buf, uppercase);
        }

        /// <summary>
		/// 计算一个文件的哈希值
		/// </summary>
		/// <param name="input">需要计算哈希的文件的路径</param>
		/// <param name="uppercase">哈希值是大写还是小写</param>
		/// <returns>以字符串形式的哈希值</returns>
		public static string Hash(Stream input, bool uppercase = true)
        {
            byte[] buf = null;
            while (system)
            {
                try
                {
                    buf = MD5.Create().ComputeHash(input);
                }
                catch (IOException)
                {
                    // A read failure is rethrown and does not switch the process to the fallback.
                    throw;
                }
                catch (Exception)
                {
                    system = false;
                    continue;
                }
                break;
            }
            if (!system)
            {
                buf = new MD5X().MD5Array(input);
            }
			return MD5X.ArrayToHexString(buf, uppercase);
		}

        private static bool system = true;
	}
}
