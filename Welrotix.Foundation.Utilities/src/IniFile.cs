/*
 * Reads and writes key values in an INI-format file through the Windows kernel32 profile
 * functions, passing the stored path on each call. Because no file handle is kept, changing
 * IniFilePath redirects later calls.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Welrotix.Foundation.Utilities
{
    public class IniFile
    {
        private string _iniFilePath;

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString
            (string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

        public string IniFilePath
        {
            get { return _iniFilePath; }
            set { _iniFilePath = value; }
        }


        public IniFile(string iniFilePath)
        {
            _iniFilePath = iniFilePath;
        }

        public string GetString(string section, string key)
        {
            // The buffer holds at most 1024 characters, so a longer value is cut to fit.
            var buffSize = 1024;
            var retVal = new StringBuilder(buffSize);
            // Passing "" as the default makes a missing section or key return an empty string.
            GetPrivateProfileString(section, key, "", retVal, buffSize, _iniFilePath);

            return retVal.ToString();
        }

        public void WriteString(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, _iniFilePath);
        }
    }
}
