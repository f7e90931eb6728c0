using System;

namespace Welrotix.Erp.Foundation.Constants
{
    public static class SystemConstants
    {
        /// <summary>
        /// Section of the settings file that holds the service settings and the relay credentials.
        /// </summary>
        public const string ConfigSectionName = "Welrotix";

        /// <summary>
        /// Timeout of the answers posted to the relay.
        /// </summary>
        public static readonly TimeSpan TimeOut = TimeSpan.FromSeconds(30);
    }
}
