/*
 * A view of one vault of a data source; it holds no entries itself. Every read of Connections,
 * Sync or FindSubConnections queries the data source again and builds new objects, so an edit must
 * be saved on the object it was made on. UserEngine and GlobalEngine return new views of other
 * vaults on the same data source.
 */
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entries of one vault of a data source.
    /// </summary>
    public class ConnectionEngine
    {
        public ConnectionEngine(DataSource dataSource, string repositoryID)
        {
            DataSource = dataSource;
            RepositoryID = repositoryID;
        }

        public DataSource DataSource { get; }

        public string RepositoryID { get; }

        /// <summary>
        /// Loads fresh objects on every read, so two reads never share instances.
        /// </summary>
        public Connection[] Connections => DataSource.LoadConnections(RepositoryID);

        public Connection[] Sync => Connections.Where(c => c.ConnectionType == ConnectionType.Sync).ToArray();

        /// <summary>
        /// A new engine on each access, for the login user's personal vault.
        /// </summary>
        public ConnectionEngine UserEngine => new ConnectionEngine(DataSource, DataSource.UserVaultID);

        public ConnectionEngine GlobalEngine => new ConnectionEngine(DataSource, DataSource.GlobalVaultID);

        /// <summary>
        /// A user owns a vault exactly when it is their "user:" vault.
        /// </summary>
        public bool IsAdminOrVaultOwner => DataSource.IsAdministrator || RepositoryID == DataSource.UserVaultID;

        public DataSourceSettings DataSourceSettings => DataSource.LoadSettings();

        public SecurityRole Role => new SecurityRole(this);

        /// <summary>
        /// Reloads the whole vault and keeps direct sub-connections only, not their own
        /// sub-connections.
        /// </summary>
        public List<Connection> FindSubConnections(Connection parent) => Connections.Where(c => c.ParentID == parent.ID).ToList();
    }
}
