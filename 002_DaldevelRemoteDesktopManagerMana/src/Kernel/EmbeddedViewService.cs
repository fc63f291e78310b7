namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class EmbeddedViewService
    {
        /// <summary>
        /// Entries open in the main window; the console shows none.
        /// </summary>
        public static int ConnectionCount => 0;
    }
}
