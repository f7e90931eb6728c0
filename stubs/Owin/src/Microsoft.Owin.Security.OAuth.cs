// Stand-in for Microsoft.Owin.Security.OAuth's authorization server (Katana): the token endpoint
// for the resource owner password grant, answering with the access token as JSON or an OAuth
// error with 400. Written from the callers, not from the package.
using Owin;

namespace Microsoft.Owin.Security.OAuth
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Claims;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;
    using Microsoft.Owin.Security.Infrastructure;
    using Newtonsoft.Json;

    public class OAuthAuthorizationServerOptions : AuthenticationOptions
    {
        /// <summary>
        /// AccessTokenExpireTimeSpan is left at zero here, so expires_in is 0 unless the caller
        /// sets it; Katana's constructor sets it to 20 minutes.
        /// </summary>
        public OAuthAuthorizationServerOptions()
            : base("Bearer")
        {
        }

        public PathString TokenEndpointPath { get; set; }

        public bool AllowInsecureHttp { get; set; }

        public TimeSpan AccessTokenExpireTimeSpan { get; set; }

        public IAuthenticationTokenProvider AccessTokenProvider { get; set; }

        public OAuthAuthorizationServerProvider Provider { get; set; }
    }

    public class OAuthAuthorizationServerProvider
    {
        public Func<OAuthValidateClientAuthenticationContext, Task> OnValidateClientAuthentication { get; set; }

        public Func<OAuthGrantResourceOwnerCredentialsContext, Task> OnGrantResourceOwnerCredentials { get; set; }
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext<OAuthAuthorizationServerOptions>
    {
        public OAuthValidateClientAuthenticationContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId)
            : base(context, options)
        {
            ClientId = clientId;
        }

        public string ClientId { get; private set; }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseValidatingContext<OAuthAuthorizationServerOptions>
    {
        public OAuthGrantResourceOwnerCredentialsContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId, string userName, string password)
            : base(context, options)
        {
            ClientId = clientId;
            UserName = userName;
            Password = password;
        }

        public string ClientId { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        public AuthenticationTicket Ticket { get; private set; }

        public bool Validated(ClaimsIdentity identity)
        {
            Ticket = new AuthenticationTicket(identity, new AuthenticationProperties());
            return Validated();
        }
    }

    /// <summary>
    /// Answers POSTs to the token endpoint; every other request goes on to the next middleware.
    /// </summary>
    public class OAuthAuthorizationServerMiddleware : OwinMiddleware
    {
        private readonly OAuthAuthorizationServerOptions options;

        public OAuthAuthorizationServerMiddleware(OwinMiddleware next, OAuthAuthorizationServerOptions options)
            : base(next)
        {
            this.options = options;
        }

        public override async Task Invoke(IOwinContext context)
        {
            var request = context.Request;
            if (!string.Equals(request.Path.Value, options.TokenEndpointPath.Value, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(request.Method, "POST", StringComparison.OrdinalIgnoreCase)
                || (!options.AllowInsecureHttp && request.Scheme != "https"))
            {
                await Next.Invoke(context);
                return;
            }

            string body;
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
                body = await reader.ReadToEndAsync();
            var form = HttpUtility.ParseQueryString(body);

            var clientContext = new OAuthValidateClientAuthenticationContext(context, options, form["client_id"]);
            if (options.Provider.OnValidateClientAuthentication != null)
                await options.Provider.OnValidateClientAuthentication(clientContext);
            if (!clientContext.IsValidated)
            {
                await writeJson(context, 400, error(clientContext.Error ?? "invalid_client", clientContext.ErrorDescription));
                return;
            }

            // Only the password grant is served here; Katana also serves the authorization_code,
            // refresh_token and client_credentials grants.
            if (form["grant_type"] != "password")
            {
                await writeJson(context, 400, error("unsupported_grant_type", null));
                return;
            }

            var grantContext = new OAuthGrantResourceOwnerCredentialsContext(context, options, clientContext.ClientId, form["username"], form["password"]);
            if (options.Provider.OnGrantResourceOwnerCredentials != null)
                await options.Provider.OnGrantResourceOwnerCredentials(grantContext);
            if (!grantContext.IsValidated || grantContext.Ticket == null)
            {
                await writeJson(context, 400, error(grantContext.Error ?? "invalid_grant", grantContext.ErrorDescription));
                return;
            }

            // The ticket reaches the token provider with empty properties; Katana first sets its
            // issued and expiry times there.
            var tokenContext = new AuthenticationTokenCreateContext(context, grantContext.Ticket);
            await options.AccessTokenProvider.CreateAsync(tokenContext);

            context.Response.Headers["Cache-Control"] = new[] { "no-cache" };
            await writeJson(context, 200, new Dictionary<string, object>
            {
                { "access_token", tokenContext.Token },
                { "token_type", "bearer" },
                { "expires_in", (long)options.AccessTokenExpireTimeSpan.TotalSeconds }
            });
        }

        private static Dictionary<string, object> error(string error, string description)
        {
            var answer = new Dictionary<string, object> { { "error", error } };
            if (description != null)
                answer.Add("error_description", description);
            return answer;
        }

        private static Task writeJson(IOwinContext context, int statusCode, Dictionary<string, object> answer)
        {
            context.Response.StatusCode = statusCode;
            context.Response.Headers["Content-Type"] = new[] { "application/json;charset=UTF-8" };
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            return context.Response.Body.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}

namespace Owin
{
    using Microsoft.Owin.Security.OAuth;

    public static class OAuthAuthorizationServerExtensions
    {
        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options)
        {
            return app.Use(typeof(OAuthAuthorizationServerMiddleware), options);
        }
    }
}
