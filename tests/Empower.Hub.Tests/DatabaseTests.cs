/*
 * Tests the hub's SQLite layer in four areas. These are the version check DatabaseManager runs
 * when created, the renaming of files that lack required tables, and installing and uninstalling
 * provider records. The last is refusing a module whose vid/pid key is not installed. Each test
 * builds its files in a fresh folder with raw SQL. It reads results back as single values through
 * HubFixture.Query.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Brimeto.Empower.Hub.Database;
using Brimeto.Empower.Hub.DataObjects;
using Xunit;

namespace Brimeto.Empower.Hub.Tests
{
    public class DatabaseTests : HubTests
    {
        /// <summary>
        /// The database file name that is checked; a file set aside keeps this name behind a
        /// prefix.
        /// </summary>
        private const string FileName = "empower-hub.db";
        /// <summary>
        /// Schema pieces that are combined to make files with or without the tables verification
        /// looks for.
        /// </summary>
        private const string VersionTable = "CREATE TABLE database_version (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, version INTEGER UNIQUE); ";
        private const string UserTable = "CREATE TABLE user (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL); ";

        public DatabaseTests(HubFixture fixture)
            : base(fixture)
        {
        }

        [Fact]
        public void DatabaseOfAnotherVersion_IsRenamedAsideAndMadeAnew()
        {
            var root = Fixture.NewFolder();
            var folder = Directory.CreateDirectory(Path.Combine(root, "Database")).FullName;
            // Writes a complete schema, but at version 2, so only the version check can reject it.
            Execute(folder, VersionTable + UserTable + "INSERT INTO database_version (version) VALUES (2);");

            // The configured database folder follows the variable, so this start opens the old file.
            Environment.SetEnvironmentVariable(HubFixture.DataVariable, root);
            try
            {
                // Creating and disposing the manager is enough to run the check against the old
                // file.
                new DatabaseManager().Dispose();
            }
            finally
            {
                // Restored so later tests keep using the fixture's own database folder.
                Environment.SetEnvironmentVariable(HubFixture.DataVariable, Fixture.Root);
            }

            // The version 2 file survives under the BAD_VERSION_ prefix.
            Assert.Equal(2, Execute(folder, "SELECT version FROM database_version;", "BAD_VERSION_" + FileName));
            // A new file stands under the original name, at version 1 and with its user table.
            Assert.Equal(1, Execute(folder, "SELECT version FROM database_version;"));
            Assert.Equal(1, Execute(folder, "SELECT COUNT(*) FROM sqlite_master WHERE name = 'user';"));
        }

        /// <summary>
        /// The first row has no version table and the second has no user table; both are renamed.
        /// The third has both tables and is kept.
        /// </summary>
        [Theory]
        [InlineData("CREATE TABLE other (x INTEGER);", "TABLE_MISSING_")]
        [InlineData(VersionTable + "INSERT INTO database_version (version) VALUES (2);", "TABLE_MISSING_")]
        [InlineData(VersionTable + UserTable + "INSERT INTO database_version (version) VALUES (1);", null)]
        public void VerifyDatabase_RenamesAFileWithoutItsTablesFirst_AndKeepsAGoodOne(string schema, string prefix)
        {
            var folder = Fixture.NewFolder();
            Execute(folder, schema);
            var size = new FileInfo(Path.Combine(folder, FileName)).Length;
            // A file already holds the TABLE_MISSING_ name. The size check below shows the rename
            // replaced it with the database, not the text.
            File.WriteAllText(Path.Combine(folder, "TABLE_MISSING_" + FileName), "an earlier copy");

            new SystemDatabaseManager().VerifyDatabase(folder, FileName, ConnectionString(folder, FileName));

            // The file stays under its own name only when no prefix is expected.
            Assert.Equal(prefix == null, File.Exists(Path.Combine(folder, FileName)));
            if (prefix != null)
                Assert.Equal(size, new FileInfo(Path.Combine(folder, prefix + FileName)).Length);
        }

        [Fact]
        public void Uninstall_RemovesOnlyThatPackagesProvider_SoItCanBeInstalledAnew()
        {
            var folder = Fixture.NewFolder();
            using (var connection = new SQLiteConnection(ConnectionString(folder, FileName)))
            {
                connection.Open();
                var system = new SystemDatabaseManager();
                system.Start(connection);
                // Details("a", 1) gives package a.scp, VID and PID 1, and class AProvider; "b"
                // sits at VID and PID 2.
                system.InstallContentProvider(Details("a", 1));
                system.InstallContentProvider(Details("b", 2));
                var a = system.GetContentProviderDetails(1, 1, null);
                // The module is saved under a's key, so uninstalling a must cope with a module
                // that refers to it.
                system.SaveModule(new ModuleEntry { VID = 1, PID = 1, UID = "A-1" }, a.vid_pid_key);

                // An unknown path removes nothing; both packages remain listed.
                system.UninstallContentProvider("/packages/unknown.scp");
                Assert.Equal(new[] { "a.scp", "b.scp" }, system.GetAllInstalledContentProviders());

                // Uninstalling goes by the full package path and leaves b's record alone.
                system.UninstallContentProvider("/packages/a.scp");
                Assert.Equal(new[] { "b.scp" }, system.GetAllInstalledContentProviders());
                Assert.Null(system.GetContentProviderDetails(1, 1, null));
                Assert.Equal("b", system.GetContentProviderDetails(2, 2, null).DefaultFriendlyName);

                // Installing a again after its uninstall works and records its class again.
                system.InstallContentProvider(Details("a", 1));
                Assert.Equal("AProvider", system.GetContentProviderDetails(1, 1, null).ContentProviderClassName);

                // Another package for the same vid/pid takes the provider over.
                system.InstallContentProvider(Details("c", 1));
                var c = system.GetContentProviderDetails(1, 1, null);
                Assert.Equal("CProvider", c.ContentProviderClassName);
                Assert.Equal("/packages/c/c.dll", c.AssemblyPath);
            }
        }

        [Fact]
        public void ModuleForAVidPidNotInstalled_IsRefused_AndLaterCommandsStillRun()
        {
            var folder = Fixture.NewFolder();
            using (var connection = new SQLiteConnection(ConnectionString(folder, FileName)))
            {
                connection.Open();
                var system = new SystemDatabaseManager();
                system.Start(connection);

                // Key 7 belongs to no installed provider, so no module row is written.
                system.SaveModule(new ModuleEntry { VID = 1, PID = 1, UID = "A-1" }, 7);
                // This install still succeeds after the refused save, and its friendly name is
                // read back below.
                system.InstallContentProvider(Details("a", 1));

                Assert.Equal(0, Execute(folder, "SELECT COUNT(*) FROM module;"));
                Assert.Equal("a", system.GetContentProviderDetails(1, 1, null).DefaultFriendlyName);
            }
        }

        #region Private Methods

        private static ProviderDetails Details(string name, int vidPid)
        {
            // The friendly name is the plain name and the VID and PID are both vidPid. For
            // example, "c" and 1 give package c.scp, class CProvider and assembly
            // /packages/c/c.dll.
            return new ProviderDetails(name + ".scp", "/packages/" + name + ".scp", null, null, null, name, vidPid, vidPid, null,
                                       name.ToUpperInvariant() + "Provider", "/packages/" + name + "/" + name + ".dll", "");
        }

        private static string ConnectionString(string folder, string fileName)
        {
            // SQLite connection string for the named file in the folder.
            return string.Format("Data Source={0};Version=3;", Path.Combine(folder, fileName));
        }

        private static long Execute(string folder, string sql, string fileName = FileName)
        {
            // Runs the SQL against the file in folder, by default the main database, and returns
            // the single value HubFixture.Query gives. Here that value is a count or a version.
            return HubFixture.Query(ConnectionString(folder, fileName), sql);
        }

        #endregion
    }
}
