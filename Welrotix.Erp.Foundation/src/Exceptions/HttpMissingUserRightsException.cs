using System.Net;
using System.Web.Http;

namespace Welrotix.Erp.Foundation.Exceptions
{
    /// <summary>
    /// The caller lacks a right: 403.
    /// </summary>
    public class HttpMissingUserRightsException : HttpResponseException
    {
        public HttpMissingUserRightsException()
            : base(HttpStatusCode.Forbidden)
        {
        }
    }
}
