/*
 * Runs a Windows tray icon as the application context for the ERP service host. On construction it
 * starts the services, builds a menu with commands to open the connector settings, start, stop and
 * exit, and starts a background task that polls the relay connection every four seconds to switch
 * between the online and offline icons. When the service loader reports an outdated mobile
 * connector through the callback passed at startup, an update item and a separator are added to
 * the top of the menu and a balloon is posted to the UI context. Choosing that item, or clicking
 * that balloon, asks for confirmation before the download link is opened. Disposal cancels the
 * polling, hides the icon and stops the services.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Welrotix.Erp.Hosts.Owin;
using Welrotix.Erp.Hosts.WorkstationTray.Properties;

namespace Welrotix.Erp.Hosts.WorkstationTray
{
    enum NotifyType
    {
        Message,
        Update
    }

    public class Startup : ApplicationContext
    {
        /// <summary>
        /// Opened through Process.Start only after the user answers Yes in the download dialog.
        /// </summary>
        private const string DMC_DOWNLOAD_URL = @"https://downloads.example/mobile/MobileSetup.exe";

        private readonly NotifyIcon trayIcon;
        private readonly ToolStripMenuItem startItem;
        private readonly ToolStripMenuItem stopItem;

        private readonly Icon onlineIcon;
        private readonly Icon offlineIcon;

        private readonly System.Threading.CancellationTokenSource cancellationTokenSource = new System.Threading.CancellationTokenSource();
        private readonly System.Threading.SynchronizationContext uiContext;

        /// <summary>
        /// Set to Update by showUpdateNotification and not reset anywhere in this class, so once an
        /// update notice has appeared, any later balloon click offers the download.
        /// </summary>
        private NotifyType notifyType;
        /// <summary>
        /// Stops the menu item and the balloon click from opening a second confirmation dialog
        /// while one is still open.
        /// </summary>
        private bool messageBoxActive;

        public Startup()
        {
            var icon = Resources.Cloud_Icon;
            onlineIcon = Resources.Cloud_Icon_Online;
            offlineIcon = Resources.Cloud_Icon_Offline;

            startItem = new ToolStripMenuItem("Starten", null, start);
            stopItem = new ToolStripMenuItem("Anhalten", null, stop);

            trayIcon = new NotifyIcon
            {
                Text = "Welrotix ERP Service",
                Icon = icon,
                Visible = true,
                ContextMenuStrip = new ContextMenuStrip()
            };
            // The first control installs the UI thread's context; balloons from service threads go through it.
            uiContext = System.Threading.SynchronizationContext.Current;

            var dmcItem = new ToolStripMenuItem("Einstellungen (DMC)", null, openDmc);
            dmcItem.Font = new Font(dmcItem.Font, dmcItem.Font.Style | FontStyle.Bold);
            trayIcon.ContextMenuStrip.Items.Add(dmcItem);
            trayIcon.ContextMenuStrip.Items.Add("-");
            trayIcon.ContextMenuStrip.Items.Add(startItem);
            trayIcon.ContextMenuStrip.Items.Add(stopItem);
            trayIcon.ContextMenuStrip.Items.Add("-");
            trayIcon.ContextMenuStrip.Items.Add("Beenden", null, exit);

            trayIcon.MouseDoubleClick += trayIconOnMouseDoubleClick;
            trayIcon.BalloonTipClicked += trayIconOnBalloonTipClicked;

            // The callback lets the service loader raise the update notice; the services are
            // started before the menu state and the polling loop are set up.
            OwinServiceLoader.StartServices(showUpdateNotification);
            switchState(true);
            watchConnectionStatus(cancellationTokenSource.Token);
        }

        private void trayIconOnBalloonTipClicked(object sender, EventArgs eventArgs)
        {
            // OR-ing Left into the currently pressed buttons equals Left only when no button other
            // than Left is held, so the click is handled only in that case and only after an
            // update notice.
            if ((Control.MouseButtons | MouseButtons.Left) == MouseButtons.Left && notifyType == NotifyType.Update)
            {
                downloadMobileConnector(sender, eventArgs);
            }
        }

        private void openDmc(object sender, EventArgs eventArgs)
        {
            OwinServiceLoader.StartMobileConnector();
        }

        private void downloadMobileConnector(object sender, EventArgs eventArgs)
        {
            if (!messageBoxActive)
            {
                messageBoxActive = true;
                var result = MessageBox.Show("Möchten Sie jetzt die aktuelle Version herunterladen?",
                                            "Update Download", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    Process.Start(DMC_DOWNLOAD_URL);
                }
                messageBoxActive = false;
            }
        }

        private void showUpdateNotification()
        {
            notifyType = NotifyType.Update;
            // The loader's callback may run off the UI thread, so the menu change is marshalled to
            // the thread that owns the menu.
            if (trayIcon.ContextMenuStrip.InvokeRequired)
            {
                trayIcon.ContextMenuStrip.Invoke(new Action(insertUpdateMenuItem));
            }
            else
            {
                insertUpdateMenuItem();
            }

            var message = "Ihre eingesetzte Mobile Connector-Version wird nicht mehr unterstüzt." + Environment.NewLine + "Klicken Sie hier um ein Update auszuführen.";
            uiContext.Post(state => trayIcon.ShowBalloonTip(30000, "ERP-Information", message, ToolTipIcon.Info), null);
        }

        private void insertUpdateMenuItem()
        {
            // Removing by key first keeps repeated notices from adding duplicate entries; indexes
            // 0 and 1 place the update item and its separator above the settings item.
            trayIcon.ContextMenuStrip.Items.RemoveByKey("UpdateItem");
            trayIcon.ContextMenuStrip.Items.RemoveByKey("UpdateSplitter");
            trayIcon.ContextMenuStrip.Items.Insert(0, new ToolStripMenuItem("Mobile Connector aktualisieren", null, downloadMobileConnector) { Name = "UpdateItem" });
            trayIcon.ContextMenuStrip.Items.Insert(1, new ToolStripSeparator() { Name = "UpdateSplitter" });
        }

        private void trayIconOnMouseDoubleClick(object sender, MouseEventArgs mouseEventArgs)
        {
            openDmc(sender, mouseEventArgs);
        }

        private void start(object sender, EventArgs eventArgs)
        {
            OwinServiceLoader.StartServices();
            switchState(true);
        }

        private void stop(object sender, EventArgs eventArgs)
        {
            OwinServiceLoader.StopServices();
            switchState(false);
        }

        private void exit(object sender, EventArgs eventArgs)
        {
            // Dispose stops the services and hides the icon, which must be gone before the loop ends.
            Dispose();
            Application.Exit();
        }

        private void switchState(bool isServiceRunning)
        {
            // Only one of Start and Stop is enabled at a time, matching the last command issued.
            startItem.Enabled = !isServiceRunning;
            stopItem.Enabled = isServiceRunning;
        }

        private void watchConnectionStatus(System.Threading.CancellationToken token)
        {
            Task.Run(() =>
            {
                do
                {
                    // The delay comes before each check, so the first icon change comes about four
                    // seconds after startup. Cancellation is checked only after each poll, so one
                    // more poll can run after Cancel.
                    Task.Delay(4000).Wait();
                    changeTrayIcon(OwinServiceLoader.IsRelayConnected());
                }
                while (!token.IsCancellationRequested);
            }, token);
        }

        private void changeTrayIcon(bool isConnected)
        {
            trayIcon.Icon = (isConnected) ? onlineIcon : offlineIcon;
        }

        protected override void Dispose(bool disposing)
        {
            // Cancelling first ends the polling loop, so it stops swapping the icon that is hidden
            // on the next line.
            cancellationTokenSource.Cancel();
            trayIcon.Visible = false;
            OwinServiceLoader.StopServices();
            base.Dispose(disposing);
        }
    }
}
