using System.Windows.Controls;

namespace RENVETRO.DialogueService.Views
{
    /// <summary>
    /// Interaction logic for SimpleDialog.xaml
    /// </summary>
    public partial class SimpleDialog : UserControl
    {
        /// <summary>
        /// View for a message with a single close button.
        /// </summary>
        public SimpleDialog()
        {
            InitializeComponent();
        }
    }
}
