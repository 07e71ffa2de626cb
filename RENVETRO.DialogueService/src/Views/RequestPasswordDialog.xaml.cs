/*
 * Forwards each password change to a data context that implements IPasswordConsumer, because
 * PasswordBox's password is not bindable.
 */
using RENVETRO.DialogueService.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace RENVETRO.DialogueService.Views
{
    /// <summary>
    /// Interaction logic for RequestPasswordDialog.xaml
    /// </summary>
    public partial class RequestPasswordDialog : UserControl
    {
        public RequestPasswordDialog()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is PasswordBox pb && DataContext is IPasswordConsumer consumer)
            {
                var securePassword = pb.SecurePassword;
                // The consumer receives its own copy and takes ownership; the instance read here
                // is disposed right after.
                consumer.UpdatePassword(securePassword.Copy());
                securePassword.Dispose();
            }
        }
    }
}
