using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Brimeto.Empower.Hub.DataObjects;
using log4net;

namespace Brimeto.Empower.Hub.Database
{
    /// <summary>
    /// System Database Manager class.
    ///
    /// Handles creation of System database, creation of Tables, and maintaining existing Database
    /// </summary>
    class SystemDatabaseManager : IDisposable
	{
        #region Private Fields

        /// <summary>
        /// This must match the version value inserted by _initialVersionSql. A file whose stored
        /// version differs is renamed aside by VerifyDatabase.
        /// </summary>
        private const int DATABASE_VERSION = 1;
        /// <summary>
        /// These are prefixes for the file names an outdated database is renamed to. A later rename
        /// to the same name replaces the earlier copy.
        /// </summary>
        private const string DATABASE_TABLE_MISSING = "TABLE_MISSING_";
        private const string DATABASE_BAD_VERSION = "BAD_VERSION_";
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private SQLiteConnection _dbConnection;

        #endregion Private Fields

        #region SQL String Constants

        private const string _databaseVersionTableSql = @"CREATE TABLE IF NOT EXISTS database_version (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, version INTEGER UNIQUE);";
        /// <summary>
        /// INSERT OR IGNORE together with the UNIQUE version column keeps a single row with version
        /// 1, even when this runs on every start.
        /// </summary>
        private const string _initialVersionSql = @"INSERT OR IGNORE INTO database_version (version) VALUES (1);";
        private const string _vidPidKeyTableSql = @"CREATE TABLE IF NOT EXISTS vid_pid_key (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, vid INTEGER, pid INTEGER);";
        private const string _moduleTableSql = @"CREATE TABLE IF NOT EXISTS  module (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, vid_pid_key INTEGER, uid TEXT, FOREIGN KEY(vid_pid_key) REFERENCES vid_pid_key(Id));";
        private const string _contentProviderTableSql = @"CREATE TABLE IF NOT EXISTS  content_provider (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, content_provider_apk_name TEXT, content_provider_apk_version TEXT, content_provider_class_name TEXT, content_provider_assembly_path TEXT);";
        private const string _moduleProductTableSql = @"CREATE TABLE IF NOT EXISTS  module_product (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, vid_pid_key INTEGER, content_provider_id INTEGER, default_friendly_name TEXT, FOREIGN KEY(vid_pid_key) REFERENCES vid_pid_key(Id), FOREIGN KEY(content_provider_id) REFERENCES content_provider(Id));";
        private const string _packageTableSql = @"CREATE TABLE IF NOT EXISTS  package (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, hash_package_name INTEGER, content_provider_id INTEGER, content_provider_installer_package_name TEXT, FOREIGN KEY(content_provider_id) REFERENCES content_provider(Id));";
        private const string _foreignKeysOn = @"PRAGMA foreign_keys = ON";
        private const string _foreignKeysOff = @"PRAGMA foreign_keys = OFF";

        #endregion SQL String Constants

        #region Public Methods

        /// <summary>
        /// Start System database manager with sqlite database connection
        /// </summary>
        /// <param name="connection">connection to the database</param>
        public void Start(SQLiteConnection connection)
        {
            // The connection is owned by the caller. This class runs every command on it and
            // expects it to be open already.
            _dbConnection = connection;
            LoadDatabase();
        }

        /// <summary>
        /// Verify that the database structure matches expectations
        /// and if not delete it to recreate it
        /// </summary>
        /// <param name="databaseFolder">Database Folder Path</param>
        /// <param name="databaseFileName">Database File Name</param>
        /// <param name="connectionString">Connection String for the database</param>
        public void VerifyDatabase(string databaseFolder, string databaseFileName, string connectionString)
        {
            _log.InfoFormat(@"Checking Database Version. Expected Version: {0}", DATABASE_VERSION);

            // When no file exists, there is nothing to check. The schema is created later by
            // Start, through LoadDatabase.
            if (!File.Exists(Path.Combine(databaseFolder, databaseFileName)))
            {
                _log.Info(@"Database file not found.");
                return;
            }

            string tableSql = @"SELECT name FROM sqlite_master WHERE type='table' AND name='database_version';";
            string userSql = @"SELECT name FROM sqlite_master WHERE type='table' AND name='user';";
            string versionSql = string.Format(@"SELECT version FROM database_version LIMIT 1;");

            bool tableExists = false;
            bool versionCorrect = false;
            long versionNumber = 0;

            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                // The file counts as valid only if both database_version and user exist. Finding
                // database_version alone still leads to the "missing table" path.
                tableExists = CheckTableExists(tableSql, conn);
                if (tableExists)
                {
                    tableExists = CheckTableExists(userSql, conn);
                }
                // This runs even when the tables are missing. A query failure is logged inside and
                // leaves versionNumber at 0, which never equals DATABASE_VERSION.
                CheckDatabaseVersionNumber(versionSql, ref versionNumber, conn);
                versionCorrect = versionNumber == DATABASE_VERSION;
            }

