/*
 * Reads single values from the settings file and opens it anew for each call. GetInt parses with
 * the invariant culture, so "5000" gives 5000 whatever the machine's locale.
 */
using System.Globalization;
using Welrotix.Foundation.Utilities;

namespace Welrotix.Erp.Foundation.Constants
{
    /// <summary>
    /// Reads the values of the settings file (RuntimeConstants.Paths.ConfigurationIniFile).
    /// </summary>
    internal static class Settings
    {
        public static string Get(string section, string key)
        {
            return new IniFile(RuntimeConstants.Paths.ConfigurationIniFile).GetString(section, key);
        }

        public static int GetInt(string section, string key)
        {
            return int.Parse(Get(section, key), CultureInfo.InvariantCulture);
        }
    }
}
