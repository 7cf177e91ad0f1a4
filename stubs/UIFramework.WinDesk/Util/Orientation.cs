// Stands in for the UI framework the program is built on: the rotation of the primary screen.
using System.Windows.Forms;

namespace UIFramework.WinDesk.Util
{
    public static class Orientation
    {
        /// <summary>
        /// The primary screen's rotation when the program first asked for it, at startup.
        /// </summary>
        public static ScreenOrientation StartUpOrientation { get; } = SystemInformation.ScreenOrientation;

        /// <summary>
        /// The primary screen's current rotation.
        /// </summary>
        public static ScreenOrientation NewOrientation
        {
            get { return SystemInformation.ScreenOrientation; }
        }
    }
}