            // The missing-table check is deliberately made before the version check. A file
            // lacking its tables is renamed with the TABLE_MISSING_ prefix even if its version
            // also differs.
            if (!tableExists)
            {
                // missing database version or user table, handle this case.
                HandleDatabaseVersionTableMissing(databaseFolder, databaseFileName);
                return;
            }

            if (!versionCorrect)
            {
                // wrong database version, handle this case.
                HandleIncorrectDatabaseVersion(databaseFolder, databaseFileName, versionNumber);
                return;
            }
        }

        /// <summary>
        /// Save a new module (knox, or printer)
        /// </summary>
        /// <param name="moduleEntry">The metadata of the module</param>
        /// <param name="vid_pid_key">The uid/hash of the module</param>
        public void SaveModule(ModuleEntry moduleEntry, int vid_pid_key)
        {
            // vid_pid_key is an int and is formatted straight into the SQL. The uid goes through a
            // parameter, with null stored as an empty string.
            string sql = string.Format(@"SELECT 1 FROM module WHERE vid_pid_key = {0} AND uid = @uid", vid_pid_key);
            string insertSql = string.Format(@"INSERT INTO module (vid_pid_key, uid) VALUES ({0}, @uid);", vid_pid_key);

            bool hasModule = false;
            using (SQLiteCommand selectCmd = new SQLiteCommand(BuildSqlCommand(sql), _dbConnection))
            {
                selectCmd.Parameters.AddWithValue("@uid", moduleEntry.UID ?? string.Empty);
                LogSqlCommand(selectCmd);
                using (SQLiteDataReader reader = selectCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        hasModule = true;
                        break;
                    }
                }
            }

