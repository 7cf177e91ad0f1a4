/*
 * Hosts the application's main window: a bay layout picked from the configured bay count, a
 * utility menu, and a system tray icon that stays after the window is hidden. The constructor
 * reads the bay count, builds the menu and layout, and subscribes to app display, orientation and
 * module-model events; OnExit undoes those subscriptions and releases the tray icon. A Win32
 * message hook blocks title-bar double-click, sizing and moving. The hook also flags the system
 * close command, so OnClosing turns that close into hide-to-tray, while any other close runs
 * OnExit. New notifications on module models are shown as tray balloons that open the matching bay
 * when clicked.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using Brimeto.Empower.Hub.AppResources;
using Brimeto.Empower.Hub.DataObjects;
using Brimeto.Empower.Hub.Views;
using UIFramework.WinDesk.Menu;
using UIFramework.WinDesk.SystemTray;
using UIFramework.WinDesk.UserControls;
using UIFramework.WinDesk.Util;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;
using MessageBox = System.Windows.MessageBox;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// Interaction logic for WindowContainer.xaml
    /// </summary>
    public partial class WindowContainer : FrameworkWindow
    {

        #region fields
        /// <summary>
        /// Logger named after the declaring type, resolved once through reflection when the class
        /// is first used.
        /// </summary>
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        ObservableCollection<IUtilityBarMenuItem> _menuItems;
        /// <summary>
        /// Set by WndProc when a system close command arrives and read by OnClosing, which cancels
        /// that close, hides to tray and clears the flag so the next close is judged fresh.
        /// </summary>
        bool _redExSignal;

        /// <summary>
        /// Window-style index and maximize-box bit, used by RemoveMaximizeButton to clear that bit.
        /// </summary>
        const int GWL_STYLE = -16,
        WS_MAXIMIZEBOX = 0x10000;
        const UInt32 WM_SETICON = 0x0080;
        const int ICON_SMALL = 0,
            ICON_BIG = 1;

        /// <summary>
        /// Messages inspected in WndProc; SC_CLOSE is compared against wParam after its low four
        /// bits are masked off.
        /// </summary>
        const int WM_NCLBUTTONDBLCLK = 0x00A3,
            WM_SYSCOMMAND = 0x0112;
        const long SC_CLOSE = 0xF060;

        /// <summary>
        /// Created at most once by SetMainWindowContent and exposed for binding through
        /// CurrentWindowDisplay.
        /// </summary>
        private BayLayoutBase _moduleWindow;
        /// <summary>
        /// Models already subscribed in OnModuleModelChanged, guarded by a lock on the set itself;
        /// entries are never removed, so each model gets at most one handler.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<ModuleModel> _notifyingModels = new System.Collections.Generic.HashSet<ModuleModel>();
        #endregion

        #region properties
        /// <summary>
        /// Cleared after the first tray balloon, so the still-running message appears only on the
        /// first hide to tray.
        /// </summary>
        private bool _showBalloon = true;
        /// <summary>
        /// Stays -1 until the constructor copies App.NumberOfBays; -1 and any other count outside 1
        /// to 3 select the three-bay layout.
        /// </summary>
        private readonly int _moduleBayCount = -1;

        private SystemTrayIcon _trayIcon;
        #endregion

        #region Pinvokes

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, int wParam, IntPtr lParam);

        #endregion

        #region observable properties
        /// <summary>
        /// Always reports the longer side of the work area. In landscape it returns the work-area
        /// width. In portrait it returns the smaller of the full primary screen height and the
        /// work-area height. Example: a 1080x1880 work area with a full height of 1920 gives
        /// min(1920, 1880) = 1880.
        /// </summary>
        public double WindowWidth
        {
            get
            {
                if (SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height)
                {
                    return SystemParameters.WorkArea.Width;
                }
                else
                {
                    return SystemParameters.FullPrimaryScreenHeight < SystemParameters.WorkArea.Height ? SystemParameters.FullPrimaryScreenHeight : SystemParameters.WorkArea.Height;
                }
            }  
        }

        /// <summary>
        /// Mirror of WindowWidth that reports the shorter side. Example: a landscape 1920x1040 work
        /// area with a full height of 1080 gives min(1080, 1040) = 1040, and WindowWidth gives
        /// 1920.
        /// </summary>
        public double WindowHeight
        {
            get
            {
                if (SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height)
                {
                    return SystemParameters.FullPrimaryScreenHeight < SystemParameters.WorkArea.Height ? SystemParameters.FullPrimaryScreenHeight : SystemParameters.WorkArea.Height;
                }
                else
                {
                    return SystemParameters.WorkArea.Width;
                }
            }             
        }

        public string ApplicationTitle { get => Strings.AppName; }

        public string CurrentViewHeading
        {
            get { return Strings.AppName; }
        }

        public BayLayoutBase CurrentWindowDisplay
        {
            get => _moduleWindow;
            set
            {
                _moduleWindow = value;
                RaisePropertyChanged(nameof(CurrentWindowDisplay));
            }
        }

        /// <summary>
        /// Subscribes TrayIcon_Click on every non-null icon assigned; OnExit unhooks it again.
        /// </summary>
        public SystemTrayIcon SystemTrayIcon
        {

            get => _trayIcon;
            set
            {
                _trayIcon = value;
                if (_trayIcon != null)
                {
                    _trayIcon.TrayIconClick += TrayIcon_Click;
                }
            }
        }

        public ObservableCollection<IUtilityBarMenuItem> MenuItems
        {
            get => _menuItems;
            set
            {
                _menuItems = value;
                RaisePropertyChanged(nameof(MenuItems));
            }
        }

        #endregion

        #region ctor
        public WindowContainer()
        {
            // Bindings declared in XAML resolve against this window's own properties, because
            // DataContext is set to this.
            InitializeComponent();
            DataContext = this;

            Icon = IconHelper.GetIconAsImageSource(Strings.emp_icon_white_transparent);
            Title = App.AppName;

            // Must be read before SetMainWindowContent, which switches on this count.
            _moduleBayCount = App.NumberOfBays;


            InitializeMenu();
            SetMainWindowContent();

            ((App)Application.Current).DeviceOrientationChanged += OnDeviceOrientationChanged;
            ((App)Application.Current).DeviceDisplaySettingsChanged += OnDeviceDisplaySettingsChanged;
            ModuleModelBroker.Instance.ModuleModelChanged += OnModuleModelChanged;
            StateChanged += OnWindowStateChanged;

            // An empty property name tells binding clients that all properties changed, so every
            // binding refreshes after setup.
            RaisePropertyChanged(string.Empty);

            // Manual startup location with Left and Top at 0 pins the window to the top-left
            // corner of the screen.
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = 0;
            Top = 0;
            _log.DebugFormat("Full Width: {0}, Full Height: {1}", SystemParameters.FullPrimaryScreenWidth, SystemParameters.FullPrimaryScreenHeight);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Minimizes to system tray, should be used for exit && minimize
        /// </summary>
        public void MinimizeToTray()
        {
            // Setting Minimized raises StateChanged, which sets ShowInTaskbar to true. The lambda
            // then hides the window and sets ShowInTaskbar back to false, so the window leaves the
            // taskbar. The layout is then told about the minimize, and the one-time balloon is
            // shown.
            AppHelpers.RunOnUIThread(() =>
            {
                WindowState = WindowState.Minimized;
                Hide();
                ShowInTaskbar = false;

                CurrentWindowDisplay.OnMinimize();
                
                ShowStillRunning();
                return;

            });
        }

        /// <summary>
        /// Reverses MinimizeToTray: the window is maximized, returned to the taskbar, shown, and
        /// the layout is notified.
        /// </summary>
        public void Maximize()
        {
            AppHelpers.RunOnUIThread(() =>
            {
                WindowState = WindowState.Maximized;
                ShowInTaskbar = true;
                Show();
                OnMaximized();
                return;
            });
        }

        public void ShowAbout()
        {
            // Opens a new About window on each call; Topmost is set after activation so the window
            // stays above the hub.
            var aw = new AboutWindow();

            aw.Show();
            aw.Activate();
            aw.Topmost = true;
        }
        /// <summary>
        /// Truly leave the app - removes the systray and kills the process. 
        /// </summary>
        public void Shutdown()
        { 
            // OnExit runs first to release subscriptions and the tray icon. Application shutdown
            // then closes this window, so OnClosing calls OnExit a second time, where the null
            // tray field makes that second pass do nothing to the icon.
            OnExit();
            Application.Current.Shutdown();
        }

        #endregion

        #region overrides

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Puts the window back in the taskbar whenever it regains activation after
            // MinimizeToTray removed it.
            ShowInTaskbar = true;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            ((App)Application.Current).DismissWaitCursor();
        }

        /// <summary>
        /// The native window handle exists from here on, which is why the tray icon, message hook
        /// and small icon are set up now instead of in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            SetupSystemTrayIcon();



            if (App.IsModuleManagerInErrorState)
            {
                // In the module manager error state the user is shown the error text; after OK the
                // tray icon is removed and the process exits with code -1, before the hook or the
                // icon is applied.
                if (MessageBox.Show(string.Format(Strings.ModuleManagerErrorText, Strings.AppName), Strings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK) == MessageBoxResult.OK)
                {
                    _trayIcon.Shutdown();
                    _log.Error("Module Manager is in an error state. Empower Hub is unable to connect to Module Manager or Module Manager is returning Zero Module Bays available.");
                    Environment.Exit(-1);
                }
            }

            SetWindowNotResizable();
            SetWindowIcon();
        }

        private void SetupSystemTrayIcon()
        {
            // The tray menu gets a single entry, Exit, routed to OnExitRequested.
            System.Collections.Generic.Dictionary<string, EventHandler> menuItemActions = new System.Collections.Generic.Dictionary<string, EventHandler>();
            menuItemActions.Add(Strings.MenuExit, OnExitRequested);
            SystemTrayIcon = new SystemTrayIcon(Strings.emp_icon_white_transparent, Strings.emp_icon_white_notification_transparent_3, Strings.AppName, true, menuItemActions);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The flag is true only when WndProc saw the system close command, such as the
            // title-bar close button; any other close falls to the else branch and cleans up.
            if (_redExSignal)
            {
                MinimizeToTray();
                e.Cancel = true;
                _redExSignal = false;
            }
            else
            {
                AppHelpers.RunOnUIThread(OnExit);
            }
        }

        protected void OnExit()
        {
            ((App)Application.Current).DeviceOrientationChanged -= OnDeviceOrientationChanged;
            ((App)Application.Current).DeviceDisplaySettingsChanged -= OnDeviceDisplaySettingsChanged;
            ModuleModelBroker.Instance.ModuleModelChanged -= OnModuleModelChanged;
            // The icon is moved into a local and the field is nulled before shutdown. A repeated
            // OnExit, or a notification posted later, then finds no icon. Event unsubscription
            // also tolerates running twice.
            var trayIcon = _trayIcon;
            _trayIcon = null;
            if (trayIcon != null)
            {
                trayIcon.TrayIconClick -= TrayIcon_Click;
                trayIcon.Shutdown();
            }
        }

        protected override void ApplyFullscreen()
        {
            // A minimized window stays minimized; any other state is maximized, and the border and
            // resizing are removed.
            AppHelpers.RunOnUIThread(() =>
            {
                if (WindowState != WindowState.Minimized)
                {
                    WindowState = WindowState.Maximized;
                }
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
            });
            
        }

        protected override void RevertFullscreen()
        {
            // Restores the border and resizing but still forces Maximized unless minimized, so a
            // restore request leaves the window maximized.
            AppHelpers.RunOnUIThread(() =>
            {
                if (WindowState != WindowState.Minimized)
                {
                    WindowState = WindowState.Maximized;
                }
                WindowStyle = WindowStyle.SingleBorderWindow;
                ResizeMode = ResizeMode.CanResize;
            });
        }

        protected override void OnTabletModeTurnedOff()
        {
            base.OnTabletModeTurnedOff();
            // Brings the window forward again after the base class handles leaving tablet mode.
            Activate();
        }


        private void ShowStillRunning()
        {

            if (SystemTrayIcon != null && _showBalloon)
            {
                // The balloon image is loaded from a file beside the executable.
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "emp-icon-2color-white-64-transparent.png");
                SystemTrayIcon.PostSystemNotification(Strings.AppName, string.Format(Strings.SmartHubMinimizeBalloonMessage, Strings.AppName), path);
                _showBalloon = false;
            }
        }


        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            // Maximized notifies the layout and sizes to the work area; Normal only resizes.
            // Minimized keeps the taskbar button, so a plain minimize does not hide the app the
            // way MinimizeToTray does.
            switch (WindowState)
            {
                case WindowState.Minimized:
                    {
                        ShowInTaskbar = true;
                        break;
                    }
                case WindowState.Maximized:
                    OnMaximized();
                    UpdateWindowSize();
                    break;
                case WindowState.Normal:
                    UpdateWindowSize();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updates the layout view based  
        /// on the Module Bay Mgr Launch Config.
        /// </summary>
        private void SetMainWindowContent()
        {
            // Counts 1, 2 and 3 map to their layouts, and all other values use the three-bay
            // layout. An existing layout is never replaced, so repeated calls keep the first one.
            switch (_moduleBayCount)
            {
                case 1:
                    {
                        if (_moduleWindow == null)
                        {
                            _moduleWindow = new OneBayLayout(this);
                        }

                        break;
                    }
                case 2:
                    {
                        if (_moduleWindow == null)
                        {
                            _moduleWindow = new TwoBayLayout(this);
                        }

                        break;
                    }
                case 3:
                    {
                        if (_moduleWindow == null)
                        {
                            _moduleWindow = new ThreeBayLayout(this);
                        }

                        break;
                    }
                default:
                    {
                        if (_moduleWindow == null)
                        {
                            _moduleWindow = new ThreeBayLayout(this);
                        }

                        break;
                    }
            }

            // Assigned through the property so the binding is notified.
            CurrentWindowDisplay = _moduleWindow;
        }

        private void OnDeviceDisplaySettingsChanged()
        {
            // Dispatcher processing is suspended while both size notifications are raised, so
            // nothing queued runs between them.
            using (Dispatcher.DisableProcessing())
            {
                RaisePropertyChanged(nameof(WindowWidth));
                RaisePropertyChanged(nameof(WindowHeight));
            }
        }

        private void OnDeviceOrientationChanged()
        {
            // The window is activated only when maximized, so an orientation change does not
            // surface a hidden or minimized window.
            if (WindowState == WindowState.Maximized)
            {
                Activate();
            }

            using (Dispatcher.DisableProcessing())
            {
                if (_moduleWindow != null)
                {
                    _moduleWindow.OnOrientationChanged();
                }
                UpdateWindowSize();
            }
        }

        /// <summary>
        /// Posts each notification added to a bay's model as a tray balloon; clicking it opens the
        /// bay's notification view. The broker raises the same model again on a later claim, so
        /// each model is listened to once.
        /// </summary>
        private void OnModuleModelChanged(int bay, ModuleModel model)
        {
            // Null models are ignored. HashSet.Add returns false for a model already present, so a
            // model raised again is not subscribed twice.
            lock (_notifyingModels)
            {
                if (model == null || !_notifyingModels.Add(model))
                {
                    return;
                }
            }

            // Only Add actions post balloons; removals, replacements and resets are ignored. The
            // bay is the one captured from the first time this model was raised.
            model.Notifications.CollectionChanged += (sender, e) =>
            {
                if (e.Action != NotifyCollectionChangedAction.Add)
                {
                    return;
                }
                // Posted asynchronously: the model adds notifications under a lock on the collection.
                foreach (string text in e.NewItems)
                {
                    // The null-conditional drops balloons once OnExit has cleared the tray icon.
                    // Clicking a balloon passes the bay to the app's notification callback on the
                    // UI thread.
                    Dispatcher.BeginInvoke(new Action(() => SystemTrayIcon?.PostSystemNotification(Strings.NotificationTitleInfo, text, null,
                        () => AppHelpers.RunOnUIThread(() => ((App)Application.Current).SystemNotificationCallback(bay)))));
                }
            };
        }

        private void UpdateWindowSize()
        {
            // Work-area sizes are truncated to whole units, so a width of 1919.5 becomes 1919.
            Width = (int)SystemParameters.WorkArea.Width;
            Height = (int)SystemParameters.WorkArea.Height;
        }

        private void OnExitRequested(object sender, EventArgs e)
        {
            // Exit from the tray menu is handed to the current layout's close handling, not to
            // Shutdown directly.
            CurrentWindowDisplay.OnCloseApp();
        }

        #endregion

        private void InitializeMenu()
        {
            // Two entries: About opens the About window, and Close only hides to tray. The list is
            // wrapped in one collection so the MenuItems setter raises a single change.
            var tmpMenuItems = new System.Collections.Generic.List<IUtilityBarMenuItem>();
            tmpMenuItems.Add(new UtilityBarMenuItem()
            {
                Label = Strings.MenuAboutPrompt,
                StandardIcon = Application.Current.FindResource(@"icon_solid_about"),
                SelectedIcon = Application.Current.FindResource(@"icon_solid_about_selected"),
                OnSelected = () =>
                {
                    ShowAbout();
                }
            });
            tmpMenuItems.Add(new UtilityBarMenuItem()
            {
                Label = Strings.MenuClosePrompt,
                StandardIcon = Application.Current.FindResource(@"icon_line_exit"),
                SelectedIcon = Application.Current.FindResource(@"icon_line_exit_selected"),
                OnSelected = () =>
                {
                    MinimizeToTray();
                }
            });

            MenuItems = new ObservableCollection<IUtilityBarMenuItem>(tmpMenuItems);
        }

        private void TrayIcon_Click()
        {
            // A click on the tray icon restores a window that is not maximized, including one
            // hidden to tray, and otherwise just activates it.
            if (WindowState != WindowState.Maximized)
            {
                Maximize();
            }
            else
            {
                Activate();
            }
        }

        private void RemoveMaximizeButton()
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            var val = GetWindowLong(hwnd, GWL_STYLE);
            // Clears only the maximize-box bit and keeps every other style bit.
            SetWindowLong(hwnd, GWL_STYLE, val & ~WS_MAXIMIZEBOX);
        }

        private void SetWindowIcon()
        {
            var windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Replaces only the small title-bar icon with its own icon handle, after the
            // constructor set the WPF Icon property.
            SendMessage(windowHandle, WM_SETICON, ICON_SMALL, Strings.emp_icon_2color_blue_transparent.Handle);
        }

        private void SetWindowNotResizable()
        {
            var handle = new WindowInteropHelper(this).Handle;
            // No hook is added while the window has no native handle yet.
            if (handle == IntPtr.Zero)
            {
                return;
            }

            HwndSource.FromHwnd(handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            // The low four bits of a system command are masked off before comparing. Example:
            // 0xF012, a drag move from the title bar, becomes 0xF010 and is blocked.
            long command = wParam.ToInt64() & 0xFFF0;
            switch (msg)
            {
                // Marking title-bar double-clicks handled stops them from toggling between
                // maximized and restored.
                case WM_NCLBUTTONDBLCLK:
                    // Mask resizing for the Title Bar.
                    handled = true;
                    break;
                case WM_SYSCOMMAND:
                    // Mask sizing and moving. SC_SIZE = 0xF000, SC_MOVE = 0xF010
                    if (command == 0xF000 || command == 0xF010)
                    {
                        handled = true;
                    }
                    // Keep window from being gripped/restored. SC_RESTORE = 0xF120
                    if (command == 0xF120)
                    {
                        RevertFullscreen();
                    }
                    // Close is not marked handled either; it continues to OnClosing with the flag
                    // set, where it becomes a hide-to-tray.
                    if (command == SC_CLOSE)
                    {
                        _redExSignal = true;
                    }
                    break;
            }
            // Returns zero in every case; the handled flag alone decides whether WPF handles the
            // message further.
            return IntPtr.Zero;
        }

        private void OnMaximized()
        {
            CurrentWindowDisplay.OnMaximize();
        }

        /// <summary>
        /// A menu button runs the action of the menu item it shows.
        /// </summary>
        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is its menu item; a different DataContext or a
            // missing action does nothing.
            var menuItem = ((FrameworkElement)sender).DataContext as IUtilityBarMenuItem;
            if (menuItem != null && menuItem.OnSelected != null)
            {
                menuItem.OnSelected();
            }
        }
    }

}
