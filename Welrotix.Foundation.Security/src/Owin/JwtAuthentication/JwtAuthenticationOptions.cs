namespace Welrotix.Foundation.Security.Owin.JwtAuthentication
{
    using Microsoft.Owin.Security;

    /// <summary>
    /// Defines the OnIdentityValidatedDelegate.
    /// </summary>
    /// <param name="context">
    /// The context.
    /// </param>
    public delegate void OnIdentityValidatedDelegate(JwtAuthenticationContext context);

    /// <summary>
    /// Registers under the same "Bearer" authentication type that WelrotixClaimsIdentity uses.
    /// </summary>
    public class JwtAuthenticationOptions : AuthenticationOptions
    {
        public JwtAuthenticationOptions() : base("Bearer")
        {
        }

        /// <summary>
        /// Gets or sets the IssuerName.
        /// </summary>
        public string IssuerName { get; set; }

        /// <summary>
        /// Gets or sets the Audience.
        /// </summary>
        public string Audience { get; set; }

        /// <summary>
        /// Gets or sets the SigningKey.
        /// </summary>
        public string SigningKey { get; set; }

        /// <summary>
        /// Gets or sets the OnIdentityValidated.
        /// </summary>
        public OnIdentityValidatedDelegate OnIdentityValidated { get; set; }
    }
}
