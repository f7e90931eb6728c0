/*
 * Starts the tray application and runs its message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace Welrotix.Erp.Hosts.WorkstationTray
{
    static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new Startup());
        }
    }
}
