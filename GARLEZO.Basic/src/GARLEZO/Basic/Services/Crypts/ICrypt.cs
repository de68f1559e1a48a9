namespace GARLEZO.Basic.Services.Crypts
{
    /// <summary>
    /// 加密协议
    /// </summary>
    public interface ICrypt
    {
        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        byte[] Decrypt(byte[] data, string key);
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        byte[] Encrypt(byte[] data, string key);
    }
}
