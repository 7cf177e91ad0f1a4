using System;
using System.Configuration;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Brimeto.Empower.Hub.Database;
using ModuleManager;
using SampleContentProvider;
using Xunit;

// The database, the hardware manager, the broker and the Module Manager stand-in are shared by
// the whole process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brimeto.Empower.Hub.Tests
{
    [CollectionDefinition(Name)]
    public class HubCollection : ICollectionFixture<HubFixture>
    {
        public const string Name = "Hub";
    }

    /// <summary>
    /// Points the configured folders at a new temporary folder before anything reads them, and
    /// makes the sample content provider package at run time.
    /// </summary>
    public sealed class HubFixture : IDisposable
    {
        #region Constants

        public const string DataVariable = "EMPOWER_HUB_TEST_DATA";
        public const string PackageName = "sample.scp";
        public const int SampleVid = (int)SampleModuleProvider.VendorId;
        public const int SamplePid = (int)SampleModuleProvider.ProductId;
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        #endregion

        #region Constructor

        public HubFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "empower-hub-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable(DataVariable, Root);

            // The shared database is made here, under Root, before any test can reach it.
            DatabaseManager.Instance();
        }

        #endregion

        #region Properties

        public string Root { get; }

        public string PackagePath
        {
            get { return Path.Combine(ContentProviderManager.ContentProvidersFolder, PackageName); }
        }

        /// <summary>
        /// Where the package is extracted; the loaded provider reads its firmware folder here.
        /// </summary>
        public string ExtractedFolder
        {
            get { return Path.Combine(ContentProviderManager.ContentProvidersFolder, Path.GetFileNameWithoutExtension(PackageName)); }
        }

        #endregion

        #region Methods

        public string NewFolder()
        {
            var folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Packs the built sample provider with the SDK, and any other given built DLLs, into a .scp
        /// and moves it, whole, into the content providers folder.
        /// </summary>
        public void PutSamplePackage(params string[] moreDlls)
        {
            var packed = Path.Combine(NewFolder(), PackageName);
            using (var zip = ZipFile.Open(packed, ZipArchiveMode.Create))
            {
                foreach (var dll in new[] { "SampleContentProvider.dll", "Empower.Hub.SDK.dll" }.Concat(moreDlls))
                {
                    zip.CreateEntryFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), dll);
                }
            }
            Directory.CreateDirectory(ContentProviderManager.ContentProvidersFolder);
            File.Move(packed, PackagePath);
        }

        /// <summary>
        /// Installs the sample package at start, then puts its module into the bay.
        /// </summary>
        public ModuleModel StartWithSampleModule(int bay, string uid)
        {
            PutSamplePackage();
            ModuleModelBroker.Instance.Initialize();
            ModuleManagerService.InsertModule(bay, SampleVid, SamplePid, uid);
            return ModuleModelBroker.Instance.GetModelForBay(bay);
        }

        /// <summary>
        /// Runs a query on its own connection to the database file, so it never shares the
        /// program's connection with a watcher thread.
        /// </summary>
        public long QueryDatabase(string sql)
        {
            var folder = Environment.ExpandEnvironmentVariables(ConfigurationManager.AppSettings["databaseLocation"]);
            return Query(string.Format(ConfigurationManager.AppSettings["databaseConnectionString"], folder), sql);
        }

        public static long Query(string connectionString, string sql)
        {
            using (var connection = new SQLiteConnection(connectionString))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        public static void WaitUntil(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < Timeout)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition(), what);
        }

        /// <summary>
        /// Leaves the broker stopped, the bays empty and no package installed.
        /// </summary>
        public void Reset()
        {
            ModuleModelBroker.Instance.Stop();
            for (int bay = 0; bay < ModuleManagerService.NumberOfBays; bay++)
            {
                if (ModuleManagerService.GetBay(bay).State != BayState.Vacant)
                    ModuleManagerService.RemoveModule(bay);
            }
            if (File.Exists(PackagePath))
                File.Delete(PackagePath);
            DatabaseManager.Instance().UninstallContentProvider(PackagePath);
        }

        public void Dispose()
        {
            Reset();
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        #endregion
    }

    /// <summary>
    /// Each test starts from the state HubFixture.Reset leaves.
    /// </summary>
    [Collection(HubCollection.Name)]
    public abstract class HubTests : IDisposable
    {
        protected HubTests(HubFixture fixture)
        {
            Fixture = fixture;
        }

        protected HubFixture Fixture { get; }

        public void Dispose()
        {
            Fixture.Reset();
        }
    }
}
