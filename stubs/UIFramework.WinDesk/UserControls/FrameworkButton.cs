// Stands in for the UI framework the program is built on: its push button.
using System;
using System.Windows.Controls;

namespace UIFramework.WinDesk.UserControls
{
    /// <summary>
    /// A button that raises InputUp when it is pressed, by mouse, touch or keyboard.
    /// </summary>
    public class FrameworkButton : Button
    {
        #region Events

        /// <summary>
        /// Raised when the button is pressed. XAML attaches handlers without parameters to it.
        /// </summary>
        public event Action InputUp;

        #endregion

        #region Overrides

        protected override void OnClick()
        {
            base.OnClick();
            InputUp?.Invoke();
        }

        #endregion
    }
}
