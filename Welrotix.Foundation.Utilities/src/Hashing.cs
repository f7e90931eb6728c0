/*
 * Computes digests of strings and returns them as text. Md5Hash encodes its input as ASCII and
 * returns uppercase hex. Sha1, Sha256 and Sha512 each have a one-argument overload that forwards a
 * null secret to the two-argument form. That form appends a non-blank secret to the content,
 * encodes it as UTF-8, hashes it and returns the Base64 digest. Each call creates and disposes its
 * own algorithm instance, so calls share no state.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Welrotix.Foundation.Utilities
{
    public static class Hashing
    {
        public static string Md5Hash(string input)
        {
            using var md5 = MD5.Create();
            var data = Encoding.ASCII.GetBytes(input);
            var hash = md5.ComputeHash(data);
            var results = new StringBuilder();
            // Format "X2" gives two uppercase hex digits per byte and keeps leading zeros (0x0A
            // becomes "0A"), so the 16-byte digest yields 32 characters.
            foreach (var hashByte in hash)
                results.Append(hashByte.ToString("X2"));

            return results.ToString();
        }


        public static string Sha1(string content)
        {
            // With a null secret, the content is hashed alone.
            return Sha1(content, null);
        }

        public static string Sha1(string content, string secret)
        {
            string retVal;

            using (var sha1 = SHA1.Create())
            {
                // A blank or whitespace-only secret is skipped: content "abc" with secret "k"
                // hashes "abck", while secret " " hashes "abc".
                content = string.IsNullOrWhiteSpace(secret) ? content : content + secret;
                var contentByteArray = UTF8Encoding.UTF8.GetBytes(content);

                sha1.ComputeHash(contentByteArray);

                // Hash holds the digest from the ComputeHash call above; the 20-byte SHA-1 digest
                // becomes 28 Base64 characters.
                retVal = Convert.ToBase64String(sha1.Hash);
            }

            return retVal;
        }


        public static string Sha256(string content)
        {
            return Sha256(content, null);
        }

        public static string Sha256(string content, string secret)
        {
            string retVal;

            using (var sha256 = SHA256.Create())
            {
                content = string.IsNullOrWhiteSpace(secret) ? content : content + secret;
                var contentByteArray = UTF8Encoding.UTF8.GetBytes(content);

                sha256.ComputeHash(contentByteArray);

                // The 32-byte digest becomes 44 Base64 characters.
                retVal = Convert.ToBase64String(sha256.Hash);
            }

            return retVal;
        }


        public static string Sha512(string content)
        {
            return Sha512(content, null);
        }

        public static string Sha512(string content, string secret)
        {
            string retVal;

            using (var sha512 = SHA512.Create())
            {
                content = string.IsNullOrWhiteSpace(secret) ? content : content + secret;
                var contentByteArray = UTF8Encoding.UTF8.GetBytes(content);

                sha512.ComputeHash(contentByteArray);

                // The 64-byte digest becomes 88 Base64 characters.
                retVal = Convert.ToBase64String(sha512.Hash);
            }

            return retVal;
        }
    }

}
