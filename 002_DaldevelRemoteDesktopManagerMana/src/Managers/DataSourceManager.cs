using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataSourceManager
    {
        /// <summary>
        /// The one kind of data source, on MariaDB, is an enterprise data source.
        /// </summary>
        public static bool IsEnterpriseDataSource(ConnectionEngine engine) => engine?.DataSource != null;
    }
}
