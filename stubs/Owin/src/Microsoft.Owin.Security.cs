// Stand-in for Microsoft.Owin.Security (Katana): authentication options, tickets, the
// authentication middleware/handler base classes, token provider contracts and the validating
// context base. Written from the callers, not from the package.
namespace Microsoft.Owin.Security
{
    using System.Security.Claims;

    public enum AuthenticationMode
    {
        Active = 0,
        Passive = 1
    }

    public abstract class AuthenticationOptions
    {
        protected AuthenticationOptions(string authenticationType)
        {
            AuthenticationType = authenticationType;
            AuthenticationMode = AuthenticationMode.Active;
        }

        public string AuthenticationType { get; set; }

        public AuthenticationMode AuthenticationMode { get; set; }
    }

    public class AuthenticationProperties
    {
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties;
        }

        public ClaimsIdentity Identity { get; private set; }

        public AuthenticationProperties Properties { get; private set; }
    }
}

namespace Microsoft.Owin.Security.Infrastructure
{
    using System;
    using System.Security.Claims;
    using System.Threading.Tasks;

    public abstract class AuthenticationHandler<TOptions>
        where TOptions : AuthenticationOptions
    {
        protected IOwinContext Context { get; private set; }

        protected IOwinRequest Request => Context.Request;

        protected IOwinResponse Response => Context.Response;

        protected TOptions Options { get; private set; }

        internal void Initialize(TOptions options, IOwinContext context)
        {
            Options = options;
            Context = context;
        }

        internal Task<AuthenticationTicket> AuthenticateAsync()
        {
            return AuthenticateCoreAsync();
        }

        protected abstract Task<AuthenticationTicket> AuthenticateCoreAsync();
    }

    /// <summary>
    /// Creates a handler per request; in Active mode the handler authenticates the request and a
    /// ticket with an identity becomes the request's user before the next middleware runs.
    /// </summary>
    public abstract class AuthenticationMiddleware<TOptions> : OwinMiddleware
        where TOptions : AuthenticationOptions
    {
        protected AuthenticationMiddleware(OwinMiddleware next, TOptions options)
            : base(next)
        {
            Options = options;
        }

        public TOptions Options { get; set; }

        public override async Task Invoke(IOwinContext context)
        {
            var handler = CreateHandler();
            handler.Initialize(Options, context);

            // Only Active mode authenticates here; in Passive mode Katana still authenticates on
            // demand for this authentication type, which this stub never does.
            if (Options.AuthenticationMode == AuthenticationMode.Active)
            {
                AuthenticationTicket ticket;
                try
                {
                    ticket = await handler.AuthenticateAsync();
                }
                catch (Exception)
                {
                    // A credential the handler cannot read (e.g. a token that fails validation)
                    // leaves the request anonymous.
                    ticket = null;
                }
                if (ticket != null && ticket.Identity != null)
                    context.Request.User = new ClaimsPrincipal(ticket.Identity);
            }

            // Nothing runs after the next middleware returns; Katana's handler then applies its
            // response challenges and grants.
            await Next.Invoke(context);
        }

        protected abstract AuthenticationHandler<TOptions> CreateHandler();
    }

    public interface IAuthenticationTokenProvider
    {
        void Create(AuthenticationTokenCreateContext context);

        Task CreateAsync(AuthenticationTokenCreateContext context);

        void Receive(AuthenticationTokenReceiveContext context);

        Task ReceiveAsync(AuthenticationTokenReceiveContext context);
    }

    public class AuthenticationTokenCreateContext
    {
        public AuthenticationTokenCreateContext(IOwinContext context, AuthenticationTicket ticket)
        {
            OwinContext = context;
            Ticket = ticket;
        }

        public IOwinContext OwinContext { get; private set; }

        public AuthenticationTicket Ticket { get; private set; }

        public string Token { get; private set; }

        public void SetToken(string token)
        {
            Token = token;
        }
    }

    public class AuthenticationTokenReceiveContext
    {
    }
}

namespace Microsoft.Owin.Security.OAuth
{
    public abstract class BaseValidatingContext<TOptions>
    {
        protected BaseValidatingContext(IOwinContext context, TOptions options)
        {
            OwinContext = context;
            Options = options;
        }

        public IOwinContext OwinContext { get; private set; }

        public IOwinRequest Request => OwinContext.Request;

        public TOptions Options { get; private set; }

        public bool IsValidated { get; private set; }

        public bool HasError { get; private set; }

        public string Error { get; private set; }

        public string ErrorDescription { get; private set; }

        public virtual bool Validated()
        {
            IsValidated = true;
            HasError = false;
            return true;
        }

        public void SetError(string error, string errorDescription = null)
        {
            IsValidated = false;
            HasError = true;
            Error = error;
            ErrorDescription = errorDescription;
        }
    }
}
