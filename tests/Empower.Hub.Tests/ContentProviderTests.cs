using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading;
using Brimeto.Empower.Hub.Database;
using Brimeto.Empower.Hub.SDK;
using ModuleManager;
using Xunit;

namespace Brimeto.Empower.Hub.Tests
{
    public class ContentProviderTests : HubTests
    {
        private const string ProviderDll = "SampleContentProvider.dll";

        public ContentProviderTests(HubFixture fixture)
            : base(fixture)
        {
        }

        [Fact]
        public void PackageDropped_IsInstalledAndClaimsItsModule_AndDeletingItUninstalls()
        {
            var broker = ModuleModelBroker.Instance;
            broker.Initialize();
            ModuleManagerService.InsertModule(0, HubFixture.SampleVid, HubFixture.SamplePid, "SN-10");
            Assert.Null(broker.GetModelForBay(0).ContentProvider);

            // The claim is the last thing the install does, so it also tells that it is over.
            var claimed = new ManualResetEventSlim();
            Action<int, ModuleModel> onModelChanged = (bay, model) =>
            {
                if (bay == 0 && model != null && model.ContentProvider != null)
                    claimed.Set();
            };
            broker.ModuleModelChanged += onModelChanged;
            try
            {
                Fixture.PutSamplePackage();

                Assert.True(claimed.Wait(HubFixture.Timeout), "The dropped package did not claim the module in its bay");
                Assert.Contains(HubFixture.PackageName, DatabaseManager.Instance().GetAllInstalledContentProviders());
                Assert.True(File.Exists(Path.Combine(Fixture.ExtractedFolder, ProviderDll)));
                Assert.Equal("Sample Module", broker.GetModelForBay(0).ProductName);
                Assert.Equal(1, Fixture.QueryDatabase("SELECT COUNT(*) FROM module WHERE uid = 'SN-10'"));

                File.Delete(Fixture.PackagePath);

                // Removing the vid/pid key is the last step of the uninstall.
                HubFixture.WaitUntil(() => Fixture.QueryDatabase("SELECT COUNT(*) FROM vid_pid_key") == 0, "The deleted package was not uninstalled");
                Assert.DoesNotContain(HubFixture.PackageName, DatabaseManager.Instance().GetAllInstalledContentProviders());
                Assert.False(Directory.Exists(Fixture.ExtractedFolder));
            }
            finally
            {
                broker.ModuleModelChanged -= onModelChanged;
            }
        }

        [Fact]
        public void Start_ExtractsInstalledPackagesAgain_AndUninstallsThoseWhosePackageIsGone()
        {
            var broker = ModuleModelBroker.Instance;
            var dll = Path.Combine(Fixture.ExtractedFolder, ProviderDll);
            Fixture.PutSamplePackage();
            broker.Initialize();
            Assert.True(File.Exists(dll));
            var key = DatabaseManager.Instance().GetContentProviderDetails(HubFixture.SampleVid, HubFixture.SamplePid, null).vid_pid_key;
            broker.Stop();
            Assert.False(Directory.Exists(Fixture.ExtractedFolder));

            broker.Initialize();
            Assert.True(File.Exists(dll));
            // Kept, not installed anew: the user's names and apps hang on this key.
            Assert.Equal(key, DatabaseManager.Instance().GetContentProviderDetails(HubFixture.SampleVid, HubFixture.SamplePid, null).vid_pid_key);
            broker.Stop();

            File.Delete(Fixture.PackagePath);
            broker.Initialize();
            Assert.DoesNotContain(HubFixture.PackageName, DatabaseManager.Instance().GetAllInstalledContentProviders());
            Assert.Null(DatabaseManager.Instance().GetContentProviderDetails(HubFixture.SampleVid, HubFixture.SamplePid, null));
        }

        [Theory]
        [InlineData("empty")]
        [InlineData("not an assembly")]
        [InlineData("assembly without provider")]
        public void LoadAll_FolderWithoutProvider_FailsWithNulls(string content)
        {
            var folder = Fixture.NewFolder();
            if (content == "not an assembly")
                File.WriteAllText(Path.Combine(folder, "Broken.dll"), "not a program");
            if (content == "assembly without provider")
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModuleManager.dll"), Path.Combine(folder, "ModuleManager.dll"));

            ReadOnlyCollection<Assembly> assemblies;
            ReadOnlyCollection<IEmpowerContentProvider> providers;
            Assert.False(ContentProviderLoader.LoadAll(folder, out assemblies, out providers));
            Assert.Null(assemblies);
            Assert.Null(providers);
        }
    }
}
