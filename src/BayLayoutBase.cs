/*
 * Provides the shared behaviour of the hub's bay layouts. The constructor runs a fixed sequence of
 * overridable steps: build the view, set its binding source, create the module bay controls, place
 * them in grids, then subscribe. Derived layouts fill in those steps. The bay controls are kept in
 * a list whose index matches the bay number, and that list drives notification display, the
 * firmware-update check that can block closing, and disposal on shutdown. Orientation, minimize
 * and maximize requests become property-change notifications or the Minimized and Maximized events
 * for whoever listens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

using log4net;
using Brimeto.Empower.Hub.Alerts;
using UIFramework.WinDesk.Alerts;
using UIFramework.WinDesk.Menu;
using UIFramework.WinDesk.UserControls;
using UIFramework.WinDesk.Util;

namespace Brimeto.Empower.Hub
{
    public abstract class BayLayoutBase : FrameworkView
    {
        #region fields
        /// <summary>
        /// Window container that owns this layout; CloseApp asks it to shut down once the bays are
        /// disposed.
        /// </summary>
        protected readonly WindowContainer _host;
        private bool _isTabletMode;
        private ICommand _menuCommand;
        private ICommand _closeWindowCommand;
        private ModuleBayControl _moduleBayOne;
        private ModuleBayControl _moduleBayTwo;
        private ModuleBayControl _moduleBayThree;
        protected Grid GridBayOne;
        protected Grid GridBayTwo;
        protected Grid GridBayThree;
        /// <summary>
        /// GetCurrentMethod runs inside this class's static initializer, so the logger is named
        /// after BayLayoutBase even when a derived layout writes to it.
        /// </summary>
        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        protected Alert _systemAlert;

        protected bool _showAbout;
        /// <summary>
        /// Bay controls in bay order, so index 0 is bay 1. InitializeControlsLists fills it and
        /// CloseApp empties it.
        /// </summary>
        protected List<ModuleBayControl> _moduleControls = new List<ModuleBayControl>();
        #endregion fields

        #region constructors
        /// <summary>
        /// The step order matters: InitializeWindow builds the named elements that the list and
        /// position steps add controls to, and Subscribe runs last once every bay exists. These are
        /// virtual calls from a base constructor, so the overrides run before the derived
        /// constructor's own body.
        /// </summary>
        protected BayLayoutBase(WindowContainer host)
        {
            _host = host;

            InitializeWindow();
            SetDataContext();
            InitializeControlsLists();
            InitializeBayControlPositions();
            Subscribe();

        }
        #endregion constructors

        #region properties

        /// <summary>
        /// Determines if the display should render in tablet mode
        /// or a smaller screen
        /// </summary>
        public bool IsTabletMode
        {
            get { return _isTabletMode; }
            // Raises the change notification on every assignment, even when the value is
            // unchanged.
            set
            {
                _isTabletMode = value;
                RaisePropertyChanged("IsTabletMode");
            }
        }

        /// <summary>
        /// In this class it is a plain property with no change notification; layouts that display
        /// the alert override it to notify bindings.
        /// </summary>
        public virtual Alert SystemAlert { get; set; }

        /// <summary>
        /// Bay 1 
        /// </summary>
        protected ModuleBayControl ModuleBay1Control
        {
            get { return _moduleBayOne; }
            set
            {
                _moduleBayOne = value;
                RaisePropertyChanged("ModuleBay1Control");
            }
        }

        /// <summary>
        /// Bay 2 
        /// </summary>
        protected ModuleBayControl ModuleBay2Control
        {
            get { return _moduleBayTwo; }
            set
            {
                _moduleBayTwo = value;
                RaisePropertyChanged("ModuleBay2Control");
            }
        }

        /// <summary>
        /// Bay 3  -- not displayed in one bay layout
        /// </summary>
        protected virtual ModuleBayControl ModuleBay3Control
        {
            get { return _moduleBayThree; }
            set
            {
                _moduleBayThree = value;
                RaisePropertyChanged("ModuleBay3Control");
            }
        }

        public bool IsLandscape
        {
            // Read from the application's current orientation on each get, so bindings refresh
            // only when OnOrientationChanged raises the notification.
            get { return ((App)Application.Current).DisplayOrientation == App.Orientations.Landscape || ((App)Application.Current).DisplayOrientation == App.Orientations.FlippedLandscape; }
            set { //This does nothing
            }
        }

        public ICommand MenuCommand
        {
            get { return _menuCommand; }
            private set
            {
                _menuCommand = value;
                RaisePropertyChanged("MenuCommand");
            }
        }

        public ICommand CloseCommand
        {
            get { return _closeWindowCommand; }
            private set
            {
                _closeWindowCommand = value;
                RaisePropertyChanged("CloseCommand");
            }
        }

        #endregion properties

        #region methods

        protected virtual void InitializeWindow()
        {
        }

        protected virtual void SetDataContext()
        {
        }
        public virtual void Subscribe()
        {
        }

        public virtual void Unsubscribe()
        {
        }

        public virtual void InitializeBayControlPositions()
        {
        }

        protected virtual void InitializeControlsLists()
        {
        }

        /// <summary>
        /// Closes the current system dialog
        /// </summary>
        public void CloseSystemDialog()
        {
            // Clearing through the property lets an overriding layout tell bindings that the
            // dialog is gone.
            SystemAlert = null;
        }

        public void OnMinimize()
        {
            this.Minimize();
        }

        public void OnMaximize()
        {
            this.Maximize();
        }

        /// <summary>
        /// A swipe down has the same effect as OnMinimize.
        /// </summary>
        public void OnSwipeDown()
        {
            Minimize();
        }

        /// <summary>
        /// Raised by OnMaximize; listeners decide what maximizing means for the window.
        /// </summary>
        public event Action Maximized;
        public event Action Minimized;

        
        /// <summary>
        /// Raises Minimized only when a handler is attached; with none, the request has no effect.
        /// </summary>
        private void Minimize()
        {
            if (Minimized != null)
            {
                Minimized();
            }
        }

        private void Maximize()
        {
            if (Maximized != null)
            {
                Maximized();
            }
        }

        /// <summary>
        /// Nothing is stored here: IsLandscape reads the app orientation on each get, so raising
        /// its notification is enough for bindings to pick up the change.
        /// </summary>
        public void OnOrientationChanged()
        {
            RaisePropertyChanged("IsLandscape");
        }

        /// <summary>
        /// Closing is refused while any bay reports a firmware update. The user gets an OK-only
        /// info alert instead and the app keeps running. If the modal alert service comes back
        /// null, no alert is shown and the close request simply ends.
        /// </summary>
        public void OnCloseApp()
        {
            // Prevent app from closing while any modules are firmware updating
            if (ShouldShowFirmwareUpdatingMessageBox())
            {
                RunOnUIThread(() =>
                {
                    // The alert service is looked up per window, so the handle comes from the
                    // Window found by walking up from this view.
                    IntPtr windowHandle = new WindowInteropHelper(this.FindParent<Window>()).Handle;
                    IModalAlertService alertModal = ((IMultiWindowApp)Application.Current).GetModalAlertService(windowHandle);
                    alertModal?.ShowInfo(new AlertViewModel(AppResources.Strings.FirmwareUpdatingDialogTitle,
                                                            AppResources.Strings.UnableToCloseWhileFirmwareUpdating, AppResources.Strings.DialogOkButtonText, string.Empty,
                                                            AlertButtons.Ok));
                });
            }
            else
            {
                CloseApp();
            }
        }

        /// <summary>
        /// Shows the notification view for the given bay.
		/// </summary>
		/// <param name="bayNumber">the index of the bay whose notification view is shown.</param>
        public void ShowModuleNotificationView(int bayNumber)
        {
            // bayNumber is a zero-based index into the bay list. In the three-bay layout 2 selects
            // bay 3, while in the one-bay layout any value of 1 or more does nothing.
            if (_moduleControls != null && bayNumber < _moduleControls.Count && _moduleControls[bayNumber] != null)
                _moduleControls[bayNumber].ShowNotificationView();
        }

        #endregion methods
        /// <summary>
        /// True for either flipped orientation, landscape or portrait.
        /// </summary>
        protected bool IsInverted => ((App)Application.Current).DisplayOrientation == App.Orientations.FlippedLandscape || ((App)Application.Current).DisplayOrientation == App.Orientations.FlippedPortrait;

        protected List<ModuleBayControl> ModuleControls { get { return _moduleControls; } }

        /// <summary>
        /// Returns true at the first bay whose module model reports FirmwareUpdating. A bay with no
        /// module control or no model counts as not updating, and an empty list gives false.
        /// </summary>
        protected bool ShouldShowFirmwareUpdatingMessageBox()
        {
            foreach (ModuleBayControl moduleBayControl in ModuleControls)
            {
                if (moduleBayControl.ModuleControl != null && moduleBayControl.ModuleControl.ModuleModel != null && moduleBayControl.ModuleControl.ModuleModel.FirmwareUpdating)
                {
                    return true;
                }
            }

            return false;
        }

        protected void RunOnUIThread(Action action)
        {
            // Dispatcher.Invoke is synchronous: the caller waits until the action has run on the
            // UI thread.
            Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Unsubscribes first, then disposes every bay before clearing the list so each control is
        /// still reachable when disposed; the host shuts down last.
        /// </summary>
        private void CloseApp()
        {
            Unsubscribe();
            foreach (ModuleBayControl moduleBayControl in ModuleControls)
                moduleBayControl.Dispose();
            ModuleControls.Clear();
            _host.Shutdown();
        }

        public override string PageHeading => AppResources.Strings.AppName;
        

        #region classes
        /// <summary>
        /// Command that always reports it can execute. Execute runs the given action, or does
        /// nothing when the action is null. CanExecuteChanged never fires, so adding or
        /// removing a handler does nothing.
        /// </summary>
        protected class MenuClickCommand : ICommand
        {
            /// <summary>
            /// Action run by Execute; it may be null.
            /// </summary>
            private Action _action;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="action">The action to run</param>
            public MenuClickCommand(Action action)
            {
                _action = action;
            }

            /// <summary>
            /// CanExecute
            /// </summary>
            /// <param name="parameter"></param>
            /// <returns>True always</returns>
            public bool CanExecute(object parameter)
            {
                return true;
            }

            /// <summary>
            /// CanExecuteChanged
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            /// <summary>
            /// Execute command
            /// </summary>
            /// <param name="parameter"></param>
            public void Execute(object parameter)
            {
                if (_action != null)
                {
                    _action();
                }
            }
        }

        /// <summary>
        /// Same contract as MenuClickCommand.
        /// </summary>
        protected class CloseWindowCommand : ICommand
        {
            private Action _action;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="action">The action to run</param>
            public CloseWindowCommand(Action action)
            {
                _action = action;
            }

            /// <summary>
            /// CanExecute
            /// </summary>
            /// <param name="parameter"></param>
            /// <returns>True always</returns>
            public bool CanExecute(object parameter)
            {
                return true;
            }

            /// <summary>
            /// CanExecuteChanged
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            /// <summary>
            /// Execute command
            /// </summary>
            /// <param name="parameter"></param>
            public void Execute(object parameter)
            {
                if (_action != null)
                {
                    _action();
                }
            }
        }
        #endregion classes

        /// <summary>
        /// These overrides are empty, so linking to a host, starting and finishing do nothing for a
        /// bay layout.
        /// </summary>
        public override void LinkToHost(IWindowFrameHost host)
        {
        }

        public override void Finish()
        {
        }

        public override void Start()
        {
        }
    }
}
