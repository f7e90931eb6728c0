using System;
using System.IO;

namespace Welrotix.Erp.Foundation.Constants
{
    /// <summary>
    /// Addresses and timings of this installation; the values come from the settings file.
    /// </summary>
    public static class RuntimeConstants
    {
        public static class Paths
        {
            /// <summary>
            /// The one settings file, beside the program.
            /// </summary>
            public static readonly string ConfigurationIniFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Welrotix.ini");
        }

        /// <summary>
        /// Address of the own API, ending in "api/".
        /// </summary>
        public static readonly string CoreServerRequestUrl = Settings.Get(SystemConstants.ConfigSectionName, "CoreServerRequestUrl");
        public static readonly int CoreServerPort = Settings.GetInt(SystemConstants.ConfigSectionName, "CoreServerPort");
        public static readonly Guid ErpGuid = Guid.Parse(Settings.Get(SystemConstants.ConfigSectionName, "ErpGuid"));

        /// <summary>
        /// Socket.IO address of the ToolCloud relay.
        /// </summary>
        public static readonly string ToolCloudRelayServerRequestUrl = Settings.Get("ToolCloud", "RelayServerRequestUrl");
        /// <summary>
        /// Base address of the ToolCloud core server; its token endpoint is this plus "token".
        /// </summary>
        public static readonly string ToolCloudCoreServerRequestUrl = Settings.Get("ToolCloud", "CoreServerRequestUrl");

        /// <summary>
        /// Milliseconds between the relay reconnection attempts, growing up to the maximum.
        /// </summary>
        public const int RelayReconnectionDelay = 1000;
        public const int RelayReconnectionDelayMax = 5000;

        /// <summary>
        /// Log directory (ending in a separator, relative paths beside the program), file name and
        /// level (1 error, 2 warning, 3 info, 4 all) for Logger.Init.
        /// </summary>
        public static readonly string LogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Get("Logger", "Path"));
        public static readonly string LogFileName = Settings.Get("Logger", "FileName");
        public static readonly int LogLevel = Settings.GetInt("Logger", "Level");

        /// <summary>
        /// The settings program (DMC) that the tray host starts; a relative path lies beside the
        /// program.
        /// </summary>
        public static readonly string MobileConnectorPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Get(SystemConstants.ConfigSectionName, "MobileConnectorPath"));

        /// <summary>
        /// Called when the relay refuses this version; the host sets what it shows.
        /// </summary>
        public static Action UpdateNotificationAction = () => { };
    }
}
