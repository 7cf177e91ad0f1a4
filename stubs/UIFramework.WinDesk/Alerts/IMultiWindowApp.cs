// Stands in for the UI framework the program is built on: the application's access to modal alerts.
using System;

namespace UIFramework.WinDesk.Alerts
{
    /// <summary>
    /// An application whose windows can each show modal alerts.
    /// </summary>
    public interface IMultiWindowApp
    {
        /// <summary>
        /// Returns the service that shows modal alerts owned by the window with the given handle.
        /// </summary>
        IModalAlertService GetModalAlertService(IntPtr windowHandle);
    }
}
