/*
 * Turns Firebird connection settings into an FbConnection that is not yet opened. Any validation
 * or server-type exception from the string builder surfaces from Factor.
 */
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;

namespace Welrotix.Foundation.Data.Firebird
{
    public static class FirebirdConnectionFactory
    {
        /// <summary>
        /// Creates a DbConnection object for Firebird database.
        /// </summary>
        public static DbConnection Factor(FirebirdDbConnectionSettings connectionSettings)
        {
            string connectionString = FirebirdConnectionStringBuilder.Build(connectionSettings);

            // The caller owns the returned connection and must open and dispose it.
            return new FbConnection()
            {
                ConnectionString = connectionString
            };
        }
    }
}
