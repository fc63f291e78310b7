/*
 * Holds the current engine for the whole process; AssertNotNull replaces a null engine argument
 * with it.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class EngineCurrencyManager
    {
        public static ConnectionEngine DataSourceEngine { get; set; }

        public static void AssertNotNull(ref ConnectionEngine engine) => engine ??= DataSourceEngine;
    }
}
