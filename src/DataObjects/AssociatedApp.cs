using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;

namespace Brimeto.Empower.Hub.DataObjects
{
    /// <summary>
    /// An application linked to one of a module's three app slots: a name to show, the file to
    /// start, and whether it is one of the content provider's default applications.
    /// </summary>
    public class AssociatedApp
    {
        #region Private Members

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _appName;
        private readonly string _appPath;
        private readonly bool _isDefaultApplication;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// Create a linked application
        /// </summary>
        /// <param name="appName">Name shown for the app</param>
        /// <param name="appPath">Path of the file started by Launch</param>
        /// <param name="isDefaultApplication">true for a default application of the content provider</param>
        public AssociatedApp(string appName, string appPath, bool isDefaultApplication)
        {
            _appName = appName;
            _appPath = appPath;
            _isDefaultApplication = isDefaultApplication;
        }

        #endregion Constructor

        #region Public Properties

        public string AppName
        {
            get => _appName;
        }

        public string AppPath
        {
            get => _appPath;
        }

        public bool IsDefaultApplication
        {
            get => _isDefaultApplication;
        }

        /// <summary>
        /// The icon Windows associates with the file at AppPath, made anew on each read; null when
        /// the file is missing or no icon can be taken from it.
        /// </summary>
        public ImageSource LogoImage
        {
            get
            {
                if (string.IsNullOrEmpty(_appPath) || !File.Exists(_appPath))
                {
                    return null;
                }

                try
                {
                    using (Icon icon = Icon.ExtractAssociatedIcon(_appPath))
                    {
                        if (icon == null)
                        {
                            return null;
                        }
                        // The bitmap is copied out of the icon handle, so the icon can be disposed
                        // once it is made.
                        return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    }
                }
                catch (Exception e)
                {
                    _log.Warn(string.Format("Could not get the icon of {0}", _appPath), e);
                    return null;
                }
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Start the file at AppPath the way the shell opens it
        /// </summary>
        /// <returns>false when the file cannot be started, for example when it is missing</returns>
        public bool Launch()
        {
            _log.InfoFormat("Launching {0}", _appPath);

            try
            {
                // A missing or empty path throws here. Process.Start may return null when the
                // shell hands the file to a program that is already running; that still counts as
                // started.
                Process.Start(new ProcessStartInfo(_appPath) { UseShellExecute = true });
                return true;
            }
            catch (Exception e)
            {
                _log.Error(string.Format("Cannot launch {0}", _appPath), e);
                return false;
            }
        }

        #endregion Public Methods
    }
}
