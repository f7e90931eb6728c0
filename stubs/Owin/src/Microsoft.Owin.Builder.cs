// Stand-in for Microsoft.Owin's app builder and Microsoft.Owin.Extensions' stage markers (Katana).
// Written from the callers, not from the package.
using Owin;

namespace Microsoft.Owin.Builder
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class AppBuilder : IAppBuilder
    {
        private readonly List<Tuple<Type, object[]>> middlewares = new List<Tuple<Type, object[]>>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            var type = middleware as Type;
            if (type == null || !typeof(OwinMiddleware).IsAssignableFrom(type))
                throw new NotSupportedException("Only OwinMiddleware types can be used: " + middleware);

            middlewares.Add(Tuple.Create(type, args ?? new object[0]));
            return this;
        }

        /// <summary>
        /// Constructs the middlewares in the order they were added; the last one's next answers 404.
        /// </summary>
        public OwinMiddleware Build()
        {
            OwinMiddleware next = new NotFoundMiddleware();
            for (int i = middlewares.Count - 1; i >= 0; i--)
            {
                var ctorArgs = new object[] { next }.Concat(middlewares[i].Item2).ToArray();
                next = (OwinMiddleware)Activator.CreateInstance(middlewares[i].Item1, ctorArgs);
            }

            return next;
        }

        private class NotFoundMiddleware : OwinMiddleware
        {
            public NotFoundMiddleware()
                : base(null)
            {
            }

            public override Task Invoke(IOwinContext context)
            {
                context.Response.StatusCode = 404;
                return Task.FromResult(0);
            }
        }
    }
}

namespace Microsoft.Owin.Extensions
{
    public static class IntegratedPipelineExtensions
    {
        /// <summary>
        /// Stages matter only inside IIS; here the pipeline runs in the order it was built.
        /// </summary>
        public static IAppBuilder UseStageMarker(this IAppBuilder app, PipelineStage stage)
        {
            return app;
        }
    }
}
