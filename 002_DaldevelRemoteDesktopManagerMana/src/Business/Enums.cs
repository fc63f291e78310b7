/*
 * Choice values stored in entries and settings. The first member of each enum is the default for a
 * new object, so a new Connection is RDP, takes no offline action and leaves mismatched sync
 * entries alone.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ConnectionType
    {
        RDP,
        /// <summary>
        /// A group entry's Group field holds its own full path.
        /// </summary>
        Group,
        /// <summary>
        /// The type that ConnectionEngine.Sync filters on.
        /// </summary>
        Sync,
        Credential,
    }

    public enum SyncConnectionType
    {
        ActiveDirectory,
        Bitwarden,
        EC2,
    }

    /// <summary>
    /// Decides which list of a SyncConnectionAction gets the entries whose source item is gone;
    /// DoNothing puts them in none.
    /// </summary>
    public enum SyncEntryMismatchAction
    {
        DoNothing,
        Delete,
        Move,
        Expire,
    }

    public enum OpenConnectionMode
    {
        DoNothing,
        Synchronize,
        SynchronizeInTab,
        Edit,
    }

    public enum DefaultEntryAction
    {
        DoNothing,
        SynchronizeConnections,
        SynchronizeConnectionsInTab,
        EditEntry,
    }

    public enum OfflineAction
    {
        None,
        Add,
    }

    public enum VPNMode
    {
        None,
        Connect,
    }

    public enum VPNCloseMode
    {
        ApplicationClose,
        PromptOnClose,
    }

    public enum WaitProgressMode
    {
        Indeterminate,
    }

    public enum SecurityRoleRight
    {
        Synchronize,
    }

    public enum TemporaryAccessResult
    {
        Granted,
        AccessDenied,
        Cancelled,
    }
}
