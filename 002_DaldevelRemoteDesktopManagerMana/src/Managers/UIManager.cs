using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The app's messages and progress, on the console.
    /// </summary>
    public static class UIManager
    {
        public static void ShowMessage(string message)
        {
            Console.WriteLine(message);
        }

        public static void ShowWaitProgress(string message, WaitProgressMode mode)
        {
            Console.WriteLine(message + "...");
        }

        public static void HideWaitProgress()
        {
        }
    }
}
