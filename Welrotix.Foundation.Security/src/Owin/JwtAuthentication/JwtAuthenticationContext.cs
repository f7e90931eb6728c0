/*
 * Context handed to the OnIdentityValidated callback. It carries the identity read from the bearer
 * token and an optional database id taken from the request's x-databaseid header.
 */
namespace Welrotix.Foundation.Security.Owin.JwtAuthentication
{
    using System;
    using System.Linq;
    using System.Security.Claims;
    using Microsoft.Owin;
    using Microsoft.Owin.Security.OAuth;

    public class JwtAuthenticationContext : BaseValidatingContext<JwtAuthenticationOptions>
    {
        public JwtAuthenticationContext(IOwinContext context, JwtAuthenticationOptions options, ClaimsIdentity identity)
            : base(context, options)
        {
            if (context.Request.Headers.ContainsKey("x-databaseid"))
            {
                // Only the first header value is used. A null value converts to 0, and non-numeric
                // text makes Convert.ToInt32 throw FormatException.
                RequestedDatabaseId = Convert.ToInt32(context.Request.Headers.GetValues("x-databaseid").FirstOrDefault());
            }
            else
            {
                RequestedDatabaseId = null;
            }

            Identity = identity;
        }

        public int? RequestedDatabaseId { get; private set; }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        public ClaimsIdentity Identity { get; private set; }
    }
}
