/*
 * Sends connection-log records to the engine's data source, and appends exceptions with a local
 * sortable timestamp and a level to a log file in the temp folder.
 */
using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class LogManager
    {
        private static readonly string LogFileName = Path.Combine(Path.GetTempPath(), "RemoteDesktopManager.log");

        public static void LogConnectionInformation(ConnectionEngine engine, LogConnectionInformationInfo info) => engine.DataSource.Log(info);

        public static void LogSilentError(Exception e) => Write("ERROR", e);

        public static void LogDebug(Exception e) => Write("DEBUG", e);

        private static void Write(string level, Exception e)
        {
            // Locking the one path instance keeps this process's writers from mixing their
            // records.
            lock (LogFileName)
            {
                File.AppendAllText(LogFileName, $"{DateTime.Now:s} {level} {e}{Environment.NewLine}");
            }
        }
    }
}
