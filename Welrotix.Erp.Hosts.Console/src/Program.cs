/*
 * Runs the hosted services from a console window: it prints a text banner, starts the services
 * through OwinServiceLoader, keeps them running until Enter is pressed, then stops them. Stopping
 * runs even when starting fails, and any exception from starting, waiting or stopping ends up in
 * one handler that reports it.
 */
using System;
using Welrotix.Erp.Hosts.Owin;

namespace Welrotix.Erp.Hosts.Console
{
    class Program
    {
        static void Main(string[] args)
        {
            // The outer catch also receives exceptions thrown by StopServices in the inner
            // finally, not only startup failures.
            try
            {
                System.Console.WriteLine("");
                System.Console.WriteLine(@"__________________________________________________");
                System.Console.WriteLine(@"__________________________________________________");
                System.Console.WriteLine(@" _   _                         ______            ");
                System.Console.WriteLine(@"| \ | |                        |  ____|           ");
                System.Console.WriteLine(@"|  \| |  ___  __   __   __ _   | |__   _ __ _ __  ");
                System.Console.WriteLine(@"| . ` | / _ \ \ \ / /  / _` |  |  __| | '__| '_ \ ");
                System.Console.WriteLine(@"| |\  || (_) | \ V /  | (_| |  | |____| |  | |_) |");
                System.Console.WriteLine(@"|_| \_| \___/   \_/    \__,_|  |______|_|  | .__/ ");
                System.Console.WriteLine(@"                                           | |    ");
                System.Console.WriteLine(@"                                           |_|    ");
                System.Console.WriteLine(@"__________________________________________________");
                System.Console.WriteLine(@"__________________________________________________");
                System.Console.WriteLine("");
                try
                {
                    OwinServiceLoader.StartServices();
                    System.Console.WriteLine("");
                    System.Console.WriteLine("Press [Enter] to exit...");
                    // Blocks the main thread so the process, and the started services with it,
                    // stay alive until Enter is pressed.
                    System.Console.ReadLine();
                }
                finally
                {
                    // Runs even if StartServices threw partway, so it may be called with only some
                    // services started.
                    OwinServiceLoader.StopServices();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Beim Initialisieren der Server ist ein Fehler aufgetreten: " + ex.Message);
                System.Console.WriteLine("");
                System.Console.WriteLine("Press [Enter] to exit...");
                // Waits before exiting so the error stays visible in the console window.
                System.Console.ReadLine();
            }

        }

    }
}
