using System;
using System.Reflection;
using Brimeto.Empower.Hub.Database;
using Brimeto.Empower.Hub.DataObjects;
using Brimeto.Empower.Hub.SDK;
using Brimeto.Empower.Hub.Util;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// Coordinates actions between the module hardware and content provider managers.
    /// </summary>
    public class ModuleClaimsCoordinator
    {
        #region Events

        public event Action<ModuleModel> ModuleModelChanged;

        #endregion

        #region Member Variables

        private static readonly log4net.ILog
            _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ContentProviderManager _contentProviderManager;
        private ModuleHardwareManager _moduleManager;

        #endregion

        #region Methods

        public ModuleClaimsCoordinator()
        {
            _contentProviderManager = new ContentProviderManager();
            // Start runs before the handler is attached, so providers installed during startup
            // raise no claim.
            _contentProviderManager.Start();
            _contentProviderManager.ContentProviderInstalled += OnContentProviderInstalled;

            _moduleManager = ModuleHardwareManager.Instance;
            _moduleManager.MCC_HardwareChanged += OnModuleHardwareChanged;
        }

        public void Initialize()
        {
            _moduleManager.Initialize();
        }

        public void Stop()
        {
            var contentProviderManager = _contentProviderManager;
            _contentProviderManager = null;
            if (null != contentProviderManager)
            {
                contentProviderManager.ContentProviderInstalled -= OnContentProviderInstalled;
                contentProviderManager.Dispose();

                contentProviderManager = null;
            }

            var moduleManager = _moduleManager;
            _moduleManager = null;
            // The hardware manager is a shared instance, so it is only detached here, not
            // disposed.
            if (null != moduleManager)
            {
                moduleManager.MCC_HardwareChanged -= OnModuleHardwareChanged;
                moduleManager = null;
            }
        }

        private void TryClaimHardware(IEmpowerContentProvider contentProvider, ProviderDetails providerDetails)
        {
            var hardware = _moduleManager.FindHardware((int)contentProvider.ModuleVendorID, (int)contentProvider.ModuleProductID, contentProvider.ModuleSerialNumber);
            if (null != hardware)
            {
                var bay = hardware.ModuleBay;
                var model = ModuleModelBroker.Instance.GetModelForBay(bay);
                if (null != model)
                {
                    if (null != model.ContentProvider)
                    {
                        // The old provider is shut down before the new one is created on the same bay.
                        model.ContentProvider.OnDestroy();
                        model.ContentProvider.Dispose();
                    }
                    model.ContentProvider = contentProvider;
                    model.Details = providerDetails;
                }
                else
                {
                    model = new ModuleModel(bay, hardware, contentProvider, providerDetails);
                }
                
                // Saves model.Details, which for an existing model is the details just assigned.
                DatabaseManager.Instance().InstallContentProvider(model.Details);
                DatabaseManager.Instance().SaveModule(hardware, providerDetails.vid_pid_key);
                model.ContentProvider.OnCreate((uint)bay);

                if (ModuleModelChanged != null)
                    ModuleModelChanged(model);
            }
        }

        private void TryClaimContentProvider(ModuleEntry hardware)
        {
            ProviderDetails providerDetails = null;
            var contentProvider = _contentProviderManager.GetContentProvider(hardware.VID, hardware.PID, hardware.UID, out providerDetails);

            var bay = hardware.ModuleBay;
            var model = ModuleModelBroker.Instance.GetModelForBay(bay);
            if (null != model)
            {
                model.ModuleEntry = hardware;
            }
            else
            {
                // A model is still created without a provider, so the UI can show a module with no
                // plug-in.
                model = new ModuleModel(bay, hardware, null);
            }
            if (null != providerDetails)
            {
                model.Details = providerDetails;
            }
            if (null != contentProvider)
            {
                // If we find a content provider is installed, save the module serial number so we can 
                //  immediately map this module to the same content provider next time it is detected.
                DatabaseManager.Instance().SaveModule(hardware, providerDetails.vid_pid_key);

                var existingContentProvider = model.ContentProvider;
                if (null != existingContentProvider)
                {
                    _log.Warn("Assigning a Content Provider to a module that already has one - calling OnDestroy() first");
                    // The old provider is shut down before the new one is created on the same bay.
                    existingContentProvider.OnDestroy();
                    existingContentProvider.Dispose();
                    existingContentProvider = null;
                }

                model.ContentProvider = contentProvider;
                model.ContentProvider.OnCreate((uint)hardware.ModuleBay);
            }
             
            if (ModuleModelChanged != null)
                ModuleModelChanged(model);
        }

        #region Event handlers

        /// <summary>
        /// Content Provider DLL has been installed for a device, so we should check if it is present
        ///   and if so, claim it.
        /// </summary>
        private void OnContentProviderInstalled(IEmpowerContentProvider installedContentProvider, ProviderDetails providerDetails)
        {
            _log.InfoFormat("Content Provider Installed: {0}", installedContentProvider.GetType().ToString());
            // A Content Provider DLL has been installed, let's see if it is compatible
            // with something already plugged in to the hub.
            TryClaimHardware(installedContentProvider, providerDetails);
        }

        private void OnModuleHardwareChanged(int moduleBayId, ModuleEntry hardware)
        {
            if (hardware == null) return; // Initial value from the MCC: do nothing

            if (IsRemovalState(hardware.State)) // Removal or on error states
            {
                ModuleModelBroker.Instance.OnModuleRemoved(moduleBayId, hardware);
            }
            else // Addition or on-ok states
            {
                _log.InfoFormat("Module Hardware Inserted: Bay: {0}, Vid: {1}, Pid: {2}, Uid: {3}", moduleBayId,
                                hardware.VID, hardware.PID, hardware.UID);

                // A piece of hardware has been installed, see if there is a content provider for it.
                TryClaimContentProvider(hardware);
            }
        }

        /// <summary>
        /// Any state not listed throws, so a new ModuleState value must be added here.
        /// </summary>
        private bool IsRemovalState(ModuleState state)
        {
            switch (state)
            {
                // Error, OffError, Flight and OffForShutdown count as removal, so a module in these
                // states is released like an empty bay.
                case ModuleState.Vacant:
                case ModuleState.Error:
                case ModuleState.OffError:
                case ModuleState.Flight:
                case ModuleState.OffForShutdown:
                    return true;
                case ModuleState.Enabled:
                case ModuleState.Disabled:
                case ModuleState.DisabledByUser:
                case ModuleState.Busy:
                case ModuleState.Idle:
                    return false;
                default:
                    throw new Exception("Unrecognised state");
            }
        }

        #endregion
        #endregion
    }
}
