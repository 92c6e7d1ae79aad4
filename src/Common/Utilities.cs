using System;

namespace Encore.Utilities
{
    /// <summary>
    /// Common helper methods.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Moves a UTC time by a time zone offset in hours
        /// </summary>
        public static DateTime ToLocalTime(DateTime utcTime, double offsetHours)
        {
            return utcTime.AddHours(offsetHours);
        }
    }
}
