/*
 * Checks the Encrypt class by round trips: text encrypted with a key decrypts back with the same
 * key, while a wrong key, a key of the wrong length or a missing file gives an empty string and no
 * exception. The file test also decrypts the output itself with AES-CBC, using the key's UTF-8
 * bytes and an MD5-derived IV, to show the file body is framed by a date head. Each file test
 * works in its own temporary directory and deletes it at the end.
 */
using System;
using System.IO;
using System.Text;
using EncryptLib;
using Xunit;

namespace Tests
{
    public class EncryptLibTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every fact, so each test gets its own Encrypt.
        /// </summary>
        private readonly Encrypt encrypt = new Encrypt();

        [Fact]
        public void StringRoundTripsWithItsKey()
        {
            // Sixteen ASCII characters give sixteen UTF-8 bytes, which is an AES-128 key length.
            string key = "0123456789abcdef";
            // The text mixes ASCII and CJK characters, so the round trip also covers multi-byte
            // UTF-8.
            string encoded = encrypt.GetEncodeString("price=101.5 中文", key);

            Assert.NotEqual("", encoded);
            Assert.Equal("price=101.5 中文", encrypt.GetDecodeString(encoded, key));
        }

        [Fact]
        public void WrongKeyOrBadKeyLengthGivesEmpty()
        {
            string encoded = encrypt.GetEncodeString("secret", "0123456789abcdef");

            // A different key of valid length cannot decrypt the text and yields "", and so does a
            // five-character key, which is no AES key size.
            Assert.Equal("", encrypt.GetDecodeString(encoded, "fedcba9876543210"));
            Assert.Equal("", encrypt.GetEncodeString("secret", "short"));
        }

        [Fact]
        public void ExplicitIvRoundTrips()
        {
            // The same text under a second IV must encrypt differently, which shows the IV given
            // really enters the cipher.
            string encoded = encrypt.AesEncryptBase64("abc", "0123456789abcdef", "fedcba9876543210");

            Assert.Equal("abc", encrypt.AesDecryptBase64(encoded, "0123456789abcdef", "fedcba9876543210"));
            Assert.NotEqual(encoded, encrypt.AesEncryptBase64("abc", "0123456789abcdef", "0000000000000000"));
        }

        [Fact]
        public void FileRoundTripsAndCarriesDateHeads()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string plain = Path.Combine(dir, "update.xml"), enc = Path.Combine(dir, "update.enc"), dec = Path.Combine(dir, "update.dec");
            File.WriteAllText(plain, "<root><property key=\"NeedUpdate\" value=\"1\" /></root>");
            // Thirty-two characters make an AES-256 key, while the string tests use 16, so both
            // key sizes are covered.
            const string key = "0123456789abcdef0123456789abcdef";

            encrypt.AesEncryptFile(plain, enc, key);
            encrypt.AesDecryptFile(enc, dec, key);

            // Equal bytes show the decrypted file keeps neither the date heads nor any padding.
            Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(dec));
            Assert.Equal(File.ReadAllText(plain), encrypt.GetAesDecryptFileData(enc, key));
            // The encrypted body holds a 19-character date head before and after the content.
            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(key);
            // The IV is rebuilt here apart from Encrypt, so a change to the file format or to the
            // IV derivation breaks this test.
            aes.IV = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes("28854491"));
            string body = Encoding.UTF8.GetString(aes.DecryptCbc(File.ReadAllBytes(enc), aes.IV));
            // The format yyyy/MM/dd/HH/mm/ss is 4 digits plus five 2-digit fields plus five
            // slashes: 4 + 10 + 5 = 19 characters.
            string head = body.Substring(0, 19);
            Assert.True(DateTime.TryParseExact(head, "yyyy/MM/dd/HH/mm/ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _));
            Assert.Equal(head, body.Substring(body.Length - 19));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DecryptFileDataWithWrongKeyOrMissingFileGivesEmpty()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string plain = Path.Combine(dir, "a.txt"), enc = Path.Combine(dir, "a.enc");
            File.WriteAllText(plain, "content");
            encrypt.AesEncryptFile(plain, enc, "0123456789abcdef");

            // With a wrong key the file body fails to decrypt, and with a missing file there is
            // nothing to read; both yield "".
            Assert.Equal("", encrypt.GetAesDecryptFileData(enc, "fedcba9876543210"));
            Assert.Equal("", encrypt.GetAesDecryptFileData(Path.Combine(dir, "missing"), "0123456789abcdef"));
            Directory.Delete(dir, true);
        }
    }
}
