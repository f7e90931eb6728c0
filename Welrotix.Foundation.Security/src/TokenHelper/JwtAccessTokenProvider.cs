/*
 * Token provider for the OWIN OAuth server that issues access tokens by serializing the ticket's
 * identity through JwtTokenService with a configured lifetime. Receive leaves its context
 * untouched, so this provider never turns a token back into a ticket.
 */
namespace Welrotix.Foundation.Security.TokenHelper
{
    using System.Threading.Tasks;
    using System.Security.Claims;
    using System.IdentityModel.Tokens.Jwt;

    using Welrotix.Foundation.Security.Owin.JwtAuthentication;
    using Microsoft.Owin.Security.Infrastructure;

    public class JwtAccessTokenProvider : IAuthenticationTokenProvider
    {
        private readonly string tokenIssuerName;

        private readonly string appliesToAddress;

        private readonly double lifetimeInMiliseconds;

        private readonly string signingKey;

        public JwtAccessTokenProvider(string tokenIssuerName, string appliesToAddress, double lifetimeInMiliseconds, string signingKey)
        {
            this.tokenIssuerName = tokenIssuerName;
            this.appliesToAddress = appliesToAddress;
            this.lifetimeInMiliseconds = lifetimeInMiliseconds;
            this.signingKey = signingKey;
        }

        public void Create(AuthenticationTokenCreateContext context)
        {
            // A new service is built on each call. lifetimeInMiliseconds must be greater than 0,
            // or SerializeToken throws.
            var tokenService = new JwtTokenService(tokenIssuerName, appliesToAddress, lifetimeInMiliseconds, signingKey);
            var token = tokenService.SerializeToken(context.Ticket.Identity);
            context.SetToken(token);
        }

        public Task CreateAsync(AuthenticationTokenCreateContext context)
        {
            // Runs the synchronous Create on a thread-pool task.
            return Task.Run(() => Create(context));
        }

        public void Receive(AuthenticationTokenReceiveContext context)
        {
        }

        public Task ReceiveAsync(AuthenticationTokenReceiveContext context)
        {
            return Task.Run(() => Receive(context));
        }
    }
}
