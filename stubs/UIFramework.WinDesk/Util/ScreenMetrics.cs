// Stands in for the UI framework the program is built on: the scale of the display.
using System;
using System.Drawing;
using System.Reflection;
using log4net;

namespace UIFramework.WinDesk.Util
{
    public static class ScreenMetrics
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const double DefaultDpi = 96d;

        private static double _scaleFactor;

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the display's scale factor (its DPI over 96) again and logs it when it changed.
        /// </summary>
        public static void UpdateScaleFactor()
        {
            double scaleFactor;
            using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
            {
                scaleFactor = screen.DpiX / DefaultDpi;
            }

            if (scaleFactor != _scaleFactor)
            {
                _scaleFactor = scaleFactor;
                _log.InfoFormat("Display scale factor: {0}", _scaleFactor);
            }
        }

        #endregion
    }
}
