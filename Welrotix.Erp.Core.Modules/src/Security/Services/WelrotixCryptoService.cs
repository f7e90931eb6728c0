/*
 * AES-CBC encryption of strings with a key derived from a caller-supplied key string. Encryption
 * uses a fresh random IV and returns Base64 of the IV followed by the ciphertext. Decryption
 * splits the first 16 bytes back off as the IV. Both methods set the key, and the IV, on the
 * single provider held by the instance before they create the transform.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;
using Welrotix.Erp.Core.Modules.Security.Extensions;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Tools.Logger;

namespace Welrotix.Erp.Core.Modules.Security.Services {
    public class WelrotixCryptoService {

        private readonly AesCryptoServiceProvider aesCryptoService;

        public WelrotixCryptoService() {
            this.aesCryptoService = new AesCryptoServiceProvider() {
                BlockSize = 128,
                KeySize = 256,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };
        }

        public string EncryptData(string key, string content) {
            this.aesCryptoService.Key = this.getMd5Key(key);
            this.aesCryptoService.GenerateIV();

            using (var memoryStream = new MemoryStream()) {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, this.aesCryptoService.CreateEncryptor(), CryptoStreamMode.Write)) {
                    using (StreamWriter streamWriter = new StreamWriter(cryptoStream, Encoding.UTF8)) {
                        streamWriter.Write(content);
                    }
                }
                // ToArray runs after the writer and the CryptoStream are disposed, so the final
                // PKCS7-padded block is included. The ciphertext length is always a multiple of
                // 16; for example, 16 bytes of IV plus 32 bytes of data give 48 bytes before
                // Base64.
                return Convert.ToBase64String(this.aesCryptoService.IV.Concat(memoryStream.ToArray()).ToArray());
            }
        }

        public string DecryptData(string key, string content) {
            this.aesCryptoService.Key = this.getMd5Key(key);
            byte[] base64content = Convert.FromBase64String(content);
            this.aesCryptoService.IV = base64content.Take(16).ToArray();

            using (CryptoStream cryptoStream = new CryptoStream(new MemoryStream(base64content.Skip(16).ToArray()), this.aesCryptoService.CreateDecryptor(), CryptoStreamMode.Read)) {
                using (var streamReader = new StreamReader(cryptoStream, Encoding.UTF8)) {
                    return streamReader.ReadToEnd().TrimEnd('\0');
                }
            }
        }

        private byte[] getMd5Key(string key) {
            byte[] chunk1 = Encoding.UTF8.GetBytes("KEY_PREFIX_PLACEHOLDER");
            byte[] chunk2 = Encoding.UTF8.GetBytes("KEY_SUFFIX_PLACEHOLDER");

            string keyString = Encoding.UTF8.GetString(chunk1.Reverse().ToArray()) + key.ToLower() + Encoding.UTF8.GetString(chunk2);
            // The UTF-8 bytes of the hash string become the key, so their length must be 16, 24 or
            // 32 for AES to accept it; a 32-character hex digest gives 32 bytes. The key is
            // lower-cased first, so keys that differ only in case produce the same AES key.
            return Encoding.UTF8.GetBytes(keyString.ToMd5().ToUpper());
        }

    }
}
