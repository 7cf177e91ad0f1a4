// Stands in for the UI framework the program is built on: modal alerts shown over a window.
using System;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace UIFramework.WinDesk.Alerts
{
    /// <summary>
    /// Shows modal alerts.
    /// </summary>
    public interface IModalAlertService
    {
        /// <summary>
        /// Shows an information alert and returns when the user has closed it.
        /// </summary>
        void ShowInfo(AlertViewModel alert);
    }

    /// <summary>
    /// Shows each alert as a system message box owned by one window, so the window stays blocked
    /// until the box is closed.
    /// </summary>
    internal class ModalAlertService : IModalAlertService
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IntPtr _ownerHandle;

        #endregion

        #region Constructor

        /// <param name="ownerHandle">handle of the owning window; IntPtr.Zero shows the box without an owner.</param>
        public ModalAlertService(IntPtr ownerHandle)
        {
            _ownerHandle = ownerHandle;
        }

        #endregion

        #region IModalAlertService

        public void ShowInfo(AlertViewModel alert)
        {
            _log.InfoFormat("Showing alert: {0}", alert.Title);

            // The system box labels its own buttons; the OK button stands for the positive text.
            // A null owner shows the box without one.
            IWin32Window owner = _ownerHandle == IntPtr.Zero ? null : new WindowHandleOwner(_ownerHandle);
            MessageBox.Show(owner, alert.Message, alert.Title, ToMessageBoxButtons(alert.Buttons), MessageBoxIcon.Information);
        }

        #endregion

        #region Private Methods

        private static MessageBoxButtons ToMessageBoxButtons(AlertButtons buttons)
        {
            switch (buttons)
            {
                case AlertButtons.Ok:
                    return MessageBoxButtons.OK;
                default:
                    throw new ArgumentOutOfRangeException(nameof(buttons));
            }
        }

        #endregion

        #region Classes

        /// <summary>
        /// Lets a message box take a window it knows only by handle as its owner.
        /// </summary>
        private class WindowHandleOwner : IWin32Window
        {
            public WindowHandleOwner(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }

        #endregion
    }
}
