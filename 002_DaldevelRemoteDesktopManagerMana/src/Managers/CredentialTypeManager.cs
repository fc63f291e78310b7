using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CredentialTypeManager
    {
        /// <summary>
        /// Copies the user name and password of the linked credential entry onto the entry.
        /// </summary>
        public static void PrepareCredentials(ConnectionEngine engine, Connection connection, Guid credentialConnectionID)
        {
            var credential = credentialConnectionID == Guid.Empty ? null : engine.DataSource.LoadConnection(credentialConnectionID);

            if (credential != null)
            {
                connection.UserName = credential.UserName;
                connection.Password = credential.Password;
            }
        }
    }
}
