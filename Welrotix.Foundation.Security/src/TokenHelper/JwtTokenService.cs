/*
 * Creates and reads signed JWTs wrapped in a second layer of symmetric encryption. SerializeToken
 * signs the identity's claims with HMAC-SHA256 using the signing key's raw UTF-16 bytes. It then
 * encrypts the compact JWT with CipherUtility, keyed by the signing key's first 8 characters, and
 * prefixes "za.". DeserializeToken reverses both steps and validates issuer, audience and
 * signature.
 */
namespace Welrotix.Foundation.Security.TokenHelper
{
    using System;
    using System.Text;
    using System.IdentityModel.Tokens.Jwt;
    using System.Security.Claims;
    using Microsoft.IdentityModel.Tokens;
    using System.Security.Cryptography;
    using Welrotix.Foundation.Security.CipherHelper;

    public class JwtTokenService
    {
        /// <summary>
        /// Marks encrypted tokens. decryptString passes input without this prefix straight to
        /// validation as a plain JWT.
        /// </summary>
        private const string ENCRYPT_IDENTIFIER = "za.";

        private readonly string tokenIssuerName;

        private readonly string appliesToAddress;

        private readonly double lifetimeInMiliseconds;

        private readonly JwtSecurityTokenHandler tokenHandler;

        private readonly byte[] securityKey;
        private readonly string encryptKey;

        public JwtTokenService(string tokenIssuerName, string appliesToAddress, double lifetimeInMiliseconds, string signingKey)
        {
            this.tokenIssuerName = tokenIssuerName;
            this.appliesToAddress = appliesToAddress;
            this.lifetimeInMiliseconds = lifetimeInMiliseconds;

            this.tokenHandler = new JwtSecurityTokenHandler();

            this.securityKey = getBytes(signingKey);

            // signingKey needs at least 8 characters, or Substring throws. fillWithZeros pads
            // these 8 characters to 16, which makes a 16-byte key under UTF-8 when they are ASCII.
            this.encryptKey = signingKey.Substring(0, 8);
        }

        public JwtTokenService(string tokenIssuerName, string appliesToAddress, string signingKey)
        {
            this.tokenIssuerName = tokenIssuerName;
            this.appliesToAddress = appliesToAddress;
            // A lifetime of -1 makes SerializeToken throw, so instances from this constructor can
            // only deserialize.
            this.lifetimeInMiliseconds = -1.0;

            this.tokenHandler = new JwtSecurityTokenHandler();

            this.securityKey = getBytes(signingKey);

            this.encryptKey = signingKey.Substring(0, 8);
        }

        /// <summary>
        /// Copies the UTF-16 code units as they lie in memory, two bytes per character, without
        /// applying a text encoding. A 32-character key yields 64 key bytes.
        /// </summary>
        private byte[] getBytes(string str)
        {
            byte[] bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public string SerializeToken(ClaimsIdentity identity)
        {
            if (this.lifetimeInMiliseconds <= 0.0)
            {
                throw new ArgumentOutOfRangeException("lifetimeInMiliseconds", "Token lifetime has to be greater than 0");
            }

            // Expires is the lifetime in milliseconds added to the current UTC time, so 3600000
            // gives a token valid for one hour.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = identity,
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(this.securityKey), "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256"),
                Issuer = this.tokenIssuerName,
                Audience = this.appliesToAddress,
                Expires = DateTime.UtcNow.AddMilliseconds(this.lifetimeInMiliseconds)
            };

            var tokenInfo = this.tokenHandler.CreateToken(tokenDescriptor);
            var result = this.tokenHandler.WriteToken(tokenInfo);

            return encryptString(result);
        }

        public ClaimsIdentity DeserializeToken(string token)
        {
            var tokenValidationParameters = new TokenValidationParameters
            {
                ValidAudience = this.appliesToAddress,
                IssuerSigningKey = new SymmetricSecurityKey(this.securityKey),
                ValidIssuer = this.tokenIssuerName
            };

            SecurityToken validatedToken;

            string decryptedToken = decryptString(token);
            // ValidateToken throws when the signature, issuer or audience fails to validate, and,
            // under the library's default settings, when the token has expired.
            var principal = this.tokenHandler.ValidateToken(decryptedToken, tokenValidationParameters, out validatedToken);

            return (ClaimsIdentity)principal.Identity;
        }


        private string encryptString(string input)
        {
            return ENCRYPT_IDENTIFIER + CipherUtility.Encrypt<RijndaelManaged, UTF8Encoding>(input, this.encryptKey);
        }

        private string decryptString(string input)
        {
            if (!input.StartsWith(ENCRYPT_IDENTIFIER))
                return input;

            string encryptedToken = input.Substring(ENCRYPT_IDENTIFIER.Length);
            return CipherUtility.Decrypt<RijndaelManaged, UTF8Encoding>(encryptedToken, this.encryptKey);
        }
    }
}
