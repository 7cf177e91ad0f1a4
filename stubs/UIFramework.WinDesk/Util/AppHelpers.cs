// Stands in for the UI framework the program is built on: running work on the UI thread.
using System;
using System.Windows;

namespace UIFramework.WinDesk.Util
{
    public static class AppHelpers
    {
        /// <summary>
        /// Runs the action on the application's UI thread and waits for it; on that thread it runs
        /// at once.
        /// </summary>
        public static void RunOnUIThread(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}
