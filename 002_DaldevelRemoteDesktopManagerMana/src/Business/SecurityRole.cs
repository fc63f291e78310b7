namespace Daldevel.RemoteDesktopManager.Business
{
    public class SecurityRole
    {
        private readonly ConnectionEngine engine;

        public SecurityRole(ConnectionEngine engine) => this.engine = engine;

        /// <summary>
        /// Administrators may run any entry; other users only those in their own vault.
        /// </summary>
        public bool CanExecute(Connection connection)
        {
            return engine.DataSource.IsAdministrator || connection.RepositoryID == engine.DataSource.UserVaultID;
        }
    }
}
