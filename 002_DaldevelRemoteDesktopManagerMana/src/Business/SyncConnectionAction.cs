/*
 * The changes one sync run proposes for its sync entry. Every list defaults to empty rather than
 * null, so callers can iterate any of them.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SyncConnectionAction
    {
        public Connection Source { get; set; }

        public Connection[] NewConnections { get; set; } = Array.Empty<Connection>();

        public Connection[] UpdatedConnections { get; set; } = Array.Empty<Connection>();

        /// <summary>
        /// Unsynced entries taken over by this sync; only their sync mark and item ID changed.
        /// </summary>
        public Connection[] AddedItemIDConnections { get; set; } = Array.Empty<Connection>();

        public Connection[] DeletedConnections { get; set; } = Array.Empty<Connection>();

        public Connection[] MovedConnections { get; set; } = Array.Empty<Connection>();

        public Connection[] ExpiredConnections { get; set; } = Array.Empty<Connection>();
    }
}
