/*
 * Opens one SQLite connection from application settings and shares it between a system-data
 * manager and a user-data manager, then routes module, provider, friendly-name and associated-app
 * calls to whichever of the two holds that data. The constructor does all setup in a fixed order:
 * create the folder, build the connection string, let the system manager verify the database file,
 * open the connection, then start both managers on it. The forwarding methods check that their
 * manager field is still set, so after Dispose they do nothing or return null.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using Brimeto.Empower.Hub.DataObjects;
using log4net;
using System.Data.SQLite;

namespace Brimeto.Empower.Hub.Database
{
    public sealed class DatabaseManager : IDisposable
    {
        #region Private Members

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Built during type initialization, so the folder, file and connection work below runs the
        /// first time the type is used. An exception in the constructor then surfaces as a
        /// type-initialization failure.
        /// </summary>
        private static readonly DatabaseManager _instance = new DatabaseManager();
        private SystemDatabaseManager _systemDatabaseManager;
        private UserDatabaseManager _userDatabaseManager;
        /// <summary>
        /// Owned here and handed to both managers; it is closed only in Dispose, after both
        /// managers are disposed.
        /// </summary>
        private SQLiteConnection _dbConnection;

        /// <summary>
        /// The connection string with the database folder substituted for its {0} placeholder.
        /// </summary>
        private string _databaseConnectionParam;
        private string _databaseFileName;

        #endregion Private Members

        #region Public Methods

        public static DatabaseManager Instance()
        {
            return _instance;
        }

        public DatabaseManager()
        {
            _log.Info("Creating DatabaseManager");

            // Expands %VAR% tokens, so a setting such as "%ProgramData%\Hub" becomes a full path
            // before it is used.
            string databaseFolder = Environment.ExpandEnvironmentVariables(ConfigurationManager.AppSettings["databaseLocation"]);

            // Ensure the folder exists
            if (!Directory.Exists(databaseFolder))
            {
                Directory.CreateDirectory(databaseFolder);
            }

            // Formats the database file location
            _databaseConnectionParam = string.Format(ConfigurationManager.AppSettings["databaseConnectionString"], databaseFolder);
            _databaseFileName = ConfigurationManager.AppSettings["databaseFileName"];

            // Both managers must exist before verification and startup, because the system manager
            // performs the file check.
            _systemDatabaseManager = new SystemDatabaseManager();
            _userDatabaseManager = new UserDatabaseManager();

            // Determine if the database exists
            _systemDatabaseManager.VerifyDatabase(databaseFolder, _databaseFileName, _databaseConnectionParam);

            // Connects To An Existing Database
            ConnectToDatabase();

            // Now setup the tables, if necessary
            _systemDatabaseManager.Start(_dbConnection);
            // Both managers start on the same open connection. The system manager starts first.
            _userDatabaseManager.Start(_dbConnection);
        }

        private void ConnectToDatabase()
        {
            // Must run after VerifyDatabase and before either Start call, since _dbConnection
            // stays null until this line.
            _dbConnection = new SQLiteConnection(_databaseConnectionParam);
            _dbConnection.Open();
        }

        public static int GetAutoUpdate()
        {
            return 0;
        }

        public void SaveModule(ModuleEntry moduleEntry, int vid_pid_key)
        {
            _log.Debug("SaveModule entered");

            if (_systemDatabaseManager != null)
            {
                _log.Debug("Saving Module in System DB");
                _systemDatabaseManager.SaveModule(moduleEntry, vid_pid_key);
            }
        }

        public void SetFriendlyName(int vid_pid_key, string defaultFriendlyName, string newFriendlyName)
        {
            _log.Debug("SetFriendlyName entered");
            if (_userDatabaseManager != null)
            {
                _log.Debug("Setting FriendlyName in User DB");
                // A failed save is only logged and is not reported back to the caller.
                if (!_userDatabaseManager.SaveFriendlyName(vid_pid_key, defaultFriendlyName, newFriendlyName))
                {
                    _log.WarnFormat("Failed to save {0} as the new friendly name", newFriendlyName);
                }
            }
        }

        public void SetAssociatedApp(int vidPidKey, string defaultFriendlyName, int associtedAppSlotId, AssociatedApp associatedApp)
        {
            _log.Debug("SetAssociatedApp entered");
            if (_userDatabaseManager != null)
            {
                _log.Debug("Setting AssociatedApp in User DB");
                _userDatabaseManager.SetAssociatedApp(vidPidKey, defaultFriendlyName, associtedAppSlotId, associatedApp);
            }
        }

        public List<String> GetAllInstalledContentProviders()
        {
            _log.Debug("GetAllInstalledContentProviders entered");
            if (_systemDatabaseManager != null)
            {
                _log.Debug("Getting All Installed ContentProviders from System DB");
                return _systemDatabaseManager.GetAllInstalledContentProviders();
            }
            // Null is returned only once the system manager has been cleared by Dispose.
            return null;
        }

        /// <summary>
        /// A two-stage lookup: the system database supplies the details, including vid_pid_key and
        /// DefaultFriendlyName. Those two values and the details object are then passed to the user
        /// manager. If the system lookup yields null, the user step is skipped and null is
        /// returned.
        /// </summary>
        public ProviderDetails GetContentProviderDetails(int vid, int pid, string uid)
        {
            _log.Debug("GetContentProviderDetails entered");
            if (_systemDatabaseManager != null)
            {
                _log.Debug("Getting ContentProviderDetails from System DB");
                ProviderDetails details = _systemDatabaseManager.GetContentProviderDetails(vid, pid, uid);
                if (details != null && _userDatabaseManager != null)
                {
                    _log.Debug("Getting ContentProviderDetails from User DB");
                    _userDatabaseManager.GetUserDataForModule(details.vid_pid_key, details.DefaultFriendlyName, details);
                }
                _log.InfoFormat("GetContentProviderDetails exited. Results: {0}", details == null ? "Empty" : details.ToString());
                return details;
            }
            return null;
        }

        /// <summary>
        /// details must not be null, because its vid_pid_key and DefaultFriendlyName are read
        /// before the call.
        /// </summary>
        public void GetUserDataDetails(ProviderDetails details)
        {
            _log.Debug("GetUserDataDetails entered");
            if (_userDatabaseManager != null)
            {
                _log.Debug("Getting UserDataDetails from User DB");
                _userDatabaseManager.GetUserDataForModule(details.vid_pid_key, details.DefaultFriendlyName, details);
            }
        }

        public List<string> GetProvidersForZip(string zipFileName)
        {
            _log.Debug("GetProvidersForZip entered");
            if (_systemDatabaseManager != null)
            {
                _log.Debug("Getting ProvidersForZip from System DB");
                return _systemDatabaseManager.GetProvidersForZip(zipFileName);
            }
            return null;
        }

        public void InstallContentProvider(ProviderDetails details)
        {
            _log.Debug("InstallContentProvider entered");
            if (_systemDatabaseManager != null)
            {
                _log.Debug("Installing ContentProvider in System DB");
                _systemDatabaseManager.InstallContentProvider(details);
                // After installing, the same user-data call as the lookup path receives the
                // caller's details object, keyed by its vid_pid_key and default name.
                if (details != null && _userDatabaseManager != null)
                {
                    _log.Debug("Installing ContentProvider in User DB");
                    _userDatabaseManager.GetUserDataForModule(details.vid_pid_key, details.DefaultFriendlyName, details);
                }
            }
        }

        public void UninstallContentProvider(string path)
        {
            _log.Debug("UninstallContentProvider entered");
            // A null or empty path is ignored without logging.
            if (_systemDatabaseManager != null &&
                !string.IsNullOrEmpty(path))
            {
                _log.Debug("Uninstalling ContentProvider from System DB");
                _systemDatabaseManager.UninstallContentProvider(path);
            }
        }

        #endregion Public Methods

        #region IDisposable Support

        /// <summary>
        /// Disposes the user manager, then the system manager, then the connection, so both
        /// managers are finished before the connection they share is closed. Each field is cleared
        /// before its object is disposed, so a second Dispose finds null fields and skips them.
        /// </summary>
        public void Dispose()
        {
            _log.Info("Disposing DatabaseManager");
            var userDatabaseManager = _userDatabaseManager;
            _userDatabaseManager = null;
            if (userDatabaseManager != null)
            {
                userDatabaseManager.Dispose();
                userDatabaseManager = null;
            }

            var systemDatabaseManager = _systemDatabaseManager;
            _systemDatabaseManager = null;
            if (systemDatabaseManager != null)
            {
                systemDatabaseManager.Dispose();
                systemDatabaseManager = null;
            }

            var dbConnection = _dbConnection;
            _dbConnection = null;
            if (dbConnection != null)
            {
                // Closes the connection and then disposes it, releasing the SQLite handle.
                dbConnection.Close();
                dbConnection.Dispose();
                dbConnection = null;
            }
            _log.Info("DatabaseManager Disposed");
        }

        #endregion IDisposable Support
    }
}
