/*
 * Tests the workstation tray host end to end under Xvfb. Each test builds a `Startup`, reads its
 * private tray fields by reflection, and clicks context-menu items by their text. It then checks
 * the effect through the core server's HTTP API, through `/proc`, or through the icon shown. The
 * settings and relay tests share a running process or stored credentials with the host, so they
 * clean these up when they finish.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welrotix.Erp.Foundation.Constants;
using Welrotix.Erp.Hosts.WorkstationTray;
using Welrotix.Erp.ToolCloudServices.Services;
using Welrotix.Erp.ToolCloudServices.ValueObjects;
using Xunit;

namespace Welrotix.Tests
{
    /// <summary>
    /// The tray host under Xvfb (DISPLAY set by the test command); its menu is driven as a click would.
    /// </summary>
    public class TrayHostTests
    {
        /// <summary>
        /// Reads a private instance field of `Startup` by name; a wrong name makes `GetField`
        /// return null and the call throw.
        /// </summary>
        static T field<T>(Startup startup, string name)
        {
            return (T)typeof(Startup).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(startup);
        }

        static ToolStripItem menuItem(Startup startup, string text)
        {
            // Matches the item text exactly and returns null when nothing matches, so a caller's
            // `PerformClick` would then throw.
            return field<NotifyIcon>(startup, "trayIcon").ContextMenuStrip.Items.Cast<ToolStripItem>().FirstOrDefault(item => item.Text == text);
        }

        static bool apiAnswers()
        {
            // Blocks on the request; a refused connection arrives wrapped in `AggregateException`
            // and counts as not answering, as does a non-success status.
            try
            {
                using (var client = new HttpClient())
                    return client.GetAsync(RuntimeConstants.CoreServerRequestUrl + "RelayConfiguration/RelayConnectionStatus").Result.IsSuccessStatusCode;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        [Fact]
        public void StartupRunsServicesAndMenuStopsAndStartsThem()
        {
            // The first assertion needs the API up right after construction, with no menu click.
            var startup = new Startup();
            try
            {
                Assert.True(apiAnswers());
                menuItem(startup, "Anhalten").PerformClick();
                Assert.False(apiAnswers());
                Assert.True(menuItem(startup, "Starten").Enabled);
                menuItem(startup, "Starten").PerformClick();
                Assert.True(apiAnswers());
            }
            finally
            {
                // Disposing in `finally` stops the services even when an assertion failed, and the
                // check after it shows that disposal stops them.
                startup.Dispose();
            }
            Assert.False(apiAnswers());
        }

        [Fact]
        public void ExitStopsTheServicesAndHidesTheIcon()
        {
            using (var startup = new Startup())
            {
                menuItem(startup, "Beenden").PerformClick();
                Assert.False(apiAnswers());
                Assert.False(field<NotifyIcon>(startup, "trayIcon").Visible);
            }
        }

        [Fact]
        public void UpdateNotificationInsertsItsMenuItemOnce()
        {
            using (var startup = new Startup())
            {
                // Firing the notification twice checks that a repeated notification adds no second
                // item.
                RuntimeConstants.UpdateNotificationAction();
                RuntimeConstants.UpdateNotificationAction();
                var items = field<NotifyIcon>(startup, "trayIcon").ContextMenuStrip.Items.Cast<ToolStripItem>().ToList();
                Assert.Single(items, item => item.Text == "Mobile Connector aktualisieren");
                // The update item must also be placed at the top of the menu.
                Assert.Equal("Mobile Connector aktualisieren", items[0].Text);
            }
        }

        [Fact]
        public void SettingsItemStartsTheSettingsProgram()
        {
            using (var startup = new Startup())
            {
                menuItem(startup, "Einstellungen (DMC)").PerformClick();
                int? pid = null;
                // Polls up to 50 times, 100 ms apart (about 5 s), scanning numeric `/proc` entries
                // for the stub's command line; an entry whose process ends mid-read throws
                // `IOException` and is skipped.
                for (int attempt = 0; attempt < 50 && pid == null; attempt++, Thread.Sleep(100))
                    pid = Directory.GetDirectories("/proc").Select(dir => Path.GetFileName(dir)).Where(name => name.All(char.IsDigit))
                        .Where(name => { try { return File.ReadAllText("/proc/" + name + "/cmdline").Contains("stubs/dmc/dmc"); } catch (IOException) { return false; } })
                        .Select(name => (int?)int.Parse(name)).FirstOrDefault();
                Assert.NotNull(pid);
                // The launched program is killed so it does not outlive the test.
                System.Diagnostics.Process.GetProcessById(pid.Value).Kill();
            }
        }

        [Fact]
        public void IconShowsWhetherTheRelayHoldsTheConnection()
        {
            // One random token both starts the relay and is stored as the host's credentials.
            string refreshToken = Guid.NewGuid().ToString("N");
            var relay = RelayTests.StartRelay(refreshToken);
            var credentials = new RelayConfigurationService();
            credentials.SetToolCloudCredentials(new ToolCloudCredentials { CompanyId = "Firma-Tray", RefreshToken = refreshToken });
            try
            {
                using (var startup = new Startup())
                {
                    var trayIcon = field<NotifyIcon>(startup, "trayIcon");
                    Func<string, bool> shows = icon =>
                    {
                        // Waits up to 150 × 100 ms (about 15 s) for the tray icon to be the same
                        // `Icon` instance as the named field.
                        for (int i = 0; i < 150 && trayIcon.Icon != field<System.Drawing.Icon>(startup, icon); i++)
                            Thread.Sleep(100);
                        return trayIcon.Icon == field<System.Drawing.Icon>(startup, icon);
                    };
                    Assert.True(shows("onlineIcon"));
                    relay.Kill();
                    Assert.True(shows("offlineIcon"));
                }
            }
            finally
            {
                // Credentials are reset to empty values and the relay is killed if still running,
                // so the next test starts clean.
                credentials.SetToolCloudCredentials(new ToolCloudCredentials { CompanyId = "", RefreshToken = "" });
                if (!relay.HasExited)
                    relay.Kill();
            }
        }
    }
}
