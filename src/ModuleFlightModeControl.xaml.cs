/*
 * Hosts a control whose XAML bindings resolve against its own instance, because the data context
 * is set to the control itself.
 */
using UIFramework.WinDesk.Windows;

namespace Brimeto.Empower.Hub
{
    public partial class ModuleFlightModeControl : UserControlBase 
    {
        #region Constructors

        public ModuleFlightModeControl()
        {
        }

        #endregion

        #region Protected Overrides
        protected override void InitializeControls()
        {
            this.InitializeComponent();
        }
        protected override void SetDataContext()
        {
            // The control is its own binding source, so XAML paths refer to properties on this
            // class.
            DataContext = this;
        }

        #endregion
    }
}
