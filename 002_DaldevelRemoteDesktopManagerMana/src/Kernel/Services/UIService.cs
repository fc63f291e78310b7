/*
 * User feedback on the console. Messages and the wait indicator go through UIManager; errors,
 * questions, progress lines and sync results are written to the console directly. ShowWaitProgress
 * runs an action and turns any exception into a logged, displayed error.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    public static class UIService
    {
        public static void ShowMessage(string message) => UIManager.ShowMessage(message);

        public static void ShowErrorMessage(string message) => Console.WriteLine("Error: " + message);

        public static bool ShowConfirmationMessage(string message)
        {
            Console.Write(message + " (y/n) ");
            // Yes only when the trimmed reply starts with y in either case, e.g. "Yes" is true. An
            // empty line or end of input is false.
            return Console.ReadLine()?.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase) == true;
        }

        public static void ShowSyncResult(string message) => Console.WriteLine(message);

        public static void ShowBackgroundWaitProgress(int index, int count, string message) => Console.WriteLine($"{message} {index}/{count}");

        /// <summary>
        /// Runs the action behind the message; an error it throws is shown to the user.
        /// </summary>
        public static void ShowWaitProgress(string message, Action action)
        {
            // The indicator is shown before the action, and nothing here ends it afterwards.
            UIManager.ShowWaitProgress(message, Business.WaitProgressMode.Indeterminate);
            try
            {
                action();
            }
            catch (Exception e)
            {
                // The exception is logged and shown, then swallowed, so the caller continues and
                // cannot tell that the action failed.
                LogManager.LogSilentError(e);
                ShowErrorMessage(e.Message);
            }
        }

        public static void RefreshView()
        {
        }

        /// <summary>
        /// Ends the process with exit code 0.
        /// </summary>
        public static void ExitApplication() => Environment.Exit(0);
    }
}
