// Stand-in for the Owin package (Owin.dll, namespace Owin): the app builder interface and the
// pipeline stage names that the code uses. Written from the callers, not from the package.
namespace Owin
{
    /// <summary>
    /// Builds the OWIN pipeline: every Use adds a middleware after the ones already added.
    /// </summary>
    public interface IAppBuilder
    {
        /// <summary>
        /// Adds a middleware type; it is constructed with (next, args...) when the app is built.
        /// </summary>
        IAppBuilder Use(object middleware, params object[] args);
    }

    public enum PipelineStage
    {
        Authenticate = 0
    }
}
