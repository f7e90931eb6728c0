/*
 * Covers the security foundation: JwtTokenService issuing and reading encrypted tokens,
 * CipherUtility round-tripping text, and the OWIN JWT middleware turning a bearer header into the
 * request user. The middleware tests reuse the issuer, audience and key of JwtTokenServiceTests,
 * so tokens from CreateToken pass its validation. Each middleware test builds a pipeline holding
 * only that middleware and runs it on a bare OwinContext.
 */
using System;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin;
using Microsoft.Owin.Builder;
using Welrotix.Foundation.Security.CipherHelper;
using Welrotix.Foundation.Security.Models;
using Welrotix.Foundation.Security.Owin.JwtAuthentication;
using Welrotix.Foundation.Security.TokenHelper;
using Xunit;

namespace Welrotix.Tests
{
    public class JwtTokenServiceTests
    {
        internal const string Issuer = "test-issuer";
        internal const string Audience = "test-audience";
        /// <summary>
        /// Shared by the token tests and the middleware options, so tokens from CreateToken pass
        /// the middleware's validation.
        /// </summary>
        internal const string Key = "TestSigningKey-0123456789abcdefg";

        /// <summary>
        /// Gives the identity one custom claim, so a round trip can show that claims beyond the
        /// name survive. signingKey lets a test sign with a different key.
        /// </summary>
        internal static string CreateToken(string userName, string signingKey = Key)
        {
            var identity = new WelrotixClaimsIdentity(userName);
            identity.AddClaim(new Claim("urn:test:right", "Customers_View"));
            // This constructor takes a lifetime argument. The constructor without it cannot
            // serialize (see SerializeWithoutLifetimeThrows).
            return new JwtTokenService(Issuer, Audience, 60000, signingKey).SerializeToken(identity);
        }

        [Fact]
        public void SerializedTokenIsEncryptedAndDeserializesToNameAndClaims()
        {
            string token = CreateToken("max");

            // Serialized tokens carry the "za." prefix, which marks the encrypted form.
            Assert.StartsWith("za.", token);
            var identity = new JwtTokenService(Issuer, Audience, Key).DeserializeToken(token);
            Assert.Equal("max", identity.Name);
            Assert.True(identity.HasClaim("urn:test:right", "Customers_View"));
        }

        [Fact]
        public void TokenSignedWithAnotherKeyIsRefused()
        {
            // same first 8 characters, so the token decrypts and only the signature differs
            string token = CreateToken("max", Key.Substring(0, 8) + "-another-signing-key-000");

            // ThrowsAny accepts any subclass of SecurityTokenException, since the exact validation
            // exception is not pinned.
            Assert.ThrowsAny<SecurityTokenException>(() => new JwtTokenService(Issuer, Audience, Key).DeserializeToken(token));
        }

        [Fact]
        public void SerializeWithoutLifetimeThrows()
        {
            var service = new JwtTokenService(Issuer, Audience, Key);

            // Without a lifetime, SerializeToken throws ArgumentOutOfRangeException instead of
            // issuing a token.
            Assert.Throws<ArgumentOutOfRangeException>(() => service.SerializeToken(new WelrotixClaimsIdentity("max")));
        }
    }

    public class CipherUtilityTests
    {
        [Fact]
        public void EncryptedTextDecryptsToTheOriginal()
        {
            // Non-ASCII characters check that the UTF-8 encoding parameter round-trips them.
            string encrypted = CipherUtility.Encrypt<RijndaelManaged, UTF8Encoding>("Grüße an alle", "passwort");

            // A fragment of the plain text must not appear in the encrypted output.
            Assert.DoesNotContain("Gr", encrypted);
            Assert.Equal("Grüße an alle", CipherUtility.Decrypt<RijndaelManaged, UTF8Encoding>(encrypted, "passwort"));

            // Mixed CRLF and LF line breaks must come back unchanged.
            string lines = "Zeile 1\r\nZeile 2\nZeile 3";
            Assert.Equal(lines, CipherUtility.Decrypt<RijndaelManaged, UTF8Encoding>(CipherUtility.Encrypt<RijndaelManaged, UTF8Encoding>(lines, "passwort"), "passwort"));
        }
    }

    public class JwtAuthenticationTests
    {
        /// <summary>
        /// Complete options. onIdentityValidated decides per request whether the identity is
        /// accepted.
        /// </summary>
        private static JwtAuthenticationOptions options(OnIdentityValidatedDelegate onIdentityValidated) => new JwtAuthenticationOptions
        {
            IssuerName = JwtTokenServiceTests.Issuer,
            Audience = JwtTokenServiceTests.Audience,
            SigningKey = JwtTokenServiceTests.Key,
            OnIdentityValidated = onIdentityValidated
        };

        /// <summary>
        /// Runs one request through a pipeline holding only the JWT middleware and returns the
        /// context so the set user can be checked. A null authorization leaves the header out.
        /// </summary>
        private static async Task<IOwinContext> send(JwtAuthenticationOptions options, string authorization)
        {
            var app = new AppBuilder();
            app.UseJwtAuthentication(options);
            var context = new OwinContext();
            if (authorization != null)
                context.Request.Headers["Authorization"] = new[] { authorization };
            // The database id header is read into the context given to OnIdentityValidated as
            // RequestedDatabaseId.
            context.Request.Headers["x-databaseid"] = new[] { "2" };
            await app.Build().Invoke(context);
            return context;
        }

        [Fact]
        public async Task ValidatedBearerTokenBecomesTheRequestUser()
        {
            int? requestedDatabaseId = null;
            // The delegate both records the requested database and calls Validated, which is what
            // makes the identity become Request.User.
            var context = await send(options(c => { requestedDatabaseId = c.RequestedDatabaseId; c.Validated(); }),
                "Bearer " + JwtTokenServiceTests.CreateToken("max"));

            Assert.Equal(2, requestedDatabaseId);
            Assert.Equal("max", context.Request.User.Identity.Name);
        }

        [Fact]
        public async Task UnvalidatedUnreadableOrMissingBearerTokenLeavesTheUserUnset()
        {
            bool called = false;
            // A delegate that returns without calling Validated leaves the user unset even for a
            // valid token.
            var notValidated = await send(options(c => called = true), "Bearer " + JwtTokenServiceTests.CreateToken("max"));
            Assert.True(called);
            Assert.Null(notValidated.Request.User);

            var unreadable = await send(options(c => c.Validated()), "Bearer za.ungueltig");
            Assert.Null(unreadable.Request.User);

            called = false;
            // A non-bearer scheme is ignored before any validation: the delegate is never called.
            var noBearer = await send(options(c => { called = true; c.Validated(); }), "Basic bWF4OnB3");
            Assert.False(called);
            Assert.Null(noBearer.Request.User);
        }

        [Theory]
        [InlineData("Audience")]
        [InlineData("IssuerName")]
        [InlineData("SigningKey")]
        public void MissingSettingIsRefused(string missing)
        {
            var incomplete = options(null);
            // Reflection clears one required property, so each case leaves exactly one setting
            // null.
            typeof(JwtAuthenticationOptions).GetProperty(missing).SetValue(incomplete, null);

            var exception = Assert.Throws<ArgumentNullException>(() => new AppBuilder().UseJwtAuthentication(incomplete));
            // The exception's ParamName must name the missing option property.
            Assert.Equal(missing, exception.ParamName);
        }
    }
}
