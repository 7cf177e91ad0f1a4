// Stands in for the UI framework the program is built on: the content of a modal alert.
namespace UIFramework.WinDesk.Alerts
{
    /// <summary>
    /// The buttons a modal alert offers.
    /// </summary>
    public enum AlertButtons
    {
        Ok
    }

    /// <summary>
    /// What a modal alert shows: its title, its message and its buttons with their texts.
    /// </summary>
    public class AlertViewModel
    {
        #region Constructor

        public AlertViewModel(string title, string message, string positiveButtonText, string negativeButtonText, AlertButtons buttons)
        {
            Title = title;
            Message = message;
            PositiveButtonText = positiveButtonText;
            NegativeButtonText = negativeButtonText;
            Buttons = buttons;
        }

        #endregion

        #region Properties

        public string Title { get; }

        public string Message { get; }

        /// <summary>
        /// Text of the button that accepts the alert.
        /// </summary>
        public string PositiveButtonText { get; }

        /// <summary>
        /// Text of the button that declines the alert; unused by a button set without one.
        /// </summary>
        public string NegativeButtonText { get; }

        public AlertButtons Buttons { get; }

        #endregion
    }
}
