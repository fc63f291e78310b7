/*
 * Reads the repository of the engine that the currency manager marks as current.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RepositoryManager
    {
        public static string RepositoryID => EngineCurrencyManager.DataSourceEngine.RepositoryID;

        public static bool IsCurrentRepository(string dataSourceId, string repositoryId)
        {
            var engine = EngineCurrencyManager.DataSourceEngine;
            // No current engine gives false; otherwise both IDs must match exactly.
            return engine != null && engine.DataSource.IDString == dataSourceId && engine.RepositoryID == repositoryId;
        }
    }
}
