using System;
using System.Diagnostics;
using Microsoft.Owin.Hosting;
using Welrotix.Erp.Foundation.Constants;
using Welrotix.Erp.ToolCloudServices;
using Welrotix.Erp.ToolCloudServices.Services;
using Welrotix.Tools.Logger;

namespace Welrotix.Erp.Hosts.Owin
{
    /// <summary>
    /// Starts and stops the services of both hosts: the OWIN web app with the token endpoint and the
    /// Web API on the configured port of this machine.
    /// </summary>
    public static class OwinServiceLoader
    {
        private static IDisposable webApp;

        public static void StartServices(Action updateNotification = null)
        {
            if (updateNotification != null)
                RuntimeConstants.UpdateNotificationAction = updateNotification;

            Logger.Init(typeof(OwinServiceLoader), RuntimeConstants.LogFilePath, RuntimeConstants.LogFileName, RuntimeConstants.LogLevel);

            webApp = WebApp.Start("http://+:" + RuntimeConstants.CoreServerPort, Startup.Configuration);
            Logger.Instance.Info("Web API gestartet auf Port " + RuntimeConstants.CoreServerPort);
            // Connects to the relay when credentials are stored.
            new RelayConfigurationService().ConnectToRelay();
        }

        public static void StopServices()
        {
            if (webApp != null)
            {
                RelayDispatcher.Disconnect();
                webApp.Dispose();
                webApp = null;
            }
        }

        /// <summary>
        /// Starts the settings program (DMC) named by the settings.
        /// </summary>
        public static void StartMobileConnector()
        {
            Process.Start(new ProcessStartInfo(RuntimeConstants.MobileConnectorPath) { UseShellExecute = false });
        }

        public static bool IsRelayConnected()
        {
            return RelayDispatcher.IsConnected;
        }
    }
}
