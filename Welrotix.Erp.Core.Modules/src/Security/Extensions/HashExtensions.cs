/*
 * String extension that returns Hashing.Md5Hash of the input; WelrotixCryptoService derives its
 * AES key through it.
 */
using System;
using Welrotix.Erp.Foundation.Utilities;

namespace Welrotix.Erp.Core.Modules.Security.Extensions {
    public static class HashExtensions {

        public static String ToMd5(this String input) {
            return Hashing.Md5Hash(input);
        }
    }
}
