using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class GroupConnectionTypeManager
    {
        /// <summary>
        /// Whether another group entry (or, with includeSelf, the same one) has the same path.
        /// </summary>
        public static bool IsDuplicate(ConnectionEngine engine, Connection group, bool includeSelf, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return engine.Connections.Any(c => c.ConnectionType == ConnectionType.Group && (includeSelf || c.ID != group.ID) &&
                string.Equals(c.Group, group.Group, comparison));
        }
    }
}
