using System.Collections.Generic;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Opens and closes an entry's VPN by its name through the system's VPN control (scutil --nc);
    /// it closes only a VPN that it opened, unless forced.
    /// </summary>
    public static class VPNManager
    {
        private static readonly HashSet<string> opened = new HashSet<string>();

        public static void OpenVPN(ConnectionEngine engine, Connection connection)
        {
            Process.Start("scutil", new[] { "--nc", "start", connection.VPN.VPNName }).WaitForExit();
            opened.Add(connection.VPN.VPNName);
        }

        public static void CloseVPN(ConnectionEngine engine, Connection connection, bool force)
        {
            if (opened.Remove(connection.VPN.VPNName) || force)
            {
                Process.Start("scutil", new[] { "--nc", "stop", connection.VPN.VPNName }).WaitForExit();
            }
        }
    }
}
