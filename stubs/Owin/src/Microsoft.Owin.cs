// Stand-in for Microsoft.Owin (Katana): the request/response context and the middleware base
// that the code uses. Written from the callers, not from the package.
namespace Microsoft.Owin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Principal;
    using System.Threading.Tasks;

    public interface IReadableStringCollection : IEnumerable<KeyValuePair<string, string[]>>
    {
        string Get(string key);

        IList<string> GetValues(string key);
    }

    public interface IHeaderDictionary : IReadableStringCollection, IDictionary<string, string[]>
    {
    }

    /// <summary>
    /// Header or query values by name, names compared without case; several values of one name
    /// read as one comma-separated value.
    /// </summary>
    public class HeaderDictionary : Dictionary<string, string[]>, IHeaderDictionary
    {
        public HeaderDictionary()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public string Get(string key)
        {
            string[] values;
            return TryGetValue(key, out values) && values != null ? string.Join(",", values) : null;
        }

        public IList<string> GetValues(string key)
        {
            string[] values;
            return TryGetValue(key, out values) ? values : null;
        }
    }

    /// <summary>
    /// Equality here is the struct default, comparing Value with case; Katana's PathString compares
    /// paths ignoring case.
    /// </summary>
    public struct PathString
    {
        /// <summary>
        /// No check on the value here; Katana's PathString throws ArgumentException when a
        /// non-empty value does not start with '/'.
        /// </summary>
        public PathString(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public bool HasValue => !string.IsNullOrEmpty(Value);

        public override string ToString() => Value ?? string.Empty;
    }

    public interface IOwinRequest
    {
        string Method { get; set; }

        string Scheme { get; set; }

        string Host { get; set; }

        PathString Path { get; set; }

        IReadableStringCollection Query { get; }

        Uri Uri { get; }

        IHeaderDictionary Headers { get; }

        Stream Body { get; set; }

        IPrincipal User { get; set; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }

        string ReasonPhrase { get; set; }

        IHeaderDictionary Headers { get; }

        Stream Body { get; set; }
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }

        IOwinResponse Response { get; }
    }

    public class OwinRequest : IOwinRequest
    {
        public OwinRequest()
        {
            Method = "GET";
            Scheme = "http";
            Host = "localhost";
            Path = new PathString("/");
            Query = new HeaderDictionary();
            QueryString = string.Empty;
            Headers = new HeaderDictionary();
            Body = Stream.Null;
        }

        public string Method { get; set; }

        public string Scheme { get; set; }

        public string Host { get; set; }

        public PathString Path { get; set; }

        /// <summary>
        /// The query string with its leading '?', or empty.
        /// </summary>
        public string QueryString { get; set; }

        public IReadableStringCollection Query { get; }

        public Uri Uri => new Uri(Scheme + "://" + Host + Path + QueryString);

        public IHeaderDictionary Headers { get; }

        public Stream Body { get; set; }

        public IPrincipal User { get; set; }
    }

    public class OwinResponse : IOwinResponse
    {
        public OwinResponse()
        {
            StatusCode = 200;
            Headers = new HeaderDictionary();
            Body = new MemoryStream();
        }

        public int StatusCode { get; set; }

        public string ReasonPhrase { get; set; }

        public IHeaderDictionary Headers { get; }

        public Stream Body { get; set; }
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext()
        {
            Request = new OwinRequest();
            Response = new OwinResponse();
        }

        public IOwinRequest Request { get; }

        public IOwinResponse Response { get; }
    }

    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }
}
