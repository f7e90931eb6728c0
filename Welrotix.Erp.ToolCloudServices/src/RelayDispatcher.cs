/*
 * Keeps one static Socket.IO connection to the relay and uses it as a tunnel. The relay pushes
 * "ApiRequest" messages, each is replayed as an HTTP call against the local API service, and the
 * API's answer is posted back to the relay's "response" URL with the request id. Connect creates
 * the single instance only when none exists. Disconnect disposes it, and Dispose clears the static
 * reference and blocks delayed reconnects. The constructor must create the HTTP clients, then the
 * socket options, then the socket, because the socket is built from the options and handlers are
 * registered before connecting. Server events named ForceDisconnect_* either refresh the token,
 * clear stored credentials, or drop the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Net.Http;

using Welrotix.Erp.ToolCloudServices.Utilities;
using Welrotix.Erp.Foundation.Constants;
using Quobject.SocketIoClientDotNet.Client;
using Welrotix.Tools.Logger;
using Welrotix.Erp.Foundation.Data;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Net;

namespace Welrotix.Erp.ToolCloudServices
{
    public class RelayDispatcher : IDisposable
    {
        /// <summary>
        /// The single live dispatcher. Connect, Disconnect, IsConnected and Dispose all go through
        /// this field.
        /// </summary>
        static RelayDispatcher instance = null;

        /// <summary>
        /// Built once per instance. Its Query carries the token, so refreshAuthorizationToken edits
        /// this dictionary in place and later connects send the new token.
        /// </summary>
        IO.Options options;
        Socket socket;
        string toolCloudToken;
        /// <summary>
        /// Cleared by Dispose so that a delayed reconnect scheduled in onDisconnect does nothing
        /// once the instance is gone.
        /// </summary>
        bool canReconnect;
        readonly string relayUrl;
        readonly string apiServiceUrl;
        readonly string companyId;

        /// <summary>
        /// Posts replies to responseUrl. Requests to the local API go through requestClient
        /// instead.
        /// </summary>
        HttpClient responseClient;
        HttpClient requestClient;
        readonly string responseUrl;

        /// <summary>
        /// A second Connect while an instance exists, open or not, is ignored. Callers that want
        /// new settings must Disconnect first.
        /// </summary>
        public static void Connect(string relayUrl, string apiServiceUrl, string companyId, string toolCloudToken)
        {
            if (instance == null)
            {
                Logger.Instance.Info(string.Format("RelayDispatcher.Connect: relayUrl {0}; apiServiceUrl {1}; companyId {2}", relayUrl, apiServiceUrl, companyId));
                instance = new RelayDispatcher(relayUrl, apiServiceUrl, companyId, toolCloudToken);
            }
        }

        /// <summary>
        /// Closes and forgets the current instance. Calling it with no instance only logs.
        /// </summary>
        public static void Disconnect()
        {
            Logger.Instance.Info("RelayDispatcher.Disconnect");
            if (instance != null)
                instance.Dispose();
        }

        RelayDispatcher(string relayUrl, string apiServiceUrl, string companyId, string toolCloudToken)
        {
            this.relayUrl = relayUrl;
            this.apiServiceUrl = apiServiceUrl;
            this.companyId = companyId;
            this.toolCloudToken = toolCloudToken;
            this.canReconnect = true;
            this.responseUrl = relayUrl + "response";
            initHttpClients();
            initSocketOptions();
            initClientSocket();
        }

        /// <summary>
        /// True only when an instance exists and its socket's manager reports OPEN. A socket that
        /// is still connecting or reconnecting counts as not connected.
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                return (instance != null && instance.socket != null && instance.socket.Io() != null && instance.socket.Io().ReadyState == Manager.ReadyStateEnum.OPEN);
            }
        }

        /// <summary>
        /// Closes the socket if it has a manager, then drops the references. Setting instance to
        /// null lets the next Connect build a fresh dispatcher.
        /// </summary>
        public void Dispose()
        {
            Logger.Instance.Debug("Socket.IO Dispose");
            canReconnect = false;
            if (socket != null && socket.Io() != null)
            {
                socket.Close();
                socket.Disconnect();
            }
            socket = null;
            instance = null;
            responseClient = null;
        }

        /// <summary>
        /// Each client is created only if it is still null, so calling this again keeps the
        /// existing clients.
        /// </summary>
        void initHttpClients()
        {
            if (responseClient == null)
            {
                responseClient = new HttpClient
                {
                    Timeout = SystemConstants.TimeOut
                };

                responseClient.DefaultRequestHeaders.ExpectContinue = false;
                responseClient.DefaultRequestHeaders.ConnectionClose = false;
            }

            if (requestClient == null)
            {
                // Lets authenticated connections be shared across requests, so repeated forwarded
                // calls can reuse open connections to the API service.
                var handler = new System.Net.Http.WebRequestHandler
                {
                    UnsafeAuthenticatedConnectionSharing = true
                };

                requestClient = new HttpClient(handler);
                requestClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Added to every request forwarded to the local API service.
                requestClient.DefaultRequestHeaders.Add("x-toolCloudAccess", "1");
                requestClient.DefaultRequestHeaders.ExpectContinue = false;
                requestClient.DefaultRequestHeaders.ConnectionClose = false;
            }
        }

        /// <summary>
        /// Replaces any existing socket with a new one built from the current options. Handlers are
        /// registered before Connect because AutoConnect is off, so events are only handled once
        /// both are done.
        /// </summary>
        void initClientSocket()
        {
            if (this.socket != null)
            {
                if (this.socket.Io() != null)
                    this.socket.Io().Close();
                this.socket.Disconnect();
                this.socket = null;
            }

            // ForceNew in the options makes this a separate manager rather than a reuse of the
            // earlier one.
            this.socket = IO.Socket(relayUrl, this.options);
            registerSocketHandles();
            this.socket.Connect();
            Logger.Instance.Debug("Socket.IO Initialized");
        }

        /// <summary>
        /// Runs once per instance. The query string identifies the machine, the assembly version
        /// and the highest database version, and carries the token under the auth parameter name.
        /// </summary>
        void initSocketOptions()
        {
            if (this.options == null)
            {
                this.options = new IO.Options
                {
                    AutoConnect = false,
                    Reconnection = true,
                    ReconnectionDelay = RuntimeConstants.RelayReconnectionDelay,
                    ReconnectionDelayMax = RuntimeConstants.RelayReconnectionDelayMax,
                    ReconnectionAttempts = int.MaxValue,
                    ForceNew = true,
                    IgnoreServerCertificateValidation = false,
                    Secure = SecurityConstants.RequireSsl
                };

                this.options.Query = new Dictionary<string, string>();
                this.options.Query.Add("CompanyId", this.companyId);
                this.options.Query.Add(SecurityConstants.AuthParameterName, this.toolCloudToken);
                this.options.Query.Add("Version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                this.options.Query.Add("ErpName", Environment.MachineName);
                this.options.Query.Add("ErpGuid", RuntimeConstants.ErpGuid.ToString("D"));
                this.options.Query.Add("DbVersion", DatabaseConnectionsService.MaxDbVersion.ToString());
            }
        }

        /// <summary>
        /// Fetches a new access token (which also rotates the stored refresh token) and puts it
        /// into the query. An empty token is stored as well, and onReconnectAttempt logs that case.
        /// </summary>
        void refreshAuthorizationToken()
        {
            this.toolCloudToken = new Services.RelayConfigurationService().GetToken();
            this.options.Query[SecurityConstants.AuthParameterName] = this.toolCloudToken;
        }

        /// <summary>
        /// Binds each relay event name to its handler on the current socket. initClientSocket calls
        /// it for every new socket.
        /// </summary>
        private void registerSocketHandles()
        {
            if (this.socket == null)
                return;

            this.socket.On(Socket.EVENT_RECONNECT_ATTEMPT, onReconnectAttempt);
            this.socket.On(Socket.EVENT_DISCONNECT, onDisconnect);
            this.socket.On("ApiRequest", onApiRequest);
            this.socket.On("CheckingSocketConnection", onCheckingSocketConnection);
            this.socket.On("ForceDisconnect_Unauthorized", onForceDisconnect_Unauthorized);
            this.socket.On("ForceDisconnect_BadRequest", onForceDisconnect_BadRequest);
            this.socket.On("ForceDisconnect_CanNotUseCompanyId", onForceDisconnect_CanNotUseCompanyId);
            this.socket.On("ForceDisconnect_Blacklisted", onForceDisconnect_Blacklisted);
            this.socket.On("ForceDisconnect_UserBlocked", onForceDisconnect_UserBlocked);
            this.socket.On("ForceDisconnect_ConnectionAlreadyExists", onForceDisconnect_ConnectionAlreadyExists);
            this.socket.On("ForceDisconnect_VersionMismatch", onForceDisconnect_VersionMismatch);
            this.socket.On("ForceDisconnect_DatabaseOutdated", onForceDisconnect_DatabaseOutdated);
            this.socket.On("ForceDisconnect_Error", onForceDisconnect_Error);
        }

        /// <summary>
        /// Deserializes the relay message, rebuilds it as an HTTP request to the local API service,
        /// and sends it without waiting. The continuation then posts the result, or an error reply,
        /// to responseUrl. An exception before sending is written to the console and gets no reply.
        /// </summary>
        void onApiRequest(object message)
        {
            Logger.Instance.Debug("Socket.IO NewMessage");
            try
            {
                var incomingRequest = JsonConvert.DeserializeObject<ApiRequest>(message.ToString());

                incomingRequest.Content = Uri.UnescapeDataString(incomingRequest.Content);

                string apiServiceUrlWithPort = this.apiServiceUrl;
                if (!apiServiceUrlWithPort.Contains(":"))
                    apiServiceUrlWithPort += ":" + RuntimeConstants.CoreServerPort;
                var serviceUrl = apiServiceUrlWithPort + incomingRequest.Endpoint;
                serviceUrl = serviceUrl.Replace("//", "/");
                serviceUrl = serviceUrl.Replace("http:/", "http://");

                var serviceBaseUri = new Uri(apiServiceUrlWithPort.Replace("//", "/").Replace("http:/", "http://"));
                var serviceUri = new Uri(serviceUrl);
                // Compares scheme, host, port and user info of the built URI with the API base. An
                // endpoint that changes any of these is dropped, and the relay gets no reply for
                // it.
                if (Uri.Compare(serviceBaseUri, serviceUri, UriComponents.SchemeAndServer | UriComponents.UserInfo, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    Logger.Instance.Warn("Socket.IO ApiRequest rejected: endpoint does not address the API service");
                    return;
                }

                var requestMessage = new HttpRequestMessage
                {
                    RequestUri = serviceUri
                };

                if (!String.IsNullOrWhiteSpace(incomingRequest.AcceptedType))
                {
                    if (incomingRequest.AcceptedType.Contains(SecurityConstants.WelrotixContentType))
                        requestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(SecurityConstants.WelrotixContentType));
                    if (incomingRequest.AcceptedType.Contains(SecurityConstants.WelrotixCompressedContentType))
                        requestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(SecurityConstants.WelrotixCompressedContentType));
                }

                // With the Welrotix type requested, the body is sent as that type. Otherwise only
                // form-urlencoded or JSON is used; JSON also without a ContentType.
                if (!String.IsNullOrWhiteSpace(incomingRequest.AcceptedType) && incomingRequest.AcceptedType.Contains(SecurityConstants.WelrotixContentType))
                {
                    incomingRequest.ContentType = SecurityConstants.WelrotixContentType;
                    requestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(SecurityConstants.WelrotixContentType));
                }
                else
                    incomingRequest.ContentType = (incomingRequest.ContentType ?? "").Contains("application/x-www-form-urlencoded") ? "application/x-www-form-urlencoded" : "application/json";

                // Forwards the database id only if it parses as 0 to 255. For example "3" sends
                // x-databaseid 3, while "300", text or null sends no header.
                var dbId = (byte)0;
                if (byte.TryParse(incomingRequest.DatabaseId, out dbId))
                    requestMessage.Headers.Add("x-databaseid", dbId.ToString());

                // Expects "scheme parameter", e.g. "Bearer abc" gives scheme "Bearer" and
                // parameter "abc". A value without a space or a null value throws here and the
                // request is dropped by the catch.
                var authorizationParts = incomingRequest.Authorization.Split(' ');
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(authorizationParts[0], authorizationParts[1]);

                // The method name is compared case-insensitively. Only POST and PUT carry the
                // unescaped Content as a body with the chosen ContentType.
                if (incomingRequest.HttpMethod.ToLower() == "get")
                    requestMessage.Method = HttpMethod.Get;
                else if (incomingRequest.HttpMethod.ToLower() == "post")
                {
                    requestMessage.Method = HttpMethod.Post;
                    requestMessage.Content = new StringContent(incomingRequest.Content, System.Text.Encoding.UTF8, incomingRequest.ContentType);
                }
                else if (incomingRequest.HttpMethod.ToLower() == "put")
                {
                    requestMessage.Method = HttpMethod.Put;
                    requestMessage.Content = new StringContent(incomingRequest.Content, System.Text.Encoding.UTF8, incomingRequest.ContentType);
                }
                else if (incomingRequest.HttpMethod.ToLower() == "delete")
                    requestMessage.Method = HttpMethod.Delete;

                // The handler returns before the API answers. The reply is built in the
                // continuation, with the client of this instance even if it is disposed meanwhile.
                var responseClient = this.responseClient;
                this.requestClient
                    .SendAsync(requestMessage).ContinueWith(
                        (taskResult) =>
                        {
                            // The reply is always a POST to the relay, whatever method the
                            // original request used.
                            var responseMessage = new HttpRequestMessage
                            {
                                Method = HttpMethod.Post,
                                RequestUri = new Uri(this.responseUrl),
                                Version = new Version(1, 1),

                            };
                            // Lets the relay match this reply to the request it pushed.
                            responseMessage.Headers.Add("x-requestId", incomingRequest.Id);

                            // A failed or timed-out forward gets the error reply below.
                            var result = taskResult.Status == TaskStatus.RanToCompletion ? taskResult.Result : null;
                            if (result != null)
                            {
                                // Response-only headers (Server, ETag, Location, ...) have no place
                                // in a request and are left out.
                                result.Headers.ToList().ForEach(
                                    h => responseMessage.Headers.TryAddWithoutValidation(h.Key, h.Value));
                                // The API's status code travels in this header because the status
                                // of the POST to the relay is separate from it.
                                responseMessage.Headers.Add("x-statuscode", Convert.ToString((int)result.StatusCode));

                                // The API body is gzipped on the way to the relay, and its content
                                // headers are carried over by CompressedContent.
                                responseMessage.Content = new Utilities.CompressedContent(result.Content, new Utilities.GZipCompressor());

                                responseMessage.Headers.ConnectionClose = false;

                                responseClient.SendAsync(responseMessage);
                            }
                            else
                            {
                                // damit wir nicht ewig auf eine Antwort warten, senden wir eine ungültige Antwort
                                responseMessage.Headers.Add("x-statuscode", Convert.ToString((int)HttpStatusCode.NotImplemented));
                                responseMessage.Content = new Utilities.CompressedContent(new StringContent("Fehler bei der Verarbeitung der Anfrage."), new Utilities.GZipCompressor());
                                responseClient.SendAsync(responseMessage);
                            }

                            Logger.Instance.Debug("Socket.IO Message Response send");
                        });
            }
            catch (Exception e) { Console.WriteLine(e.GetBaseException().ToString()); }
        }

        /// <summary>
        /// The new token is written into the options query before the manager's next attempt. An
        /// empty token still allows the attempt, and only a log line marks it.
        /// </summary>
        void onReconnectAttempt()
        {
            Logger.Instance.Debug("Socket.IO ReconnectAttempt");
            refreshAuthorizationToken();
            if (String.IsNullOrWhiteSpace(this.toolCloudToken))
                Logger.Instance.Debug("Socket.IO ReconnectAttempt - No Token");
        }

        void onDisconnect(object message)
        {
            Logger.Instance.Debug("Socket.IO Disconnect: " + (message != null ? message.ToString() : null));
            Logger.Instance.Info("Disconnect: " + (message != null ? message.ToString() : null));
            // This branch runs only when the disconnect reason is "io server disconnect". After
            // RelayReconnectionDelayMax a new socket is built with a fresh token, unless Dispose
            // has run or the socket is gone by then.
            if (message.ToString() == "io server disconnect")
            {
                Task.Delay(RuntimeConstants.RelayReconnectionDelayMax)
                    .ContinueWith((task) =>
                    {
                        if (this.canReconnect)
                        {
                            if (this.socket != null)
                            {
                                this.refreshAuthorizationToken();
                                this.initClientSocket();
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Answers the relay's liveness check with the company id.
        /// </summary>
        void onCheckingSocketConnection()
        {
            this.socket.Emit("SocketConnectionPersists", this.companyId);
        }

        void onForceDisconnect_BadRequest()
        {
            Logger.Instance.Warn("Die ERP konnte sich nicht mit dem Relay verbinden: BadRequest");
        }

        /// <summary>
        /// Clears both stored values, so HasCredentials becomes false and ConnectToRelay does
        /// nothing until new credentials are stored.
        /// </summary>
        void onForceDisconnect_Blacklisted()
        {
            Logger.Instance.Warn("ERP geblockt");
            new Services.RelayConfigurationService()
                .SetToolCloudCredentials(new ValueObjects.ToolCloudCredentials()
                {
                    CompanyId = "",
                    RefreshToken = "" // Damit die DPL nicht noch mal versucht.
                });
            Disconnect();
        }

        /// <summary>
        /// Handled the same way as Blacklisted: credentials are cleared, then the connection is
        /// dropped.
        /// </summary>
        void onForceDisconnect_UserBlocked()
        {
            Logger.Instance.Warn("User für die ToolCloud gesperrt");
            new Services.RelayConfigurationService()
                .SetToolCloudCredentials(new ValueObjects.ToolCloudCredentials()
                {
                    CompanyId = "",
                    RefreshToken = "" // Damit die DPL nicht noch mal versucht.
                });
            Disconnect();
        }

        /// <summary>
        /// Only refreshes the token in the options. It does not reconnect or disconnect.
        /// </summary>
        void onForceDisconnect_Unauthorized()
        {
            Logger.Instance.Warn("Authorisierung fehlgeschlagenen");
            refreshAuthorizationToken();
        }

        void onForceDisconnect_CanNotUseCompanyId()
        {
            Logger.Instance.Warn("Firmenkenung bereits vergebenen");
            Disconnect();
        }

        void onForceDisconnect_ConnectionAlreadyExists()
        {
            Logger.Instance.Warn("Firmenkenung bereits verbunden");
            Disconnect();
        }

        /// <summary>
        /// Calls the update notification before disposing the connection.
        /// </summary>
        void onForceDisconnect_VersionMismatch()
        {
            RuntimeConstants.UpdateNotificationAction();

            Logger.Instance.Error("ERP-Version wird nicht mehr unterstützt");
            Disconnect();
        }

        void onForceDisconnect_DatabaseOutdated()
        {
            Logger.Instance.Debug("Datenbanken sind nicht aktualisiert");
            Disconnect();
        }

        void onForceDisconnect_Error()
        {
            Logger.Instance.Warn("Fehler bei der Verifizierung am Relay");
            Disconnect();
        }
    }

    /// <summary>
    /// Shape of the JSON in an "ApiRequest" message, filled by JsonConvert in onApiRequest. Every
    /// field is a string, and DatabaseId is parsed to a byte later.
    /// </summary>
    class ApiRequest
    {
        public string Id { get; set; }
        public string Endpoint { get; set; }
        public string HttpMethod { get; set; }
        public string Authorization { get; set; }
        public string Content { get; set; }
        public string ContentType { get; set; }
        public string AcceptedType { get; set; }
        public string DatabaseId { get; set; }
    }
}
