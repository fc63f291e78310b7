namespace Daldevel.RemoteDesktopManager.Business.ServerConnections
{
    public class EC2SyncDescriptor : SyncTypeDescriptor
    {
        public override SyncConnectionType ConnectionType => SyncConnectionType.EC2;
    }
}
