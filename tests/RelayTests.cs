using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Welrotix.Erp.Foundation.Constants;
using Welrotix.Erp.Foundation.Enums;
using Welrotix.Erp.Hosts.Owin;
using Welrotix.Erp.ToolCloudServices;
using Welrotix.Erp.ToolCloudServices.Services;
using Welrotix.Erp.ToolCloudServices.ValueObjects;
using Welrotix.Foundation.Utilities;
using Xunit;

namespace Welrotix.Tests
{
    /// <summary>
    /// The relay jobs against the running services and a fresh relay stand-in (stubs/relay) per test.
    /// </summary>
    [Collection("Host")]
    public class RelayTests : IDisposable
    {
        /// <summary>
        /// Company id used in the relay's per-company URLs and stored as the credentials' company.
        /// </summary>
        private const string CompanyId = "Firma-1";

        private readonly HostFixture host;
        private readonly Process relay;
        private readonly string relayUrl = RuntimeConstants.ToolCloudRelayServerRequestUrl;
        private readonly string initialRefreshToken = Guid.NewGuid().ToString("N");
        private readonly RelayConfigurationService service = new RelayConfigurationService();

        public RelayTests(HostFixture host)
        {
            this.host = host;
            relay = StartRelay(initialRefreshToken);
        }

        public void Dispose()
        {
            // Disconnect runs before the credentials are cleared and before the relay process is
            // killed, so no session is left pointing at a dead relay.
            RelayDispatcher.Disconnect();
            // Empty company and token leave later tests in the collection starting without relay
            // credentials.
            service.SetToolCloudCredentials(new ToolCloudCredentials { CompanyId = "", RefreshToken = "" });
            relay.Kill();
            relay.WaitForExit();
        }

        /// <summary>
        /// node stubs/relay/relay.js on the port of the settings' relay URL, knowing the Windows client and the refresh token.
        /// </summary>
        internal static Process StartRelay(string refreshToken)
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder, one parent at a time, until a folder
            // containing stubs/relay/relay.js is found.
            while (!File.Exists(Path.Combine(directory, "stubs", "relay", "relay.js")))
                directory = Path.GetDirectoryName(directory.TrimEnd(Path.DirectorySeparatorChar));

            var windowsClient = SecurityConstants.Clients.First(client => client.Name == SecurityConstants.WindowsClientName);
            var start = new ProcessStartInfo("node", "relay.js")
            {
                WorkingDirectory = Path.Combine(directory, "stubs", "relay"),
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            var relayUri = new Uri(RuntimeConstants.ToolCloudRelayServerRequestUrl);
            start.EnvironmentVariables["RELAY_PORT"] = relayUri.Port.ToString();
            start.EnvironmentVariables["RELAY_CLIENT_ID"] = windowsClient.Id;
            start.EnvironmentVariables["RELAY_CLIENT_SECRET"] = windowsClient.Secret;
            start.EnvironmentVariables["RELAY_REFRESH_TOKEN"] = refreshToken;
            start.EnvironmentVariables["RELAY_AUTH_PARAMETER"] = SecurityConstants.AuthParameterName;
            start.EnvironmentVariables["RELAY_RESPONSE_TIMEOUT"] = "5000";

            // The socket library keeps the connection of a refused poll (it leaves the WebException's response
            // open); at the default of two connections per host, two polls refused by a relay that ended their
            // session would leave every later relay of this process unreachable.
            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
            // The relay's own service point may already exist from an earlier test, and raising
            // the default limit alone does not change it.
            ServicePointManager.FindServicePoint(relayUri).ConnectionLimit = int.MaxValue;

            var process = Process.Start(start);
            Assert.True(process.StandardOutput.ReadLine() != null, "relay stand-in did not start");
            return process;
        }

        private void storeCredentials()
        {
            service.SetToolCloudCredentials(new ToolCloudCredentials { CompanyId = CompanyId, RefreshToken = initialRefreshToken });
        }

