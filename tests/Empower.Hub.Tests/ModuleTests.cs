/*
 * Drives modules through the shared broker and the module manager. It checks that a module
 * matching the installed sample package gets a model carrying that provider, and that firmware is
 * checked, downloaded and installed in that order. It also checks that linked apps and user-set
 * names reach the database, where a fresh DatabaseManager reads them back, and which bay states
 * make the broker drop a model. Each test starts from the reset state, so it installs the package
 * and fills the bays itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.Empower.Hub.AppResources;
using Brimeto.Empower.Hub.Database;
using Brimeto.Empower.Hub.DataObjects;
using Brimeto.Empower.Hub.Util;
using ModuleManager;
using Xunit;

namespace Brimeto.Empower.Hub.Tests
{
    public class ModuleTests : HubTests
    {
        public ModuleTests(HubFixture fixture)
            : base(fixture)
        {
        }

        #region Jobs

        [Fact]
        public void ModuleWithInstalledProvider_GetsAModelWithIt_AndRemovalReleasesIt()
        {
            var broker = ModuleModelBroker.Instance;
            var changes = new List<Tuple<int, ModuleModel>>();
            // Records every bay and model pair the broker raises, so the test can expect one raise
            // on insertion and a null-model raise on removal.
            Action<int, ModuleModel> onModelChanged = (bay, model) => changes.Add(Tuple.Create(bay, model));
            broker.ModuleModelChanged += onModelChanged;
            try
            {
                var model = Fixture.StartWithSampleModule(1, "SN-21");

                Assert.NotNull(model.ContentProvider);
                Assert.Equal("Sample Vendor", model.Manufacturer);
                Assert.Equal("SN-21", model.SerialNumber);
                // The bay number comes back as a string, so bay 1 gives "1".
                Assert.Contains(model.CustomDataCollection, data => data.Prompt == "Module bay" && (string)data.Value == "1");
                Assert.Equal("Sample Module", model.Details.DefaultFriendlyName);
                // The module is recorded by its uid; the count is read on a separate connection.
                Assert.Equal(1, Fixture.QueryDatabase("SELECT COUNT(*) FROM module WHERE uid = 'SN-21'"));
                Assert.Same(model, Assert.Single(changes).Item2);

                ModuleManagerService.RemoveModule(1);

                Assert.Null(broker.GetModelForBay(1));
                // Removal raises a second change for the same bay, this time with a null model.
                Assert.Equal(Tuple.Create(1, (ModuleModel)null), changes[1]);
            }
            finally
            {
                // The broker lives for the whole process, so the handler must be removed or it
                // would keep adding to this test's list.
                broker.ModuleModelChanged -= onModelChanged;
            }
        }

        [Fact]
        public void NewerFirmware_IsCheckedDownloadedAndInstalled()
        {
            var model = Fixture.StartWithSampleModule(0, "SN-22");
            Assert.Equal("1.0.0", model.FirmwareVersion);
            // The firmware folder sits inside the extracted package; the file's name, 2.0.0, is
            // newer than the module's 1.0.0 and becomes the installed version.
            var firmwareFolder = Directory.CreateDirectory(Path.Combine(Fixture.ExtractedFolder, "firmware")).FullName;
            File.WriteAllBytes(Path.Combine(firmwareFolder, "2.0.0.bin"), new byte[10000]);
            var states = new List<FirmwareUpdateState>();
            var progress = new List<int>();
            model.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ModuleModel.FirmwareUpdateState))
                    states.Add(model.FirmwareUpdateState);
                if (e.PropertyName == nameof(ModuleModel.FirmwareProgress))
                    progress.Add(model.FirmwareProgress);
            };

            // Each call has finished its work when it returns, since the state is asserted
            // straight after it.
            model.CheckForFirmwareUpdates();
            Assert.Equal(FirmwareUpdateState.DownloadAvailable, model.FirmwareUpdateState);
            model.StartFirmwareDownload();
            Assert.Equal(FirmwareUpdateState.ReadyToInstall, model.FirmwareUpdateState);
            Assert.Contains(100, progress);
            model.StartFirmwareInstall();

            // A list: under Mono, xunit finds an enum array unequal to a list of the same items.
            Assert.Equal(new List<FirmwareUpdateState>
            {
                FirmwareUpdateState.Checking, FirmwareUpdateState.DownloadAvailable,
                FirmwareUpdateState.Downloading, FirmwareUpdateState.ReadyToInstall,
                FirmwareUpdateState.Updating, FirmwareUpdateState.CheckForUpdate
            }, states);
            Assert.Equal("2.0.0", model.FirmwareVersion);
            // Only two notifications are raised, one when the check finds an update and one after
            // installing; downloading raises none.
            Assert.Equal(new[]
            {
                Strings.FirmwareUpdateCheckSuccessUpdateAvailableNotificationText,
                Strings.FirmwareUpdateSuccessNotificationText
            }, model.Notifications);
        }

        [Fact]
        public void LinkedApp_IsStoredLaunchedAndCleared_AndEmptySlotShowsProviderDefault()
        {
            var model = Fixture.StartWithSampleModule(2, "SN-23");
            // No app has been linked to the first slot, so it shows the provider's default app,
            // marked as default.
            var defaultApp = model.AssociatedAppOne;
            Assert.Equal("Sample Viewer", defaultApp.AppName);
            Assert.True(defaultApp.IsDefaultApplication);

            // Setting a slot writes it to the database straight away, as the new DatabaseManager
            // below reads it back.
            model.AssociatedAppTwo = new AssociatedApp("True", "/bin/true", false);

            using (var restarted = new DatabaseManager())
            {
                var details = restarted.GetContentProviderDetails(HubFixture.SampleVid, HubFixture.SamplePid, "SN-23");
                Assert.Equal("True", details.AssociatedAppTwo.AppName);
                Assert.Equal("/bin/true", details.AssociatedAppTwo.AppPath);
                // The default app shown in slot one is not stored; only the app linked by the user
                // is.
                Assert.Null(details.AssociatedAppOne);
            }
            Assert.True(model.AssociatedAppTwo.Launch());
            // Launch returns false for a path that does not exist instead of throwing.
            Assert.False(new AssociatedApp("Missing", Path.Combine(Fixture.Root, "missing-app"), false).Launch());

            // Clearing the slot also removes the stored app.
            model.AssociatedAppTwo = null;

            Assert.Null(model.AssociatedAppTwo);
            using (var restarted = new DatabaseManager())
            {
                Assert.Null(restarted.GetContentProviderDetails(HubFixture.SampleVid, HubFixture.SamplePid, "SN-23").AssociatedAppTwo);
            }
        }

        [Fact]
        public void RenamedModule_KeepsItsNameAfterRestart()
        {
            var model = Fixture.StartWithSampleModule(0, "SN-24");

            // The new name is written to the database, not only kept on the model.
            model.Details.UpdateUserSetFriendlyName("Bench scope");

            using (var restarted = new DatabaseManager())
            {
                Assert.Equal("Bench scope", restarted.GetContentProviderDetails(HubFixture.SampleVid, HubFixture.SamplePid, "SN-24").DisplayName);
            }
        }

        #endregion

        #region Rules

        [Theory]
        [InlineData(BayState.Error, true)]
        [InlineData(BayState.Flight, true)]
        [InlineData(BayState.OffForShutdown, true)]
        [InlineData(BayState.OffError, true)]
        [InlineData(BayState.Busy, false)]
        public void Coordinator_ReleasesTheModelOnRemovalStatesOnly(BayState state, bool released)
        {
            var broker = ModuleModelBroker.Instance;
            broker.Initialize();
            // These vendor and product ids match no installed package, yet the broker still makes
            // a model for the bay.
            ModuleManagerService.InsertModule(1, 0x2222, 0x3333, "SN-31");
            var model = broker.GetModelForBay(1);
            Assert.NotNull(model);

            ModuleManagerService.SetState(1, state);

            if (released)
            {
                Assert.Null(broker.GetModelForBay(1));
            }
            else
            {
                Assert.Same(model, broker.GetModelForBay(1));
                Assert.Equal(ModuleState.Busy, model.ModuleState);
            }
        }

        [Fact]
        public void DisplayName_IsTheUserNameElseTheDefault()
        {
            // Only the default friendly name, "Camera", is given, so DisplayName falls back to it
            // until a user name is set.
            var details = new ProviderDetails("a.scp", "a.scp", null, null, null, "Camera", 1, 2, null, "CameraProvider", "a.dll", "");
            Assert.Equal("Camera", details.DisplayName);

            details.UserSetFriendlyName = "Door camera";
            Assert.Equal("Door camera", details.DisplayName);
        }

        #endregion
    }
}
