/*
 * Loads company settings and system options from the database chosen by the request, each on a
 * connection that is disposed before returning. Read takes the first settings row, re-encodes its
 * strings, then overrides SwissRounding from the options table. ReadAll first requires the
 * settings View claim, then materialises every option and re-encodes it. Both paths rewrite string
 * properties in place through changeEncoding.
 */
using Welrotix.Erp.Core.Data;
using Welrotix.Erp.Core.Modules.GlobalConfigurations.Entities;
using Welrotix.Erp.Core.Modules.GlobalConfigurations.ValueObjects;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Exceptions;
using Welrotix.Erp.Foundation.Extensions;
using System;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using System.Threading;

namespace Welrotix.Erp.Core.Modules.GlobalConfigurations.Services
{
    public class GlobalConfigurationsService
    {
        /// <summary>
        /// The request-based overloads only pull the database id and the relay flag out of the
        /// message and delegate to the integer overloads.
        /// </summary>
        public GlobalConfiguration Read(HttpRequestMessage message)
        {
            return this.Read(message.DatabaseId(), message.IsAccessingViaToolCloudRelay());
        }

        public IQueryable<SystemOption> ReadAll(HttpRequestMessage message)
        {
            return this.ReadAll(message.DatabaseId(), message.IsAccessingViaToolCloudRelay());
        }

        public GlobalConfiguration Read(int databaseId, bool toolCloudAccess)
        {
            using (DbConnection connection = DatabaseConnectionsService.GetConnection(databaseId, toolCloudAccess))
            {
                CoreDataContext context = new CoreDataContext(connection);

                // Only the first row is used; an empty set yields null, which skips all further
                // steps and is returned as is.
                GlobalConfiguration config = context.GlobalConfigurations.FirstOrDefault();

                if (config != null)
                {
                    changeEncoding(config, Encoding.GetEncoding("ISO-8859-1"), Encoding.Default);

                    // SWISS ROUNDING
                    try
                    {
                        using DbCommand command = connection.CreateCommand();
                        command.CommandText = "SELECT FIRST 1 OPTIONVALUE FROM SYS_OPTIONS WHERE ID = 60";

                        object result = command.ExecuteScalar();
                        
                        // If no row matches, ExecuteScalar returns null and ToString throws; a
                        // value other than true or false (case-insensitive) makes
                        // Convert.ToBoolean throw. Both land in the catch, leaving SwissRounding
                        // as loaded.
                        config.SwissRounding = Convert.ToBoolean(result.ToString());
                    }
                    catch(Exception)
                    {
                        // No swiss rounding
                    }
                }

                return config;
            }
        }

        public IQueryable<SystemOption> ReadAll(int databaseId, bool toolCloudAccess)
        {
            var claim = Constants.UserRights.View.ToClaim();
            if (!((ClaimsIdentity)Thread.CurrentPrincipal.Identity).HasClaim(claim.Type, claim.Value))
            {
                throw new HttpMissingUserRightsException();
            }

            using (DbConnection connection = DatabaseConnectionsService.GetConnection(databaseId, toolCloudAccess))
            {
                CoreDataContext context = new CoreDataContext(connection);

                // ToList runs the query while the connection is still open; returning the bare
                // query would defer execution until after the using block has disposed the
                // connection.
                var options = context.SystemOptions.ToList();
                options.ForEach(option =>
                {
                    changeEncoding(option, Encoding.GetEncoding("ISO-8859-1"), Encoding.Default);
                });

                return options.AsQueryable();
            }
        }

        /// <summary>
        /// Encodes each non-null public string property to bytes with sourceEncoding and decodes
        /// them with destinationEncoding. With UTF-8 as destination, the two characters Ã¤ give
        /// bytes C3 A4 and come back as ä.
        /// </summary>
        private void changeEncoding(object input, Encoding sourceEncoding, Encoding destinationEncoding)
        {
            var properties = input.GetType().GetProperties().Where(p => p.PropertyType == typeof(string));
            foreach(var property in properties)
            {
                object value = property.GetValue(input);
                if(value != null)
                {
                    byte[] bytes = sourceEncoding.GetBytes(value.ToString());

                    property.SetValue(input, destinationEncoding.GetString(bytes));
                }
            }
        }
    }
}
