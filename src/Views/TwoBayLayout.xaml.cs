/*
 * Lays out two module bays: it creates two module bay controls, adds them to the shared
 * ModuleControls list, then places each into its grid, GridBay1 or GridBay2, and exposes a
 * bindable system alert. InitializeControlsLists must run before InitializeBayControlPositions,
 * since the latter adds the controls the former creates.
 */
using Brimeto.Empower.Hub.Alerts;


using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows;

namespace Brimeto.Empower.Hub.Views
{
    /// <summary>
    /// Interaction logic for TwoBayLayout.xaml
    /// </summary>
    public partial class TwoBayLayout : BayLayoutBase
    {

        #region Constructor

        public TwoBayLayout(WindowContainer host)
            : base(host)
        {
            Log.Info("Two Bay Window Initialized");
        }

        #endregion

        #region Properties

        public bool ShowSystemAlert
        {
            // Derived with no backing field, so the SystemAlert setter raises its change notice
            // too.
            get { return SystemAlert != null; }
        }

        public override Alert SystemAlert
        {
            get => _systemAlert;
            set
            {
                _systemAlert = value;
                // Assigning null leaves the dialog's previous AlertObject in place, but both
                // notices still fire, so ShowSystemAlert reads false.
                if (_systemAlert != null)
                {
                    _systemAlert.SetSystemReference(this);
                    SystemAlertDialog.AlertObject = _systemAlert;
                }
                RaisePropertyChanged("SystemAlert");
                RaisePropertyChanged("ShowSystemAlert");
            }
        }
        #endregion
        #region Methods
        protected override void InitializeWindow()
        {
            this.InitializeComponent();
        }

        protected override void SetDataContext()
        {
            // The view is its own binding source, so alert bindings resolve against these
            // properties.
            DataContext = this;
        }

        protected override void InitializeControlsLists()
        {
            Log.InfoFormat("Initilizing controls. Adding grids and modules");
            // Indexes 0 and 1 follow the order the controls are added to ModuleControls.
            this.ModuleBay1Control = new ModuleBayControl(0);
            this.ModuleBay2Control = new ModuleBayControl(1);

            this.ModuleControls.Add(this.ModuleBay1Control);
            this.ModuleControls.Add(this.ModuleBay2Control);
        }

        public override void InitializeBayControlPositions()
        {
            GridBay1.Children.Add(this.ModuleBay1Control);
            GridBay2.Children.Add(this.ModuleBay2Control);

        }

        #endregion

    }
}
