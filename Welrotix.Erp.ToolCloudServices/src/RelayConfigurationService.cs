/*
 * Reads and writes the relay credentials (a company id and a refresh token) in the configuration
 * INI file, and uses them to open or close the one relay connection held by RelayDispatcher.
 * GetToken swaps the stored refresh token at the token endpoint for an access token. The endpoint
 * also returns a new refresh token, which replaces the stored one. ConnectToRelay therefore needs
 * valid stored credentials, then a successful GetToken, before it hands the company id and access
 * token to RelayDispatcher.Connect. GetConnectionStatus combines the live socket state with
 * whether both stored values are non-blank.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using Welrotix.Erp.Foundation.Enums;
using Welrotix.Tools.Logger;

using Newtonsoft.Json;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using Welrotix.Foundation.Utilities;
using Welrotix.Erp.Foundation.Constants;
using Welrotix.Erp.Foundation.Entities;

namespace Welrotix.Erp.ToolCloudServices
{
    namespace Services
    {
        public class RelayConfigurationService
        {
            /// <summary>
            /// Builds a new IniFile and reads both keys on every call, so a value just written by
            /// SetToolCloudCredentials shows up on the next call.
            /// </summary>
            public ValueObjects.ToolCloudCredentials GetToolCloudCredentials()
            {
                var ini = new IniFile(RuntimeConstants.Paths.ConfigurationIniFile);

                return new ValueObjects.ToolCloudCredentials
                {
                    CompanyId = ini.GetString(SystemConstants.ConfigSectionName, ApiOptions.ToolCloudRelayTokenId.ToString()),
                    RefreshToken = ini.GetString(SystemConstants.ConfigSectionName, ApiOptions.ToolCloudRelayAuthKey.ToString())
                };
            }

            /// <summary>
            /// Writes both values under the same section and keys that GetToolCloudCredentials
            /// reads, replacing what was there. Writing empty strings makes HasCredentials false
            /// afterwards.
            /// </summary>
            public void SetToolCloudCredentials(ValueObjects.ToolCloudCredentials credentials)
            {
                var ini = new IniFile(RuntimeConstants.Paths.ConfigurationIniFile);

                ini.WriteString(SystemConstants.ConfigSectionName, ApiOptions.ToolCloudRelayTokenId.ToString(), credentials.CompanyId);
                ini.WriteString(SystemConstants.ConfigSectionName, ApiOptions.ToolCloudRelayAuthKey.ToString(), credentials.RefreshToken);
            }

            /// <summary>
            /// Does nothing unless both stored values are non-blank and a token can be fetched, so
            /// a failed refresh leaves any current connection untouched.
            /// </summary>
            public void ConnectToRelay()
            {
                var credentials = this.GetToolCloudCredentials();

                if (!String.IsNullOrWhiteSpace(credentials.CompanyId) && !String.IsNullOrWhiteSpace(credentials.RefreshToken))
                {
                    // Besides returning the access token, this call stores the new refresh token.
                    // The old one is not used again after this point.
                    var token = GetToken();
                    if (String.IsNullOrWhiteSpace(token))
                        return;

                    // Connect ignores calls while an instance exists, so an instance, open or
                    // still reconnecting, is closed first.
                    RelayDispatcher.Disconnect();

                    // Removing "api/" from the core URL gives the base that the dispatcher
                    // prefixes to forwarded endpoints. For example, a URL ending in "/api/" ends
                    // in "/" after the Replace.
                    RelayDispatcher.Connect(
                        RuntimeConstants.ToolCloudRelayServerRequestUrl,
                        RuntimeConstants.CoreServerRequestUrl.Replace("api/", ""),
                        credentials.CompanyId,
                        token
                        );
                }
            }

            public void DisconnectFromRelay()
            {
                RelayDispatcher.Disconnect();
            }

            /// <summary>
            /// Reads the credentials from the INI each time. Connected reflects only the socket's
            /// ready state, so both flags can be true or false independently.
            /// </summary>
            public ValueObjects.RelayConnectionStatus GetConnectionStatus()
            {
                var credentials = this.GetToolCloudCredentials();

                return new ValueObjects.RelayConnectionStatus
                {
                    Connected = RelayDispatcher.IsConnected,
                    HasCredentials = !String.IsNullOrWhiteSpace(credentials.CompanyId) && !String.IsNullOrWhiteSpace(credentials.RefreshToken)
                };
            }

            /// <summary>
            /// Posts a refresh_token grant to the token endpoint and returns the access token, or
            /// "" on any failure or when no credentials are stored. On success the new refresh
            /// token is written back with the stored company id before returning.
            /// </summary>
            public string GetToken()
            {
                if (this.GetConnectionStatus().HasCredentials)
                {
                    Stopwatch stopWatch = null;
                    // Timing runs only when info logging is on. That is why the finally block
                    // checks the stopwatch for null.
                    if (Logger.Instance.IsInfoEnabled)
                    {
                        stopWatch = new Stopwatch();
                        stopWatch.Start();
                    }

                    try
                    {
                        var client = new System.Net.Http.HttpClient();
                        // Twenty seconds. A timeout ends up in the catch below and returns "".
                        client.Timeout = new TimeSpan(0, 0, 20);
                        using (client)
                        {
                            var refreshToken = GetToolCloudCredentials().RefreshToken;

                            // The Basic header is the base64 of "id:secret" for the client entry
                            // named WindowsClientName. If no entry has that name, First throws and
                            // the catch returns "".
                            string clientBase64String = Convert.ToBase64String(new UTF8Encoding().GetBytes(SecurityConstants.Clients.First(e => e.Name == SecurityConstants.WindowsClientName).Id
                                + ":" + SecurityConstants.Clients.First(e => e.Name == SecurityConstants.WindowsClientName).Secret));
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", clientBase64String);

                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                            var values = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("grant_type", "refresh_token"),
                            new KeyValuePair<string, string>("refresh_token", refreshToken)
                        };

                            var contentPost = new FormUrlEncodedContent(values);

                            // Blocks on the result, so the caller waits up to the timeout.
                            var response = client
                            .PostAsync(RuntimeConstants.ToolCloudCoreServerRequestUrl + "token", contentPost).Result;

                            // Only status 200 counts as success. Any other status leaves the using
                            // block and falls through to the log and the final return "".
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                var responseResult = JsonConvert.DeserializeObject<ValueObjects.RefreshToken>(response.Content.ReadAsStringAsync().Result);
                                // CompanyId is read again from the INI so that only the refresh
                                // token changes.
                                this.SetToolCloudCredentials(new ValueObjects.ToolCloudCredentials
                                {
                                    CompanyId = this.GetToolCloudCredentials().CompanyId,
                                    RefreshToken = responseResult.refresh_token
                                });
                                return responseResult.access_token;
                            }
                        }
                        Logger.Instance.Info("Could not refresh Token");
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Info("Could not refresh Token: " + e);
                        return "";
                    }
                    finally
                    {
                        if (Logger.Instance.IsInfoEnabled && stopWatch != null)
                        {
                            stopWatch.Stop();
                            // Logs whole seconds with integer division: 2500 ms is logged as "2".
                            Logger.Instance.Info("Needed Time: " + (stopWatch.ElapsedMilliseconds / 1000).ToString());
                        }
                    }
                }
                // Reached when no credentials are stored or the server answered with a status
                // other than 200.
                return "";
            }
        }
    }
}
