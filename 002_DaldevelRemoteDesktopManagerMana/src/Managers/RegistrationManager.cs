/*
 * Reports any unsupported feature by showing one fixed resource error message through the UI
 * service.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel.Services;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RegistrationManager
    {
        public static void ShowFeatureNotSupported(ConnectionEngine engine) => UIService.ShowErrorMessage(MsgResources.FeatureNotSupported);
    }
}