        /// <summary>
        /// Polls up to 200 times, sleeping 100 ms between tries, so it waits about 20 seconds at
        /// most. It then returns the condition's final value, so a late success still counts.
        /// </summary>
        private static bool waitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        private void connect()
        {
            storeCredentials();
            // The API answers with the status code as body text, so "200" means the connect
            // request was accepted. The connection itself comes up asynchronously, hence the wait.
            Assert.Equal("200", host.Client.PostAsync("api/RelayConfiguration/RelayConnection", null).Result.Content.ReadAsStringAsync().Result);
            Assert.True(waitFor(() => RelayDispatcher.IsConnected));
        }

        /// <summary>
        /// A mobile client's call through the relay's front for the company, for database 1.
        /// </summary>
        private HttpResponseMessage throughRelay(HttpMethod method, string endpoint, object body = null, string authorization = null, string companyId = CompanyId)
        {
            // Builds a URL of the form relayUrl + "companies/Firma-1/api/Customers/List".
            var request = new HttpRequestMessage(method, relayUrl + "companies/" + companyId + "/" + endpoint);
            // An authorization of "" sends no Authorization header at all. null (the default)
            // sends the host's own token, and any other value is sent as a bearer token as given.
            if (authorization != "")
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authorization ?? host.Token);
            // Every relayed call targets the fixture's database through the x-databaseid header.
            request.Headers.Add("x-databaseid", HostFixture.DatabaseId.ToString());
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return new HttpClient().SendAsync(request).Result;
        }

        [Fact]
        public void StoredCredentialsAreInTheIniAndReported()
        {
            var response = host.Client.PutAsync("api/RelayConfiguration/ToolCloudCredentials",
                new StringContent(JsonConvert.SerializeObject(new { CompanyId, RefreshToken = "R-1" }), Encoding.UTF8, "application/json")).Result;

            Assert.Equal("200", response.Content.ReadAsStringAsync().Result);
            var ini = new IniFile(RuntimeConstants.Paths.ConfigurationIniFile);
            // The company id and the refresh token are stored under the keys named by these two
            // options in the configuration section.
            Assert.Equal(CompanyId, ini.GetString(SystemConstants.ConfigSectionName, ApiOptions.ToolCloudRelayTokenId.ToString()));
            Assert.Equal("R-1", ini.GetString(SystemConstants.ConfigSectionName, ApiOptions.ToolCloudRelayAuthKey.ToString()));
            var status = HostFixture.Json(host.Client.GetAsync("api/RelayConfiguration/RelayConnectionStatus").Result);
            Assert.True((bool)status["HasCredentials"]);
            // Storing credentials alone does not connect.
            Assert.False((bool)status["Connected"]);
        }

        [Fact]
        public void ConnectionOpensAndClosesAndRelayedChangesAreRefused()
        {
            connect();
            Assert.True((bool)HostFixture.Json(host.Client.GetAsync("api/RelayConfiguration/RelayConnectionStatus").Result)["Connected"]);

            // A credentials change arriving through the relay must be refused: the body reads
            // "401" and the stored company stays Firma-1.
            var relayed = throughRelay(HttpMethod.Put, "api/RelayConfiguration/ToolCloudCredentials", new { CompanyId = "Fremd", RefreshToken = "X" });
            Assert.Equal("401", relayed.Content.ReadAsStringAsync().Result);
            Assert.Equal(CompanyId, service.GetToolCloudCredentials().CompanyId);

            Assert.Equal("200", host.Client.DeleteAsync("api/RelayConfiguration/RelayConnection").Result.Content.ReadAsStringAsync().Result);
            Assert.False((bool)HostFixture.Json(host.Client.GetAsync("api/RelayConfiguration/RelayConnectionStatus").Result)["Connected"]);
        }

        [Fact]
        public void StartServicesConnectsWithStoredCredentialsAndStopServicesDisconnects()
        {
            storeCredentials();
            // Services are stopped first so that StartServices starts fresh and reads the
            // credentials just stored.
            OwinServiceLoader.StopServices();
            try
            {
                OwinServiceLoader.StartServices();
                Assert.True(waitFor(() => RelayDispatcher.IsConnected));

                OwinServiceLoader.StopServices();
                // StopServices disconnects at once: this is checked without waiting.
                Assert.False(RelayDispatcher.IsConnected);
            }
            finally
            {
                // The collection's services run on, without relay credentials.
                service.SetToolCloudCredentials(new ToolCloudCredentials { CompanyId = "", RefreshToken = "" });
                OwinServiceLoader.StopServices();
                OwinServiceLoader.StartServices();
            }
        }

