using System;
using System.Reflection;
using Brimeto.Empower.Hub.DataObjects;
using log4net;
using ModuleManager;

namespace Brimeto.Empower.Hub.Util
{
    /// <summary>
    /// Listens to the Module Manager and passes each bay's hardware on to the views and to the
    /// claims coordinator. Bays are zero-based.
    /// </summary>
    public sealed class ModuleHardwareManager : IDisposable
    {
        #region Private Members

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ModuleHardwareManager _instance = new ModuleHardwareManager();
        private bool _listening;

        #endregion Private Members

        #region Events

        /// <summary>
        /// For the views (ModuleBayControl); the entry is never null.
        /// </summary>
        public event Action<int, ModuleEntry> HardwareEntityChanged;

        /// <summary>
        /// For the ModuleClaimsCoordinator; the entry is null for an empty bay on the initial replay.
        /// </summary>
        public event Action<int, ModuleEntry> MCC_HardwareChanged;

        #endregion Events

        #region Properties

        public static ModuleHardwareManager Instance
        {
            get { return _instance; }
        }

        public bool ModuleManagerAvailable
        {
            get { return ModuleManagerService.Available; }
        }

        public int NumberOfModuleBays
        {
            get { return ModuleManagerService.NumberOfBays; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Starts listening to the Module Manager and replays each bay's current hardware.
        /// </summary>
        public void Initialize()
        {
            if (!_listening)
            {
                ModuleManagerService.BayChanged += OnBayChanged;
                _listening = true;
            }

            for (int bay = 0; bay < NumberOfModuleBays; bay++)
            {
                Forward(ToEntry(ModuleManagerService.GetBay(bay)), true);
            }
        }

        /// <summary>
        /// The module in a bay with this VID and PID, and this serial when one is given; null when
        /// there is none.
        /// </summary>
        public ModuleEntry FindHardware(int vid, int pid, string serial)
        {
            for (int bay = 0; bay < NumberOfModuleBays; bay++)
            {
                var hardware = ModuleManagerService.GetBay(bay);
                if (hardware.State != BayState.Vacant && hardware.Vid == vid && hardware.Pid == pid &&
                    (string.IsNullOrEmpty(serial) || serial == hardware.Uid))
                {
                    return ToEntry(hardware);
                }
            }
            return null;
        }

        public void Dispose()
        {
            if (_listening)
            {
                ModuleManagerService.BayChanged -= OnBayChanged;
                _listening = false;
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void OnBayChanged(BayHardware hardware)
        {
            Forward(ToEntry(hardware), false);
        }

        /// <summary>
        /// The two events see an empty (Vacant) bay differently:
        /// - views: an entry in state OffForShutdown, which ModuleBayControl shows as no hardware;
        /// - coordinator: null on the initial replay ("Initial value from the MCC"), and the Vacant
        ///   entry when a module is removed, which releases its model.
        /// Any other entry (an inserted module or a state change) goes to both as it is.
        /// </summary>
        private void Forward(ModuleEntry entry, bool initialReplay)
        {
            int bay = entry.ModuleBay;
            _log.InfoFormat("Bay {0}: {1} (VID {2}, PID {3}, UID {4})", bay, entry.State, entry.VID, entry.PID, entry.UID);

            ModuleEntry viewEntry = entry;
            ModuleEntry coordinatorEntry = entry;
            if (entry.State == ModuleState.Vacant)
            {
                viewEntry = new ModuleEntry { ModuleBay = bay, VID = entry.VID, PID = entry.PID, UID = entry.UID, State = ModuleState.OffForShutdown };
                if (initialReplay)
                {
                    coordinatorEntry = null;
                }
            }

            // The coordinator goes first, so the bay's model is ready when the view builds its
            // module control.
            var coordinatorHandler = MCC_HardwareChanged;
            if (coordinatorHandler != null)
            {
                coordinatorHandler(bay, coordinatorEntry);
            }

            var viewHandler = HardwareEntityChanged;
            if (viewHandler != null)
            {
                viewHandler(bay, viewEntry);
            }
        }

        private static ModuleEntry ToEntry(BayHardware hardware)
        {
            return new ModuleEntry
            {
                ModuleBay = hardware.Bay,
                VID = hardware.Vid,
                PID = hardware.Pid,
                UID = hardware.Uid,
                // BayState and ModuleState share their names.
                State = (ModuleState)Enum.Parse(typeof(ModuleState), hardware.State.ToString())
            };
        }

        #endregion Private Methods
    }
}
