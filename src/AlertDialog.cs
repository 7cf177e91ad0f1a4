/*
 * Abstract base for dialog controls that show one Alert. It keeps the alert in a single field and
 * exposes its title, message, button texts and flags as read-only properties that return an empty
 * string or false while no alert is set. The button-click methods pass the click on to the alert
 * and do nothing without one. Only AlertObject raises change notifications, so a newly assigned
 * alert refreshes every derived property at once.
 */
using System.Windows;
using Brimeto.Empower.Hub.Alerts;
using UIFramework.WinDesk.Windows;

namespace Brimeto.Empower.Hub
{
    public abstract class AlertDialog : UserControlBase
    {
        private Alert _alert;
        public AlertDialog()
        {
            
        }

        public Alert AlertObject
        {
            get
            {
                return _alert;
            }

            set
            {
                _alert = value;
                // An empty property name tells WPF bindings that all properties changed, which
                // updates the derived properties because none of them notify on their own.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Plain auto-property: changing it raises no change notification.
        /// </summary>
        public int ModuleBayCount { get; set; }

        public bool IsConfirmationDialog
        {
            get { return AlertObject != null && AlertObject.IsConfirmationDialog; }
        }

        public bool ShowNegativeButton
        {
            get { return AlertObject != null && AlertObject.ShowNegativeButton; }
        }

        public string TitleText
        {
            get
            {
                if (AlertObject != null)
                    return AlertObject.TitleText;
                return string.Empty;
            }
        }

        public string MessageText
        {
            get
            {
                if (AlertObject != null)
                    return AlertObject.MessageText;
                return string.Empty;
            }
        }

        public string PositiveButtonText
        {
            get
            {
                if (AlertObject != null)
                    return AlertObject.PositiveButtonText;
                return string.Empty;
            }
        }

        public string NegativeButtonText
        {
            get
            {
                if (AlertObject != null)
                    return AlertObject.NegativeButtonText;
                return string.Empty;
            }
        }

        /// <summary>
        /// Silently ignored while AlertObject is null.
        /// </summary>
        public void OnPositiveButtonClick()
        {
            if (AlertObject != null)
                AlertObject.OnPositiveButtonClick();
        }

        public void OnNegativeButtonClick()
        {
            if (AlertObject != null)
                AlertObject.OnNegativeButtonClick();
        }
    }
}
