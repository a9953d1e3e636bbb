namespace EncryptLib
{
    /// <summary>
    /// The contract implemented by Encrypt. GetAppVry and the PEM helpers are not part of it. The
    /// key and IV lengths in the parameter notes count UTF-8 bytes.
    /// </summary>
    public interface EncryptTool
    {
        #region 字符串加解密
        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="SourceStr">加密字符串</param>
        /// <param name="CryptoKey">加密密钥 保证32位</param>
        /// <param name="CryptoIv">初始化向量 16位</param>
        /// <returns></returns>
        string AesEncryptBase64(string SourceStr, string CryptoKey, string CryptoIv);
          
        /// <summary>
        /// The inverse of AesEncryptBase64. It takes that method's Base64 output and needs the same
        /// key and IV. Encrypt returns "" on any failure.
        /// </summary>
        string AesDecryptBase64(string SourceStr, string CryptoKey, string CryptoIv);

        #endregion
        #region 2参数加解密
        /// <summary>
        /// 获取加密字符串
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="CryptoKey"></param>
        /// <returns></returns>
        string GetEncodeString(string Source, string CryptoKey);

        /// <summary>
        /// 获取解密字符串
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="CryptoKey"></param>
        /// <returns></returns>
        string GetDecodeString(string Source, string CryptoKey);
        #endregion

        #region 文件加解密


        /// <summary>
        /// 加密文件
        /// </summary>
        /// <param name="sourceFile">源文件</param>
        /// <param name="encryptFile">加密后文件</param>
        /// <param name="CryptoKey">加密秘钥</param>
        void AesEncryptFile(string sourceFile, string encryptFile, string CryptoKey);

        /// <summary>
        ///解密文件
        /// </summary>
        /// <param name="encryptFile">加密文件</param>
        /// <param name="decryptFile">解密后文件</param>
        /// <param name="CryptoKey">加密秘钥</param>
        void AesDecryptFile(string encryptFile, string decryptFile, string CryptoKey);

        /// <summary>
        /// 获取文件解密字符串
        /// </summary>
        /// <param name="encryptFile">加密文件</param>
        /// <param name="CryptoKey">加密秘钥</param>
        /// <returns></returns>
        string GetAesDecryptFileData(string encryptFile, string CryptoKey);

        #endregion
        
    }
}
