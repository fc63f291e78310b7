/*
 * Reports the count of embedded open connections, always zero here.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class EmbeddedViewService
    {
        public static int ConnectionCount => 0;
    }
}
