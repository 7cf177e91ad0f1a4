using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Brimeto.Empower.Hub.AppResources;
using Brimeto.Empower.Hub.DataObjects;
using Brimeto.Empower.Hub.SDK;
using Brimeto.Empower.Hub.Util;
using log4net;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// The module in one bay: its hardware entry, the content provider that claimed it (null when
    /// none is installed), its stored details and linked apps, and the firmware update flow the
    /// details view drives.
    /// </summary>
    public class ModuleModel : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Member Variables

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly int _moduleBay;
        private readonly ObservableCollection<string> _notifications = new ObservableCollection<string>();
        private readonly object _firmwareLock = new object();

        private ModuleEntry _moduleEntry;
        private IEmpowerContentProvider _contentProvider;
        private ProviderDetails _details;

        private FirmwareUpdateState _firmwareUpdateState = FirmwareUpdateState.CheckForUpdate;
        private int _firmwareProgress;
        private volatile bool _firmwareCancelRequested;

        #endregion

        #region Constructors

        public ModuleModel(int bay, ModuleEntry entry, IEmpowerContentProvider provider)
            : this(bay, entry, provider, null)
        {
        }

        public ModuleModel(int bay, ModuleEntry entry, IEmpowerContentProvider provider, ProviderDetails details)
        {
            _moduleBay = bay;
            _moduleEntry = entry;
            _contentProvider = provider;
            _details = details;
        }

        #endregion

        #region Module Properties

        public int ModuleBay
        {
            get { return _moduleBay; }
        }

        public ModuleEntry ModuleEntry
        {
            get { return _moduleEntry; }
            set
            {
                _moduleEntry = value;
                OnPropertyChanged(nameof(ModuleEntry));
                OnPropertyChanged(nameof(ModuleState));
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        /// <summary>
        /// Setting a new provider outside a download or install starts its firmware flow afresh.
        /// </summary>
        public IEmpowerContentProvider ContentProvider
        {
            get { return _contentProvider; }
            set
            {
                _contentProvider = value;
                OnPropertyChanged(nameof(ContentProvider));
                OnPropertyChanged(nameof(Manufacturer));
                OnPropertyChanged(nameof(ProductName));
                OnPropertyChanged(nameof(SerialNumber));
                OnPropertyChanged(nameof(FirmwareVersion));
                OnPropertyChanged(nameof(CustomDataCollection));
                OnPropertyChanged(nameof(DefaultApplications));
                OnPropertyChanged(nameof(AssociatedAppOne));
                OnPropertyChanged(nameof(AssociatedAppTwo));
                OnPropertyChanged(nameof(AssociatedAppThree));
                OnPropertyChanged(nameof(IsFirmwareUpdateCancelable));
                OnPropertyChanged(nameof(SupportsOnlineModuleFirmwareUpdate));
                OnPropertyChanged(nameof(SupportsOfflineModuleFirmwareUpdate));
                OnPropertyChanged(nameof(SupportsModuleFirmwareUpdate));

                if (!FirmwareUpdating)
                {
                    FirmwareProgress = 0;
                    FirmwareUpdateState = FirmwareUpdateState.CheckForUpdate;
                }
            }
        }

        /// <summary>
        /// The stored details of the module: names and the user's linked apps.
        /// </summary>
        public ProviderDetails Details
        {
            get { return _details; }
            set
            {
                _details = value;
                OnPropertyChanged(nameof(Details));
                OnPropertyChanged(nameof(AssociatedAppOne));
                OnPropertyChanged(nameof(AssociatedAppTwo));
                OnPropertyChanged(nameof(AssociatedAppThree));
            }
        }

        /// <summary>
        /// Vacant when there is no hardware entry.
        /// </summary>
        public ModuleState ModuleState
        {
            get { return _moduleEntry != null ? _moduleEntry.State : ModuleState.Vacant; }
        }

        public string Manufacturer
        {
            get { return _contentProvider != null ? _contentProvider.Manufacturer : string.Empty; }
        }

        public string ProductName
        {
            get { return _contentProvider != null ? _contentProvider.ProductName : string.Empty; }
        }

        /// <summary>
        /// The provider's serial number, or the hardware's UID when the provider serves any serial.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if (_contentProvider != null && !string.IsNullOrEmpty(_contentProvider.ModuleSerialNumber))
                    return _contentProvider.ModuleSerialNumber;

                return _moduleEntry != null ? _moduleEntry.UID : string.Empty;
            }
        }

        public string FirmwareVersion
        {
            get { return _contentProvider != null ? _contentProvider.FirmwareVersion : string.Empty; }
        }

        /// <summary>
        /// Empty without a provider, so it can always be enumerated.
        /// </summary>
        public IEnumerable<CustomData> CustomDataCollection
        {
            get { return (_contentProvider != null ? _contentProvider.CustomDataCollection : null) ?? Enumerable.Empty<CustomData>(); }
        }

        /// <summary>
        /// The provider's default applications, one per slot in order; null without a provider.
        /// </summary>
        public IList<DefaultApplication> DefaultApplications
        {
            get { return _contentProvider != null ? _contentProvider.DefaultApplications : null; }
        }

        /// <summary>
        /// Text of each firmware outcome, oldest first. Items are added under a lock on the
        /// collection itself, from the thread that runs the firmware step.
        /// </summary>
        public ObservableCollection<string> Notifications
        {
            get { return _notifications; }
        }

        #endregion

        #region Linked App Properties

        /// <summary>
        /// The user's app for slot one, else the provider's first default application. Setting it
        /// stores it through Details; null reverts the slot to the default.
        /// </summary>
        public AssociatedApp AssociatedAppOne
        {
            get { return (_details != null ? _details.AssociatedAppOne : null) ?? GetDefaultApplication(0); }
            set
            {
                if (_details != null)
                    _details.UpdateAssociatedAppOne(value);
                OnPropertyChanged(nameof(AssociatedAppOne));
            }
        }

        public AssociatedApp AssociatedAppTwo
        {
            get { return (_details != null ? _details.AssociatedAppTwo : null) ?? GetDefaultApplication(1); }
            set
            {
                if (_details != null)
                    _details.UpdateAssociatedAppTwo(value);
                OnPropertyChanged(nameof(AssociatedAppTwo));
            }
        }

        public AssociatedApp AssociatedAppThree
        {
            get { return (_details != null ? _details.AssociatedAppThree : null) ?? GetDefaultApplication(2); }
            set
            {
                if (_details != null)
                    _details.UpdateAssociatedAppThree(value);
                OnPropertyChanged(nameof(AssociatedAppThree));
            }
        }

        #endregion

        #region Firmware Properties

        public FirmwareUpdateState FirmwareUpdateState
        {
            get { return _firmwareUpdateState; }
            private set
            {
                _firmwareUpdateState = value;
                OnPropertyChanged(nameof(FirmwareUpdateState));
                OnPropertyChanged(nameof(FirmwareUpdating));
                OnPropertyChanged(nameof(FirmwareProgressDescription));
            }
        }

        /// <summary>
        /// Progress of the running download or install, 0 to 100.
        /// </summary>
        public int FirmwareProgress
        {
            get { return _firmwareProgress; }
            private set
            {
                _firmwareProgress = value;
                OnPropertyChanged(nameof(FirmwareProgress));
                OnPropertyChanged(nameof(FirmwareProgressDescription));
            }
        }

        public string FirmwareProgressDescription
        {
            get
            {
                switch (_firmwareUpdateState)
                {
                    case FirmwareUpdateState.Checking:
                        return Strings.FirmwareChecking;
                    case FirmwareUpdateState.Downloading:
                    case FirmwareUpdateState.Updating:
                        return string.Format("{0}%", _firmwareProgress);
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// True while firmware is downloading or installing; the app does not close then.
        /// </summary>
        public bool FirmwareUpdating
        {
            get
            {
                var state = _firmwareUpdateState;
                return state == FirmwareUpdateState.Downloading || state == FirmwareUpdateState.Updating;
            }
        }

        public bool IsFirmwareUpdateCancelable
        {
            get { return _contentProvider != null && _contentProvider.IsFirmwareUpdateCancelable; }
        }

        public bool SupportsOnlineModuleFirmwareUpdate
        {
            get { return _contentProvider != null && _contentProvider.SupportsOnlineFirmwareUpdate; }
        }

        public bool SupportsOfflineModuleFirmwareUpdate
        {
            get { return _contentProvider != null && _contentProvider.SupportsOfflineFirmwareUpdate; }
        }

        public bool SupportsModuleFirmwareUpdate
        {
            get { return SupportsOnlineModuleFirmwareUpdate || SupportsOfflineModuleFirmwareUpdate; }
        }

        #endregion

        #region Firmware Methods

        /// <summary>
        /// CheckForUpdate -> Checking -> DownloadAvailable, or back to CheckForUpdate when there is
        /// no newer firmware or the check failed. Runs on the caller's thread.
        /// </summary>
        public void CheckForFirmwareUpdates()
        {
            var provider = _contentProvider;
            if (provider == null || !TryBeginFirmwareStep(FirmwareUpdateState.CheckForUpdate, FirmwareUpdateState.Checking))
                return;

            var nextState = FirmwareUpdateState.CheckForUpdate;
            string notification;
            try
            {
                if (provider.CheckForFirmwareUpdate())
                {
                    nextState = FirmwareUpdateState.DownloadAvailable;
                    notification = Strings.FirmwareUpdateCheckSuccessUpdateAvailableNotificationText;
                }
                else
                {
                    notification = Strings.FirmwareUpdateCheckSuccessNoUpdatesNotificationText;
                }
            }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
                notification = Strings.FirmwareUpdateCheckFailedNotificationText;
            }

            FirmwareUpdateState = nextState;
            AddNotification(notification);
        }

        /// <summary>
        /// DownloadAvailable -> Downloading -> ReadyToInstall, or back to DownloadAvailable when it
        /// failed or was cancelled. Runs on the caller's thread.
        /// </summary>
        public void StartFirmwareDownload()
        {
            RunFirmwareStep(FirmwareUpdateState.DownloadAvailable, FirmwareUpdateState.Downloading, FirmwareUpdateState.ReadyToInstall,
                            provider => provider.DownloadFirmware(OnFirmwareProgress),
                            null, Strings.FirmwareUpdateNetworkErrorNotificationText);
        }

        /// <summary>
        /// ReadyToInstall -> Updating -> CheckForUpdate with the new FirmwareVersion, or back to
        /// ReadyToInstall when it failed or was cancelled. Runs on the caller's thread.
        /// </summary>
        public void StartFirmwareInstall()
        {
            RunFirmwareStep(FirmwareUpdateState.ReadyToInstall, FirmwareUpdateState.Updating, FirmwareUpdateState.CheckForUpdate,
                            provider => provider.InstallFirmware(OnFirmwareProgress),
                            Strings.FirmwareUpdateSuccessNotificationText, Strings.FirmwareUpdateModuleErrorNotificationText);
        }

        /// <summary>
        /// Asks the provider to stop a running download or install when it can; the running step
        /// then returns to the state before it.
        /// </summary>
        public void StopFirmwareUpdate()
        {
            var provider = _contentProvider;
            if (provider == null || !provider.IsFirmwareUpdateCancelable || !FirmwareUpdating)
                return;

            _firmwareCancelRequested = true;
            provider.CancelFirmwareUpdate();
        }

        #endregion

        #region Private Methods

        private AssociatedApp GetDefaultApplication(int index)
        {
            var defaults = DefaultApplications;
            if (defaults == null || defaults.Count <= index || defaults[index] == null)
                return null;

            return new AssociatedApp(defaults[index].ShortcutName, defaults[index].ApplicationPath, true);
        }

        /// <summary>
        /// Moves from the expected state to the running one; false when the flow is elsewhere, so
        /// a second click queued behind the first does nothing.
        /// </summary>
        private bool TryBeginFirmwareStep(FirmwareUpdateState expected, FirmwareUpdateState running)
        {
            lock (_firmwareLock)
            {
                if (_firmwareUpdateState != expected)
                {
                    _log.WarnFormat("Bay {0}: firmware step to {1} ignored in state {2}", _moduleBay, running, _firmwareUpdateState);
                    return false;
                }

                _firmwareCancelRequested = false;
                _firmwareProgress = 0;
                _firmwareUpdateState = running;
            }

            OnPropertyChanged(nameof(FirmwareProgress));
            OnPropertyChanged(nameof(FirmwareUpdateState));
            OnPropertyChanged(nameof(FirmwareUpdating));
            OnPropertyChanged(nameof(FirmwareProgressDescription));
            return true;
        }

        private void RunFirmwareStep(FirmwareUpdateState from, FirmwareUpdateState running, FirmwareUpdateState done,
                                     Func<IEmpowerContentProvider, bool> step, string successText, string failureText)
        {
            var provider = _contentProvider;
            if (provider == null || !TryBeginFirmwareStep(from, running))
                return;

            var succeeded = false;
            try
            {
                succeeded = step(provider);
            }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
            }

            string notification;
            if (succeeded)
            {
                notification = successText;
                OnPropertyChanged(nameof(FirmwareVersion));
            }
            else
            {
                notification = _firmwareCancelRequested ? Strings.FirmwareUpdateCancelledNotificationText : failureText;
            }

            FirmwareProgress = 0;
            FirmwareUpdateState = succeeded ? done : from;

            if (notification != null)
                AddNotification(notification);
        }

        private void OnFirmwareProgress(int progress)
        {
            FirmwareProgress = progress;
        }

        private void AddNotification(string text)
        {
            _log.InfoFormat("Bay {0}: {1}", _moduleBay, text);
            lock (_notifications)
            {
                _notifications.Add(text);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
