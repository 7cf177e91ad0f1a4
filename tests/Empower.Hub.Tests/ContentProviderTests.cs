/*
 * Tests how the module broker and the content provider manager react to sample packages put into
 * the providers folder, and how the plug-in loader picks provider types out of a folder. Package
 * work is watched in two ways: by waiting on the broker's ModuleModelChanged event, or by polling
 * the database through the fixture. The broker and DatabaseManager are shared instances, so each
 * test removes its event handler in finally. This keeps a later test from being signalled by it.
 * The classes at the end give this test assembly its own providers, so it can be loaded as a
 * plug-in.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brimeto.Empower.Hub.Database;
using Brimeto.Empower.Hub.DataObjects;
using Brimeto.Empower.Hub.SDK;
using ModuleManager;
using SampleContentProvider;
using Xunit;

namespace Brimeto.Empower.Hub.Tests
{
    public class ContentProviderTests : HubTests
    {
        /// <summary>
        /// The assembly the sample package extracts into the fixture's extracted folder. Its
        /// presence shows whether an install, a Stop or a new Initialize has run.
        /// </summary>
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
            // The module is inserted in bay 0 before any package exists, so its model starts
            // without a provider; the claim below has to change that.
            ModuleManagerService.InsertModule(0, HubFixture.SampleVid, HubFixture.SamplePid, "SN-10");
            Assert.Null(broker.GetModelForBay(0).ContentProvider);

            // The claim is the last thing the install does, so it also tells that it is over.
            var claimed = new ManualResetEventSlim();
            Action<int, ModuleModel> onModelChanged = (bay, model) =>
            {
                // Only a bay 0 model that has a provider counts; events with a null model or
                // another bay are ignored.
                if (bay == 0 && model != null && model.ContentProvider != null)
                    claimed.Set();
            };
            // Subscribed before the package is put, so a claim that comes quickly is not missed.
            broker.ModuleModelChanged += onModelChanged;
            try
            {
                Fixture.PutSamplePackage();

                // Wait returns false when the timeout runs out, so a stalled install fails with
                // this message instead of hanging the run.
                Assert.True(claimed.Wait(HubFixture.Timeout), "The dropped package did not claim the module in its bay");
                Assert.Contains(HubFixture.PackageName, DatabaseManager.Instance().GetAllInstalledContentProviders());
                Assert.True(File.Exists(Path.Combine(Fixture.ExtractedFolder, ProviderDll)));
                Assert.Equal("Sample Module", broker.GetModelForBay(0).ProductName);
                // One module row for SN-10 shows the claim also saved the inserted module.
                Assert.Equal(1, Fixture.QueryDatabase("SELECT COUNT(*) FROM module WHERE uid = 'SN-10'"));

                // Deleting the package file is what starts the uninstall checked below.
                File.Delete(Fixture.PackagePath);

                // Removing the vid/pid key is the last step of the uninstall.
                HubFixture.WaitUntil(() => Fixture.QueryDatabase("SELECT COUNT(*) FROM vid_pid_key") == 0, "The deleted package was not uninstalled");
                Assert.DoesNotContain(HubFixture.PackageName, DatabaseManager.Instance().GetAllInstalledContentProviders());
                Assert.False(Directory.Exists(Fixture.ExtractedFolder));
            }
            finally
            {
                // Unsubscribed so later tests' model changes do not reach this handler.
                broker.ModuleModelChanged -= onModelChanged;
            }
        }

        [Fact]
        public void Start_ExtractsInstalledPackagesAgain_AndUninstallsThoseWhosePackageIsGone()
        {
            var broker = ModuleModelBroker.Instance;
            var dll = Path.Combine(Fixture.ExtractedFolder, ProviderDll);
            // The package is put before Initialize, so it is found during startup rather than as a
            // new file.
            Fixture.PutSamplePackage();
            broker.Initialize();
            Assert.True(File.Exists(dll));
            var key = DatabaseManager.Instance().GetContentProviderDetails(HubFixture.SampleVid, HubFixture.SamplePid, null).vid_pid_key;
            broker.Stop();
            // Stop removes the extracted files, so the next Initialize must extract them again.
            Assert.False(Directory.Exists(Fixture.ExtractedFolder));

            broker.Initialize();
            Assert.True(File.Exists(dll));
            // Kept, not installed anew: the user's names and apps hang on this key.
            Assert.Equal(key, DatabaseManager.Instance().GetContentProviderDetails(HubFixture.SampleVid, HubFixture.SamplePid, null).vid_pid_key);
            broker.Stop();

            // The package is deleted while the broker is stopped; only the next Initialize can
            // notice that it is gone.
            File.Delete(Fixture.PackagePath);
            broker.Initialize();
            Assert.DoesNotContain(HubFixture.PackageName, DatabaseManager.Instance().GetAllInstalledContentProviders());
            Assert.Null(DatabaseManager.Instance().GetContentProviderDetails(HubFixture.SampleVid, HubFixture.SamplePid, null));
        }

        [Fact]
        public void SecondPackageForAClaimedModule_ReplacesItsProvider_AndDestroysTheOldOne()
        {
            var broker = ModuleModelBroker.Instance;
            // Starts the broker with the sample module in bay 0 already claimed, so first is the
            // provider the second package must replace.
            var model = Fixture.StartWithSampleModule(0, "SN-11");
            var first = model.ContentProvider;
            var claimed = new ManualResetEventSlim();
            Action<int, ModuleModel> onModelChanged = (bay, changed) =>
            {
                // Any bay's model whose provider differs from the first one counts as the
                // replacement.
                if (changed != null && changed.ContentProvider != first)
                    claimed.Set();
            };
            broker.ModuleModelChanged += onModelChanged;
            var second = Path.Combine(ContentProviderManager.ContentProvidersFolder, "sample-2.scp");
            try
            {
                // Copied beside the folder and then moved in, so the package appears in the
                // providers folder in one step rather than while it is still being written.
                File.Copy(Fixture.PackagePath, Path.Combine(Fixture.Root, "sample-2.scp"));
                File.Move(Path.Combine(Fixture.Root, "sample-2.scp"), second);

                Assert.True(claimed.Wait(HubFixture.Timeout), "The second package did not claim the module");
                // Looks at the replaced provider after the second package has claimed the module.
                Assert.Contains(first.CustomDataCollection, data => data.Prompt == "Module bay" && data.DataType == CustomData.CustomDataType.None);
            }
            finally
            {
                broker.ModuleModelChanged -= onModelChanged;
                File.Delete(second);
                // Waits until no vid/pid key is left, so the next test starts with nothing
                // installed.
                HubFixture.WaitUntil(() => Fixture.QueryDatabase("SELECT COUNT(*) FROM vid_pid_key") == 0, "The second package was not uninstalled");
            }
        }

        [Fact]
        public void PackageWithTwoProviderAssemblies_RecordsEachProviderWithItsOwnAssembly()
        {
            // All three providers serve the sample's VID/PID, so the last one installed is kept.
            Fixture.PutSamplePackage(Path.GetFileName(typeof(PluginProviderBase).Assembly.Location));
            ModuleModelBroker.Instance.Initialize();

            ProviderDetails details;
            // The lookup gives both the loaded provider and its recorded details. If the details
            // pointed at the wrong assembly, the class name and the type would differ.
            var provider = new ContentProviderManager().GetContentProvider(HubFixture.SampleVid, HubFixture.SamplePid, null, out details);

            Assert.NotNull(provider);
            Assert.Equal(details.ContentProviderClassName, provider.GetType().Name);
        }

        [Fact]
        public void LoadAll_PassesOverAbstractProviders()
        {
            var folder = Fixture.NewFolder();
            // Only this test assembly is in the folder. Its abstract base must be passed over,
            // leaving the two concrete providers.
            File.Copy(typeof(PluginProviderBase).Assembly.Location, Path.Combine(folder, "Plugin.dll"));

            ReadOnlyCollection<Assembly> assemblies;
            ReadOnlyCollection<IEmpowerContentProvider> providers;
            Assert.True(ContentProviderLoader.LoadAll(folder, out assemblies, out providers));
            // Sorted by name so the test does not depend on the order LoadAll finds the types in.
            Assert.Equal(new[] { "FirstPluginProvider", "SecondPluginProvider" }, providers.Select(p => p.GetType().Name).OrderBy(name => name));
        }

        [Theory]
        [InlineData("empty")]
        [InlineData("not an assembly")]
        [InlineData("assembly without provider")]
        public void LoadAll_FolderWithoutProvider_FailsWithNulls(string content)
        {
            // Each case leaves the folder in a different state. It may stay empty, hold a .dll
            // that is only text, or hold a real assembly with no provider type.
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

    /// <summary>
    /// Providers of this assembly, for the tests that load it as a plug-in: an abstract base and
    /// two providers in one assembly.
    /// </summary>
    public abstract class PluginProviderBase : SampleModuleProvider
    {
    }

    /// <summary>
    /// Concrete providers with no members of their own; all behaviour comes from
    /// SampleModuleProvider.
    /// </summary>
    public class FirstPluginProvider : PluginProviderBase
    {
    }

    public class SecondPluginProvider : PluginProviderBase
    {
    }
}
