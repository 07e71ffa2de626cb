using System.Windows.Controls;

namespace IEEE519.Modules.MainModule.Views
{
    /// <summary>
    /// The view "--view setup" navigates to.
    /// </summary>
    public partial class Setup : UserControl
    {
        public Setup()
        {
            InitializeComponent();
        }
    }
}
