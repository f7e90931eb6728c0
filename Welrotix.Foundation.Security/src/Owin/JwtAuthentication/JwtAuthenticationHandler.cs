/*
 * Turns an "Authorization: Bearer" header into an OWIN authentication ticket. The token is
 * decrypted and validated through JwtTokenService, then the optional OnIdentityValidated callback
 * may reject it. A ticket with a null identity leaves the request unauthenticated.
 */
namespace Welrotix.Foundation.Security.Owin.JwtAuthentication
{
    using System;
    using System.Security.Claims;
    using System.Threading.Tasks;

    using Welrotix.Foundation.Security.TokenHelper;

    using Microsoft.Owin;
    using Microsoft.Owin.Security;
    using Microsoft.Owin.Security.Infrastructure;

    /// <summary>
    /// JSON Web Token based bearer token authentication handler.
    /// </summary>
    public class JwtAuthenticationHandler : AuthenticationHandler<JwtAuthenticationOptions>
    {
        /// <summary>
        /// AuthenticateCoreAsync.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        protected override Task<AuthenticationTicket> AuthenticateCoreAsync()
        {
            string token = null;

            // get from header
            var authorization = this.Request.Headers.Get("Authorization");
            if (!string.IsNullOrEmpty(authorization))
            {
                // The scheme match ignores case, and any other scheme leaves token null.
                if (authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    token = authorization.Substring("Bearer ".Length).Trim();
                }
            }

            if (token == null)
            {
                return Task.FromResult(new AuthenticationTicket(null, new AuthenticationProperties()));
            }

            // The three-argument constructor is enough because only validation is needed here. An
            // invalid or expired token makes DeserializeToken throw, and the exception is not
            // caught in this method.
            var jwtService = new JwtTokenService(this.Options.IssuerName, this.Options.Audience, this.Options.SigningKey);
            var identity = jwtService.DeserializeToken(token);

            if (this.Options.OnIdentityValidated != null)
            {
                var context = new JwtAuthenticationContext(this.Context, this.Options, identity);
                this.Options.OnIdentityValidated(context);

                // IsValidated starts false, so a callback that never calls Validated on the
                // context rejects every token.
                if (!context.IsValidated)
                {
                    return Task.FromResult(new AuthenticationTicket(null, new AuthenticationProperties()));
                }
            }

            return Task.FromResult(new AuthenticationTicket(identity, new AuthenticationProperties()));
        }
    }
}
