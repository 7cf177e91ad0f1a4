using System;
using System.Data.SQLite;
using Brimeto.Empower.Hub.DataObjects;
using log4net;

namespace Brimeto.Empower.Hub.Database
{
    /// <summary>
    /// User Database Manager class.
    ///
    /// Handles creation of the user table and keeps what the user chose for a module: its friendly
    /// name and the apps linked to its three app slots, per vid pid key and default friendly name.
    /// </summary>
    class UserDatabaseManager : IDisposable
    {
        #region Private Fields

        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private SQLiteConnection _dbConnection;

        #endregion Private Fields

        #region SQL String Constants

        /// <summary>
        /// The table name must stay user: SystemDatabaseManager.VerifyDatabase renames a database
        /// without a table of that name aside. One row per vid pid key and default friendly name;
        /// a NULL column is a value the user has not set.
        /// </summary>
        private const string _userTableSql = @"CREATE TABLE IF NOT EXISTS user (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, vid_pid_key INTEGER NOT NULL, default_friendly_name TEXT NOT NULL, user_friendly_name TEXT, app_one_name TEXT, app_one_path TEXT, app_two_name TEXT, app_two_path TEXT, app_three_name TEXT, app_three_path TEXT, UNIQUE(vid_pid_key, default_friendly_name));";
        /// <summary>
        /// Makes sure the row exists before the UPDATE that follows it in the same command.
        /// </summary>
        private const string _insertUserSql = @"INSERT OR IGNORE INTO user (vid_pid_key, default_friendly_name) VALUES (@vidPidKey, @defaultFriendlyName);";
        private const string _updateFriendlyNameSql = @"UPDATE user SET user_friendly_name = @friendlyName WHERE vid_pid_key = @vidPidKey AND default_friendly_name = @defaultFriendlyName;";
        private const string _updateAppOneSql = @"UPDATE user SET app_one_name = @appName, app_one_path = @appPath WHERE vid_pid_key = @vidPidKey AND default_friendly_name = @defaultFriendlyName;";
        private const string _updateAppTwoSql = @"UPDATE user SET app_two_name = @appName, app_two_path = @appPath WHERE vid_pid_key = @vidPidKey AND default_friendly_name = @defaultFriendlyName;";
        private const string _updateAppThreeSql = @"UPDATE user SET app_three_name = @appName, app_three_path = @appPath WHERE vid_pid_key = @vidPidKey AND default_friendly_name = @defaultFriendlyName;";
        private const string _selectUserSql = @"SELECT user_friendly_name, app_one_name, app_one_path, app_two_name, app_two_path, app_three_name, app_three_path FROM user WHERE vid_pid_key = @vidPidKey AND default_friendly_name = @defaultFriendlyName LIMIT 1;";

        #endregion SQL String Constants

        #region Public Methods

        /// <summary>
        /// Start User database manager with sqlite database connection
        /// </summary>
        /// <param name="connection">connection to the database</param>
        public void Start(SQLiteConnection connection)
        {
            // The connection is owned by the caller and is expected to be open already.
            _dbConnection = connection;
            LoadDatabase();
        }

