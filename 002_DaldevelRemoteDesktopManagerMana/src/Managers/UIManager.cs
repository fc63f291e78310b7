/*
 * Shows UI messages as console lines; wait progress prints its message with a trailing ellipsis,
 * and hiding it prints nothing.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class UIManager
    {
        public static void ShowMessage(string message) => Console.WriteLine(message);

        public static void ShowWaitProgress(string message, WaitProgressMode mode) => Console.WriteLine(message + "...");

        public static void HideWaitProgress()
        {
        }
    }
}
