/*
 * VPN options stored with an entry's XML: mode, close behaviour and name.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class VPNSettings
    {
        public VPNMode Mode { get; set; }

        public VPNCloseMode CloseMode { get; set; }

        public string VPNName { get; set; }
    }
}
