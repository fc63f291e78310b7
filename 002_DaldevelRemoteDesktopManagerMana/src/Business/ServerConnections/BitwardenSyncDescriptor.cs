/*
 * Turns the login items of a Bitwarden vault into credential entries. It unlocks the vault through
 * the bw command to get a session key, then lists all items with that session. Each run of bw is a
 * child process that gets the entry's password through the environment. A failing command throws,
 * carrying bw's error text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;

namespace Daldevel.RemoteDesktopManager.Business.ServerConnections
{
    /// <summary>
    /// The login items of a Bitwarden vault, unlocked with the entry's password through the
    /// Bitwarden CLI (bw), as credential entries.
    /// </summary>
    public class BitwardenSyncDescriptor : SyncTypeDescriptor
    {
        public override SyncConnectionType ConnectionType => SyncConnectionType.Bitwarden;

        protected override IEnumerable<Connection> Fetch(Connection connection)
        {
            // The password reaches bw through the environment variable named here, not on the
            // command line. With --raw, the output is just the session key.
            var session = Run(connection, "unlock", "--passwordenv", "BW_PASSWORD", "--raw");
            // The session key from the unlock authorizes this list call.
            var items = JsonDocument.Parse(Run(connection, "list", "items", "--session", session)).RootElement;

            // Items without a login object are skipped. A JSON null user name or password becomes
            // a null string.
            return items.EnumerateArray().Where(i => i.TryGetProperty("login", out var login) && login.ValueKind == JsonValueKind.Object).Select(item => new Connection
            {
                ConnectionType = Business.ConnectionType.Credential,
                SourceItemID = item.GetProperty("id").GetString(),
                Name = item.GetProperty("name").GetString(),
                UserName = item.GetProperty("login").GetProperty("username").GetString(),
                Password = item.GetProperty("login").GetProperty("password").GetString(),
            }).ToArray();
        }

        private static string Run(Connection connection, params string[] arguments)
        {
            // Both streams are redirected so output can be returned and errors reported.
            var start = new ProcessStartInfo("bw", arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            // Set on every call, the list command included.
            start.Environment["BW_PASSWORD"] = connection.Password;
            using var process = Process.Start(start);
            var output = process.StandardOutput.ReadToEnd();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();

            // A nonzero exit code throws with the trimmed error text. The output is trimmed so the
            // session key carries no trailing newline.
            return process.ExitCode == 0 ? output.Trim() : throw new InvalidOperationException(error.Trim());
        }
    }
}
