// Stands in for the UI framework the program is built on: an entry of the window's utility bar menu.
using System;

namespace UIFramework.WinDesk.Menu
{
    /// <summary>
    /// An entry of the utility bar menu: its label and icons, whether it can be chosen, and what
    /// choosing it does.
    /// </summary>
    public interface IUtilityBarMenuItem
    {
        string Label { get; }

        /// <summary>
        /// Runs when the entry is chosen.
        /// </summary>
        Action OnSelected { get; }

        /// <summary>
        /// The icon shown while the entry is not selected.
        /// </summary>
        object StandardIcon { get; }

        /// <summary>
        /// The icon shown while the entry is selected.
        /// </summary>
        object SelectedIcon { get; }

        bool Available { get; }
    }
}
