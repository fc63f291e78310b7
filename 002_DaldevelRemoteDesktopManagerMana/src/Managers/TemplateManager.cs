/*
 * Holds one process-wide flag, false until some caller sets it.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class TemplateManager
    {
        public static bool FailOnTemplateGroup { get; set; }
    }
}
