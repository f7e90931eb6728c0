/*
 * Encrypts and decrypts strings with any parameterless SymmetricAlgorithm, producing and reading
 * Base64Url text. Both methods turn the password into a key by padding it with NUL characters
 * through fillWithZeros. They encode the key and the SALT constant with the caller's chosen
 * Encoding, and SALT's bytes serve as the IV. Decrypt therefore reverses Encrypt only with the
 * same algorithm, encoding and password. Zero padding replaces PKCS7, which is why Decrypt strips
 * trailing NULs.
 */
namespace Welrotix.Foundation.Security.CipherHelper
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using Microsoft.IdentityModel.Tokens;

    public static class CipherUtility
    {
        /// <summary>
        /// Its encoded bytes are passed as the IV, so their length must equal the algorithm's block
        /// size in bytes.
        /// </summary>
        private const String SALT = "SALT_PLACEHOLDER";

        public static string Encrypt<T, TK>(string text, string password)
            where T : SymmetricAlgorithm, new()
            where TK : Encoding, new()
        {
            password = fillWithZeros(password);

            T symmetricAlgorithm = new T { Padding = PaddingMode.Zeros };

            try
            {
                TK fromEncoding = new TK();

                var encryptor = symmetricAlgorithm
                    .CreateEncryptor(fromEncoding.GetBytes(password),
                    fromEncoding.GetBytes(SALT));

                string result;

                using (MemoryStream ms = new MemoryStream())
                {

                    using (CryptoStream cs = new CryptoStream(ms, encryptor,
                        CryptoStreamMode.Write))
                    {
                        // The text is written as UTF-16 with a byte-order mark whatever TK is,
                        // since TK only governs the key and IV bytes. Disposing the writer and
                        // then the CryptoStream flushes the final zero-padded block into ms, which
                        // is why ToArray is read only after both using blocks close.
                        using (StreamWriter sw = new StreamWriter(cs, Encoding.Unicode))
                        {
                            sw.Write(text);
                        }
                    }

                    result = Base64UrlEncoder.Encode(ms.ToArray());
                }

                return result;
            }
            finally
            {
                symmetricAlgorithm.Dispose();
            }
        }

        public static string Decrypt<T, TK>(string text, string password)
            where T : SymmetricAlgorithm, new()
            where TK : Encoding, new()
        {
            var result = new List<string>();
            password = fillWithZeros(password);

            T cryptoProvider = new T() { Padding = PaddingMode.Zeros };

            try
            {
                TK fromEncoding = new TK();

                var decryptor = cryptoProvider
                    .CreateDecryptor(fromEncoding.GetBytes(password),
                    fromEncoding.GetBytes(SALT));

                using (MemoryStream ms = new MemoryStream(Base64UrlEncoder.DecodeBytes(text)))
                {

                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        // No encoding is given, so the reader relies on detecting the UTF-16
                        // byte-order mark that Encrypt's writer emits.
                        using (StreamReader sr = new StreamReader(cs))
                        {
                            string plainText;
                            // ReadToEnd consumes the whole stream, so the body runs at most once.
                            // An empty ciphertext leaves result empty and the method returns an
                            // empty string.
                            while ((plainText = sr.ReadToEnd()).Length > 0)
                            {
                                // Removes the NUL characters left by zero padding. Any NULs that
                                // ended the original text are removed as well.
                                while (plainText.EndsWith("\0"))
                                    plainText = plainText.Remove(plainText.Length - 1);
                                result.Add(plainText);
                            }
                        }

                    }
                }
            }
            finally
            {
                cryptoProvider.Dispose();
            }


            return string.Join("", result);
        }

        /// <summary>
        /// Pads to the next of 16, 24 or 32 characters, so an 8-character password gains 8 NULs to
        /// reach 16. Passwords longer than 32 characters come back unchanged.
        /// </summary>
        private static string fillWithZeros(string password)
        {
            var fillWith = 0;

            if (password.Length <= 16)
                fillWith = 16;
            else if (password.Length <= 24)
                fillWith = 24;
            else if (password.Length <= 32)
                fillWith = 32;

            while (password.Length < fillWith)
                password += "\0";

            return password;
        }
    }
}
