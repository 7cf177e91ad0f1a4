using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Data;
using Brimeto.Empower.Hub.Alerts;
using Brimeto.Empower.Hub.AppResources;
using Brimeto.Empower.Hub.DataObjects;
using log4net;
using UIFramework.WinDesk.Windows;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// The panel of a bay that holds a module. It shows the bay's model from the broker and follows
    /// it: the install prompt while no content provider has claimed the module, otherwise the
    /// module's front (launch its apps) or back (rename it, edit its app slots, its details and
    /// firmware), or its notifications. A module alert covers the panel until it closes.
    /// </summary>
    public partial class ModuleMainControl : UserControlBase
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly int _moduleBay;
        private ModuleModelBroker _moduleBroker;
        private ModuleModel _moduleModel;
        private ModuleMode _currentModuleMode = ModuleMode.NoContent;
        private ModuleDetailsControl _moduleDetailsControl;
        private Alert _alert;

        /// <summary>
        /// The name typed in the heading and not committed yet; null while nothing is typed.
        /// </summary>
        private string _typedFriendlyName;

        #endregion

        #region Constructor

        /// <param name="bay">The bay index, as the broker and the hardware events use it</param>
        public ModuleMainControl(int bay)
        {
            _moduleBay = bay;

            ConfigureApps.SetParentControl(this);
            ModuleHeading.SetDataContext(this);

            // Subscribing before reading the bay's model means no change between the two is missed.
            _moduleBroker = ModuleModelBroker.Instance;
            _moduleBroker.ModuleModelChanged += OnModuleModelChanged;
            SetModuleModel(_moduleBroker.GetModelForBay(bay));
        }

        #endregion

        #region Properties

        /// <summary>
        /// The bay's model; null while the bay has none.
        /// </summary>
        public ModuleModel ModuleModel
        {
            get { return _moduleModel; }
        }

        public ModuleMode CurrentModuleMode
        {
            get { return _currentModuleMode; }
            private set
            {
                if (_currentModuleMode == value)
                {
                    return;
                }

                // The name can only be edited on the back, so leaving it keeps what was typed.
                if (_currentModuleMode == ModuleMode.BackContent)
                {
                    CommitModuleNameChange();
                }

                _currentModuleMode = value;
                _log.DebugFormat("Bay {0}: {1}", _moduleBay, value);

                OnPropertyChanged(nameof(CurrentModuleMode));
                OnPropertyChanged(nameof(IsModuleNameReadOnly));
                OnPropertyChanged(nameof(ShowHardwareDetected));
                OnPropertyChanged(nameof(ShowApps));
                OnPropertyChanged(nameof(ShowModuleDetails));
                OnPropertyChanged(nameof(ShowNotifications));
                OnPropertyChanged(nameof(ShowTurnButton));
                OnPropertyChanged(nameof(TurnButtonText));

                // The slots' visibility and columns depend on the mode as well.
                ConfigureApps.Refresh();
                ModuleHeading.UpdateModuleNameTextboxStyle();
            }
        }

        /// <summary>
        /// The module's name in the heading: what is being typed, else the stored name, else the
        /// unknown-module name while there are no details.
        /// </summary>
        public string FriendlyName
        {
            get
            {
                if (_typedFriendlyName != null)
                {
                    return _typedFriendlyName;
                }
                if (_moduleModel != null && _moduleModel.Details != null)
                {
                    return _moduleModel.Details.DisplayName;
                }
                return Strings.UnknownModuleName;
            }
            set
            {
                // Kept until CommitModuleNameChange stores it.
                _typedFriendlyName = value;
            }
        }

        public bool IsModuleNameReadOnly
        {
            get { return CurrentModuleMode != ModuleMode.BackContent || _moduleModel == null || _moduleModel.Details == null; }
        }

        public bool ShowHardwareDetected
        {
            get { return CurrentModuleMode == ModuleMode.NoContent; }
        }

        public bool ShowApps
        {
            get { return CurrentModuleMode == ModuleMode.FrontContent || CurrentModuleMode == ModuleMode.BackContent; }
        }

        public bool ShowModuleDetails
        {
            get { return CurrentModuleMode == ModuleMode.BackContent; }
        }

        public bool ShowNotifications
        {
            get { return CurrentModuleMode == ModuleMode.Notifications; }
        }

        public bool ShowTurnButton
        {
            get { return CurrentModuleMode != ModuleMode.NoContent; }
        }

        /// <summary>
        /// The front offers the module's information; the back and the notifications close back
        /// to the front.
        /// </summary>
        public string TurnButtonText
        {
            get { return CurrentModuleMode == ModuleMode.FrontContent ? Strings.MoreInformationLink : Strings.MiniHubCloseButtonText; }
        }

        /// <summary>
        /// The alert shown over the panel; it is cleared when the alert closes.
        /// </summary>
        public Alert Alert
        {
            get { return _alert; }
            set
            {
                if (_alert != null)
                {
                    _alert.Closed -= OnAlertClosed;
                }

                _alert = value;

                if (_alert != null)
                {
                    _alert.Closed += OnAlertClosed;
                    ModuleAlertDialog.AlertObject = _alert;
                }

                OnPropertyChanged(nameof(Alert));
                OnPropertyChanged(nameof(ShowAlert));
            }
        }

        public bool ShowAlert
        {
            get { return _alert != null; }
        }

        /// <summary>
        /// Front when a content provider has claimed the module, else the install prompt.
        /// </summary>
        private ModuleMode ContentModuleMode
        {
            get { return _moduleModel != null && _moduleModel.ContentProvider != null ? ModuleMode.FrontContent : ModuleMode.NoContent; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Links the chosen file to an app slot (1 to 3); its name is the file name without the
        /// extension.
        /// </summary>
        public void SetAssociatedApp(int position, string fileName)
        {
            if (_moduleModel == null)
            {
                return;
            }

            var app = new AssociatedApp(Path.GetFileNameWithoutExtension(fileName), fileName, false);
            switch (position)
            {
                case 1:
                    _moduleModel.AssociatedAppOne = app;
                    break;
                case 2:
                    _moduleModel.AssociatedAppTwo = app;
                    break;
                case 3:
                    _moduleModel.AssociatedAppThree = app;
                    break;
            }
        }

        /// <summary>
        /// Stores the name typed in the heading; an empty name brings back the default one.
        /// </summary>
        public void CommitModuleNameChange()
        {
            string typedName = _typedFriendlyName;
            _typedFriendlyName = null;

            if (typedName != null && _moduleModel != null && _moduleModel.Details != null)
            {
                _moduleModel.Details.UpdateUserSetFriendlyName(typedName);
            }
            OnPropertyChanged(nameof(FriendlyName));
        }

        /// <summary>
        /// Shows the module's notifications; may be called from any thread.
        /// </summary>
        public void ShowNotificationView()
        {
            InvokeOnMainThread(() =>
            {
                if (_moduleModel != null)
                {
                    CurrentModuleMode = ModuleMode.Notifications;
                }
            });
        }

        #endregion

        #region Protected Overrides

        protected override void InitializeControls()
        {
            InitializeComponent();
        }

        protected override void SetDataContext()
        {
            DataContext = this;
        }

        /// <summary>
        /// Run by Dispose: the broker is a singleton and would otherwise keep this panel alive.
        /// </summary>
        protected override void Unsubscribe()
        {
            if (_moduleBroker != null)
            {
                _moduleBroker.ModuleModelChanged -= OnModuleModelChanged;
                _moduleBroker = null;
            }
            if (_moduleModel != null)
            {
                _moduleModel.PropertyChanged -= OnModuleModelPropertyChanged;
            }
            if (_alert != null)
            {
                _alert.Closed -= OnAlertClosed;
            }
            base.Unsubscribe();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_moduleDetailsControl != null)
                {
                    // Clearing its model detaches it from the model's changes.
                    _moduleDetailsControl.ModuleModel = null;
                    _moduleDetailsControl.Dispose();
                    _moduleDetailsControl = null;
                }
                ConfigureApps.Dispose();
                ModuleHeading.Dispose();
                HardwareDetected.Dispose();
                ModuleAlertDialog.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Follows the bay's new model; the same model raised again (a provider claimed it, or its
        /// hardware changed) is read again.
        /// </summary>
        private void SetModuleModel(ModuleModel model)
        {
            if (!ReferenceEquals(model, _moduleModel))
            {
                if (_moduleModel != null)
                {
                    _moduleModel.PropertyChanged -= OnModuleModelPropertyChanged;
                }

                _moduleModel = model;
                _typedFriendlyName = null;

                if (_moduleModel != null)
                {
                    _moduleModel.PropertyChanged += OnModuleModelPropertyChanged;
                    // The model adds notifications from the thread of the firmware step, under a
                    // lock on the list; the notifications view takes the same lock.
                    BindingOperations.EnableCollectionSynchronization(_moduleModel.Notifications, _moduleModel.Notifications);
                }

                if (_moduleDetailsControl != null)
                {
                    _moduleDetailsControl.ModuleModel = _moduleModel;
                }
                else if (_moduleModel != null)
                {
                    _moduleDetailsControl = new ModuleDetailsControl(_moduleModel);
                    ModuleDetailsHost.Content = _moduleDetailsControl;
                }

                OnPropertyChanged(nameof(ModuleModel));
            }

            RefreshModuleContent();
        }

        /// <summary>
        /// Reads again what depends on the model's provider and details: the mode, the name and
        /// the app slots.
        /// </summary>
        private void RefreshModuleContent()
        {
            UpdateModuleMode();
            OnPropertyChanged(nameof(FriendlyName));
            OnPropertyChanged(nameof(IsModuleNameReadOnly));
            ConfigureApps.Refresh();
            ModuleHeading.UpdateModuleNameTextboxStyle();
        }

        /// <summary>
        /// Without a model, or when the provider is gone, the panel shows the install prompt (the
        /// notifications of a module without provider stay until closed); a provider that
        /// arrives turns the panel to the front. Otherwise the user's choice stays.
        /// </summary>
        private void UpdateModuleMode()
        {
            ModuleMode contentMode = ContentModuleMode;
            if (_moduleModel == null)
            {
                CurrentModuleMode = ModuleMode.NoContent;
            }
            else if (contentMode == ModuleMode.NoContent && CurrentModuleMode != ModuleMode.Notifications)
            {
                CurrentModuleMode = ModuleMode.NoContent;
            }
            else if (contentMode == ModuleMode.FrontContent && CurrentModuleMode == ModuleMode.NoContent)
            {
                CurrentModuleMode = ModuleMode.FrontContent;
            }
        }

        #endregion

        #region Event Handling

        private void OnModuleModelChanged(int bay, ModuleModel model)
        {
            if (bay != _moduleBay)
            {
                return;
            }
            InvokeOnMainThread(() => SetModuleModel(model));
        }

        /// <summary>
        /// Only the changes the panel shows are taken to the UI thread; the details view follows
        /// the firmware and the module's data itself.
        /// </summary>
        private void OnModuleModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ModuleModel.ContentProvider):
                case nameof(ModuleModel.Details):
                    InvokeOnMainThread(RefreshModuleContent);
                    break;

                case nameof(ModuleModel.AssociatedAppOne):
                case nameof(ModuleModel.AssociatedAppTwo):
                case nameof(ModuleModel.AssociatedAppThree):
                    InvokeOnMainThread(ConfigureApps.Refresh);
                    break;
            }
        }

        private void OnAlertClosed()
        {
            Alert = null;
        }

        private void OnTurnButtonClick()
        {
            CurrentModuleMode = CurrentModuleMode == ModuleMode.FrontContent ? ModuleMode.BackContent : ContentModuleMode;
        }

        /// <summary>
        /// Clears the module's notifications and goes back to the front.
        /// </summary>
        private void OnClearAllNotificationsButtonClick()
        {
            if (_moduleModel != null)
            {
                lock (_moduleModel.Notifications)
                {
                    _moduleModel.Notifications.Clear();
                }
            }
            CurrentModuleMode = ContentModuleMode;
        }

        #endregion
    }
}
