// Stands in for the UI framework the program is built on: the base of the program's Application.
using System;
using System.Windows;
using UIFramework.WinDesk.Alerts;

namespace UIFramework.WinDesk.UserControls
{
    /// <summary>
    /// Base of the program's Application; gives each of its windows a modal alert service.
    /// </summary>
    public class FrameworkApplication : Application, IMultiWindowApp
    {
        #region IMultiWindowApp

        public IModalAlertService GetModalAlertService(IntPtr windowHandle)
        {
            return new ModalAlertService(windowHandle);
        }

        #endregion
    }
}
