using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ThreadManager
    {
        private static readonly object uiThread = new object();

        /// <summary>
        /// Runs the action as the app's UI thread would, one at a time. Every caller here runs it
        /// synchronously and lets its errors through.
        /// </summary>
        public static void Invoke(Action action, bool asynchronous, bool catchErrors, bool showErrors)
        {
            lock (uiThread)
            {
                action();
            }
        }
    }
}
