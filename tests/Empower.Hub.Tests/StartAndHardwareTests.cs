/*
 * Checks start-up and hardware tracking. A second MultipleInstanceListener asks the running one to
 * show its window, and the hardware manager takes its bay count from the module manager. One bay
 * is then followed through insertion, a state change and removal, and the view event and the
 * coordinator event must each fire once per change. An empty bay reaches the views as an
 * OffForShutdown entry, while the coordinator gets null at start and a Vacant entry on removal.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.Empower.Hub.DataObjects;
using Brimeto.Empower.Hub.Util;
using ModuleManager;
using Xunit;

namespace Brimeto.Empower.Hub.Tests
{
    public class StartAndHardwareTests : HubTests
    {
        public StartAndHardwareTests(HubFixture fixture)
            : base(fixture)
        {
        }

        [Fact]
        public void SecondStart_WakesTheRunningInstance_AndBayCountComesFromTheModuleManager()
        {
            var running = new MultipleInstanceListener();
            var shown = new ManualResetEventSlim();
            // The request may arrive on the listener's own thread, so a wait handle carries it
            // back to the test with a timeout.
            running.ShowWindowRequested += () => shown.Set();
            running.Start();
            try
            {
                // This second listener acts as the second start; it only sends the request and is
                // never started.
                new MultipleInstanceListener().ShowTheOtherInstance();

                Assert.True(shown.Wait(HubFixture.Timeout), "The running instance was not asked to show its window");
            }
            finally
            {
                // Stopping in finally frees the running listener for later tests even when the
                // wait times out.
                running.Stop();
            }

            Assert.True(ModuleHardwareManager.Instance.ModuleManagerAvailable);
            Assert.Equal(3, ModuleHardwareManager.Instance.NumberOfModuleBays);
        }

        [Fact]
        public void Bay_FollowsItsHardware_ForViewsAndCoordinator()
        {
            var hardware = ModuleHardwareManager.Instance;
            var views = new List<Tuple<int, ModuleEntry>>();
            var coordinator = new List<Tuple<int, ModuleEntry>>();
            Action<int, ModuleEntry> onView = (bay, entry) => views.Add(Tuple.Create(bay, entry));
            Action<int, ModuleEntry> onCoordinator = (bay, entry) => coordinator.Add(Tuple.Create(bay, entry));
            hardware.HardwareEntityChanged += onView;
            hardware.MCC_HardwareChanged += onCoordinator;
            try
            {
                // Empty bays replayed at start: no hardware for the views, nothing for the coordinator.
                hardware.Initialize();
                // Initialize replays every bay to both events, in order from 0 to 2.
                Assert.Equal(new[] { 0, 1, 2 }, views.ConvertAll(v => v.Item1));
                Assert.All(views, v => Assert.Equal(ModuleState.OffForShutdown, v.Item2.State));
                Assert.Equal(new[] { 0, 1, 2 }, coordinator.ConvertAll(c => c.Item1));
                Assert.All(coordinator, c => Assert.Null(c.Item2));

                AssertBothSee(views, coordinator, () => ModuleManagerService.InsertModule(2, 0x1234, 0x5678, "SN-7"),
                              ModuleState.Enabled, ModuleState.Enabled);
                // AssertBothSee cleared both lists, so index 0 holds this insertion's entry.
                Assert.Equal(0x1234, views[0].Item2.VID);
                Assert.Equal(0x5678, coordinator[0].Item2.PID);
                Assert.Equal("SN-7", coordinator[0].Item2.UID);

                AssertBothSee(views, coordinator, () => ModuleManagerService.SetState(2, BayState.Flight),
                              ModuleState.Flight, ModuleState.Flight);
                // After the state change, the view's entry still carries the module's UID.
                Assert.Equal("SN-7", views[0].Item2.UID);

                // Removal is where the two events differ: the views see the bay powered off, while
                // the coordinator now gets a non-null Vacant entry instead of the null it got at
                // start.
                AssertBothSee(views, coordinator, () => ModuleManagerService.RemoveModule(2),
                              ModuleState.OffForShutdown, ModuleState.Vacant);
            }
            finally
            {
                hardware.HardwareEntityChanged -= onView;
                hardware.MCC_HardwareChanged -= onCoordinator;
            }
        }

        /// <summary>
        /// Clears both lists and runs one change on bay 2. It then requires exactly one event on
        /// each side, checks the bay in each event argument and in the view's entry, and checks
        /// each side's expected state.
        /// </summary>
        private static void AssertBothSee(List<Tuple<int, ModuleEntry>> views, List<Tuple<int, ModuleEntry>> coordinator, Action change,
                                          ModuleState viewState, ModuleState coordinatorState)
        {
            views.Clear();
            coordinator.Clear();
            change();
            var view = Assert.Single(views);
            var claim = Assert.Single(coordinator);
            Assert.Equal(2, view.Item1);
            Assert.Equal(2, view.Item2.ModuleBay);
            Assert.Equal(viewState, view.Item2.State);
            Assert.Equal(2, claim.Item1);
            Assert.Equal(coordinatorState, claim.Item2.State);
        }
    }
}
