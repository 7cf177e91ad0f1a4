using UIFramework.WinDesk.Windows;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// Shown in a bay that has no module, or whose module is off.
    /// </summary>
    public partial class NoHardwareControl : UserControlBase
    {
        #region Constructor

        public NoHardwareControl()
        {
        }

        #endregion

        #region Protected Overrides

        protected override void InitializeControls()
        {
            InitializeComponent();
        }

        #endregion
    }
}
