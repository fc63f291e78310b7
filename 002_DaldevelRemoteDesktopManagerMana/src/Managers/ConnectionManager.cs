/*
 * Entry saving and deletion, plus data-source settings and ID, routed through the data source of
 * an engine. The static properties need EngineCurrencyManager.DataSourceEngine to be set first.
 * Each read of DataSourceSettings queries the database again.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ConnectionManager
    {
        public static DataSourceSettings DataSourceSettings => EngineCurrencyManager.DataSourceEngine.DataSourceSettings;

        public static string DataSourceID => EngineCurrencyManager.DataSourceEngine.DataSource.IDString;

        /// <summary>
        /// Saves into the given vault, else the entry's own, else the engine's.
        /// </summary>
        public static void SaveConnection(ConnectionEngine engine, Connection connection, string repositoryID = null)
        {
            // A null repositoryID keeps the entry's vault; if that is null too, the data source
            // fills in the engine's vault.
            connection.RepositoryID = repositoryID ?? connection.RepositoryID;
            engine.DataSource.SaveConnection(engine, connection);
        }

        public static void DeleteConnection(ConnectionEngine engine, Connection connection) => engine.DataSource.DeleteConnection(connection);
    }
}
