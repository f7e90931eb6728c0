using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Welrotix.Erp.Foundation.Constants;
using Welrotix.Erp.Foundation.Extensions;
using Welrotix.Foundation.Data.Firebird;

namespace Welrotix.Erp.Foundation.Data
{
    /// <summary>
    /// The company databases of the settings file ([Databases] Ids, one [Database&lt;Id&gt;] section
    /// each) and their connections.
    /// </summary>
    public static class DatabaseConnectionsService
    {
        static readonly Dictionary<int, FirebirdDbConnectionSettings> databases = readDatabases();

        /// <summary>
        /// The highest database version this installation serves.
        /// </summary>
        public static readonly int MaxDbVersion = Settings.GetInt("Databases", "MaxDbVersion");

        public static IEnumerable<int> GetDatabaseIds()
        {
            return databases.Keys;
        }

        /// <summary>
        /// An open connection to the database; an unknown id is refused with 400.
        /// </summary>
        public static DbConnection GetConnection(int databaseId, bool toolCloudAccess)
        {
            FirebirdDbConnectionSettings settings;
            if (!databases.TryGetValue(databaseId, out settings))
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            var connection = FirebirdConnectionFactory.Factor(settings);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// An open connection to the database the request names in x-databaseid; it is closed with
        /// the request's resources, since some callers leave it open for a query run later.
        /// </summary>
        public static DbConnection GetConnection(HttpRequestMessage request)
        {
            var connection = GetConnection(request.DatabaseId(), request.IsAccessingViaToolCloudRelay());
            request.RegisterForDispose(connection);
            return connection;
        }

        static Dictionary<int, FirebirdDbConnectionSettings> readDatabases()
        {
            return Settings.Get("Databases", "Ids")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => int.Parse(id.Trim(), CultureInfo.InvariantCulture))
                .ToDictionary(id => id, id => readDatabase("Database" + id));
        }

        static FirebirdDbConnectionSettings readDatabase(string section)
        {
            return new FirebirdDbConnectionSettings
            {
                ServerIp = Settings.Get(section, "ServerIp"),
                ServerPort = Settings.Get(section, "ServerPort"),
                UserName = Settings.Get(section, "UserName"),
                UserPassword = Settings.Get(section, "UserPassword"),
                DatabaseCompletePath = Settings.Get(section, "DatabaseCompletePath"),
                ActivateConnectionPooling = Settings.Get(section, "ConnectionPooling") == "true",
                ServerType = (FirebirdDbServerType)Enum.Parse(typeof(FirebirdDbServerType), Settings.Get(section, "ServerType"))
            };
        }
    }
}
