namespace Daldevel.RemoteDesktopManager.Business.ServerConnections
{
    public class ActiveDirectorySyncDescriptor : SyncTypeDescriptor
    {
        public override SyncConnectionType ConnectionType => SyncConnectionType.ActiveDirectory;
    }
}
