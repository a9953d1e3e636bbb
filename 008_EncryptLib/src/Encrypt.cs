/*
 * Provides AES encryption of strings and files, and builds an RSA provider from PEM text to
 * encrypt strings with it. Every AES key is the UTF-8 bytes of a caller string. The IV is either
 * caller-supplied or the MD5 digest of one fixed string, which GetEncodeString, GetDecodeString
 * and the three file methods all share, so output from one of them decrypts only through its
 * partner. AesEncryptFile wraps the content in a 19-byte timestamp at each end before encrypting.
 * AesDecryptFile and GetAesDecryptFileData strip those 19 bytes from both ends after decrypting.
 * FromPEM walks the decoded key bytes with a single cursor that its helper lambdas share and
 * advance.
 */
using System.Security.Cryptography;
using System.IO;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace EncryptLib
{
    public class Encrypt : EncryptTool
    {
        #region 加密解密基础函数
        /// <summary>
        /// AES加密函数
        /// </summary>
        /// <param name="Source">待加密字符串</param>
        /// <param name="keyBytes">密钥数组（保证32位）</param>
        /// <param name="ivBtes">初始化向量（保证16位）</param>
        /// <returns>base64编码的加密字符串</returns>
        private string DoAesEncrypt(string Source, byte[] keyBytes, byte[] ivBtes)
        {
            string retval = "";
            try
            {
                AesCryptoServiceProvider ascsp = new AesCryptoServiceProvider();

                ascsp.Key = keyBytes;
                ascsp.IV = ivBtes;


                byte[] source = Encoding.UTF8.GetBytes(Source);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, ascsp.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(source, 0, source.Length);
                        // The padded final block is only written to ms on this call, so reading ms
                        // before it would lose the last block.
                        cs.FlushFinalBlock();
                        retval = Convert.ToBase64String(ms.ToArray());
                    }
                }

            }
            catch (Exception)
            {

            }
            return retval;
        }

        /// <summary>
        /// Reverses DoAesEncrypt: Base64-decodes, decrypts, then decodes as UTF-8. Bad Base64, a
        /// wrong key or bad padding all return the empty string, which callers see the same way as
        /// an empty plaintext.
        /// </summary>
        private string DoAesDecrypt(string Source, byte[] keyBytes, byte[] ivBtes)
        {
            string retval = "";
            try
            {
                AesCryptoServiceProvider ascsp = new AesCryptoServiceProvider();

                ascsp.Key = keyBytes;
                ascsp.IV = ivBtes;


                byte[] source = Convert.FromBase64String(Source);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, ascsp.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(source, 0, source.Length);
                        cs.FlushFinalBlock();
                        retval = Encoding.UTF8.GetString(ms.ToArray());
                    }
                }

            }
            catch (Exception)
            {

            }
            return retval;
        }
        #endregion


        #region 字符串加解密函数
        /// <summary>
        /// The strings are used as raw UTF-8 bytes, so the key must encode to 16, 24 or 32 bytes
        /// and the IV to 16. For example, a 32-character ASCII key and a 16-character ASCII IV
        /// work; any other length makes DoAesEncrypt return the empty string.
        /// </summary>
        public string AesEncryptBase64(string SourceStr, string CryptoKey, string CryptoIv)
        {
            
            byte[] keyBytes = Encoding.UTF8.GetBytes(CryptoKey);
            byte[] ivBytes = Encoding.UTF8.GetBytes(CryptoIv);

            return DoAesEncrypt(SourceStr, keyBytes, ivBytes);

        }

        /// <summary>
        /// Needs the same key and IV strings that produced the ciphertext in AesEncryptBase64.
        /// </summary>
        public string AesDecryptBase64(string SourceStr, string CryptoKey, string CryptoIv)
        {
            
            byte[] keyBytes = Encoding.UTF8.GetBytes(CryptoKey);
            byte[] ivBytes = Encoding.UTF8.GetBytes(CryptoIv);
            return DoAesDecrypt(SourceStr, keyBytes, ivBytes);
        }

        public string GetEncodeString(string Source, string CryptoKey) 
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] keyBytes = Encoding.UTF8.GetBytes(CryptoKey);
            // An MD5 digest is always 16 bytes, the AES block size, so this IV has a valid length
            // and is identical on every call; GetDecodeString computes the same value.
            byte[] ivBytes = md5.ComputeHash(Encoding.UTF8.GetBytes("28854491"));

            return DoAesEncrypt(Source, keyBytes, ivBytes);
        }

        public string GetDecodeString(string Source, string CryptoKey)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] keyBytes = Encoding.UTF8.GetBytes(CryptoKey);
            byte[] ivBytes = md5.ComputeHash(Encoding.UTF8.GetBytes("28854491"));

            return DoAesDecrypt(Source, keyBytes, ivBytes);
        }


        #endregion

        #region 文件加解密函数
        /// <summary>
        /// Returns silently on an empty path or key, or when the source file does not exist.
        /// Otherwise it overwrites encryptFile.
        /// </summary>
        public void AesEncryptFile(string sourceFile, string encryptFile, string CryptoKey)
        {
            if (string.IsNullOrEmpty(sourceFile) || string.IsNullOrEmpty(encryptFile))
                return;
            if (string.IsNullOrEmpty(CryptoKey))
                return;

            if (!File.Exists(sourceFile))
                return;

            AesCryptoServiceProvider ascsp = new AesCryptoServiceProvider();

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] keyBytes = Encoding.UTF8.GetBytes(CryptoKey);
            byte[] ivBytes = md5.ComputeHash(Encoding.UTF8.GetBytes("28854491"));
            // This assignment is outside any try, so a key whose UTF-8 length AES rejects throws
            // to the caller here.
            ascsp.Key = keyBytes;
            ascsp.IV = ivBytes;
           
            DateTime myDate = DateTime.Now;
            // With a one-character date separator this is 4 + 5×2 + 5 = 19 bytes, the count both
            // decrypt methods strip from each end.
            string sHead = myDate.ToString("yyyy/MM/dd/HH/mm/ss");

            byte[] byteHead = Encoding.UTF8.GetBytes(sHead);

           
            using (FileStream fsRead = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
            {
                using (FileStream fsWrite = new FileStream(encryptFile, FileMode.Create, FileAccess.Write))
                {
                    // The whole source file is held in memory before encryption.
                    byte[] buffer = new byte[fsRead.Length];
                    fsRead.Read(buffer, 0, buffer.Length);
                    using (CryptoStream cs = new CryptoStream(fsWrite, ascsp.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // The header is written both before and after the content, inside one
                        // encrypted stream, so the plaintext is header, content, header.
                        cs.Write(byteHead,0,byteHead.Length);
                        cs.Write(buffer, 0, buffer.Length);
                        cs.Write(byteHead, 0, byteHead.Length);
                        cs.FlushFinalBlock();
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same key and IV derivation as AesEncryptFile, decrypts the whole file in
        /// memory, and writes only the bytes between the two 19-byte timestamps. Bad key lengths
        /// and a wrong key or padding throw to the caller.
        /// </summary>
        public void AesDecryptFile(string encryptFile, string decryptFile, string CryptoKey)
        {
            if (string.IsNullOrEmpty(encryptFile) || string.IsNullOrEmpty(decryptFile))
                return;
            if (string.IsNullOrEmpty(CryptoKey))
                return;


            if (!File.Exists(encryptFile))
                return;
            AesCryptoServiceProvider ascsp = new AesCryptoServiceProvider();

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] keyBytes = Encoding.UTF8.GetBytes(CryptoKey);
            byte[] ivBytes = md5.ComputeHash(Encoding.UTF8.GetBytes("28854491"));
            ascsp.Key = keyBytes;
            ascsp.IV = ivBytes;

            using (FileStream fsRead = new FileStream(encryptFile, FileMode.Open, FileAccess.Read))
            {
                using (FileStream fsWrite = new FileStream(decryptFile, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[fsRead.Length];
                    fsRead.Read(buffer, 0, buffer.Length);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, ascsp.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(buffer, 0, buffer.Length);
                            cs.FlushFinalBlock();
                            byte[] decrypt = ms.ToArray();
                            // For a 100-byte original, decryption yields 19 + 100 + 19 = 138
                            // bytes, so writing starts at index 19 and writes 138 − 38 = 100
                            // bytes.
                            fsWrite.Write(decrypt, 19, decrypt.Length - 38);
                            fsWrite.Flush();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the decrypted content of a file from AesEncryptFile as a string. Decryption
        /// failures return the empty string, but the key is assigned before the try, so an invalid
        /// key length throws.
        /// </summary>
        public string GetAesDecryptFileData(string encryptFile, string CryptoKey)
        {
            string retval = "";
            if (string.IsNullOrEmpty(encryptFile) || string.IsNullOrEmpty(CryptoKey))
                return retval;


            if (!File.Exists(encryptFile))
                return retval;
            AesCryptoServiceProvider ascsp = new AesCryptoServiceProvider();

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] keyBytes = Encoding.UTF8.GetBytes(CryptoKey);
            byte[] ivBytes = md5.ComputeHash(Encoding.UTF8.GetBytes("28854491"));
            ascsp.Key = keyBytes;
            ascsp.IV = ivBytes;

            try
            {
                using (FileStream fsRead = new FileStream(encryptFile, FileMode.Open, FileAccess.Read))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        byte[] buffer = new byte[fsRead.Length];
                        fsRead.Read(buffer, 0, buffer.Length);
                        using (CryptoStream cs = new CryptoStream(ms, ascsp.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(buffer, 0, buffer.Length);
                            cs.FlushFinalBlock();
                            string decrypt = Encoding.UTF8.GetString(ms.ToArray());
                            // The timestamps are ASCII, so 19 characters equal 19 bytes at each
                            // end. For example, 45 decoded characters give the 7 in the middle.
                            // Text shorter than 38 characters makes Substring throw, and the catch
                            // then returns the empty string.
                            retval = decrypt.Substring(19, decrypt.Length - 38);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return retval;
        }
        #endregion


        //根据PEM字符串创建RSA
        private static Regex _PEMCode = new Regex(@"--+.+?--+|\s+");
        /// <summary>
        /// Matched byte for byte by seqOID right after the outer sequence header of public keys,
        /// and optionally inside private keys.
        /// </summary>
        private static byte[] _SeqOID = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
        /// <summary>
        /// Matched by seqOID as the leading field of a private key, and again inside its wrapped
        /// form.
        /// </summary>
        private static byte[] _Ver = { 0x02, 0x01, 0x00 };
        /// <summary>
        /// 将byte数组转为base64编码的字符串
        /// </summary>
        public static string Base64EncodeBytes(byte[] byts)
        {
            return Convert.ToBase64String(byts);
        }

        
        /// <summary>
        /// 将base64编码好的字符串转为byte数组
        /// </summary>
        public static byte[] Base64DecodeBytes(string str)
        {
            // Returns null instead of throwing on invalid Base64; FromPEM relies on that null
            // check.
            try
            {
                return Convert.FromBase64String(str);
            }
            catch
            {
                return null;
            }
        }

        //根据PEM获得RSA
        public static RSACryptoServiceProvider FromPEM(string pem)
        {
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(new CspParameters() { Flags = CspProviderFlags.UseMachineKeyStore });
            RSAParameters para = new RSAParameters();
            // The pattern removes dash-delimited marker lines and all whitespace, leaving only the
            // Base64 body to decode.
            string base64 = _PEMCode.Replace(pem, "");
            byte[] data = Base64DecodeBytes(base64);
            if (data == null)
                throw new Exception("PEM内容无效");
            // The shared cursor into data. Every lambda below advances it, so the calls must
            // follow the byte layout exactly.
            int idx = 0;
            //读长度
            Func<byte, int> readLen = first =>
            {
                // Checks the expected tag byte, then reads a length. Below 0x80 the byte is the
                // length; 0x81 means one following byte; 0x82 means two big-endian bytes, so 82 01
                // 0A gives 266. Any other form throws.
                if (data[idx++] != first)
                    throw new Exception("PEM未能提取到数据");
                if (data[idx] == 0x81)
                {
                    idx++;
                    return data[idx++];
                }
                else if (data[idx] == 0x82)
                {
                    idx++;
                    int high = ((int)data[idx++]) << 8;
                    return high + data[idx++];
                }
                else if (data[idx] < 0x80)
                {
                    return data[idx++];
                }
                else
                {
                    throw new Exception("PEM未能提取到数据");
                }
            };
            //读区块
            Func<byte[]> read = () =>
            {
                // Reads a field tagged 0x02. A leading 0x00 is skipped and the length is reduced
                // by one, so a 129-byte field starting with 0x00 yields 128 bytes.
                int len = readLen(0x02);
                if (data[idx] == 0x00)
                {
                    idx++;
                    len--;
                }

                byte[] r = new byte[len];
                for (int i = 0; i < len; i++)
                {
                    r[i] = data[idx + i];
                }
                idx += len;
                return r;
            };
            //读OID
            Func<byte[], bool> seqOID = byts =>
            {
                // Advances idx on each matching byte and stops at the first mismatch or at the end
                // of data, so after a false return the cursor may already have moved.
                for (int i = 0; i < byts.Length; i++)
                {
                    if (idx >= data.Length)
                    {
                        return false;
                    }
                    if (byts[i] != data[idx])
                    {
                        return false;
                    }
                    idx++;
                }
                return true;
            };

            // The branch is chosen by marker text in the original pem string. "PUBLIC KEY" is
            // tested first.
            if (pem.Contains("PUBLIC KEY"))
            {
                //读取公钥
                readLen(0x30);
                if (!seqOID(_SeqOID))
                {
                    throw new Exception("PEM未知格式");
                }
                readLen(0x03);
                // One byte between the 0x03 header and the inner 0x30 sequence is skipped without
                // being checked.
                idx++;                  //00
                readLen(0x30);
                para.Modulus = read();
                para.Exponent = read();
            }
            else if (pem.Contains("PRIVATE KEY"))
            {
                // After the outer sequence and version, the optional _SeqOID wrapper is followed
                // by 0x04, 0x30 and a second version. Without the wrapper, idx is rewound to
                // offsetOID because the failed seqOID may have advanced it partway.
                readLen(0x30);
                if (!seqOID(_Ver))
                {
                    throw new Exception("PEM未知版本");
                }
                int offsetOID = idx;
                if (seqOID(_SeqOID))
                {
                    readLen(0x04);
                    readLen(0x30);
                    if (!seqOID(_Ver))
                    {
                        throw new Exception("PEM版本无效");
                    }
                }
                else
                {
                    idx = offsetOID;
                }
                // The eight values are consumed in order, so this order must match their order in
                // the data.
                para.Modulus = read();
                para.Exponent = read();
                para.D = read();
                para.P = read();
                para.Q = read();
                para.DP = read();
                para.DQ = read();
                para.InverseQ = read();
            }
            else
            {
                throw new Exception("pem需要BEGIN END标头");
            }

            // A public key sets only Modulus and Exponent, so the returned provider can encrypt
            // but holds no private part.
            RSA.ImportParameters(para);
            return RSA;
        }

        /// <summary>
        /// Parses the PEM on every call, then encrypts the UTF-8 bytes of strData with OAEP padding
        /// (the true flag) and returns Base64. With a 2048-bit key and SHA-1 OAEP, at most 256 − 42
        /// = 214 bytes fit; longer input throws, as do PEM parse errors.
        /// </summary>
        public string GetAppVry(string strData, string pem)
        {
            RSACryptoServiceProvider rSA = FromPEM(pem);
            byte[] code = Encoding.UTF8.GetBytes(strData);
            return Convert.ToBase64String(rSA.Encrypt(code, true));
        }



    }
}
