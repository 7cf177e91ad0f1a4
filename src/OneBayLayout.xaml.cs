/*
 * Single-bay layout: it builds its XAML view, binds to itself, and creates one module bay control
 * for bay index 0, placing it straight into GridBay1. It also shows the system alert dialog
 * whenever an alert is set.
 */
using System.Windows;
using Brimeto.Empower.Hub.Alerts;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// Interaction logic for OneBayLayout.xaml
    /// </summary>
    public partial class OneBayLayout : BayLayoutBase
    {
        public OneBayLayout(WindowContainer host)
            : base(host)
        {
        }

        public bool ShowSystemAlert
        {
            get
            {
                return SystemAlert != null;
            }
        }

        /// <summary>
        /// Setting a non-null alert links it to this layout and hands it to the dialog. Both
        /// notifications are raised on every set, so clearing to null hides the dialog through
        /// ShowSystemAlert.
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

        protected override void InitializeControlsLists()
        {
            // The null check keeps a second call from adding another bay to the list and grid.
            if (ModuleBay1Control == null)
            {
                Log.InfoFormat("Initilizing controls. Adding 1 module");
                ModuleBay1Control = new ModuleBayControl(0);
                ModuleControls.Add(ModuleBay1Control);
                GridBay1.Children.Add(ModuleBay1Control);
            }
        }
    }
}
