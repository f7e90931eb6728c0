// Stand-in for Microsoft.Owin.Hosting and its HttpListener server (Katana): WebApp.Start builds
// the app and serves it over HTTP until the returned object is disposed. Written from the
// callers, not from the package.
using Owin;

namespace Microsoft.Owin.Hosting
{
    using System;
    using System.Net;
    using System.Threading.Tasks;
    using System.Web;
    using Microsoft.Owin.Builder;

    public static class WebApp
    {
        /// <summary>
        /// Serves the app that startup builds at url (e.g. "http://+:9000").
        /// </summary>
        public static IDisposable Start(string url, Action<IAppBuilder> startup)
        {
            var builder = new AppBuilder();
            startup(builder);
            return new HttpListenerServer(url, builder.Build());
        }

        private class HttpListenerServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly OwinMiddleware app;

            public HttpListenerServer(string url, OwinMiddleware app)
            {
                this.app = app;
                listener.Prefixes.Add(url.TrimEnd('/') + "/");
                listener.Start();
                Task.Run(acceptLoop);
            }

            public void Dispose()
            {
                listener.Close();
            }

            private async Task acceptLoop()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext listenerContext;
                    try
                    {
                        listenerContext = await listener.GetContextAsync();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }
                    catch (HttpListenerException)
                    {
                        continue;
                    }

                    Task.Run(() => handle(listenerContext));
                }
            }

            private async Task handle(HttpListenerContext listenerContext)
            {
                var context = new OwinContext();
                var request = (OwinRequest)context.Request;
                var url = listenerContext.Request.Url;
                request.Method = listenerContext.Request.HttpMethod;
                request.Scheme = url.Scheme;
                request.Host = url.Authority;
                request.Path = new PathString(url.AbsolutePath);
                request.QueryString = url.Query;
                var query = HttpUtility.ParseQueryString(url.Query);
                foreach (string key in query.AllKeys)
                {
                    if (key != null)
                        ((HeaderDictionary)request.Query)[key] = query.GetValues(key);
                }
                foreach (string name in listenerContext.Request.Headers.AllKeys)
                    request.Headers[name] = listenerContext.Request.Headers.GetValues(name);
                request.Body = listenerContext.Request.InputStream;

                var response = listenerContext.Response;
                try
                {
                    await app.Invoke(context);
                    response.StatusCode = context.Response.StatusCode;
                    if (context.Response.ReasonPhrase != null)
                        response.StatusDescription = context.Response.ReasonPhrase;
                    foreach (var header in context.Response.Headers)
                    {
                        if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)
                            || header.Key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                            continue;
                        if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                            response.ContentType = string.Join(",", header.Value);
                        else
                            foreach (var value in header.Value)
                                response.AppendHeader(header.Key, value);
                    }

                    // The whole response body is read from its start and copied only after the
                    // pipeline finishes, with Content-Length set from its length; Katana's
                    // HttpListener server passes the body to the connection as the app writes it.
                    var body = context.Response.Body;
                    body.Position = 0;
                    response.ContentLength64 = body.Length;
                    await body.CopyToAsync(response.OutputStream);
                }
                catch (Exception)
                {
                    response.StatusCode = 500;
                }
                finally
                {
                    response.Close();
                }
            }
        }
    }
}