            // A row with the same key and uid already exists, so nothing is inserted and
            // duplicates are avoided.
            if (hasModule)
                return;

            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(insertSql), _dbConnection))
            {
                try
                {
                    cmd.Parameters.AddWithValue("@uid", moduleEntry.UID ?? string.Empty);
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    RollbackFailedCommand(_dbConnection);
                }
            }
        }

        /// <summary>
        /// Get all the installed content providers for the microexchange
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllInstalledContentProviders()
        {
            var ret = new List<string>();
            string sql = @"SELECT content_provider_apk_name from content_provider";
            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(sql), _dbConnection))
            {
                LogSqlCommand(cmd);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ret.Add(reader.GetString(0));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Get the providers details
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        public ProviderDetails GetContentProviderDetails(int vid, int pid, string uid)
        {
            var vid_pid_key = GetVidPidKey(vid, pid);

            // -1 means the vid/pid pair is unknown, so null is returned without querying.
            if (vid_pid_key == -1)
                return null;

            ProviderDetails ret = null;

            // The query does not filter on uid, even though uid is passed to string.Format. The
            // inner joins require both a module_product and a package row for the provider.
            var sql = string.Format(@"SELECT cp.content_provider_apk_name, p.content_provider_installer_package_name, mp.default_friendly_name, cp.content_provider_class_name, cp.content_provider_assembly_path FROM content_provider cp INNER JOIN module_product mp ON cp.Id = mp.content_provider_id INNER JOIN package p on cp.Id = p.content_provider_id LEFT JOIN module m on mp.vid_pid_key = m.vid_pid_key WHERE mp.vid_pid_key = {0};"
                                    , vid_pid_key, uid);
            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(sql), _dbConnection))
            {
                LogSqlCommand(cmd);

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // With several matching rows, the last one read is returned. GetString throws
                    // on a NULL column, and class name or assembly path may be NULL after an
                    // update.
                    while (reader.Read())
                    {
                        string apkName = reader.GetString(0);
                        string installerName = reader.GetString(1);
                        string friendlyName = reader.GetString(2);
                        string contentProviderClassName = reader.GetString(3);
                        string assemblyPath = reader.GetString(4);

                        ret = new ProviderDetails((int)vid_pid_key, apkName, installerName, null, null, null, friendlyName, vid, pid, uid, contentProviderClassName, assemblyPath, "");
                    }
                }
            }

            _log.InfoFormat("GetContentProviderDetails found: {0}", ret == null ? "Nothing" : ret.DefaultFriendlyName);

            return ret;
        }

        /// <summary>
        /// Install a new content provider
        /// </summary>
        /// <param name="details">Provider Details</param>
        /// <returns>true for success</returns>
        public bool InstallContentProvider(ProviderDetails details)
        {
            _log.InfoFormat("Installing Content Provider: {0} from package: {1}", details.ContentProviderClassName, details.InstallerPackageName);

            // -1 means no vid/pid pair is recorded yet, so a full provider set is created.
            // Otherwise the existing rows are updated in place.
            details.vid_pid_key = (int)GetVidPidKey(details.Vid, details.Pid);

            if (details.vid_pid_key == -1)
            {
                return CreateContentProvider(details);
            }

            return UpdateContentProvider(details);
        }

        /// <summary>
        /// Get the list of content providers in a specific zip or apk file
        /// </summary>
        /// <param name="zipFileName">path to apk (zip) file</param>
        /// <returns></returns>
        public List<string> GetProvidersForZip(string zipFileName)
        {
            _log.InfoFormat("Getting list of ContentProviders in package: {0}", zipFileName);

            // The package is found by the name CreatePackageRecord and UpdateContentProvider store,
            // not by its hash, which depends on the runtime that computed it.
            var ret = new List<string>();

            string sql = @"SELECT content_provider_class_name FROM content_provider cp INNER JOIN package p ON cp.Id = p.content_provider_id WHERE p.content_provider_installer_package_name = @packageName";

            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(sql), _dbConnection))
            {
                cmd.Parameters.AddWithValue("@packageName", zipFileName);
                LogSqlCommand(cmd);

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        try
                        {
                            ret.Add((string)reader["content_provider_class_name"]);
                        }
                        catch (Exception e)
                        {
                            _log.Error(e.Message, e);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// UnInstall an installed content provider
        /// </summary>
        /// <param name="path">name of the apk file</param>
        public void UninstallContentProvider(string path)
        {
            _log.InfoFormat("Uninstalling Content Provider: {0}", path);
            // The package is found by the name CreatePackageRecord stores, or no package row is
            // found and nothing is deleted.
            long contentProviderKey = -1;
            long vidPidKey = -1;

            string sql = @"SELECT content_provider_id FROM package WHERE content_provider_installer_package_name = @packageName;";

            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(sql), _dbConnection))
            {
                cmd.Parameters.AddWithValue("@packageName", path);
                LogSqlCommand(cmd);

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // If several packages share the name, the last row read wins.
                    while (reader.Read())
                    {
                        try
                        {
                            contentProviderKey = (long)reader["content_provider_id"];
                        }
                        catch (Exception) { }
                    }
                }
            }

            // Each lookup depends on the one before it. With no matching package, or no
            // module_product row for the provider, both keys stay -1 and nothing is deleted.
            if (contentProviderKey != -1)
            {
                sql = string.Format(@"SELECT vid_pid_key from module_product WHERE content_provider_id = {0};"
                                , contentProviderKey);

                using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(sql), _dbConnection))
                {
                    LogSqlCommand(cmd);

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // If several module_product rows share the provider, only the last
                        // vid_pid_key read is removed.
                        while (reader.Read())
                        {
                            vidPidKey = (long)reader["vid_pid_key"];
                        }
                    }
                }
            }

            if (vidPidKey != -1)
            {
                // The deletes run in child-before-parent order: module_product and package first,
                // then content_provider, then module, then vid_pid_key. Once foreign keys are on,
                // this order keeps every delete from hitting a row that is still referenced.
                string deleteModuleProduct = string.Format(@"DELETE FROM module_product WHERE vid_pid_key = {0};"
                                , vidPidKey);

                using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(deleteModuleProduct), _dbConnection))
                {
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();

                }

                string deletePackage = string.Format(@"DELETE FROM package WHERE content_provider_id = {0};"
                                , contentProviderKey);


                using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(deletePackage), _dbConnection))
                {
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }

                string deleteContentProvider = string.Format(@"DELETE FROM content_provider WHERE Id = {0};"
                                , contentProviderKey);

                using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(deleteContentProvider), _dbConnection))
                {
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }

                string deleteModuleRecord = string.Format(@"DELETE FROM module WHERE vid_pid_key = {0};"
                                , vidPidKey);

                using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(deleteModuleRecord), _dbConnection))
                {
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }

                string deleteVidPidKey = string.Format(@"DELETE FROM vid_pid_key WHERE Id = {0};"
                                , vidPidKey);

                using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(deleteVidPidKey), _dbConnection))
                {
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }
            }

        }

        #endregion Public Methods

        #region Private Subroutines

        /// <summary>
        /// Handle cases where the database version isnt whats expected doing some migration 
        /// renaming of a file and deleting existing schema
        /// </summary>
        /// <param name="databaseFolder"></param>
        /// <param name="databaseFileName"></param>
        private void HandleIncorrectDatabaseVersion(string databaseFolder, string databaseFileName, long versionNumber)
        {
            _log.InfoFormat(@"Detected incompatible Database Version: {0}.", versionNumber);
            _log.InfoFormat(@"Expected Database Version: {0}, renaming existing file to create database with correct schema and version.", DATABASE_VERSION);
            var existingPath = Path.Combine(databaseFolder, databaseFileName);
            // For example, "system.db" is renamed to "BAD_VERSION_system.db". An earlier file of
            // that name is deleted first, because File.Move fails if the destination already
            // exists.
            var badVersionPath = Path.Combine(databaseFolder, DATABASE_BAD_VERSION + databaseFileName);
            try
            {
                if (File.Exists(badVersionPath))
                {
                    File.Delete(badVersionPath);
                }
                // Move and delete errors are only logged. If the rename fails, the outdated file
                // stays in place and is opened as is.
                File.Move(existingPath, badVersionPath);
            }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Handle when the version table is missing renaming file and creating a new database with the correct
        /// schema 
        /// </summary>
        /// <param name="databaseFolder"></param>
        /// <param name="databaseFileName"></param>
        private void HandleDatabaseVersionTableMissing(string databaseFolder, string databaseFileName)
        {
            _log.Info("DatabaseVersion table not found. Renaming existing file to create database with correct schema.");

            var existingPath = Path.Combine(databaseFolder, databaseFileName);
            // This keeps only the most recent bad copy. An earlier TABLE_MISSING_ file is deleted
            // so that File.Move can succeed.
            var missingVersionPath = Path.Combine(databaseFolder, DATABASE_TABLE_MISSING + databaseFileName);

            try
            {
                if (File.Exists(missingVersionPath))
                {
                    File.Delete(missingVersionPath);
                }
                File.Move(existingPath, missingVersionPath);
            }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Check the database version number
        /// </summary>
        /// <param name="query"></param>
        /// <param name="versionNumber"></param>
        /// <param name="conn"></param>
        private void CheckDatabaseVersionNumber(string query, ref long versionNumber, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(query), conn))
            {
                LogSqlCommand(cmd);

                try
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The column is read as INTEGER, which the provider returns as a boxed
                            // long. Any other type throws, and that is logged here.
                            versionNumber = (long)reader["version"];
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Check if a specific table exists in the database
        /// </summary>
        /// <param name="tableQuery"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        private bool CheckTableExists(string tableQuery, SQLiteConnection conn)
        {
            bool exists = false;
            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(tableQuery), conn))
            {
                try
                {
                    LogSqlCommand(cmd);

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // if we find results the table exists.
                        while (reader.Read())
                        {
                            // A row whose name is null would throw on the cast. That is caught
                            // below and treated as a table that does not exist.
                            exists = !string.IsNullOrEmpty((string)reader["name"]);
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                }
            }
            return exists;
        }

        /// <summary>
        /// Create the content provider record
        /// </summary>
        /// <param name="apkName"></param>
        /// <param name="providerClassName"></param>
        /// <param name="assemblyPath"></param>
        /// <returns>key of the content provider</returns>
        private long CreateContentProviderRecord(string apkName, string providerClassName, string assemblyPath)
        {
            long Id = -1;

            // Returns the new row id, or -1 if nothing was inserted.
            string sql = @"INSERT INTO content_provider (content_provider_apk_name, content_provider_class_name, content_provider_assembly_path) VALUES (@apkName, @providerClassName, @assemblyPath);";

            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(sql), _dbConnection))
            {
                cmd.Parameters.AddWithValue("@apkName", apkName ?? string.Empty);
                cmd.Parameters.AddWithValue("@providerClassName", providerClassName ?? string.Empty);
                cmd.Parameters.AddWithValue("@assemblyPath", assemblyPath ?? string.Empty);

                int ret = cmd.ExecuteNonQuery();

                // LastInsertRowId belongs to the connection, so it must be read right after this
                // insert on the same connection.
                if (ret > 0)
                    Id = _dbConnection.LastInsertRowId;
            }

            return Id;
        }

        /// <summary>
        /// Create a vid pid key
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <returns>row id of the new record</returns>
        private long CreateVidPidKey(int vid, int pid)
        {
            long Id = -1;

            try
            {
                string sql = string.Format(@"INSERT INTO vid_pid_key (vid, pid) values ({0}, {1});", vid, pid);

                using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(sql), _dbConnection))
                {
                    int ret = cmd.ExecuteNonQuery();

                    // The new Id is read from the connection right after the insert, as in
                    // CreateContentProviderRecord. Any error is logged and -1 is returned.
                    if (ret > 0)
                        Id = _dbConnection.LastInsertRowId;
                }
            }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
                RollbackFailedCommand(_dbConnection);
            }

            return Id;
        }

        /// <summary>
        /// Get the vid pid key from the vid pid
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        private long GetVidPidKey(int vid, int pid)
        {
            long Id = -1;

            try
            {
                // LIMIT 1 takes the first match. A failed query is logged and gives -1, which is
                // the same result as a pair that is not found.
                string getSql = string.Format(@"SELECT Id from vid_pid_key WHERE vid = {0} AND pid = {1} LIMIT 1;", vid, pid);

                using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(getSql), _dbConnection))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Id = (long)reader["Id"];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
                RollbackFailedCommand(_dbConnection);
            }

            return Id;

        }

        /// <summary>
        /// create the module product record - tying a vid pid and a content provider together
        /// </summary>
        /// <param name="vidPidKey"></param>
        /// <param name="contentProviderId"></param>
        private void CreateModuleProductRecord(long vidPidKey, long contentProviderId, string defaultFriendlyName)
        {
            string sql = string.Format(@"INSERT INTO module_product (vid_pid_key, content_provider_id, default_friendly_name) VALUES ({0}, {1}, @defaultFriendlyName);"
                , vidPidKey, contentProviderId);

            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(sql), _dbConnection))
            {
                cmd.Parameters.AddWithValue("@defaultFriendlyName", defaultFriendlyName ?? string.Empty);
                LogSqlCommand(cmd);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Create the package record that ties together package name and content provider
        /// </summary>
        /// <param name="contentProviderId">Row id of the content provider in the content_provider table</param>
        /// <param name="packageName">Name of the package to install the content provider from</param>
        private void CreatePackageRecord(long contentProviderId, string packageName)
        {
            string sql = string.Format(@"INSERT INTO package(hash_package_name, content_provider_id, content_provider_installer_package_name) VALUES({0}, {1}, @packageName);"
            , packageName.GetHashCode(), contentProviderId);

            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(sql), _dbConnection))
            {
                cmd.Parameters.AddWithValue("@packageName", packageName);
                LogSqlCommand(cmd);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Update a content provider
        /// </summary>
        /// <param name="details">Provider Details</param>
        /// <returns>true for success</returns>
        private bool UpdateContentProvider(ProviderDetails details)
        {
            // All three updates locate their rows through module_product by vid_pid_key. If no
            // module_product row exists, the subqueries yield NULL and no row matches.
            string sqlPackage = string.Format(@"UPDATE package SET hash_package_name = {0}, content_provider_installer_package_name = @installerPackageName WHERE content_provider_id = (SELECT content_provider_id FROM module_product where vid_pid_key = {1});"
                                            , details.InstallerPackageName.GetHashCode(), details.vid_pid_key);

            string sqlModuleProduct = string.Format(@"UPDATE module_product SET  default_friendly_name = @defaultFriendlyName WHERE vid_pid_key = {0};"
                                            , details.vid_pid_key);

            string sqlContentProvider = string.Format(@"UPDATE content_provider SET content_provider_apk_name = @apkName, content_provider_class_name = @providerClassName, content_provider_assembly_path = @assemblyPath WHERE Id = (SELECT content_provider_id FROM module_product where vid_pid_key = {0});"
                                                , details.vid_pid_key);

            // The three statements are joined into one command text that shares one parameter set.
            // This only works if each statement ends with its semicolon.
            string sql = string.Format(@"{0}{1}{2}", sqlPackage, sqlModuleProduct, sqlContentProvider);

            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(sql), _dbConnection))
            {
                try
                {
                    // No null fallback is applied here; InstallerPackageName is also hashed above,
                    // so it must not be null.
                    cmd.Parameters.AddWithValue("@installerPackageName", details.InstallerPackageName);
                    cmd.Parameters.AddWithValue("@defaultFriendlyName", details.DefaultFriendlyName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@apkName", details.ApkName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@providerClassName", details.ContentProviderClassName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@assemblyPath", details.AssemblyPath ?? string.Empty);
                    LogSqlCommand(cmd);

                    // ExecuteNonQuery sums the changes of all the statements, so one updated row
                    // is enough to count as success.
                    return cmd.ExecuteNonQuery() > 0;
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    RollbackFailedCommand(_dbConnection);
                }

                return false;
            }
        }

        /// <summary>
        /// Create a content provider attach the package details etc
        /// </summary>
        /// <param name="details">Provider Details</param>
        /// <returns>true for success</returns>
        private bool CreateContentProvider(ProviderDetails details)
        {
            // These steps run in order: vid_pid_key, then content_provider, then package, then
            // module_product. Both link rows need the new ids. A failure after the vid_pid_key row
            // removes the rows inserted before it, so a later install creates them anew.
            long vidPidKey = CreateVidPidKey(details.Vid, details.Pid);

            if (vidPidKey == -1)
            {
                return false;
            }

            long contentProviderId = -1;
            try
            {
                contentProviderId = CreateContentProviderRecord(details.ApkName, details.ContentProviderClassName, details.AssemblyPath);

                if (contentProviderId == -1)
                {
                    DeleteContentProviderRecords(vidPidKey, contentProviderId);
                    return false;
                }

                // Neither of these two inserts reports failure; they throw, or insert nothing.
                CreatePackageRecord(contentProviderId, details.InstallerPackageName);

                CreateModuleProductRecord(vidPidKey, contentProviderId, details.DefaultFriendlyName);
            }
            catch
            {
                RollbackFailedCommand(_dbConnection);
                DeleteContentProviderRecords(vidPidKey, contentProviderId);
                throw;
            }

            details.vid_pid_key = (int)vidPidKey;

            return true;
        }

        /// <summary>
        /// Delete the rows a failed CreateContentProvider inserted
        /// </summary>
        /// <param name="vidPidKey">row id of the vid pid key</param>
        /// <param name="contentProviderId">row id of the content provider, or -1</param>
        private void DeleteContentProviderRecords(long vidPidKey, long contentProviderId)
        {
            string sql = @"DELETE FROM module_product WHERE vid_pid_key = @vidPidKey; DELETE FROM package WHERE content_provider_id = @contentProviderId; DELETE FROM content_provider WHERE Id = @contentProviderId; DELETE FROM vid_pid_key WHERE Id = @vidPidKey;";

            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(sql), _dbConnection))
            {
                cmd.Parameters.AddWithValue("@vidPidKey", vidPidKey);
                cmd.Parameters.AddWithValue("@contentProviderId", contentProviderId);
                LogSqlCommand(cmd);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Load the database create tables and structures in the database
        /// </summary>
        private void LoadDatabase()
        {
            _log.Info(@"Loading System Database...");

            // The parent tables are created before the tables whose foreign keys point at them.
            // Foreign keys are switched on last, after the whole schema exists.
            CreateDatabaseVersionTable(_dbConnection);

            CreateVidPidKeyTable(_dbConnection);

            CreateModuleTable(_dbConnection);

            CreateContentProviderTable(_dbConnection);

            CreateModuleProductTable(_dbConnection);

            CreatePackageTable(_dbConnection);

            TurnOnForeignKeys(_dbConnection);
        }

        /// <summary>
        ///  Create the version table and insert version number
        /// </summary>
        /// <param name="connection"></param>
        private void CreateDatabaseVersionTable(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(_databaseVersionTableSql), connection))
            {
                try
                {
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    RollbackFailedCommand(connection);
                }
            }
            using (SQLiteCommand initCmd = new SQLiteCommand(BuildSqlCommand(_initialVersionSql), connection))
            {
                try
                {
                    LogSqlCommand(initCmd);

                    initCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    RollbackFailedCommand(connection);
                }
            }
        }

        /// <summary>
        /// Create the vid pid key table
        /// </summary>
        /// <param name="connection"></param>
        private void CreateVidPidKeyTable(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(_vidPidKeyTableSql), connection))
            {
                try
                {
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    RollbackFailedCommand(connection);
                }
            }

        }

        /// <summary>
        /// Create the module table
        /// </summary>
        /// <param name="connection"></param>
        private void CreateModuleTable(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(_moduleTableSql), connection))
            {
                try
                {
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    RollbackFailedCommand(connection);
                }
            }
        }

        /// <summary>
        /// Create the content provider table
        /// </summary>
        /// <param name="connection"></param>
        private void CreateContentProviderTable(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(_contentProviderTableSql), connection))
            {
                try
                {
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    RollbackFailedCommand(connection);
                }
            }
        }

        /// <summary>
        /// Create the module product table
        /// </summary>
        /// <param name="connection"></param>
        private void CreateModuleProductTable(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(_moduleProductTableSql), connection))
            {
                try
                {
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    RollbackFailedCommand(connection);
                }
            }
        }

        /// <summary>
        /// Create the package table
        /// </summary>
        /// <param name="connection"></param>
        private void CreatePackageTable(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(BuildSqlCommand(_packageTableSql), connection))
            {
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    RollbackFailedCommand(connection);
                }
            }
        }

        /// <summary>
        /// Wrap all sql commands in a BEGIN/END transacation
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        internal static string BuildSqlCommand(string query)
        {
            // Every command text passes through here, so each statement runs inside its own
            // BEGIN/END pair. A trailing semicolon is kept as is; otherwise one is added so that
            // END TRANSACTION starts a new statement. For example, "SELECT 1" becomes "BEGIN
            // TRANSACTION; SELECT 1; END TRANSACTION;". A command that fails before its END is
            // rolled back by RollbackFailedCommand.
            var formattedQuery = query.Trim();
            if (formattedQuery.EndsWith(";"))
                return string.Format(@"BEGIN TRANSACTION; {0} END TRANSACTION;", formattedQuery);

            return string.Format(@"BEGIN TRANSACTION; {0}; END TRANSACTION;", formattedQuery);
        }

        /// <summary>
        /// Roll back the transaction a failed command leaves open: its END TRANSACTION never ran,
        /// and every later BEGIN TRANSACTION on the connection would fail
        /// </summary>
        /// <param name="connection"></param>
        internal static void RollbackFailedCommand(SQLiteConnection connection)
        {
            if (connection != null && !connection.AutoCommit)
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"ROLLBACK TRANSACTION;", connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion Private Subroutines

        #region Debug Log Output

        /// <summary>
        /// Output the text of a command about to be executed
        /// </summary>
        /// <param name="cmd"></param>
        internal static void LogSqlCommand(SQLiteCommand cmd)
        {
            if (_log.IsDebugEnabled)
            {
                _log.DebugFormat("EXECUTING: {0}", cmd.CommandText);
            }
        }

        #endregion Debug Log Output

        #region Turn Off Foreign Key checking
        /// <summary>
        /// Turn on Foreign Key Constraints
        /// </summary>
        /// <param name="connection"></param>
        private void TurnOnForeignKeys(SQLiteConnection connection)
        {
            // SQLite ignores this pragma inside a transaction, so it is not wrapped.
            using (SQLiteCommand cmd = new SQLiteCommand(_foreignKeysOn, connection))
            {
                try
                {
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Turn off Foreign Key Constraints
        /// </summary>
        /// <param name="connection"></param>
        private void TurnOffForeignKeys(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(_foreignKeysOff, connection))
            {
                try
                {
                    LogSqlCommand(cmd);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                }
            }
        }

        #endregion Turn Off Foreign Key checking

        #region Dispose

        public void Dispose()
        {
            _log.Info("Disposing System Database Manager");
            // Only the reference is cleared; the connection is neither closed nor disposed here,
            // because it belongs to the caller.
            _dbConnection = null;
            _log.Info("System Database Manager Disposed");
        }
        #endregion Dispose
    }
}
