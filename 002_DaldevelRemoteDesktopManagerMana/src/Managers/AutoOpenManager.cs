namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class AutoOpenManager
    {
        /// <summary>
        /// Set when the program was started to open one entry: it exits when that entry ends.
        /// </summary>
        public static bool CloseOnDisconnnect { get; set; }
    }
}
