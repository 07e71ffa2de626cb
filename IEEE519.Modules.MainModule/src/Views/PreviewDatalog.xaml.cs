using System.Windows.Controls;

namespace IEEE519.Modules.MainModule.Views
{
    /// <summary>
    /// The view "--view open" navigates to.
    /// </summary>
    public partial class PreviewDatalog : UserControl
    {
        public PreviewDatalog()
        {
            InitializeComponent();
        }
    }
}
