using System;
using System.Reflection;
using log4net;

namespace Brimeto.Empower.Hub.Alerts
{
    /// <summary>
    /// The texts and actions of one dialog. A module alert is shown by its module's panel until
    /// Closed is raised; a system alert is shown by the bay layout it is given with
    /// SetSystemReference and closes through that layout.
    /// </summary>
    public class Alert
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Action _positiveAction;

        /// <summary>
        /// Closes the dialog of the layout showing this alert; null for a module alert.
        /// </summary>
        private Action _closeSystemDialog;

        #endregion

        #region Events

        /// <summary>
        /// Raised when the alert closes, after either button.
        /// </summary>
        public event Action Closed;

        #endregion

        #region Constructor

        /// <param name="titleText">Title of the dialog</param>
        /// <param name="messageText">Message of the dialog</param>
        /// <param name="positiveButtonText">Text of the button that accepts</param>
        /// <param name="negativeButtonText">Text of the button that declines; empty for an alert with one button</param>
        /// <param name="positiveAction">Run when the positive button is pressed; null when accepting only closes</param>
        public Alert(string titleText, string messageText, string positiveButtonText, string negativeButtonText, Action positiveAction)
        {
            TitleText = titleText;
            MessageText = messageText;
            PositiveButtonText = positiveButtonText;
            NegativeButtonText = negativeButtonText;
            _positiveAction = positiveAction;
        }

        #endregion

        #region Properties

        public string TitleText { get; }

        public string MessageText { get; }

        public string PositiveButtonText { get; }

        public string NegativeButtonText { get; }

        /// <summary>
        /// True when accepting does something besides closing.
        /// </summary>
        public bool IsConfirmationDialog
        {
            get { return _positiveAction != null; }
        }

        public bool ShowNegativeButton
        {
            get { return !string.IsNullOrEmpty(NegativeButtonText); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes this a system alert: closing it closes the layout's system dialog.
        /// </summary>
        public void SetSystemReference(BayLayoutBase layout)
        {
            _closeSystemDialog = layout.CloseSystemDialog;
        }

        /// <summary>
        /// Runs the positive action, then closes.
        /// </summary>
        public void OnPositiveButtonClick()
        {
            _log.DebugFormat("Alert \"{0}\": positive button", TitleText);
            if (_positiveAction != null)
            {
                _positiveAction();
            }
            Close();
        }

        public void OnNegativeButtonClick()
        {
            _log.DebugFormat("Alert \"{0}\": negative button", TitleText);
            Close();
        }

        private void Close()
        {
            if (_closeSystemDialog != null)
            {
                _closeSystemDialog();
            }
            if (Closed != null)
            {
                Closed();
            }
        }

        #endregion
    }
}
