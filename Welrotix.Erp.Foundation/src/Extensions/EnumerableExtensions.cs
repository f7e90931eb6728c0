using System.Collections.Generic;
using System.Linq;

namespace Welrotix.Erp.Foundation.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The elements without the null ones.
        /// </summary>
        public static IEnumerable<T> TrimNull<T>(this IEnumerable<T> source)
        {
            return source.Where(element => element != null);
        }
    }
}
