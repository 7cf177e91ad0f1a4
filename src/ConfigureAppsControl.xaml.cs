/*
 * Shows three app shortcut slots for a module and, depending on the parent module's mode, either
 * launches the associated apps or lets the user add, replace and remove them. Every slot property
 * reads the live association from the parent control's module model on each access, so the only
 * real shared state is the parent reference set through SetParentControl. Until that reference is
 * set, the public accessors report empty slots and neither mode flag is true. Clicks pass through
 * logging wrappers into per-slot handlers, which open a file picker, show confirmation alerts or
 * launch an app. Each change they make to the model ends in Refresh, which re-raises every bound
 * property so layout, icons and badges are recomputed together.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Brimeto.Empower.Hub.Alerts;
using Brimeto.Empower.Hub.AppResources;
using Brimeto.Empower.Hub.DataObjects;
using UIFramework.WinDesk.Windows;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// UserControl for Module Content region.
    /// </summary>
    public partial class ConfigureAppsControl : UserControlBase
    {
        /// <summary>
        /// One logger is shared by all instances and is named after this class's type.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// AssociateApp concatenates the four filter pieces. Each piece except the last ends with a
        /// pipe, so the joined string stays a valid alternating description|pattern list for the
        /// file dialog.
        /// </summary>
        private readonly String _exeExtensions = "Executables|*.exe|";
        private readonly String _documentExtensions = "Common Documents|*.txt;*.doc;*.docx;*.pdf|";
        private readonly String _otherExtensions = "Other|*.html;*.lnk|";
        private readonly String _allFiles = "All Files|*.*";

        /// <summary>
        /// These caches are overwritten by their getters on every read. They only hold the last
        /// value read from the model and are cleared on dispose.
        /// </summary>
        private AssociatedApp _appOne,
                            _appTwo,
                            _appThree;
        /// <summary>
        /// Supplies the module mode, the module model, the alert slot and SetAssociatedApp. The
        /// public accessors treat a null parent as empty slots and neither mode.
        /// </summary>
        private ModuleMainControl _parentControl;

        #region Constructor

        public ConfigureAppsControl()
        {

        }
        protected override void InitializeControls()
        {
            InitializeComponent();
        }
        protected override void SetDataContext()
        {
            // Bindings in the XAML resolve against this control's own properties, which is why
            // Refresh raises notifications on the control itself.
            DataContext = this;
        }
        protected override void Dispose(bool disposing)
        {
            // Unsubscribing stops the parent's event from holding a reference to this control and
            // calling into it after disposal.
            if (disposing)
            {
                if (_parentControl != null)
                {
                    _parentControl.PropertyChanged -= OnParentControlPropertyChanged;
                }
                // The slot caches carry no state of their own, since every getter re-reads the
                // model, so clearing them only drops references.
                _appOne = null;
                _appTwo = null;
                _appThree = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Call this before the control is expected to show anything. The subscription lets mode
        /// and model changes on the parent reach OnParentControlPropertyChanged, and Dispose
        /// removes it again.
        /// </summary>
        public void SetParentControl(ModuleMainControl parentControl)
        {
            _parentControl = parentControl;
            _parentControl.PropertyChanged += OnParentControlPropertyChanged;
        }
        #endregion

        #region QA Accessor

        /// <summary>
        /// True only while the parent is in BackContent mode. This flag switches the clicks to
        /// editing, keeps every slot visible and forces the fixed three-slot layout.
        /// </summary>
        public bool CanAddApps { get { return _parentControl != null && _parentControl.CurrentModuleMode == ModuleMode.BackContent; } }

        /// <summary>
        /// True only in FrontContent mode, so the two flags are never both true. In any other mode
        /// both are false.
        /// </summary>
        public bool CanLaunchApps { get { return _parentControl != null && _parentControl.CurrentModuleMode == ModuleMode.FrontContent; } }

        public AssociatedApp AppOne
        {
            get
            {
                // Read from the model on every access rather than kept. Null when there is no
                // parent, no model or no app in slot one.
                _appOne = null;
                if (_parentControl != null && _parentControl.ModuleModel != null)
                {
                    _appOne = _parentControl.ModuleModel.AssociatedAppOne;
                }
                return _appOne;
            }
        }


        public String AppOneName
        {
            get
            {
                // An empty name stands for an empty slot. AppOne is read twice here, and each read
                // goes back to the model.
                if (AppOne != null)
                {
                    return AppOne.AppName;
                }
                return string.Empty;
            }
        }

        public AssociatedApp AppTwo
        {
            get
            {
                // Same live read as AppOne, for the model's second slot.
                _appTwo = null;
                if (_parentControl != null && _parentControl.ModuleModel != null)
                {
                    _appTwo = _parentControl.ModuleModel.AssociatedAppTwo;
                }
                return _appTwo;
            }
        }

        public String AppTwoName
        {
            get
            {
                if (AppTwo != null)
                {
                    return AppTwo.AppName;
                }
                return string.Empty;
            }
        }

        public AssociatedApp AppThree
        {
            get
            {
                // Same live read as AppOne, for the model's third slot.
                _appThree = null;
                if (_parentControl != null && _parentControl.ModuleModel != null)
                {
                    _appThree = _parentControl.ModuleModel.AssociatedAppThree;
                }
                return _appThree;
            }
        }
        public String AppThreeName
        {
            get
            {
                if (AppThree != null)
                {
                    return AppThree.AppName;
                }
                return String.Empty;
            }
        }
        public Object AppOneIcon
        {
            get
            {
                // Three outcomes. An empty slot shows the add icon, and an app without a logo
                // shows the missing-app icon. Otherwise a new Image element wrapping the logo is
                // built on every read, so each change notification yields a fresh element.
                if (AppOne == null)
                {
                    return Application.Current.FindResource("icon_hollow_add");
                }
                else if (AppOne.LogoImage == null)
                {
                    return Application.Current.FindResource("icon_line_missingapp");
                }
                System.Windows.Controls.Image theIcon = new Image();
                theIcon.Source = AppOne.LogoImage;
                return theIcon;
            }
        }

        public Object AppTwoIcon
        {
            get
            {
                // Same three-way choice as AppOneIcon, for slot two.
                if (AppTwo == null)
                {
                    return Application.Current.FindResource("icon_hollow_add");
                }
                else if (AppTwo.LogoImage == null)
                {
                    return Application.Current.FindResource("icon_line_missingapp");
                }
                System.Windows.Controls.Image theIcon = new Image();
                theIcon.Source = AppTwo.LogoImage;
                return theIcon;
            }
        }

        public Object AppThreeIcon
        {
            get
            {
                // Same three-way choice as AppOneIcon, for slot three.
                if (AppThree == null)
                {
                    return Application.Current.FindResource("icon_hollow_add");
                }
                else if (AppThree.LogoImage == null)
                {
                    return Application.Current.FindResource("icon_line_missingapp");
                }
                Image theIcon = new Image();
                theIcon.Source = AppThree.LogoImage;
                return theIcon;
            }
        }

        public Object AppOneBadge
        {
            get
            {
                // No badge is shown for an empty slot or a nameless app. A name equal to the
                // shortcut name of the first default application (position 1, list index 0) gets
                // the add badge. Any other app gets the delete badge.
                String appName = String.Empty;
                if (AppOne != null)
                {
                    appName = AppOne.AppName;
                }
                if (string.IsNullOrEmpty(appName))
                {
                    return null;
                }
                else if (IsDefaultApplication(appName, 1))
                {
                    // A default app can be replaced but not removed, which matches the click flow
                    // that turns its prompt into a new file pick.
                    return Application.Current.FindResource("icon_solid_add");
                }
                else
                {
                    return Application.Current.FindResource("icon_solid_delete");
                }
            }
        }

        public Object AppTwoBadge
        {
            get
            {
                // Same rule as AppOneBadge, checked against the second default application.
                String appName = String.Empty;
                if (AppTwo != null)
                {
                    appName = AppTwo.AppName;
                }
                if (string.IsNullOrEmpty(appName))
                {
                    return null;
                }
                else if (IsDefaultApplication(appName, 2))
                {
                    return Application.Current.FindResource("icon_solid_add");
                }
                else
                {
                    return Application.Current.FindResource("icon_solid_delete");
                }
            }
        }

        public Object AppThreeBadge
        {
            get
            {
                // Same rule as AppOneBadge, checked against the third default application.
                String appName = String.Empty;
                if (AppThree != null)
                {
                    appName = AppThree.AppName;
                }
                if (string.IsNullOrEmpty(appName))
                {
                    return null;
                }
                else if (IsDefaultApplication(appName, 3))
                {
                    return Application.Current.FindResource("icon_solid_add");
                }
                else
                {
                    return Application.Current.FindResource("icon_solid_delete");
                }
            }
        }


        public System.Windows.Visibility AppOneVisible
        {
            get
            {
                // In add mode every slot stays visible so empty ones can show the add icon. In
                // launch mode an empty slot is Hidden, which in WPF still reserves its layout
                // space, while the column properties below rearrange the filled slots.
                return !CanAddApps && AppOne == null ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public System.Windows.Visibility AppTwoVisible
        {
            get
            {
                return !CanAddApps && AppTwo == null ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public System.Windows.Visibility AppThreeVisible
        {
            get
            {
                return !CanAddApps && AppThree == null ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public Int32 AppTwoColumn
        {
            get
            {
                // With AppThreeColumn and AppColumnSpan this places the slots on a six-column
                // grid. In add mode slot two starts at column 2 and slot three at column 4, each
                // spanning 2.
                if (CanAddApps)
                {
                    return 2;
                }
                else
                {
                    // NumberOfApps counts only filled slots here, because add mode was handled
                    // above. With zero or one app, the single visible slot sits at column 0 and
                    // spans all six columns.
                    switch (NumberOfApps)
                    {
                        case 0:
                            {
                                return 0;
                            }
                        case 1:
                            {
                                return 0;
                            }
                        case 2:
                            {
                                // Two apps, span 3. If slot one is filled, it holds the left half
                                // and slot two moves to column 3. If slot one is empty, slot two
                                // takes column 0 and slot three takes column 3.
                                return AppOne == null ? 0 : 3;
                            }
                        case 3:
                            {
                                return 2;
                            }
                        default:
                            {
                                // NumberOfApps counts three slots at most, so this branch only
                                // guards against a count outside the switch.
                                throw new IndexOutOfRangeException("NumberOfApps");
                            }
                    }
                }
            }
        }

        public Int32 AppThreeColumn
        {
            get
            {
                if (CanAddApps)
                {
                    return 4;
                }
                else
                {
                    switch (NumberOfApps)
                    {
                        case 0:
                            {
                                return 0;
                            }
                        case 1:
                            {
                                return 0;
                            }
                        case 2:
                            {
                                // With two apps, a filled slot three always takes the right half.
                                // If slot three is the empty one, it is Hidden and its column has
                                // no visible effect.
                                return 3;
                            }
                        case 3:
                            {
                                // With three apps the columns are 2 and 4 with span 2, the same as
                                // the add-mode layout.
                                return 4;
                            }
                        default:
                            {
                                throw new IndexOutOfRangeException("NumberOfApps");
                            }
                    }
                }
            }
        }

        /// <summary>
        /// One span applies to all three slots: 6 for a lone app, 3 for two apps (halves), and 2
        /// for three apps or for add mode (thirds).
        /// </summary>
        public Int32 AppColumnSpan
        {
            get
            {
                if (CanAddApps)
                {
                    return 2;
                }
                else
                {
                    switch (NumberOfApps)
                    {
                        case 0:
                            {
                                return 6;
                            }
                        case 1:
                            {
                                return 6;
                            }
                        case 2:
                            {
                                return 3;
                            }
                        case 3:
                            {
                                return 2;
                            }
                        default:
                            {
                                throw new IndexOutOfRangeException("NumberOfApps");
                            }
                    }
                }
            }
        }

        public Double AppNameWidth
        {
            get
            {
                // Landscape bays get a wide, short name area (380 by 40) and portrait bays a
                // narrow, tall one (180 by 80). A resize re-raises both through Refresh.
                if (IsModuleBayLandscape)
                {
                    return 380;
                }
                else
                {
                    return 180;
                }
            }
        }


        public Double AppNameHeight
        {
            get
            {
                if (IsModuleBayLandscape)
                {
                    return 40;
                }
                else
                {
                    return 80;
                }
            }
        }
        /// <summary>
        /// Raises a change notification for every bound property so WPF re-reads them all. The
        /// getters recompute from the model, so no other state needs updating. CanLaunchApps is
        /// raised only from the parent handler.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(nameof(AppNameWidth));
            OnPropertyChanged(nameof(AppNameHeight));
            OnPropertyChanged(nameof(AppOneIcon));
            OnPropertyChanged(nameof(AppTwoIcon));
            OnPropertyChanged(nameof(AppThreeIcon));
            OnPropertyChanged(nameof(CanAddApps));
            OnPropertyChanged(nameof(AppOneBadge));
            OnPropertyChanged(nameof(AppTwoBadge));
            OnPropertyChanged(nameof(AppThreeBadge));
            OnPropertyChanged(nameof(AppOneName));
            OnPropertyChanged(nameof(AppTwoName));
            OnPropertyChanged(nameof(AppThreeName));
            OnPropertyChanged(nameof(AppOneVisible));
            OnPropertyChanged(nameof(AppTwoVisible));
            OnPropertyChanged(nameof(AppThreeVisible));
            OnPropertyChanged(nameof(AppTwoColumn));
            OnPropertyChanged(nameof(AppThreeColumn));
            OnPropertyChanged(nameof(AppColumnSpan));
        }



        /// <summary>
        /// A resize can switch the bay between landscape and portrait, which changes the name width
        /// and height, so every binding is re-read.
        /// </summary>
        public override void OnControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnControlSizeChanged(sender, e);
            Refresh();
        }

        /// <summary>
        /// Mode changes re-raise only the mode flags here; visibility and columns also depend on
        /// the mode, and the parent calls Refresh after each mode change and each new model.
        /// </summary>
        private void OnParentControlPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only the mode property and a replaced model matter here; other parent property
            // changes are ignored.
            if (e.PropertyName == "CurrentModuleMode")
            {
                // Changes into modes other than FrontContent or BackContent raise nothing here.
                if (_parentControl.CurrentModuleMode == ModuleMode.FrontContent ||
                    _parentControl.CurrentModuleMode == ModuleMode.BackContent)
                {
                    OnPropertyChanged(nameof(CanAddApps));
                    OnPropertyChanged(nameof(CanLaunchApps));
                }
            }
            else if (e.PropertyName == nameof(_parentControl.ModuleModel) && _parentControl.CurrentModuleMode == ModuleMode.BackContent)
            {
                // A new model in BackContent mode changes what every slot shows, so all bindings
                // are refreshed.
                Refresh();
            }
        }
        #endregion

        #region Event Handling


        private void AssociateApp(Int32 appPosition)
        {
            // Opens a file picker with the Executables filter selected (FilterIndex is 1-based)
            // and passes the chosen path to AddAppAssociation with the 1-based slot. Cancelling
            // makes ShowDialog return false, and nothing changes.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = String.Format("{0}{1}{2}{3}", _exeExtensions, _documentExtensions, _otherExtensions, _allFiles);
            dlg.FilterIndex = 1;
            bool? result = dlg.ShowDialog();
            if (result != null && result == true)
            {
                AddAppAssociation(dlg.FileName, appPosition);
            }
        }

        private void OnAppOneButtonClick()
        {
            // Exceptions from the click handling, including those thrown while launching, are
            // logged here and not rethrown, so a failing click leaves the control usable.
            try
            {
                AppOneButtonClick();
            }
            catch (Exception e)
            {
                _log.Info($"[AppOneButtonClick] Threw an exception whilst attempting to start the app.");
                _log.Error(e.Message, e);
            }
        }

        private void OnAppTwoButtonClick()
        {
            try
            {
                AppTwoButtonClick();
            }
            catch (Exception e)
            {
                _log.Info($"[AppTwoButtonClick] Threw an exception whilst attempting to start the app.");
                _log.Error(e.Message, e);
            }
        }

        private void OnAppThreeButtonClick()
        {
            try
            {
                AppThreeButtonClick();
            }
            catch (Exception e)
            {
                _log.Info($"[AppThreeButtonClick] Threw an exception whilst attempting to start the app.");
                _log.Error(e.Message, e);
            }
        }



        private void AppOneButtonClick()
        {
            // FrontContent launches the slot's app. Any other mode falls through to the
            // association editing below.
            if (_parentControl.CurrentModuleMode == ModuleMode.FrontContent)
            {
                _log.Info($"[AppOneButtonClick] Activated for front content, attempting to launch shortcut.");
                if (CanLaunchApps)
                {
                    _log.Info($"[AppOneButtonClick] Module can launch apps, proceeding...");
                    if (AppOne != null)
                    {
                        _log.Info($"[AppOneButtonClick] Definition is not null, proceeding...");
                        // Launch reports failure by returning false rather than by throwing. The
                        // user then gets a missing-application alert, and the log records the
                        // path.
                        if (!AppOne.Launch())
                        {
                            _log.Info($"[AppOneButtonClick] Failed to launch app.");
                            ShowApplicationNotFound(AppOne.AppName);
                            _log.WarnFormat("Could not start {0}. Advise system administrator or contact support.", AppOne.AppPath);
                        }
                        else
                        {
                            _log.Info($"[AppOneButtonClick] Launch attempt successful.");
                        }
                    }
                    else
                    {
                        _log.Info($"[AppOneButtonClick] Definition is null, attempt aborted.");
                    }
                }
                else
                {
                    _log.Info($"[AppOneButtonClick] Module cannot launch apps, attemted aborted.");
                }
                return;
            }
            _log.Info($"[AppOneButtonClick] Activated for non-front content, ignoring.");
            // Outside FrontContent an empty slot opens the picker to add an app.
            if (AppOne == null)
            {
                AssociateApp(1);
            }
            else
            {
                // A default app cannot be removed, so the prompt's positive-result action opens
                // the picker to replace it instead. Any other app goes through the removal flow.
                if (AppOne.IsDefaultApplication)
                {
                    ShowDefaultApplicationRemovalProhibited(delegate
                    {
                        AssociateApp(1);
                    });
                }
                else
                {
                    RemoveAppOne();
                }
            }
        }

        private void AppTwoButtonClick()
        {
            // Same flow as AppOneButtonClick, for slot two.
            if (_parentControl.CurrentModuleMode == ModuleMode.FrontContent)
            {
                _log.Info($"[AppTwoButtonClick] Activated for front content, attempting to launch shortcut.");
                if (CanLaunchApps)
                {
                    _log.Info($"[AppTwoButtonClick] Module can launch apps, proceeding...");
                    if (AppTwo != null)
                    {
                        _log.Info($"[AppTwoButtonClick] Definition is not null, proceeding...");
                        if (!AppTwo.Launch())
                        {
                            _log.Info($"[AppTwoButtonClick] Failed to launch app.");
                            ShowApplicationNotFound(AppTwo.AppName);
                            _log.WarnFormat("Could not start {0}. Advise system administrator or contact support.", AppTwo.AppPath);
                        }
                        else
                        {
                            _log.Info($"[AppTwoButtonClick] Launch attempt successful.");
                        }
                    }
                    else
                    {
                        _log.Info($"[AppTwoButtonClick] Definition is null, attempt aborted.");
                    }
                }
                else
                {
                    _log.Info($"[AppTwoButtonClick] Module cannot launch apps, attemted aborted.");
                }
                return;
            }
            _log.Info($"[AppTwoButtonClick] Activated for non-front content, ignoring.");
            if (AppTwo == null)
            {
                AssociateApp(2);
            }
            else
            {
                if (AppTwo.IsDefaultApplication)
                {
                    ShowDefaultApplicationRemovalProhibited(delegate
                    {
                        AssociateApp(2);
                    });
                }
                else
                {
                    RemoveAppTwo();
                }
            }
        }

        private void AppThreeButtonClick()
        {
            // Same flow as AppOneButtonClick, for slot three.
            if (_parentControl.CurrentModuleMode == ModuleMode.FrontContent)
            {
                _log.Info($"[AppThreeButtonClick] Activated for front content, attempting to launch shortcut.");
                if (CanLaunchApps)
                {
                    _log.Info($"[AppThreeButtonClick] Module can launch apps, proceeding...");
                    if (AppThree != null)
                    {
                        _log.Info($"[AppThreeButtonClick] Definition is not null, proceeding...");
                        if (!AppThree.Launch())
                        {
                            _log.Info($"[AppThreeButtonClick] Failed to launch app.");
                            ShowApplicationNotFound(AppThree.AppName);
                            _log.WarnFormat("Could not start {0}. Advise system administrator or contact support.", AppThree.AppPath);
                        }
                        else
                        {
                            _log.Info($"[AppThreeButtonClick] Launch attempt successful.");
                        }
                    }
                    else
                    {
                        _log.Info($"[AppThreeButtonClick] Definition is null, attempt aborted.");
                    }
                }
                else
                {
                    _log.Info($"[AppThreeButtonClick] Module cannot launch apps, attemted aborted.");
                }
                return;
            }
            _log.Info($"[AppThreeButtonClick] Activated for non-front content, ignoring.");
            if (AppThree == null)
            {
                AssociateApp(3);
            }
            else
            {
                if (AppThree.IsDefaultApplication)
                {
                    ShowDefaultApplicationRemovalProhibited(delegate
                    {
                        AssociateApp(3);
                    });
                }
                else
                {
                    RemoveAppThree();
                }
            }
        }



        private void ShowApplicationNotFound(String appName)
        {
            // Formats the app name into the resource text and stores the resulting alert on the
            // parent's Alert property.
            String messageText = string.Format(Strings.MissingApplicationDialogText, appName);
            _parentControl.Alert = AlertService.Show(Strings.MissingApplicationDialogTitle, messageText);
        }

        protected void RemoveAppOne()
        {
            // The slot's app path is compared with the first default application's shortcut name.
            // A match goes to the default-app prompt; anything else asks for confirmation before
            // slot one is cleared.
            String appPath = string.Empty;
            if (AppOne != null)
            {
                appPath = AppOne.AppPath;
            }
            if (IsDefaultApplication(appPath, 1))
            {
                ShowDefaultApplicationRemovalProhibited(delegate
                {
                    AssociateApp(1);
                });
            }
            else
            {
                // Slot one asks with the revert-to-default text, while slots two and three use the
                // plain removal text. On the positive result the model slot is set to null and
                // every binding is refreshed.
                ShowRevertToDefaultDialog(delegate
                {
                    _parentControl.ModuleModel.AssociatedAppOne = null;
                    Refresh();
                });
            }
        }

        private void RemoveAppTwo()
        {
            // Same checks as RemoveAppOne, against the second default application.
            String appPath = string.Empty;
            if (AppTwo != null)
            {
                appPath = AppTwo.AppPath;
            }
            if (IsDefaultApplication(appPath, 2))
            {
                ShowDefaultApplicationRemovalProhibited(delegate
                {
                    AssociateApp(2);
                });
            }
            else
            {
                ShowAssociationRemovalConfirmationDialog(delegate
                {
                    _parentControl.ModuleModel.AssociatedAppTwo = null;
                    Refresh();
                });
            }
        }

        private void RemoveAppThree()
        {
            // Same checks as RemoveAppOne, against the third default application.
            String appPath = string.Empty;
            if (AppThree != null)
            {
                appPath = AppThree.AppPath;
            }
            if (IsDefaultApplication(appPath, 3))
            {
                ShowDefaultApplicationRemovalProhibited(delegate
                {
                    AssociateApp(3);
                });
            }
            else
            {
                ShowAssociationRemovalConfirmationDialog(delegate
                {
                    _parentControl.ModuleModel.AssociatedAppThree = null;
                    Refresh();
                });
            }
        }

        private Boolean IsDefaultApplication(String appName, Int32 position)
        {
            // Converts the 1-based slot into a 0-based index into DefaultApplications. For
            // example, position 2 gives index 1, which needs at least two defaults. Fewer
            // defaults, or a missing parent, model or list, returns false. The == comparison on
            // strings is ordinal and case-sensitive.
            Int32 index = position - 1;
            return _parentControl != null && _parentControl.ModuleModel != null && _parentControl.ModuleModel.DefaultApplications != null
                && _parentControl.ModuleModel.DefaultApplications.Count > index && appName == _parentControl.ModuleModel.DefaultApplications.ElementAt(index).ShortcutName;
        }

        private void ShowDefaultApplicationRemovalProhibited(Action positiveResultAction)
        {
            // Each Show helper passes its action to AlertService.Confirm as the positive-result
            // callback and stores the returned alert on the parent.
            _parentControl.Alert = AlertService.Confirm(Strings.DefaultAssociatedAppDialogTitle, Strings.DefaultAssociationAppDialogText, positiveResultAction);
        }

        private void ShowRevertToDefaultDialog(Action positiveResultAction)
        {
            _parentControl.Alert = AlertService.Confirm(Strings.RevertToDefaulAssociatedAppDialogTitle, Strings.RevertToDefaultAssociatedAppDialogText, positiveResultAction);
        }

        private void ShowAssociationRemovalConfirmationDialog(Action positiveResultAction)
        {
            _parentControl.Alert = AlertService.Confirm(Strings.RemoveAssociatedAppDialogTitle, Strings.RemoveAssociatedAppDialogText, positiveResultAction);
        }

        private void AddAppAssociation(String fileName, Int32 appPosition)
        {
            if (_parentControl != null)
            {
                // The parent records the file path for the 1-based slot. Refresh runs even when
                // there is no parent.
                _parentControl.SetAssociatedApp(appPosition, fileName);
            }
            Refresh();
        }

        private Int32 NumberOfApps
        {
            get
            {
                // In add mode all three slots are laid out, so the count is three whatever they
                // hold. Otherwise it counts the filled slots, from 0 to 3, with each check reading
                // the model.
                if (CanAddApps)
                {
                    return 3;
                }
                else
                {
                    Int32 theNumberOfApps = 0;
                    if (AppOne != null)
                    {
                        theNumberOfApps++;
                    }
                    if (AppTwo != null)
                    {
                        theNumberOfApps++;
                    }
                    if (AppThree != null)
                    {
                        theNumberOfApps++;
                    }
                    return theNumberOfApps;
                }
            }
        }

        #endregion

    }
}
