using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class LogConnectionInformationInfo
    {
        public LogConnectionInformationInfo(Connection connection, string dataSourceID, string repositoryID, string message)
        {
            Connection = connection;
            DataSourceID = dataSourceID;
            RepositoryID = repositoryID;
            Message = message;
        }

        public Connection Connection { get; }

        public string DataSourceID { get; }

        public string RepositoryID { get; }

        public string Message { get; }
    }
}
