/*
 * Configures log4net for the whole process so messages go, through a timestamped pattern layout,
 * to a log file opened for appending. It then stores a logger for the given type in Instance,
 * which stays null until Init runs.
 */
using System;
using System.IO;

namespace Welrotix.Tools.Logger
{
    public class Logger
    {
        public static log4net.ILog Instance;
        public static void Init(System.Type type, string logFilePath, string logFileName, int logLevel)
        {
            var layout = new log4net.Layout.PatternLayout("%d{dd.MM.yyyy - HH:mm:ss} [%-5level] %type - %m%n");

            // CreateDirectory also creates any missing parent directories.
            if (!Directory.Exists(logFilePath))
            {
                Directory.CreateDirectory(logFilePath);
            }

            // The path is joined by plain concatenation, so logFilePath needs a trailing
            // separator: "logs/" + "app.log" gives "logs/app.log".
            var fileStream = new FileStream(logFilePath + logFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);

            var appender = new log4net.Appender.TextWriterAppender()
            {
                Layout = layout,
                Writer = new StreamWriter(fileStream)
            };
            // A repeated call replaces the appender of the previous one, closing its file.
            log4net.LogManager.GetRepository().ResetConfiguration();
            log4net.Config.BasicConfigurator.Configure(appender);

            log4net.Core.Level logFilter;
            // Higher numbers let more through: 1 keeps only errors, 4 passes everything, and any
            // other value turns logging off.
            switch (logLevel)
            {
                case 1: // ERROR
                    logFilter = log4net.Core.Level.Error;
                    break;

                case 2: // WARNING
                    logFilter = log4net.Core.Level.Warn;
                    break;

                case 3: // INFO
                    logFilter = log4net.Core.Level.Info;
                    break;

                case 4: // DEBUG
                    // All is used rather than Debug, so levels below Debug also pass.
                    logFilter = log4net.Core.Level.All;
                    break;

                default:
                    logFilter = log4net.Core.Level.Off;
                    break;
            }

            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level = logFilter;
            Instance = log4net.LogManager.GetLogger(type);
        }
    }
}
