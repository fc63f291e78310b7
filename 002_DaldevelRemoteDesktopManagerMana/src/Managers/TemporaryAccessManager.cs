using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel.Services;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class TemporaryAccessManager
    {
        private static HashSet<string> grants = new HashSet<string>();

        public static void RefreshCache(ConnectionEngine engine) => grants = engine.DataSource.LoadTemporaryAccess();

        /// <summary>
        /// Granted when the user holds an unexpired grant of that right on the entry; with
        /// prompt, the user is asked before the grant is used and may cancel.
        /// </summary>
        public static TemporaryAccessResult ValidateTemporaryAccess(ConnectionEngine engine, Connection connection, SecurityRoleRight right, bool prompt = false, bool refreshCache = false)
        {
            if (refreshCache)
            {
                RefreshCache(engine);
            }

            if (!grants.Contains(connection.ID + "/" + right))
            {
                return TemporaryAccessResult.AccessDenied;
            }

            if (prompt && !UIService.ShowConfirmationMessage(string.Format(MsgResources.ConfirmUseTemporaryAccessX, connection.Name)))
            {
                return TemporaryAccessResult.Cancelled;
            }

            return TemporaryAccessResult.Granted;
        }
    }
}
