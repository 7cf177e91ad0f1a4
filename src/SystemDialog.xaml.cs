/*
 * Dialog control that likewise binds its XAML to its own alert properties.
 */
namespace Brimeto.Empower.Hub
{
    public partial class SystemDialog : AlertDialog
    {
        public SystemDialog()
        {
            InitializeComponent();
            DataContext = this;
        }
    }
}