        [Fact]
        public void CustomerListComesBackThroughTheRelayWithTheCallersTokenAndDatabase()
        {
            connect();
            // The same request made directly to the host is the reference answer for the relayed
            // one.
            var direct = host.Send(HttpMethod.Get, "api/Customers/List");

            var relayed = throughRelay(HttpMethod.Get, "api/Customers/List");

            Assert.True(HttpStatusCode.OK == relayed.StatusCode, relayed.Content.ReadAsStringAsync().Result);
            Assert.Equal(direct.Content.ReadAsStringAsync().Result, relayed.Content.ReadAsStringAsync().Result);
            // An unreadable bearer token is refused with 401 through the relay just as directly.
            Assert.Equal(HttpStatusCode.Unauthorized, throughRelay(HttpMethod.Get, "api/Customers/List", authorization: "za.ungueltig").StatusCode);
        }

        [Fact]
        public void RequestWithoutAuthorizationGetsNoAnswer()
        {
            connect();

            Assert.Equal(HttpStatusCode.GatewayTimeout, throughRelay(HttpMethod.Get, "api/Customers/List", authorization: "").StatusCode);
            Assert.True(RelayDispatcher.IsConnected);
        }

        [Fact]
        public void FailedForwardIsAnsweredWithAnError()
        {
            storeCredentials();
            // An API address where nothing listens, so every forward fails.
            RelayDispatcher.Connect(relayUrl, "http://localhost:1/", CompanyId, service.GetToken());
            Assert.True(waitFor(() => RelayDispatcher.IsConnected));

            // When the forward to the API fails, the dispatcher still answers the relay, here with
            // 501.
            Assert.Equal(HttpStatusCode.NotImplemented, throughRelay(HttpMethod.Get, "api/Customers/List").StatusCode);
        }

        [Fact]
        public void ConnectWhileTheRelayDroppedTheSocketConnectsWithTheNewCredentials()
        {
            connect();
            Assert.Equal(HttpStatusCode.OK, new HttpClient().PostAsync(relayUrl + "admin/" + CompanyId + "/Wartung", null).Result.StatusCode);
            Assert.True(waitFor(() => !RelayDispatcher.IsConnected));

            service.SetToolCloudCredentials(new ToolCloudCredentials { CompanyId = "Firma-2", RefreshToken = service.GetToolCloudCredentials().RefreshToken });
            Assert.Equal("200", host.Client.PostAsync("api/RelayConfiguration/RelayConnection", null).Result.Content.ReadAsStringAsync().Result);
            Assert.True(waitFor(() => RelayDispatcher.IsConnected));

            // After reconnecting, calls are served under the new company's URL.
            Assert.Equal(HttpStatusCode.OK, throughRelay(HttpMethod.Get, "api/Customers/List", companyId: "Firma-2").StatusCode);
        }

        [Fact]
        public void BlacklistedClearsTheStoredCredentials()
        {
            connect();

            // The admin call "Blacklisted" must disconnect and also clear the stored credentials.
            Assert.Equal(HttpStatusCode.OK, new HttpClient().PostAsync(relayUrl + "admin/" + CompanyId + "/Blacklisted", null).Result.StatusCode);

            Assert.True(waitFor(() => !RelayDispatcher.IsConnected));
            Assert.True(waitFor(() => !service.GetConnectionStatus().HasCredentials));
            // The dispatcher's own Disconnect has ended, so the one in Dispose does not run beside it.
            Assert.True(waitFor(() => typeof(RelayDispatcher).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null));
        }

        [Fact]
        public void TokenRefreshStoresTheNewRefreshTokenAndARefusedOneGivesNoToken()
        {
            storeCredentials();

            Assert.NotEqual("", service.GetToken());
            var stored = service.GetToolCloudCredentials();
            Assert.Equal(CompanyId, stored.CompanyId);
            Assert.NotEqual(initialRefreshToken, stored.RefreshToken);
            // The rotated refresh token is accepted on the next exchange.
            Assert.NotEqual("", service.GetToken());

            storeCredentials();
            Assert.Equal("", service.GetToken());
            Assert.Equal(initialRefreshToken, service.GetToolCloudCredentials().RefreshToken);
        }
    }
}
