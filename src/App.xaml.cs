/*
 * Sets up and tears down the WPF application: the constructor starts logging, registers with the
 * restart manager, starts a listener that lets a later launch bring this window forward, adds an
 * assembly-resolve hook, reads module bay state and records the screen orientation. The
 * constructor runs before OnStartup, so the listener already exists when OnStartup checks a named
 * mutex and, if another instance holds it, signals that instance and exits; otherwise it sets the
 * startup window. Display-setting changes recompute orientation and raise two events. OnExit
 * unhooks handlers and stops or disposes the shared singletons. A wait cursor set in the
 * constructor stays until DismissWaitCursor is called.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Brimeto.Empower.Hub.Database;
using Brimeto.Empower.Hub.Extensions;
using Brimeto.Empower.Hub.Util;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;
using log4net.Util;
using Microsoft.Win32;
using UIFramework.WinDesk.UserControls;
using UIFramework.WinDesk.Util;
using System.Diagnostics;
using System.Threading;
using System.Linq;

namespace Brimeto.Empower.Hub
{
   public partial class App : FrameworkApplication
   {
        /// <summary>
        /// Logger named after the declaring type, shared by all instance and static members here.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly string LogFileName = "empower-hub-log.txt";
        /// <summary>
        /// Created in the constructor and used by IsAnotherInstanceIsRunning during OnStartup;
        /// OnExit nulls it after unhooking it.
        /// </summary>
        private MultipleInstanceListener _multiInstanceListener;
        /// <summary>
        /// Kept in a field so the named mutex, created with initial ownership, stays held while
        /// this instance runs.
        /// </summary>
        private System.Threading.Mutex _mutex=null;
        /// <summary>
        /// Stays false until the first OnActivated completes, so the broker is initialized only on
        /// the first activation.
        /// </summary>
        private bool _activated;
        /// <summary>
        /// Filled by ConfigureLogging and later joined with LogFileName when the disk logger is
        /// built.
        /// </summary>
        private static string LogsDirectoryPath = null;
        private LastChanceHandler _lastChanceHandler;
        /// <summary>
        /// True when the display's Angle0 position is wider than tall; set once at startup and used
        /// by every angle-to-orientation conversion.
        /// </summary>
        private bool _isAngle0Landscape;

        /// <summary>
        /// Member order matters because values are cast from an integer angle: 0 Landscape, 1
        /// Portrait, 2 FlippedLandscape, 3 FlippedPortrait.
        /// </summary>
        public enum Orientations
        {
           Landscape,
           Portrait,
           FlippedLandscape,
           FlippedPortrait
        }

        /// <summary>
        /// Set at startup and replaced on every display-settings change.
        /// </summary>
        public Orientations DisplayOrientation { get; private set; }
       
        public bool IsInverted
        {
           get
           {
              return DisplayOrientation == Orientations.FlippedLandscape ||
                     DisplayOrientation == Orientations.FlippedPortrait;
           }
        }

        public bool IsLandscape
        {
           get
           {
              return DisplayOrientation == Orientations.FlippedLandscape ||
                     DisplayOrientation == Orientations.Landscape;
           }
        }

        /// <summary>
        /// Static; true when the hardware manager is unavailable or reports zero bays.
        /// </summary>
        public static bool IsModuleManagerInErrorState
        {
            get { return _moduleManagerInErrorState; }
        }

        public static int NumberOfBays
        {
           get
           {
              return _numberOfModuleBays;
           }
        }

        public static readonly string APP_ID = "Brimeto.Empower.Hub";

        public static readonly string AppName = Hub.AppResources.Strings.AppName;


        public App()
      {
            ShowWaitCursor();
            ConfigureLogging();

            _log.InfoFormat("EMPOWER HUB VERSION: {0}", Assembly.GetExecutingAssembly().GetName().Version);

            // Register as soon as possible in case system is attempting to restart our application.
            bool result = RestartManagerHelper.RegisterApplicationWithRestartManager(string.Empty,false,false,false,false);
            _log.InfoFormat("Restart Manager Registration {0}", result ? "successful" : "unsuccessful");

            // The listener must exist before OnStartup, because a duplicate launch calls
            // ShowTheOtherInstance on it.
            _multiInstanceListener = new MultipleInstanceListener();
            _multiInstanceListener.ShowWindowRequested += OnShowWindowRequested;
            _multiInstanceListener.Start();

            // Added before module hardware is touched, so dependencies that fail normal resolution
            // can be found in the Assemblies folder.
            AppDomain.CurrentDomain.AssemblyResolve += this.LoadFromLibFolder;

            // Fills the static bay count and error flag before any window is created.
            InitializeModuleBays();
            _log.DebugFormat("ModuleManager has {0} bays available.", _numberOfModuleBays);


            InitializeOrientation();

            // Refreshed again on each display-settings change, so a DPI change is picked up.
            ScreenMetrics.UpdateScaleFactor();
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
      }

      private void CheckPlatform()
      {
          string subKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows NT\CurrentVersion";
            string productName=  Registry.LocalMachine.OpenSubKey(subKey).GetValue("ProductName").ToString();
      }
        /// <summary>
        /// If the manager is unavailable, the bay count keeps its default of 0 and the error flag
        /// is set; if it is available but reports 0 bays, the flag is also set.
        /// </summary>
        private static void InitializeModuleBays()
        {
           if (ModuleHardwareManager.Instance.ModuleManagerAvailable)
           {
              _numberOfModuleBays = ModuleHardwareManager.Instance.NumberOfModuleBays;
              if (_numberOfModuleBays == 0)
              {
                    _moduleManagerInErrorState = true;
              }
           }
           else
           {
                _moduleManagerInErrorState = true;
           }
        }

        /// <summary>
        /// Looks beside the requesting assembly: a request for "Foo, Version=..." from C:\App\X.dll
        /// probes C:\App\Assemblies\Foo.dll. Returning null leaves the load failing as it would
        /// without this hook.
        /// </summary>
        private Assembly LoadFromLibFolder(object sender, ResolveEventArgs args)
        {
            if (args.RequestingAssembly == null)
            {
                return null;
            }

            String assemblyPath = Path.Combine(Path.Combine(Path.GetDirectoryName(args.RequestingAssembly.Location), "Assemblies"), new AssemblyName(args.Name).Name + ".dll");
            if (!File.Exists(assemblyPath))
            {
                return null;
            }

            return Assembly.LoadFrom(assemblyPath);
        }

        /// <summary>
        /// Requires the main window to be a WindowContainer; when it has no current display, the
        /// window is not shown and no notification view opens.
        /// </summary>
        public void SystemNotificationCallback(int bayNumber)
        {
            BayLayoutBase activeView = ((WindowContainer)Application.Current.MainWindow).CurrentWindowDisplay;
            if (activeView != null)
            {
                ShowWindow();
                activeView.ShowModuleNotificationView(bayNumber);
            }
        }

        /// <summary>
        /// Activation can happen many times; the broker is initialized only the first time, and the
        /// main window is activated every time.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (!_activated)
            {
                ModuleModelBroker.Instance.Initialize();
            }
            MainWindow.Activate();
            _activated = true;
      }

      private void ShowWaitCursor()
      {
         // just create this object. 
         // Sets mouse to wait in the constructor.  
         _waitCursor = new WaitCursor();
      }

      /// <summary>
      /// Calling this again is harmless, because the field is cleared after the first dispose.
      /// </summary>
      public void DismissWaitCursor()
      {
         if (_waitCursor != null)
         {
            _waitCursor.Dispose();
            _waitCursor = null;
         }
      }

      /// <summary>
      /// The instance check comes before base.OnStartup, so a duplicate process exits before any
      /// window or startup URI is set up.
      /// </summary>
      protected override void OnStartup(StartupEventArgs e)
      {
         string identifier = "BF64C473-FDAA-4E0F-AF1A-A0551BFC72B2";
         if (IsAnotherInstanceIsRunning(identifier))
         {
               _log.InfoFormat("Another instance of {0} is already running", identifier);
               Environment.Exit(0);
            return;
         }

         _log.InfoFormat("App startup");

         base.OnStartup(e);
         ChooseStartupUri();
      }

        private void OnShowWindowRequested()
        {
            _log.Info("Received request to show the main window from another instance starting up.");

          ShowWindow();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the block synchronously on the application's UI thread, so this
        /// works from the listener callback. Briefly setting Topmost and then restoring it brings
        /// the window to the front without leaving it topmost.
        /// </summary>
        private void ShowWindow()
        {
            Dispatcher.Invoke
                (
                    () =>
                    {
                        if (MainWindow.WindowState == WindowState.Minimized)
                        {
                            MainWindow.WindowState = WindowState.Maximized;
                        }

                        bool wasTopmost = MainWindow.Topmost;
                        MainWindow.Topmost = true;
                        MainWindow.Topmost = wasTopmost;

                        MainWindow.Show();
                        MainWindow.Activate();
                    }
                );
        }

        /// <summary>
        /// createdNew is false when a mutex with this name already exists, meaning another process
        /// created it; that process is then asked to show its window.
        /// </summary>
        private bool IsAnotherInstanceIsRunning(string identifier)
        {
            bool createdNew;

            _mutex = new Mutex(true, identifier, out createdNew);
            if (!createdNew)
            {
                // signal to other instances that we were asked to show a window.
                _multiInstanceListener.ShowTheOtherInstance();
            }
            return !createdNew;
        }


        /// <summary>
        /// StartupUri is a pack URI resolved within the Empower.Hub assembly; WPF opens this window
        /// once startup finishes.
        /// </summary>
        private void ChooseStartupUri()
        {
            StartupUri = new Uri("/Empower.Hub;component/Views/WindowContainer.xaml", UriKind.Relative);
        }

        /// <summary>
        /// Uses System.Windows.Forms.ScreenOrientation (Angle0=0 through Angle270=3). Example: at
        /// Angle90 (odd) on a screen that is now taller than wide, the unrotated screen must be
        /// wide, so _isAngle0Landscape becomes true.
        /// </summary>
        private void InitializeOrientation()
        {
           System.Windows.Forms.ScreenOrientation initialOrientation = Orientation.StartUpOrientation;
           bool isWidthGreaterThanHeight = SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight;

           // Angle0 in a landscape configuration is when the screen width is greater than its height (pc monitors are typically landscape by default).
           // Angle0 in a portrait configuration is when the screen width is less than its height (e.g. surface devices are typically portrait by default).
           _isAngle0Landscape = ((int)initialOrientation % 2 == 0 && isWidthGreaterThanHeight) || ((int)initialOrientation % 2 == 1 && !isWidthGreaterThanHeight);

           DisplayOrientation =  ScreenAngleToOrientation(initialOrientation);

           _log.InfoFormat("Initial display orientation: {0}", DisplayOrientation);
        }

        /// <summary>
        /// When Angle0 is landscape the angle maps directly; otherwise it is shifted one step
        /// modulo the enum's 4 names. Example: Angle0 on a portrait-native device gives 1,
        /// Portrait; Angle270 gives (3+1)%4=0, Landscape.
        /// </summary>
        private Orientations ScreenAngleToOrientation(System.Windows.Forms.ScreenOrientation angle)
        {
           int angleInt = (int) angle;

           int screenOrientationCount = Enum.GetNames(typeof (System.Windows.Forms.ScreenOrientation)).Length;

           if (!_isAngle0Landscape)
           {
              angleInt = (angleInt + 1) % screenOrientationCount;
           }

           return (Orientations)angleInt;
        }

        /// <summary>
        /// DeviceDisplaySettingsChanged is raised on every change, outside the try block; the
        /// try/catch only covers DeviceOrientationChanged handlers, and their exceptions are logged
        /// with the stack trace only.
        /// </summary>
        public void  SystemEvents_DisplaySettingsChanged(Object sender, EventArgs e)
        {
           Orientations previousOrientation = DisplayOrientation;
           DisplayOrientation = ScreenAngleToOrientation(Orientation.NewOrientation);

           // check if DPI has changed
           ScreenMetrics.UpdateScaleFactor();

           if (DeviceDisplaySettingsChanged != null)
           {
              DeviceDisplaySettingsChanged();
           }

            try
            {
                if (previousOrientation != DisplayOrientation)
                {
                    _log.InfoFormat("Orientation changed to: {0}", DisplayOrientation);
                    if (DeviceOrientationChanged != null)
                    {
                        DeviceOrientationChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Error on display changed: {0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Raised only when the computed orientation differs from the previous one.
        /// </summary>
        public event Action DeviceOrientationChanged;

        /// <summary>
        /// Raised on every display-settings change, after the scale factor has been refreshed.
        /// </summary>
        public event Action DeviceDisplaySettingsChanged;

        /// <summary>
        /// Event handlers are removed first, then the listener, model broker, database manager and
        /// hardware manager are shut down in that order before the base exit.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
      {
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;

            if (_lastChanceHandler != null)
            {
               AppDomain.CurrentDomain.UnhandledException -= _lastChanceHandler.OnUnhandledException;
            }

            // The field is cleared before the listener is stopped, so later code here that reads
            // the field sees null.
            var multipleInstanceListener = _multiInstanceListener;
            _multiInstanceListener = null;

            if (multipleInstanceListener != null)
            {
               multipleInstanceListener.ShowWindowRequested -= OnShowWindowRequested;
               multipleInstanceListener.Stop();
               multipleInstanceListener = null;
            }

            var modelBroker = ModuleModelBroker.Instance;
            if (modelBroker != null)
            {
               modelBroker.Stop();
               modelBroker = null;
            }
            
            var databaseManager = DatabaseManager.Instance();
            if (databaseManager != null)
            {
               databaseManager.Dispose();
               databaseManager = null;
            }

            var module = ModuleHardwareManager.Instance;
            if (module != null)
            {
                module.Dispose();
                module = null;
            }
            base.OnExit(e);
      }

      /// <summary>
      /// Configure logging for applications that are launched locally.
      /// </summary>
      private void ConfigureLogging()
      {
         // Environment variables in the logDirectory app setting are expanded, and the folder is
         // created if it does not exist, before any rolling file appender points into it.
         LogsDirectoryPath = Environment.ExpandEnvironmentVariables(
            System.Configuration.ConfigurationManager.AppSettings["logDirectory"]);

         if (!Directory.Exists(LogsDirectoryPath))
         {
            Directory.CreateDirectory(LogsDirectoryPath);
         }

         // The log4net.config.xml is configured to allow stopping/starting file logging
         // without terminating the hosting process. This allows the initial logging to 
         // output to the console, but then stop when the application core logs to its own file.
         //
         // log4net uses a forwarding appender to broadcast log output to all
         // configured output targets (appenders).
         // To start new target: get the forwarding appender
         // and call AddAppender to add a new target.
         // To stop log output to a target, get the forwarding appender and use
         // RemoveAppender
         // http://logging.apache.org/log4net/release/sdk/html/M_log4net_Appender_ForwardingAppender_AddAppender.htm
         // http://logging.apache.org/log4net/release/sdk/html/M_log4net_Appender_ForwardingAppender_RemoveAppender_2.htm
         //
         // configure log4net with hard coded paths and set to watch for changes.
         foreach (ILoggerRepository repository in LogManager.GetAllRepositories())
         {
            // Subscribed before ConfigureAndWatch, so both the first load and later edits of the
            // watched config file call ConfigureDiskFileLogger.
            repository.ConfigurationChanged +=
               ConfigureDiskFileLogger;
         }

         // The config file is found next to the executing assembly; the CodeBase URI is unescaped
         // so paths with spaces or other escaped characters resolve.
         XmlConfigurator.ConfigureAndWatch(
            new FileInfo(Path.Combine(
                            Path.GetDirectoryName(Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).AbsolutePath)),
                            "log4net.config.xml"
                         )
            )
         );


         // Runs as the last step of logging setup, so unhandled-exception handling is attached
         // during construction.
         ConfigureLastChanceExceptionHandler();
      }

      /// <summary>
      /// Does nothing until every repository reports Configured. Each appender named "FileHook" is
      /// cast to BufferingForwardingAppender, and a new rolling disk appender is attached to it.
      /// </summary>
      private void ConfigureDiskFileLogger(object sender, EventArgs e)
      {
         // check that log4net has been properly configured
         if (!LogManager.GetAllRepositories().All(r => r.Configured))
         {
            return;
         }

         foreach (ILoggerRepository repository in LogManager.GetAllRepositories())
         {
            foreach (IAppender appender in repository.GetAppenders())
            {
               if ("FileHook".Equals(appender.Name, StringComparison.InvariantCulture))
               {
                  var forwarder = (BufferingForwardingAppender)appender;

                  // create the disk file logger
                  var diskFileLogger = new RollingFileAppender();
                  diskFileLogger.File = Path.Combine(LogsDirectoryPath, LogFileName);
                  // With size rolling, the current file rolls at 1MB and up to 10 older files are
                  // kept, so about 11MB of logs at most.
                  diskFileLogger.MaxSizeRollBackups = 10;
                  diskFileLogger.MaximumFileSize = "1MB";
                  diskFileLogger.Name = "DiskFile";

                  diskFileLogger.RollingStyle = RollingFileAppender.RollingMode.Size;
                  // The live file keeps the name empower-hub-log.txt; older files get numbered
                  // suffixes.
                  diskFileLogger.StaticLogFileName = true;
                  // MinimalLock holds the file open only while writing, so other processes can
                  // open the log meanwhile.
                  diskFileLogger.LockingModel = new FileAppender.MinimalLock();
                  diskFileLogger.AppendToFile = true;

                  PatternString headerPatternString =
                     new PatternString("[Starting Log...]%newline");
                  PatternString footerPatternString =
                     new PatternString("[Ending Log...]%newline");
                  // Pattern strings must be activated before Format is called to produce the
                  // header and footer text.
                  headerPatternString.ActivateOptions();
                  footerPatternString.ActivateOptions();

                  var layout = new PatternLayout(
                     "%date [%thread] %-5level %logger: %message%newline%exception");
                  layout.Header = headerPatternString.Format();
                  layout.Footer = footerPatternString.Format();

                  layout.ActivateOptions();
                  diskFileLogger.Layout = layout;

                  // The appender must be activated after its properties are set and before it is
                  // added, or it will not open the file.
                  diskFileLogger.ActivateOptions();
                  forwarder.AddAppender(diskFileLogger);

                  _log.InfoFormat("Log file path: {0}", diskFileLogger.File);
               }
            }
         }

         _log.Info("Configured Disk File Logger after log4net configuration changed/loaded");

      }

      /// <summary>
      /// The handler is kept in a field so OnExit can remove the same delegate.
      /// </summary>
      private void ConfigureLastChanceExceptionHandler()
      {
         _lastChanceHandler = new LastChanceHandler();
         AppDomain.CurrentDomain.UnhandledException += _lastChanceHandler.OnUnhandledException;
      }

      /// <summary>
      /// Set by ShowWaitCursor in the constructor and cleared by DismissWaitCursor.
      /// </summary>
      private WaitCursor _waitCursor;

      private static bool _moduleManagerInErrorState = false;
      private static int _numberOfModuleBays;

      /// <summary>
      /// Saves the current override cursor, which may be null, and sets the wait cursor; Dispose
      /// puts back exactly what was saved.
      /// </summary>
      private class WaitCursor : IDisposable
      {
         private Cursor _previousCursor;

         public WaitCursor()
         {
            _previousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
         }

         public void Dispose()
         {
            Mouse.OverrideCursor = _previousCursor;
         }
      }
   }
}
