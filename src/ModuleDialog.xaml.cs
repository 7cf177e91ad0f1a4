/*
 * Dialog control whose XAML binds to its own inherited alert properties.
 */
namespace Brimeto.Empower.Hub
{
    public partial class ModuleDialog : AlertDialog
    {
        public ModuleDialog()
        {
            InitializeComponent();
            DataContext = this;
        }
    }
}
