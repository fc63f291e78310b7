using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class EngineCurrencyManager
    {
        /// <summary>
        /// The engine of the data source that is open now.
        /// </summary>
        public static ConnectionEngine DataSourceEngine { get; set; }

        public static void AssertNotNull(ref ConnectionEngine engine)
        {
            engine ??= DataSourceEngine;
        }
    }
}
