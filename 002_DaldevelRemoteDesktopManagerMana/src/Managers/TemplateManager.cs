namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class TemplateManager
    {
        /// <summary>
        /// Set while a synchronizer that does not support template groups runs.
        /// </summary>
        public static bool FailOnTemplateGroup { get; set; }
    }
}
