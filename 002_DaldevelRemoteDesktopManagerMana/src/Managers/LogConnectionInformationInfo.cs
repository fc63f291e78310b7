/*
 * Holds one connection-log record: entry, data source, repository and message.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public record LogConnectionInformationInfo(Connection Connection, string DataSourceID, string RepositoryID, string Message);
}
