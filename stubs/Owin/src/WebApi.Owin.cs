// Stand-in for Microsoft.AspNet.WebApi.Owin: runs Web API as the last OWIN middleware. The OWIN
// request becomes an HttpRequestMessage carrying the request's user, Web API's HttpServer answers
// it and the answer is written back. Written from the callers, not from the package.
using Owin;

namespace System.Web.Http.Owin
{
    using System.Linq;
    using System.Net.Http;
    using System.Security.Principal;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http.Controllers;
    using Microsoft.Owin;

    public class HttpMessageHandlerAdapter : OwinMiddleware
    {
        private readonly HttpConfiguration configuration;
        private readonly HttpMessageInvoker invoker;

        public HttpMessageHandlerAdapter(OwinMiddleware next, HttpConfiguration configuration)
            : base(next)
        {
            this.configuration = configuration;
            invoker = new HttpMessageInvoker(new HttpServer(configuration));
        }

        public override async Task Invoke(IOwinContext context)
        {
            var owinRequest = context.Request;
            var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri)
            {
                Content = new StreamContent(owinRequest.Body)
            };
            foreach (var header in owinRequest.Headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            request.SetRequestContext(new HttpRequestContext
            {
                Configuration = configuration,
                VirtualPathRoot = "/",
                Url = new System.Web.Http.Routing.UrlHelper(request),
                Principal = owinRequest.User
            });

            // The request's user is the thread's principal until the answer is written, since lazy
            // results run the controllers' code while they are serialized.
            IPrincipal threadPrincipal = Thread.CurrentPrincipal;
            Thread.CurrentPrincipal = owinRequest.User;
            try
            {
                using (request)
                using (var response = await invoker.SendAsync(request, CancellationToken.None))
                {
                    context.Response.StatusCode = (int)response.StatusCode;
                    context.Response.ReasonPhrase = response.ReasonPhrase;
                    var headers = response.Content == null ? response.Headers : response.Headers.Concat(response.Content.Headers);
                    foreach (var header in headers)
                        context.Response.Headers[header.Key] = header.Value.ToArray();
                    if (response.Content != null)
                        await response.Content.CopyToAsync(context.Response.Body);
                    // What the request registered (controllers, connections) ends once the answer is written.
                    request.DisposeRequestResources();
                }
            }
            finally
            {
                Thread.CurrentPrincipal = threadPrincipal;
            }
        }
    }
}

namespace Owin
{
    using System.Web.Http;
    using System.Web.Http.Owin;

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            return app.Use(typeof(HttpMessageHandlerAdapter), configuration);
        }
    }
}
