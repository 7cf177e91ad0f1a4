/*
 * Represents one utility bar menu entry: a label, two icons and an action to run on selection,
 * plus an Available flag, the only member that notifies listeners when it changes.
 */
using System;
using System.ComponentModel;
using UIFramework.WinDesk.Menu;

namespace Brimeto.Empower.Hub.DataObjects
{
    public class UtilityBarMenuItem : IUtilityBarMenuItem, INotifyPropertyChanged
    {
        #region IUtilityBarMenuItem Interface Implemention

        public event PropertyChangedEventHandler PropertyChanged;

        public string Label
        {
            get;
            set;
        }

        public Action OnSelected
        {
            get;
            set;
        }

        public object SelectedIcon
        {
            get;
            set;
        }

        public object StandardIcon
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as true, so a new item is available until a caller clears it.
        /// </summary>
        private bool _available = true;
        public bool Available
        {
            get { return _available; }
            set
            {
                // Raised on every assignment, even when the value is unchanged.
                _available = value;
                RaisePropertyChanged("Available");
            }
        }

        #endregion

        #region Private functions

        private void RaisePropertyChanged(string propertyName)
        {
            // Checks for subscribers before invoking, so raising with no listeners does nothing.
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
