namespace Welrotix.Foundation.Security.Owin.JwtAuthentication
{
    using Microsoft.Owin;
    using Microsoft.Owin.Security;
    using Microsoft.Owin.Security.Infrastructure;

    using global::Owin;

    /// <summary>
    /// Owin JWT Bearer token authentication middleware.
    /// </summary>
    public class JwtAuthenticationMiddleware : AuthenticationMiddleware<JwtAuthenticationOptions>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JwtAuthenticationMiddleware"/> class.
        /// </summary>
        /// <param name="next">The next.</param>
        /// <param name="app">The app.</param>
        /// <param name="options">The options.</param>
        public JwtAuthenticationMiddleware(OwinMiddleware next, IAppBuilder app, JwtAuthenticationOptions options)
            : base(next, options)
        {
        }

        /// <summary>
        /// Creates the authentication handler.
        /// </summary>
        /// <returns>The <see cref="AuthenticationHandler{TOptions}"/>.</returns>
        protected override AuthenticationHandler<JwtAuthenticationOptions> CreateHandler()
        {
            return new JwtAuthenticationHandler();
        }
    }
}
