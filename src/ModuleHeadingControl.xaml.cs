/*
 * Displays a module's heading, bound to a ModuleMainControl that is passed into SetDataContext.
 * After each resize it raises change notifications for the icon, mode and name.
 * UpdateModuleNameTextboxStyle recolors the name box from the main control's current mode.
 * Routed-event handlers start name editing, which opens the on-screen keyboard in BackContent mode
 * only, and save the name by asking the main control to commit the change.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using UIFramework.WinDesk.Windows;

namespace Brimeto.Empower.Hub
{
    public partial class ModuleHeadingControl : UserControlBase
    {
        #region Constructors

        public ModuleHeadingControl()
        {
        }

        #endregion

        #region Public Methods

        public void SetDataContext(ModuleMainControl context)
        {
            DataContext = context;
        }

        public override void OnControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnControlSizeChanged(sender, e);
            // These names are raised after the base resize handling, so bindings using them can
            // refresh at the new size.
            OnPropertyChanged("VendorIconSource");
            OnPropertyChanged("CurrentModuleMode");
            OnPropertyChanged("FriendlyName");
        }

        public void UpdateModuleNameTextboxStyle()
        {
            InvokeOnMainThread(() =>
            {
                // If no ModuleMainControl is set yet, the box keeps whatever brush and style it
                // already has.
                var mainControl = DataContext as ModuleMainControl;
                if (mainControl == null)
                {
                    return;
                }

                // The defaults are applied first so each mode starts from the header brush and
                // light style, and only the branches below replace the background; for example,
                // Notifications with a content provider keeps Header_Brush.
                ModuleNameTextBox.Background = (SolidColorBrush)FindResource("Header_Brush");
                ModuleNameTextBox.Style = (Style)FindResource("Module_Name_Light_TextStyle");

                if (mainControl.CurrentModuleMode == ModuleMode.BackContent)
                {
                    ModuleNameTextBox.Background = (SolidColorBrush)FindResource("Module_Name_Edit_Brush");
                }
                else if (mainControl.CurrentModuleMode == ModuleMode.Notifications)
                {
                    // In Notifications mode, only a module without a content provider gets the
                    // unknown-device background.
                    if (mainControl.ModuleModel.ContentProvider == null)
                    {
                        ModuleNameTextBox.Background = (SolidColorBrush)FindResource("Header_Unknown_Device_Brush");
                    }
                }
                else if (mainControl.CurrentModuleMode == ModuleMode.NoContent)
                {
                    ModuleNameTextBox.Background = (SolidColorBrush)FindResource("Header_Unknown_Device_Brush");
                }
            });
        }

        #endregion

        #region Protected Overrides

        protected override void InitializeControls()
        {
            this.InitializeComponent();
        }

        protected override void Subscribe()
        {
            base.Subscribe();
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
        }

        #endregion

        #region Private Methods

        private void SetModuleNameFocussed()
        {
            // The mode check is queued at Input priority instead of running at once, so it sees
            // the mode after pending higher-priority dispatcher work.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                var mainControl = DataContext as ModuleMainControl;
                if (mainControl != null && mainControl.CurrentModuleMode == ModuleMode.BackContent)
                {
                    TryShowKeyboard();
                }
            }));
        }

        private void TryShowKeyboard()
        {
            // Any exception from starting the process is swallowed, so name editing continues
            // without the keyboard.
            try
            {
                // TabTip is started from a fixed path. The returned handle may be null, and
                // because nothing waits on the process it is disposed at once.
                var startInfo = new ProcessStartInfo("C:\\Program Files\\Common Files\\Microsoft Shared\\ink\\TabTip.exe");
                startInfo.WindowStyle = ProcessWindowStyle.Maximized;
                Process.Start(startInfo)?.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private void EditModuleName(object sender, RoutedEventArgs e)
        {
            SetModuleNameFocussed();
        }

        private void SaveModuleName(object sender, RoutedEventArgs e)
        {
            // Without a ModuleMainControl as data context, saving does nothing.
            var mainControl = DataContext as ModuleMainControl;
            if (mainControl != null)
            {
                mainControl.CommitModuleNameChange();
            }
        }

        #endregion
    }
}
