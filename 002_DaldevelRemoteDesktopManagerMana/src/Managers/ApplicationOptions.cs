/*
 * Synchronizer options and their defaults: synchronize on the default action, execution enabled,
 * forced refresh off and a refresh every 5 minutes.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class ApplicationOptions
    {
        public DefaultEntryAction DefaultSynchronizerAction { get; set; } = DefaultEntryAction.SynchronizeConnections;

        public bool SynchronizerEnableExecution { get; set; } = true;

        public bool SynchronizerForceAutomaticRefresh { get; set; }

        /// <summary>
        /// In minutes.
        /// </summary>
        public int SynchronizerAutomaticRefreshTimer { get; set; } = 5;
    }
}
