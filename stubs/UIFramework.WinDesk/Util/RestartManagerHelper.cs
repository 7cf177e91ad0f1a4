// Stands in for the UI framework the program is built on: registration with the Windows Restart Manager.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;

namespace UIFramework.WinDesk.Util
{
    public static class RestartManagerHelper
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int RESTART_NO_CRASH = 1,
            RESTART_NO_HANG = 2,
            RESTART_NO_PATCH = 4,
            RESTART_NO_REBOOT = 8;

        private const int S_OK = 0;

        #endregion

        #region Pinvokes

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterApplicationRestart(string pwzCommandline, int dwFlags);

        #endregion

        #region Public Methods

        /// <summary>
        /// Asks Windows to restart the program with the given command-line arguments after it has
        /// been ended by a crash, a hang, an update or a reboot, except for the cases turned off.
        /// Returns true when the registration succeeded.
        /// </summary>
        public static bool RegisterApplicationWithRestartManager(string commandLineArgs, bool noRestartOnCrash, bool noRestartOnHang, bool noRestartOnPatch, bool noRestartOnReboot)
        {
            int flags = (noRestartOnCrash ? RESTART_NO_CRASH : 0)
                | (noRestartOnHang ? RESTART_NO_HANG : 0)
                | (noRestartOnPatch ? RESTART_NO_PATCH : 0)
                | (noRestartOnReboot ? RESTART_NO_REBOOT : 0);

            try
            {
                int result = RegisterApplicationRestart(commandLineArgs, flags);
                if (result != S_OK)
                {
                    _log.WarnFormat("RegisterApplicationRestart failed: 0x{0:X8}", result);
                }
                return result == S_OK;
            }
            catch (DllNotFoundException ex)
            {
                _log.Warn("The Restart Manager is not available.", ex);
                return false;
            }
            catch (EntryPointNotFoundException ex)
            {
                _log.Warn("The Restart Manager is not available.", ex);
                return false;
            }
        }

        #endregion
    }
}
