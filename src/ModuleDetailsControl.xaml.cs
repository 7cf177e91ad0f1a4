/*
 * Shows one module's identity, firmware update state and custom data, with the control bound to
 * itself as its DataContext. Assigning ModuleModel moves the PropertyChanged handler from the old
 * model to the new one. It then re-announces the derived properties and rebuilds a local copy of
 * the model's custom data. OnModuleModelPropertyChanged turns model events into change
 * notifications for this control's own properties, and a firmware-state change fans out to most of
 * them. The firmware button acts on the current FirmwareUpdateState by queuing a check, download
 * or install on the thread pool, and the results come back later as model events.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Media;
using Brimeto.Empower.Hub.AppResources;
using UIFramework.WinDesk.Windows;
using Brimeto.Empower.Hub.DataObjects;
using Brimeto.Empower.Hub.SDK;
using Brimeto.Empower.Hub.Util;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// Interaction logic for ModuleDetailsControl.xaml
    /// </summary>
    public partial class ModuleDetailsControl
    {
        #region Constructor

        /// <summary>
        /// Goes through the ModuleModel property rather than the field, so the handler is hooked
        /// and the view filled at construction. A null argument equals the field's initial value,
        /// so it changes nothing.
        /// </summary>
        public ModuleDetailsControl(ModuleModel moduleModel)
        {
            ModuleModel = moduleModel;
        }

        #endregion

        #region String Properties

        /// <summary>
        /// These localized labels are the two texts that FirmwareButtonDisplayString chooses
        /// between.
        /// </summary>
        public string CheckForUpdatesString => Strings.FirmwareButtonCheckForUpdate;
        public string UpdateNowString => Strings.FirmwareButtonUpdateNow;

        #endregion

        #region Binding Properties

        /// <summary>
        /// Get and set the progress of the firmware update.
        /// </summary>
        public int FirmwareProgress
        {
            // Returns 0 while no model is set; bindings learn of new values through
            // OnModuleModelPropertyChanged.
            get { return ModuleModel == null ? 0 : ModuleModel.FirmwareProgress; }
            set { }
        }

        public SolidColorBrush FirmwareButtonTextColor
        {
            get
            {
                // Example: Enabled or Idle combined with DownloadAvailable or ReadyToInstall gives
                // Text_Light_Brush, and Idle with CheckForUpdate gives Text_Dark_Brush. Any other
                // module state gives Text_Disabled_Brush, including Vacant when no model is set.
                // FindResource throws if a key cannot be resolved.
                ModuleState moduleState = ModuleState;
                if (moduleState == ModuleState.Enabled || moduleState == ModuleState.Idle)
                {
                    if (FirmwareUpdateState == FirmwareUpdateState.DownloadAvailable ||
                        FirmwareUpdateState == FirmwareUpdateState.ReadyToInstall)
                    {
                        return (SolidColorBrush)FindResource("Text_Light_Brush");
                    }
                    else
                    {
                        return (SolidColorBrush)FindResource("Text_Dark_Brush");
                    }
                }
                else
                {
                    return (SolidColorBrush)FindResource("Text_Disabled_Brush");
                }
            }
        }

        public bool ShowIndeterminateProgress
        {
            // Checking shows the progress bar but no progress description, and this flag marks
            // that one case.
            get { return FirmwareUpdateState == FirmwareUpdateState.Checking; }
        }

        public string Manufacturer
        {
            // Each of the four identity properties returns an empty string, not null, when no
            // model is set.
            get { return (ModuleModel != null) ? ModuleModel.Manufacturer : string.Empty; }
        }

        public string ProductName
        {
            get { return (ModuleModel != null) ? ModuleModel.ProductName : string.Empty; }
        }

        public string SerialNumber
        {
            get { return (ModuleModel != null) ? ModuleModel.SerialNumber : string.Empty; }
        }

        public string FirmwareVersion
        {
            get { return (ModuleModel != null) ? ModuleModel.FirmwareVersion : string.Empty; }
        }

        /// <summary>
        /// Backing field that DisplayFirmware and RefreshContentProviderCustomData read directly.
        /// </summary>
        private ModuleModel _moduleModel;

        public ModuleModel ModuleModel
        {
            get { return _moduleModel; }
            set
            {
                // Assigning the same instance again does nothing, so the handler is never attached
                // twice to one model.
                if (!ReferenceEquals(value, _moduleModel))
                {
                    if (_moduleModel != null)
                    {
                        // The old model is detached first so its later events cannot reach this
                        // control after the switch.
                        Unsubscribe(_moduleModel);
                        _moduleModel.PropertyChanged -= OnModuleModelPropertyChanged;
                    }

                    _moduleModel = value;

                    if (value == null)
                    {
                        // The clear is sent to the main thread because the collection feeds bound
                        // UI. Returning here skips every notification below.
                        InvokeOnMainThread(() => CustomDataCollection.Clear());
                        return;
                    }

                    // The handler is attached before the refresh, so a CustomDataCollection change
                    // raised after this point still triggers a rebuild.
                    _moduleModel.PropertyChanged += OnModuleModelPropertyChanged;
                    OnPropertyChanged(nameof(FirmwareUpdateState));
                    // The rebuild is skipped when the model has no collection, because
                    // RefreshContentProviderCustomData enumerates it.
                    if (_moduleModel.CustomDataCollection != null)
                    {
                        RefreshContentProviderCustomData();
                    }
                    // Re-announces every identity, progress and visibility property for the new
                    // model.
                    Subscribe(_moduleModel);
                }
            }
        }

        /// <summary>
        /// Maps each model property name to the control properties derived from it, and ignores
        /// unlisted names. A FirmwareUpdateState change re-announces eleven properties, because the
        /// button text and colour, the visibility flags and both progress indicators all depend on
        /// it.
        /// </summary>
        private void OnModuleModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ModuleModel.FirmwareProgress):
                    OnPropertyChanged(nameof(FirmwareProgress));
                    break;

                case nameof(ModuleModel.FirmwareProgressDescription):
                    OnPropertyChanged(nameof(FirmwareProgressDescription));
                    break;

                case nameof(ModuleModel.FirmwareUpdateState):
                    OnPropertyChanged(nameof(FirmwareUpdateState));
                    OnPropertyChanged(nameof(FirmwareVersion));
                    OnPropertyChanged(nameof(DisplayFirmwareCancel));
                    OnPropertyChanged(nameof(DisplayFirmware));
                    OnPropertyChanged(nameof(DisplayProgressBar));
                    OnPropertyChanged(nameof(DisplayProgressDescription));
                    OnPropertyChanged(nameof(FirmwareProgressDescription));
                    OnPropertyChanged(nameof(FirmwareButtonDisplayString));
                    OnPropertyChanged(nameof(ShowIndeterminateProgress));
                    OnPropertyChanged(nameof(ModuleState));
                    OnPropertyChanged(nameof(FirmwareButtonTextColor));
                    break;

                case nameof(ModuleModel.Manufacturer):
                    OnPropertyChanged(nameof(Manufacturer));
                    break;

                case nameof(ModuleModel.ProductName):
                    OnPropertyChanged(nameof(ProductName));
                    break;

                case nameof(ModuleModel.SerialNumber):
                    OnPropertyChanged(nameof(SerialNumber));
                    break;

                case nameof(ModuleModel.FirmwareVersion):
                    OnPropertyChanged(nameof(FirmwareVersion));
                    break;

                case nameof(ModuleModel.IsFirmwareUpdateCancelable):
                    OnPropertyChanged(nameof(DisplayFirmwareCancel));
                    break;

                case nameof(ModuleModel.SupportsModuleFirmwareUpdate):
                    OnPropertyChanged(nameof(DisplayFirmware));
                    break;

                // Custom data is copied rather than bound, so a replaced collection has to be
                // rebuilt locally.
                case nameof(ModuleModel.CustomDataCollection):
                    RefreshContentProviderCustomData();
                    break;
                
                // The button colour depends on module state as well as firmware state, so both
                // cases re-announce it.
                case nameof(ModuleModel.ModuleState):
                    OnPropertyChanged(nameof(ModuleState));
                    OnPropertyChanged(nameof(FirmwareButtonTextColor));
                    break;
            }
        }

        /// <summary>
        /// The copy the view shows. Items are added only by RefreshContentProviderCustomData, and
        /// the list is cleared there and when the model is set to null.
        /// </summary>
        private readonly ObservableCollection<CustomDataObject> _customDataCollection =
            new ObservableCollection<CustomDataObject>();

        #endregion

        #region Control Implementation

        protected override void InitializeControls() { InitializeComponent(); }

        /// <summary>
        /// XAML bindings resolve against this control's own properties.
        /// </summary>
        protected override void SetDataContext() { DataContext = this; }

        protected override void Subscribe()
        {
            // The height properties depend on rendered rectangle sizes, so they are refreshed on
            // each resize.
            SizeChanged += ModuleDetailsControl_SizeChanged;

            base.Subscribe();
        }

        protected override void Unsubscribe() { base.Unsubscribe(); }

        /// <summary>
        /// Runs after the new model's handler is attached and only re-announces properties.
        /// </summary>
        private void Subscribe(ModuleModel model)
        {
            UpdateBoundData();
            UpdateControlVisibility();
        }

        private void Unsubscribe(ModuleModel model) { }

        private void CheckForUpdates()
        {
            if (ModuleModel != null)
            {
                // The model is taken when the work is queued, so the work acts on the clicked
                // module even if the model is changed or cleared before it runs. Results come back
                // only through the model's PropertyChanged events.
                var model = ModuleModel;
                ThreadPool.QueueUserWorkItem((o =>
                {
                    model.CheckForFirmwareUpdates();
                }));
            }
        }

        private void StartDownload()
        {
            if (ModuleModel != null)
            {
                // As in CheckForUpdates, the model captured at click time is the one downloaded
                // to, and the work runs off the UI thread.
                var model = ModuleModel;
                ThreadPool.QueueUserWorkItem((o =>
                {
                    model.StartFirmwareDownload();
                }));
            }
        }

        private void StartInstall()
        {
            if (ModuleModel != null)
            {
                // Installs on the captured model off the UI thread, and progress arrives through
                // model events.
                var model = ModuleModel;
                ThreadPool.QueueUserWorkItem((o =>
                {
                    model.StartFirmwareInstall();
                }));
            }
        }

        #endregion

        #region Binding Properties

        #region Control Properties

        /// <summary>
        /// Reports Vacant when no model is set, which FirmwareButtonTextColor treats as disabled.
        /// </summary>
        public ModuleState ModuleState => ModuleModel?.ModuleState ?? ModuleState.Vacant;
        public bool DisplayProgressBar
        {
            get
            {
                // Checking, Updating and Downloading show the bar, but only the last two show a
                // description.
                return ModuleModel.FirmwareUpdateState == FirmwareUpdateState.Checking ||
                       ModuleModel.FirmwareUpdateState == FirmwareUpdateState.Updating ||
                       ModuleModel.FirmwareUpdateState == FirmwareUpdateState.Downloading;
            }
        }

        public bool DisplayProgressDescription
        {
            get
            {
                return ModuleModel.FirmwareUpdateState == FirmwareUpdateState.Updating ||
                       ModuleModel.FirmwareUpdateState == FirmwareUpdateState.Downloading;
            }
        }

        public string FirmwareProgressDescription
        {
            get { return ModuleModel.FirmwareProgressDescription; }
        }

        public bool DisplayFirmware
        {
            get
            {
                // Hides the firmware section while no model is set.
                if (_moduleModel == null)
                {
                    return false;
                }

                // Example: a module with online support shows the button in CheckForUpdate,
                // DownloadAvailable or ReadyToInstall. A module with only offline support shows it
                // in ReadyToInstall alone.
                if (_moduleModel.SupportsOnlineModuleFirmwareUpdate
                    && (ModuleModel.FirmwareUpdateState == FirmwareUpdateState.CheckForUpdate ||
                        ModuleModel.FirmwareUpdateState == FirmwareUpdateState.DownloadAvailable ||
                        ModuleModel.FirmwareUpdateState == FirmwareUpdateState.ReadyToInstall))
                {
                    return true;
                }

                if (_moduleModel.SupportsOfflineModuleFirmwareUpdate &&
                    ModuleModel.FirmwareUpdateState == FirmwareUpdateState.ReadyToInstall)
                {
                    return true;
                }
                return false;
            }
        }



        public FirmwareUpdateState FirmwareUpdateState
        {
            get { return ModuleModel.FirmwareUpdateState; }
        }

        public string FirmwareButtonDisplayString
        {
            get
            {
                // States other than the three button states give an empty label.
                string buttonText = string.Empty;

                switch (FirmwareUpdateState)
                {
                    case FirmwareUpdateState.CheckForUpdate:
                        buttonText = CheckForUpdatesString;
                        break;

                    case FirmwareUpdateState.DownloadAvailable:
                    case FirmwareUpdateState.ReadyToInstall:
                        buttonText = UpdateNowString;
                        break;
                }
                return buttonText;
            }
        }
        public bool DisplayFirmwareCancel
        {
            get
            {
                // The model must allow cancelling and the update must be Updating or Downloading,
                // so Checking offers no cancel here.
                return ModuleModel != null && ModuleModel.IsFirmwareUpdateCancelable &&
                       (ModuleModel.FirmwareUpdateState == FirmwareUpdateState.Updating ||
                        ModuleModel.FirmwareUpdateState == FirmwareUpdateState.Downloading);
            }
        }
        #endregion

        /// <summary>
        /// Example: a LineHeightRectangle 20 units high gives 20 in portrait and 40 when
        /// IsModuleBayLandscape is true. ButtonHeight and MarginHeight double their rectangles the
        /// same way.
        /// </summary>
        public double TextHeight
        {
            get
            {
                if (!IsModuleBayLandscape)
                {
                    return LineHeightRectangle.ActualHeight;
                }
                return LineHeightRectangle.ActualHeight * 2d;
            }
        }

        public double ButtonHeight
        {
            get
            {
                if (!IsModuleBayLandscape)
                {
                    return ButtonRectangle.ActualHeight;
                }
                return ButtonRectangle.ActualHeight * 2d;
            }
        }

        public double MarginHeight
        {
            get
            {
                if (!IsModuleBayLandscape)
                {
                    return MarginRectangle.ActualHeight;
                }
                return MarginRectangle.ActualHeight * 2d;
            }
        }

        /// <summary>
        /// Re-announces the model-derived values, while UpdateControlVisibility covers the flags
        /// that follow from the firmware state.
        /// </summary>
        private void UpdateBoundData()
        {
            OnPropertyChanged(nameof(Manufacturer));
            OnPropertyChanged(nameof(ProductName));
            OnPropertyChanged(nameof(SerialNumber));
            OnPropertyChanged(nameof(FirmwareVersion));
            OnPropertyChanged(nameof(FirmwareProgress));
            OnPropertyChanged(nameof(FirmwareProgressDescription));
            OnPropertyChanged(nameof(ModuleState));
        }

        private void UpdateControlVisibility()
        {
            OnPropertyChanged(nameof(DisplayProgressBar));
            OnPropertyChanged(nameof(DisplayProgressDescription));
            OnPropertyChanged(nameof(DisplayFirmware));
            OnPropertyChanged(nameof(DisplayFirmwareCancel));
            OnPropertyChanged(nameof(FirmwareButtonDisplayString));
            OnPropertyChanged(nameof(FirmwareButtonTextColor));
            OnPropertyChanged(nameof(ShowIndeterminateProgress));
        }

        /// <summary>
        /// Stops the update on the captured model off the UI thread, like the other firmware
        /// actions.
        /// </summary>
        private void CancelFirmwareUpdate()
        {
            if (ModuleModel != null)
            {
                var model = ModuleModel;
                ThreadPool.QueueUserWorkItem((o =>
                {
                    model.StopFirmwareUpdate();
                }));
            }
        }

        public ObservableCollection<CustomDataObject> CustomDataCollection => _customDataCollection;

        /// <summary>
        /// Re-announced after each rebuild, because adding rows can change whether the scroll
        /// viewer needs a vertical bar.
        /// </summary>
        public bool IsScrollBarVisible => ScrollView.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible;

        /// <summary>
        /// Rebuilds the local copy on the main thread. The null check inside runs again because the
        /// model can be cleared between queuing and running. None entries are skipped, String
        /// entries become one row, and an unknown type throws.
        /// </summary>
        private void RefreshContentProviderCustomData()
        {
            InvokeOnMainThread(() =>
            {
                if (_moduleModel == null)
                {
                    return;
                }

                CustomDataCollection.Clear();

                foreach (var data in _moduleModel.CustomDataCollection)
                {
                    switch (data.DataType)
                    {
                        case CustomData.CustomDataType.None:
                            break;
                        case CustomData.CustomDataType.String:
                            CustomDataCollection.Add(new CustomDataObject(data.Prompt.ToString(), data.Value.ToString()));
                            break;
                        case CustomData.CustomDataType.StringList:
                            var valueStringBuilder = new System.Text.StringBuilder();
                            // Example: a StringList value holding "a" and "b" becomes the single
                            // row text "a\r\nb", since the separator goes before every item but
                            // the first.
                            foreach (var item in data.Value as System.Collections.Generic.IEnumerable<object>)
                            {
                                if (valueStringBuilder.Length != 0) valueStringBuilder.Append("\r\n");
                                valueStringBuilder.Append(item.ToString());
                            }
                            CustomDataCollection.Add(new CustomDataObject(data.Prompt.ToString(), valueStringBuilder.ToString()));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("value");
                    }
                }

                OnPropertyChanged(nameof(IsScrollBarVisible));
            });
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// CheckForUpdate starts a check, DownloadAvailable starts a download and ReadyToInstall
        /// starts an install. Any other state makes the click do nothing.
        /// </summary>
        private void FirmwareButton_Click()
        {
            switch (FirmwareUpdateState)
            {
                case FirmwareUpdateState.CheckForUpdate:
                    CheckForUpdates();
                    break;

                case FirmwareUpdateState.DownloadAvailable:
                    StartDownload();
                    break;

                case FirmwareUpdateState.ReadyToInstall:
                    StartInstall();
                    break;
            }
        }

        private void ManipulationBoundaryReached(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the feedback handled stops WPF from moving the window when a touch pan
            // reaches the end of a scroll viewer.
            e.Handled = true;
        }

        /// <summary>
        /// The heights are computed from rectangle ActualHeight, so every resize has to re-announce
        /// them.
        /// </summary>
        private void ModuleDetailsControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            OnPropertyChanged(nameof(TextHeight));
            OnPropertyChanged(nameof(ButtonHeight));
            OnPropertyChanged(nameof(MarginHeight));
        }

        #endregion
    }
}
