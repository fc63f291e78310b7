using System;
using System.Threading.Tasks;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ThreadManager
    {
        private static readonly object uiThread = new object();

        /// <summary>
        /// Runs the action as the app's UI thread would, one at a time.
        /// </summary>
        public static void Invoke(Action action, bool asynchronous, bool catchErrors, bool showErrors)
        {
            void Run()
            {
                lock (uiThread)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e) when (catchErrors)
                    {
                        LogManager.LogSilentError(e);
                        if (showErrors)
                        {
                            Kernel.Services.UIService.ShowErrorMessage(e.Message);
                        }
                    }
                }
            }

            if (asynchronous)
            {
                Task.Run(Run);
            }
            else
            {
                Run();
            }
        }
    }
}
