using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Welrotix.Erp.Foundation.Data
{
    public static class DatabaseRequestExtensions
    {
        /// <summary>
        /// The database id of the request's x-databaseid header (0 without one).
        /// </summary>
        public static int DatabaseId(this HttpRequestMessage request)
        {
            IEnumerable<string> values;
            return request.Headers.TryGetValues("x-databaseid", out values) ? Convert.ToInt32(values.FirstOrDefault()) : 0;
        }
    }
}
