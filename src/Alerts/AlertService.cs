using System;
using Brimeto.Empower.Hub.AppResources;

namespace Brimeto.Empower.Hub.Alerts
{
    /// <summary>
    /// Makes the alerts the views show: an information with an OK button, or a question with Yes
    /// and No.
    /// </summary>
    public static class AlertService
    {
        /// <summary>
        /// An alert with one button that closes it.
        /// </summary>
        public static Alert Show(string title, string text)
        {
            return new Alert(title, text, Strings.DialogOkButtonText, string.Empty, null);
        }

        /// <summary>
        /// An alert whose Yes button runs positiveAction and closes it, and whose No button only
        /// closes it.
        /// </summary>
        public static Alert Confirm(string title, string text, Action positiveAction)
        {
            return new Alert(title, text, Strings.DialogYesButtonText, Strings.DialogNoButtonText, positiveAction);
        }
    }
}
