using System.Collections.Generic;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Opens and closes an entry's VPN by its name through the system's VPN control (scutil --nc).
    /// </summary>
    public static class VPNManager
    {
        private static readonly HashSet<string> opened = new HashSet<string>();

        public static void OpenVPN(ConnectionEngine engine, Connection connection)
        {
            if (Run("start", connection.VPN.VPNName))
            {
                opened.Add(connection.VPN.VPNName);
            }
        }

        /// <summary>
        /// Closes only a VPN that OpenVPN opened, unless forced.
        /// </summary>
        public static void CloseVPN(ConnectionEngine engine, Connection connection, bool force)
        {
            if ((opened.Remove(connection.VPN.VPNName) || force) && !Run("stop", connection.VPN.VPNName))
            {
                opened.Add(connection.VPN.VPNName);
            }
        }

        private static bool Run(string verb, string name)
        {
            using var process = Process.Start("scutil", new[] { "--nc", verb, name });
            process.WaitForExit();
            return process.ExitCode == 0;
        }
    }
}
