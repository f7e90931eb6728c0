/*
 * Validates Firebird connection settings and fills a fixed connection-string template with them.
 * Validation runs before anything else. Pooling is then mapped to "true" or "false" and the server
 * type to a number. Only the Standard server type is accepted, and the character set is always
 * ISO8859_1.
 */
namespace Welrotix.Foundation.Data.Firebird
{
    internal class FirebirdConnectionStringBuilder
    {
        /// <summary>
        /// Build fills placeholders {0}–{6} in this order: user, password, database path, server
        /// address, port, server type number, pooling flag.
        /// </summary>
        private const string FIREBIRD_CONNECTION_STRING_TEMPLATE = "User={0}; Password={1}; Database={2}; DataSource={3}; Character Set=ISO8859_1; Port={4}; ServerType={5}; Pooling={6};";

        /// <summary>
        /// Checks the five required string settings; a null or empty value in any of them throws.
        /// </summary>
        private static void validateFirebirdDbConnectionSettings(FirebirdDbConnectionSettings dbConnectionSettings)
        {
            // This is rather ugly and not flexible, but it is character counting time.
            if (string.IsNullOrEmpty(dbConnectionSettings.ServerIp) ||
                string.IsNullOrEmpty(dbConnectionSettings.ServerPort) ||
                string.IsNullOrEmpty(dbConnectionSettings.UserName) || 
                string.IsNullOrEmpty(dbConnectionSettings.UserPassword) || 
                string.IsNullOrEmpty(dbConnectionSettings.DatabaseCompletePath))
            {
                throw new RequiredDatabaseSettingsNotSetException();
            }
        }

        public static string Build(FirebirdDbConnectionSettings dbConnectionSettings)
        {
            validateFirebirdDbConnectionSettings(dbConnectionSettings);

            string pooling = dbConnectionSettings.ActivateConnectionPooling ? "true" : "false";

            // Standard maps to 0, so ServerType=Standard yields "ServerType=0;". Any other enum
            // value throws before a string is built.
            int serverType;
            switch(dbConnectionSettings.ServerType)
            {
                case FirebirdDbServerType.Standard: serverType = 0; break;
                default: throw new DatabaseServerTypeNotSupportedException();
            }

            return string.Format(
                FIREBIRD_CONNECTION_STRING_TEMPLATE, 
                dbConnectionSettings.UserName, 
                dbConnectionSettings.UserPassword, 
                dbConnectionSettings.DatabaseCompletePath,
                dbConnectionSettings.ServerIp,
                dbConnectionSettings.ServerPort,
                serverType,
                pooling);
        }

    }
}
