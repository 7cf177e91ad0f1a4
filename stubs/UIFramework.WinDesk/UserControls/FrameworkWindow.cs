// Stands in for the UI framework the program is built on: the program's main window frame.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using log4net;
using Microsoft.Win32;

namespace UIFramework.WinDesk.UserControls
{
    /// <summary>
    /// A window that hosts views and follows the Windows tablet (slate) mode: entering it calls
    /// ApplyFullscreen, leaving it calls RevertFullscreen and then OnTabletModeTurnedOff.
    /// </summary>
    public class FrameworkWindow : Window, INotifyPropertyChanged, IWindowFrameHost
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int SM_CONVERTIBLESLATEMODE = 0x2003;

        private bool _isTabletMode;

        #endregion

        #region Pinvokes

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        #endregion

        #region Constructor

        public FrameworkWindow()
        {
            _isTabletMode = ReadTabletMode();
            // Windows announces a change of the slate mode as a settings change.
            SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Tablet Mode

        /// <summary>
        /// Called when tablet mode turns on: the window takes the whole screen.
        /// </summary>
        protected virtual void ApplyFullscreen()
        {
            WindowState = WindowState.Maximized;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
        }

        /// <summary>
        /// Called when tablet mode turns off, before OnTabletModeTurnedOff: the window gets its
        /// frame back.
        /// </summary>
        protected virtual void RevertFullscreen()
        {
            WindowStyle = WindowStyle.SingleBorderWindow;
            ResizeMode = ResizeMode.CanResize;
        }

        /// <summary>
        /// Called when tablet mode has turned off and the window has its frame back.
        /// </summary>
        protected virtual void OnTabletModeTurnedOff()
        {
            _log.Info("Tablet mode turned off");
        }

        private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            bool isTabletMode = ReadTabletMode();
            if (isTabletMode == _isTabletMode)
            {
                return;
            }

            _isTabletMode = isTabletMode;
            if (isTabletMode)
            {
                _log.Info("Tablet mode turned on");
                ApplyFullscreen();
            }
            else
            {
                RevertFullscreen();
                OnTabletModeTurnedOff();
            }
        }

        /// <summary>
        /// The metric is 0 in slate mode and nonzero in laptop mode. Where it can't be read the
        /// window counts as not in tablet mode.
        /// </summary>
        private static bool ReadTabletMode()
        {
            try
            {
                return GetSystemMetrics(SM_CONVERTIBLESLATEMODE) == 0;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        #endregion

        #region Overrides

        protected override void OnClosed(EventArgs e)
        {
            // SystemEvents is static and would keep the window alive.
            SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
            base.OnClosed(e);
        }

        #endregion
    }
}
