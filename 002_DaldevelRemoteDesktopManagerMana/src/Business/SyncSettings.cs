/*
 * Settings of one sync entry, stored in its XML. Domain feeds the LDAP sync and Region the EC2
 * sync; DestinationGroup and EntryMismatchAction steer SyncTypeDescriptor.Sync.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class SyncSettings
    {
        public SyncConnectionType SyncType { get; set; }

        public string ConnectionSubType { get; set; }

        public bool AutomaticSync { get; set; }

        public bool IsSilent { get; set; }

        public string DestinationGroup { get; set; }

        public SyncEntryMismatchAction EntryMismatchAction { get; set; }

        public string EntryMismatchDestinationGroup { get; set; }

        public string EntryMismatchExpirationMessage { get; set; }

        public string Domain { get; set; }

        public string Region { get; set; }
    }
}
