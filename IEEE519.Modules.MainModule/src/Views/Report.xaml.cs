using System.Windows.Controls;

namespace IEEE519.Modules.MainModule.Views
{
    /// <summary>
    /// The view "--view generation" navigates to.
    /// </summary>
    public partial class Report : UserControl
    {
        public Report()
        {
            InitializeComponent();
        }
    }
}
