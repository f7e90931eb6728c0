/*
 * Registers JwtAuthenticationMiddleware in an OWIN pipeline after checking that the app and the
 * issuer, audience and signing key on the options are set.
 */
namespace Welrotix.Foundation.Security.Owin.JwtAuthentication
{
    using System;

    using Microsoft.Owin.Extensions;

    using global::Owin;

    /// <summary>
    /// Owin integration extension methods.
    /// </summary>
    public static class JwtAuthenticationExtensions
    {
        /// <summary>
        /// Uses JWT token based authentication for Owin.
        /// </summary>
        /// <param name="app">The app.</param>
        /// <param name="options">The options.</param>
        /// <returns>The <see cref="IAppBuilder"/>.</returns>
        public static IAppBuilder UseJwtAuthentication(this IAppBuilder app, JwtAuthenticationOptions options)
        {
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }

            // options itself must not be null, because only its three token settings are checked
            // here.
            if (options.Audience == null)
            {
                throw new ArgumentNullException("Audience");
            }

            if (options.IssuerName == null)
            {
                throw new ArgumentNullException("IssuerName");
            }

            if (options.SigningKey == null)
            {
                throw new ArgumentNullException("SigningKey");
            }

            // app and options are passed as constructor arguments after the next middleware. The
            // stage marker makes the middleware run at the Authenticate stage of the integrated
            // pipeline.
            app.Use(typeof(JwtAuthenticationMiddleware), app, options);
            app.UseStageMarker(PipelineStage.Authenticate);

            return app;
        }
    }
}
