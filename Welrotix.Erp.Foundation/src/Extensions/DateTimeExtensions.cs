/*
 * Year bounds come back at midnight, so LastDayOfYear marks the start of the year's last day;
 * PreviousYear moves a leap day to the end of the previous February.
 */
using System;

namespace Welrotix.Erp.Foundation.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime FirstDayOfYear(this DateTime date)
        {
            return new DateTime(date.Year, 1, 1);
        }

        public static DateTime LastDayOfYear(this DateTime date)
        {
            return new DateTime(date.Year, 12, 31);
        }

        public static DateTime PreviousYear(this DateTime date)
        {
            return date.AddYears(-1);
        }

        public static DateTime BeginOfDay(this DateTime date)
        {
            return date.Date;
        }
    }
}
