/*
 * Builds the OWIN pipeline that OwinServiceLoader hands to WebApp.Start. An OAuth server answers
 * password grants at /token with signed JWTs, JWT authentication handles later requests, and Web
 * API runs last. IdentityService.GetIdentity checks a password grant. A request bearing a token
 * has its identity refreshed for the requested database and gets claims from ClaimsManager. Both
 * paths read x-toolCloudAccess through isToolCloudAccess. OWIN runs middleware in the order added,
 * so the controllers see only the identity that the two earlier stages set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using System.Web.Http.Filters;
using System.Net;
using System.Net.Http;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Security.OAuth;
using Owin;
using Welrotix.Erp.Core.Modules.Security.Claims;
using Welrotix.Erp.Core.Modules.Security.Services;
using Welrotix.Erp.Foundation.Constants;
using Welrotix.Erp.ToolCloudServices.ApiControllers;
using Welrotix.Foundation.Security.Owin.JwtAuthentication;
using Welrotix.Foundation.Security.TokenHelper;

namespace Welrotix.Erp.Hosts.Owin
{
    /// <summary>
    /// The OWIN pipeline: token endpoint, JWT authentication for the database of x-databaseid, Web API.
    /// </summary>
    internal static class Startup
    {
        public static void Configuration(IAppBuilder app)
        {
            app.UseOAuthAuthorizationServer(new OAuthAuthorizationServerOptions
            {
                TokenEndpointPath = new PathString("/token"),
                AllowInsecureHttp = true,
                AccessTokenExpireTimeSpan = TimeSpan.FromMilliseconds(SecurityConstants.TokenLifetimeInMilliseconds),
                AccessTokenProvider = new JwtAccessTokenProvider(SecurityConstants.TokenIssuer, SecurityConstants.TokenAudience,
                    SecurityConstants.TokenLifetimeInMilliseconds, SecurityConstants.TokenSigningKey),
                Provider = new OAuthAuthorizationServerProvider
                {
                    OnValidateClientAuthentication = context => Task.FromResult(context.Validated()),
                    OnGrantResourceOwnerCredentials = grantResourceOwnerCredentials
                }
            });

            // The issuer, audience and signing key are the same constants the token provider above
            // signs with, so every token from /token passes here, and changing one constant
            // changes both sides.
            app.UseJwtAuthentication(new JwtAuthenticationOptions
            {
                IssuerName = SecurityConstants.TokenIssuer,
                Audience = SecurityConstants.TokenAudience,
                SigningKey = SecurityConstants.TokenSigningKey,
                OnIdentityValidated = identityValidated
            });

            var configuration = new HttpConfiguration();
            // Requests must name an action: api/Orders/List maps to controller Orders, action
            // List, with no id.
            configuration.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}/{id}", new { id = RouteParameter.Optional });
            configuration.Services.Replace(typeof(IAssembliesResolver), new ControllerAssembliesResolver());
            configuration.Filters.Add(new HttpExceptionFilter());
            app.UseWebApi(configuration);
        }

        /// <summary>
        /// The password field carries the password's MD5 hash (see IdentityService).
        /// </summary>
        private static Task grantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            // A null identity means the name or password did not match, and no token is issued.
            var identity = new IdentityService().GetIdentity(context.UserName, context.Password, isToolCloudAccess(context.Request));
            if (identity == null)
                context.SetError("invalid_grant", "Benutzername oder Passwort ist falsch.");
            else
                context.Validated(identity);

            return Task.FromResult(0);
        }

        /// <summary>
        /// Refreshes the identity for the requested database and adds its user group's rights.
        /// </summary>
        private static void identityValidated(JwtAuthenticationContext context)
        {
            // Without a database id, or when UpdateIdentity fails, the method returns without
            // calling Validated and leaves the context unvalidated.
            if (context.RequestedDatabaseId == null)
                return;

            int databaseId = context.RequestedDatabaseId.Value;
            if (!new IdentityService().UpdateIdentity(context.Identity, databaseId))
                return;

            // Claims are added only after the identity is updated for this database, since they
            // belong to that database.
            new ClaimsManager().AddUserClaims(context.Identity, databaseId, isToolCloudAccess(context.Request));
            context.Validated();
        }

        private static bool isToolCloudAccess(IOwinRequest request)
        {
            // Only the exact value "1" counts; a missing header or "true" gives false.
            return request.Headers.Get("x-toolCloudAccess") == "1";
        }

        /// <summary>
        /// MultiTypeCrudService refuses a missing right with System.Web's HttpException(403); Web API
        /// answers with its status code.
        /// </summary>
        private class HttpExceptionFilter : ExceptionFilterAttribute
        {
            public override void OnException(HttpActionExecutedContext context)
            {
                var httpException = context.Exception as HttpException;
                // Any other exception is left to Web API's default handling, while an
                // HttpException(403) becomes an empty 403 response.
                if (httpException != null)
                    context.Response = context.Request.CreateResponse((HttpStatusCode)httpException.GetHttpCode());
            }
        }

        /// <summary>
        /// Web API looks for controllers only in assemblies already loaded; these hold them.
        /// </summary>
        private class ControllerAssembliesResolver : DefaultAssembliesResolver
        {
            public override ICollection<Assembly> GetAssemblies()
            {
                // A controller in any other assembly is not found, so a new controller assembly
                // must be listed here.
                return new[] { typeof(IdentityService).Assembly, typeof(RelayConfigurationController).Assembly };
            }
        }
    }
}