        /// <summary>
        /// Save the friendly name the user gave a module
        /// </summary>
        /// <param name="vid_pid_key">vid pid key of the module</param>
        /// <param name="defaultFriendlyName">default friendly name of the module</param>
        /// <param name="newFriendlyName">name set by the user</param>
        /// <returns>true for success</returns>
        public bool SaveFriendlyName(int vid_pid_key, string defaultFriendlyName, string newFriendlyName)
        {
            string sql = _insertUserSql + _updateFriendlyNameSql;

            using (SQLiteCommand cmd = new SQLiteCommand(SystemDatabaseManager.BuildSqlCommand(sql), _dbConnection))
            {
                try
                {
                    cmd.Parameters.AddWithValue("@vidPidKey", vid_pid_key);
                    cmd.Parameters.AddWithValue("@defaultFriendlyName", defaultFriendlyName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@friendlyName", (object)newFriendlyName ?? DBNull.Value);
                    SystemDatabaseManager.LogSqlCommand(cmd);

                    // The count sums both statements; the UPDATE changes one row whenever the
                    // command succeeds.
                    return cmd.ExecuteNonQuery() > 0;
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    SystemDatabaseManager.RollbackFailedCommand(_dbConnection);
                }

                return false;
            }
        }

        /// <summary>
        /// Save the app linked to one of a module's app slots, or clear the slot
        /// </summary>
        /// <param name="vid_pid_key">vid pid key of the module</param>
        /// <param name="defaultFriendlyName">default friendly name of the module</param>
        /// <param name="slot">app slot, 1 to 3</param>
        /// <param name="associatedApp">the app, or null to clear the slot</param>
        public void SetAssociatedApp(int vid_pid_key, string defaultFriendlyName, int slot, AssociatedApp associatedApp)
        {
            string updateSql;
            switch (slot)
            {
                case 1:
                    updateSql = _updateAppOneSql;
                    break;
                case 2:
                    updateSql = _updateAppTwoSql;
                    break;
                case 3:
                    updateSql = _updateAppThreeSql;
                    break;
                default:
                    _log.WarnFormat("SetAssociatedApp: no app slot {0}", slot);
                    return;
            }

            string sql = _insertUserSql + updateSql;

            using (SQLiteCommand cmd = new SQLiteCommand(SystemDatabaseManager.BuildSqlCommand(sql), _dbConnection))
            {
                try
                {
                    // A cleared slot stores NULL name and path, so GetUserDataForModule leaves it
                    // empty and the provider's default can show again.
                    cmd.Parameters.AddWithValue("@vidPidKey", vid_pid_key);
                    cmd.Parameters.AddWithValue("@defaultFriendlyName", defaultFriendlyName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@appName", (object)associatedApp?.AppName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@appPath", (object)associatedApp?.AppPath ?? DBNull.Value);
                    SystemDatabaseManager.LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    SystemDatabaseManager.RollbackFailedCommand(_dbConnection);
                }
            }
        }

        /// <summary>
        /// Fill the details with the friendly name and apps stored for a module. Only stored values
        /// are set; whatever has nothing stored is left as it is in the details.
        /// </summary>
        /// <param name="vid_pid_key">vid pid key of the module</param>
        /// <param name="defaultFriendlyName">default friendly name of the module</param>
        /// <param name="details">details to fill</param>
        public void GetUserDataForModule(int vid_pid_key, string defaultFriendlyName, ProviderDetails details)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(SystemDatabaseManager.BuildSqlCommand(_selectUserSql), _dbConnection))
            {
                try
                {
                    cmd.Parameters.AddWithValue("@vidPidKey", vid_pid_key);
                    cmd.Parameters.AddWithValue("@defaultFriendlyName", defaultFriendlyName ?? string.Empty);
                    SystemDatabaseManager.LogSqlCommand(cmd);

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The plain setters are used: the Update methods would write the
                            // values straight back.
                            if (!reader.IsDBNull(0))
                            {
                                details.UserSetFriendlyName = reader.GetString(0);
                            }

                            AssociatedApp app = ReadAssociatedApp(reader, 1);
                            if (app != null)
                            {
                                details.AssociatedAppOne = app;
                            }

                            app = ReadAssociatedApp(reader, 3);
                            if (app != null)
                            {
                                details.AssociatedAppTwo = app;
                            }

                            app = ReadAssociatedApp(reader, 5);
                            if (app != null)
                            {
                                details.AssociatedAppThree = app;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    SystemDatabaseManager.RollbackFailedCommand(_dbConnection);
                }
            }
        }

        #endregion Public Methods

        #region Private Subroutines

        /// <summary>
        /// Read an app slot from its name and path columns
        /// </summary>
        /// <param name="reader">reader on a row of the user table</param>
        /// <param name="nameOrdinal">ordinal of the name column; the path column follows it</param>
        /// <returns>the stored app, or null when the slot has no path stored</returns>
        private AssociatedApp ReadAssociatedApp(SQLiteDataReader reader, int nameOrdinal)
        {
            if (reader.IsDBNull(nameOrdinal + 1))
            {
                return null;
            }

            string appName = reader.IsDBNull(nameOrdinal) ? string.Empty : reader.GetString(nameOrdinal);
            string appPath = reader.GetString(nameOrdinal + 1);

            // Only apps the user picked are stored, so none of them is a default application.
            return new AssociatedApp(appName, appPath, false);
        }

        /// <summary>
        /// Load the database create tables and structures in the database
        /// </summary>
        private void LoadDatabase()
        {
            _log.Info(@"Loading User Database...");

            CreateUserTable(_dbConnection);
        }

        /// <summary>
        /// Create the user table
        /// </summary>
        /// <param name="connection"></param>
        private void CreateUserTable(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(SystemDatabaseManager.BuildSqlCommand(_userTableSql), connection))
            {
                try
                {
                    SystemDatabaseManager.LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    SystemDatabaseManager.RollbackFailedCommand(connection);
                }
            }
        }

        #endregion Private Subroutines

        #region Dispose

        public void Dispose()
        {
            _log.Info("Disposing User Database Manager");
            // Only the reference is cleared; the connection belongs to the caller.
            _dbConnection = null;
            _log.Info("User Database Manager Disposed");
        }

        #endregion Dispose
    }
}
