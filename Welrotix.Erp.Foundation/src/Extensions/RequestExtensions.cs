using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Welrotix.Erp.Foundation.Extensions
{
    public static class RequestExtensions
    {
        /// <summary>
        /// True when the relay forwarded the request (header x-toolCloudAccess: 1).
        /// </summary>
        public static bool IsAccessingViaToolCloudRelay(this HttpRequestMessage request)
        {
            IEnumerable<string> values;
            return request.Headers.TryGetValues("x-toolCloudAccess", out values) && values.FirstOrDefault() == "1";
        }
    }
}
