using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Welrotix.Erp.Foundation.Exceptions
{
    /// <summary>
    /// A required value is missing: 400, the response naming the value.
    /// </summary>
    public class HttpArgumentNullException : HttpResponseException
    {
        public HttpArgumentNullException(string name)
            : base(new HttpResponseMessage(HttpStatusCode.BadRequest) { Content = new StringContent(name) })
        {
        }
    }
}
