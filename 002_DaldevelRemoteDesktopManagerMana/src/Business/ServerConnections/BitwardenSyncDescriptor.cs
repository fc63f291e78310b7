namespace Daldevel.RemoteDesktopManager.Business.ServerConnections
{
    public class BitwardenSyncDescriptor : SyncTypeDescriptor
    {
        public override SyncConnectionType ConnectionType => SyncConnectionType.Bitwarden;
    }
}
