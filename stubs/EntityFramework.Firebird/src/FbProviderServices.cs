// Stands in for the EntityFramework.Firebird package (EntityFramework.Firebird.FbProviderServices),
// the Entity Framework 6 provider for FirebirdSql.Data.FirebirdClient, which is not served here.
// Registered in the app config under the invariant name FirebirdSql.Data.FirebirdClient.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;

namespace EntityFramework.Firebird
{
    public class FbProviderServices : DbProviderServices
    {
        /// <summary>
        /// Entity Framework reads this static member when it loads the provider from the config.
        /// </summary>
        public static readonly FbProviderServices Instance = new FbProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return CreateCommandDefinition(SqlGenerator.CreateCommand(commandTree));
        }

        /// <summary>
        /// Only Firebird 3 is served, so the token does not depend on the connection.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return FbProviderManifest.Token;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new FbProviderManifest();
        }
    }
}
