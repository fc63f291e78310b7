/*
 * Runs the engine as a console loop: the engine is published to the currency manager first, then
 * each input line is split into a verb and a name, matched against freshly fetched sync entries,
 * and dispatched on the verb and the chosen mode.
 */
using System;
using System.Linq;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The app on the console: it opens the data source, ticks once a second as the app's idle
    /// timer does, and runs the commands list, open NAME, sync NAME and exit.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var engine = new DataSource(args[0]).Engine;
            EngineCurrencyManager.DataSourceEngine = engine;
            // Ticks run on pool threads alongside the command loop, starting one second in;
            // disposing the timer at exit stops them.
            using var idleTimer = new Timer(_ => SyncTypeManager.Tick(engine), null, 1000, 1000);

            // An entry named on the command line is opened alone; the app exits when it ends.
            AutoOpenManager.CloseOnDisconnnect = args.Length > 1;
            var line = args.Length > 1 ? "open " + args[1] : Console.ReadLine();

            while (line != null && line.Trim() != "exit")
            {
                // For example " open  Web Server" trims and splits into verb open and name Web
                // Server; a line with no space gives an empty name.
                var verb = line.Trim().Split(' ')[0];
                var name = line.Trim().Substring(verb.Length).Trim();
                var entries = SyncTypeManager.SyncConnections(engine);
                var connection = entries.FirstOrDefault(c => c.Name == name);
                // sync always forces Synchronize; other verbs take the default action, which is
                // DoNothing for an unmatched entry.
                var mode = verb == "sync" ? OpenConnectionMode.Synchronize : SyncTypeManager.GetDefaultAction(connection);

                if (verb == "list")
                {
                    foreach (var entry in entries)
                    {
                        var descriptor = SyncTypeManager.Find(entry);
                        // An entry with no matching descriptor prints ?, and one never
                        // synchronized prints an empty date column.
                        Console.WriteLine($"{entry.Name}\t{(descriptor == null ? "?" : SyncTypeManager.GetTypeID(descriptor.ConnectionType, descriptor.SubType))}\t{SyncTypeManager.GetLastSynchronizationDate(entry.ID)}");
                    }
                }
                else if (verb != "open" && verb != "sync")
                {
                    Console.WriteLine("Commands: list, open NAME, sync NAME, exit.");
                }
                else if (connection == null)
                {
                    Console.WriteLine("No sync entry named '" + name + "'.");
                }
                else if (mode == OpenConnectionMode.Synchronize || mode == OpenConnectionMode.SynchronizeInTab)
                {
                    SyncTypeManager.Synchronize(engine, connection);
                }
                else if (mode == OpenConnectionMode.Edit)
                {
                    Console.WriteLine(connection.ToXml());
                }

                line = Console.ReadLine();
            }
        }
    }
}
