/*
 * Three-bay layout: it builds its XAML view, binds to itself, creates bay controls for indices 0,
 * 1 and 2 in list order, and then places each one into its own grid. Alert handling matches the
 * one-bay layout.
 */
using System.Windows;
using Brimeto.Empower.Hub.Alerts;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// Interaction logic for ThreeBayLayout.xaml
    /// </summary>
    public partial class ThreeBayLayout : BayLayoutBase
    {
        public ThreeBayLayout(WindowContainer host)
            : base(host)
        {
            Log.Info("LandscapeMainWindow Initialized");
        }

        public bool ShowSystemAlert
        {
            get
            {
                return SystemAlert != null;
            }
        }

        /// <summary>
        /// Same rule as the one-bay layout: non-null alerts are linked to this layout and the
        /// dialog, and ShowSystemAlert is re-notified on every set.
        /// </summary>
        public override Alert SystemAlert
        {
            get
            {
                return _systemAlert;
            }
            set
            {
                _systemAlert = value;
                if (_systemAlert != null)
                {
                    _systemAlert.SetSystemReference(this);
                    SystemAlertDialog.AlertObject = _systemAlert;
                }
                
                RaisePropertyChanged("SystemAlert");
                RaisePropertyChanged("ShowSystemAlert");
            }

        }

        protected override void InitializeWindow()
        {

            InitializeComponent();
        }

        protected override void SetDataContext()
        {
            this.DataContext = this;
            
        }

        /// <summary>
        /// Each call creates three new controls and appends them. List positions 0 to 2 match the
        /// indices passed to the controls, which ShowModuleNotificationView relies on.
        /// </summary>
        protected override void InitializeControlsLists()
        {
            Log.InfoFormat("Initilizing controls. Adding grids and modules");
            ModuleBay1Control = new ModuleBayControl(0);
            ModuleBay2Control = new ModuleBayControl(1);
            ModuleBay3Control = new ModuleBayControl(2);
            ModuleControls.Add(ModuleBay1Control);
            ModuleControls.Add(ModuleBay2Control);
            ModuleControls.Add(ModuleBay3Control);
        }

        /// <summary>
        /// Relies on the base constructor calling InitializeControlsLists first; before that, the
        /// bay properties are still null.
        /// </summary>
        public override void InitializeBayControlPositions()
        {
            GridBay1.Children.Add(ModuleBay1Control);
            GridBay2.Children.Add(ModuleBay2Control);
            GridBay3.Children.Add(ModuleBay3Control);
        }
    }
}
