using System;

namespace Welrotix.Erp.Foundation.Extensions
{
    public static class NumberExtensions
    {
        /// <summary>
        /// The value, or the default when it is null.
        /// </summary>
        public static int DefaultInt<T>(this T? value, int defaultValue) where T : struct
        {
            return value.HasValue ? Convert.ToInt32(value.Value) : defaultValue;
        }

        /// <summary>
        /// The value moved into min..max.
        /// </summary>
        public static int IntInRange(this int value, int min, int max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        public static decimal DefaultDecimal(this decimal? value, decimal defaultValue)
        {
            return value ?? defaultValue;
        }

        public static decimal DecimalInRange(this decimal value, decimal min, decimal max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
    }
}
