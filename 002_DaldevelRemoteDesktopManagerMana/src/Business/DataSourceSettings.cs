/*
 * Data-source-wide options; all false when the settings row is missing.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataSourceSettings
    {
        public bool EnableSynchronizationByNonAdministrators { get; set; }
    }
}
