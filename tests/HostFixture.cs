using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Welrotix.Erp.Core.Modules.UserRights.Services;
using Welrotix.Erp.Foundation.Constants;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Hosts.Owin;
using Welrotix.Foundation.Utilities;
using Xunit;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Welrotix.Tests
{
    internal static class TestAssemblyInitializer
    {
        /// <summary>
        /// Under Mono, in the test runner's app domain, sections of the app config first read after
        /// an FbConnection has opened come from the machine config only, so EF would find no
        /// Firebird provider; both registrations are read (and cached) before any test runs.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ReadAppConfigFirst()
        {
            System.Data.Common.DbProviderFactories.GetFactoryClasses();
            System.Data.Entity.DbConfiguration.DependencyResolver.GetService(typeof(System.Data.Entity.Core.Common.DbProviderServices), "FirebirdSql.Data.FirebirdClient");
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    /// <summary>
    /// Starts the services as the hosts do, after seeding database 1 with an employee whose user
    /// group has every right; offers log in and calls as that employee.
    /// </summary>
    public class HostFixture : IDisposable
    {
        public const int DatabaseId = 1;
        public const string UserName = "hosttest";
        public const string Password = "Geheim-1";

        public readonly HttpClient Client;
        public readonly string Token;

        public HostFixture()
        {
            SeedEmployee(UserName, Password, 9001, new UserRightsService().Get(0, DatabaseId, false).Select(right => right.Id));
            OwinServiceLoader.StartServices();
            Client = new HttpClient { BaseAddress = new Uri("http://localhost:" + RuntimeConstants.CoreServerPort + "/") };
            Token = Login(UserName, Password);
        }

        public void Dispose()
        {
            OwinServiceLoader.StopServices();
        }

        /// <summary>
        /// An employee of database 1 in the user group, which gets exactly these rights.
        /// </summary>
        public static void SeedEmployee(string login, string password, int userGroup, IEnumerable<int> rightIds)
        {
            using (var connection = DatabaseConnectionsService.GetConnection(DatabaseId, false))
            {
                Execute(connection, "DELETE FROM BAS_EMPLOYEES WHERE LOGIN = @P0", login);
                Execute(connection, "INSERT INTO BAS_EMPLOYEES (LOGIN, PASSHASH, USERGROUP, MOBILEACCESS) VALUES (@P0, @P1, @P2, TRUE)",
                    login, Hashing.Md5Hash(password), userGroup);
                Execute(connection, "DELETE FROM SYS_USERGROUPRIGHTS WHERE USERGROUP = @P0", userGroup);
                foreach (int rightId in rightIds.Distinct())
                    Execute(connection, "INSERT INTO SYS_USERGROUPRIGHTS (USERGROUP, USERRIGHT) VALUES (@P0, @P1)", userGroup, rightId);
            }
        }

        /// <summary>
        /// The token of an employee whose user group holds every right but these.
        /// </summary>
        public string LoginWithout(string login, int userGroup, params int[] rightIds)
        {
            SeedEmployee(login, Password, userGroup,
                new UserRightsService().Get(0, DatabaseId, false).Select(right => right.Id).Where(id => !rightIds.Contains(id)));
            return Login(login, Password);
        }

        /// <summary>
        /// Runs the SQL on database 1, see Execute.
        /// </summary>
        public static object Query(string sql, params object[] values)
        {
            using (var connection = DatabaseConnectionsService.GetConnection(DatabaseId, false))
                return Execute(connection, sql, values);
        }

        /// <summary>
        /// Runs the SQL with its values as parameters @P0, @P1, ... and gives the first value read.
        /// </summary>
        public static object Execute(DbConnection connection, string sql, params object[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "P" + i;
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The token request as a client sends it: the password field carries the MD5 hash.
        /// </summary>
        public HttpResponseMessage RequestToken(string userName, string password)
        {
            return Client.PostAsync("token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", userName },
                { "password", Hashing.Md5Hash(password) }
            })).Result;
        }

        public string Login(string userName, string password)
        {
            return (string)Json(RequestToken(userName, password))["access_token"];
        }

        /// <summary>
        /// A call for database 1 with the token (the fixture's employee's unless given), the body as JSON.
        /// </summary>
        public HttpResponseMessage Send(HttpMethod method, string path, object body = null, string token = null)
        {
            var request = new HttpRequestMessage(method, path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token ?? Token);
            request.Headers.Add("x-databaseid", DatabaseId.ToString());
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return Client.SendAsync(request).Result;
        }

        public static JToken Json(HttpResponseMessage response)
        {
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }
    }
}
