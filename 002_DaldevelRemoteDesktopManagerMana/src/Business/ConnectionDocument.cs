/*
 * Holds the entry's sub-type, stored with the entry's XML.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ConnectionDocument
    {
        public string ConnectionSubType { get; set; }
    }
}
