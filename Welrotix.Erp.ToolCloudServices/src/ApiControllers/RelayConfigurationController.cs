using Welrotix.Erp.Foundation.Extensions;
using Welrotix.Erp.ToolCloudServices.Services;
using Welrotix.Erp.ToolCloudServices.ValueObjects;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Web.Http;

namespace Welrotix.Erp.ToolCloudServices.ApiControllers
{
    /*
     * The rationale behind this api controller is to provide an effective mean of letting the host harness know the url of the tool-cloud relay
     * server it's connecting to.  This mechanism shouldn't be used to allow changing the tool-cloud url or port.
     */
    public class RelayConfigurationController : ApiController
    {
        #region Public HTTP Actions

        /// <summary>
        /// The relay check runs before model validation, so a relayed request gets Unauthorized
        /// even when its body is invalid.
        /// </summary>
        [HttpPut]
        [ActionName("ToolCloudCredentials")]
        public HttpStatusCode SetToolCloudCredentials(ToolCloudCredentials toolCloudCredentials)
        {
            //This service should not be accessible via the relay server
            if (Request.IsAccessingViaToolCloudRelay()) return HttpStatusCode.Unauthorized;
            // Credentials that fail model validation, or are missing, are rejected here and never
            // reach the service.
            if (ModelState.IsValid == false || toolCloudCredentials == null) return HttpStatusCode.BadRequest;

            //Store the connection parameters that allow connecting to the relay server
            var configurationService = new RelayConfigurationService();
            configurationService.SetToolCloudCredentials(toolCloudCredentials);

            return HttpStatusCode.OK;
        }

        /// <summary>
        /// Reading the status has no relay check, so it also answers requests arriving through the
        /// relay.
        /// </summary>
        [HttpGet]
        [ActionName("RelayConnectionStatus")]
        public RelayConnectionStatus GetRelayConnectionStatus()
        {
            //Get the connection status
            var configurationService = new RelayConfigurationService();
            return configurationService.GetConnectionStatus();
        }

        /// <summary>
        /// POST opens and DELETE closes the same RelayConnection action, so the HTTP verb alone
        /// selects the behaviour.
        /// </summary>
        [HttpPost]
        [ActionName("RelayConnection")]
        public HttpStatusCode OpenRelayConnection()
        {
            //This service should not be accessible via the relay server
            if (Request.IsAccessingViaToolCloudRelay()) return HttpStatusCode.Unauthorized;

            //Open a connection to the relay
            var configurationService = new RelayConfigurationService();
            // OK is returned once this call returns; it does not report whether the relay actually
            // connected.
            configurationService.ConnectToRelay();

            return HttpStatusCode.OK;
        }

        [HttpDelete]
        [ActionName("RelayConnection")]
        public HttpStatusCode CloseRelayConnection()
        {
            //This service should not be accessible via the relay server
            if (Request.IsAccessingViaToolCloudRelay()) return HttpStatusCode.Unauthorized;

            //Close the connection to the relay
            var configurationService = new RelayConfigurationService();
            configurationService.DisconnectFromRelay();

            return HttpStatusCode.OK;
        }

        #endregion
    }
}
