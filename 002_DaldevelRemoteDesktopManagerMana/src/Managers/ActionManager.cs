/*
 * Detaches each given sub-connection by clearing its parent ID and saving it in its own vault.
 * Each save is a separate write, so a failure partway leaves the earlier ones saved.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ActionManager
    {
        public static void UnParentSubConnections(ConnectionEngine engine, Connection[] connections)
        {
            foreach (var connection in connections)
            {
                connection.ParentID = Guid.Empty;
                ConnectionManager.SaveConnection(engine, connection);
            }
        }
    }
}
