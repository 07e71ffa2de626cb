/*
 * Focuses the password box once the dialog loads. On each password change, it passes a copy of the
 * entered password to the DataContext, but only if the DataContext implements IPasswordConsumer.
 */
using RENVETRO.DialogueService.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENVETRO.DialogueService.Views
{
   public partial class RequestPasswordWithRememberDialog
   {
      public RequestPasswordWithRememberDialog()
      {
         InitializeComponent();

         Loaded += (_, _) => Keyboard.Focus(PwdInput);
      }

      private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
      {
         if (sender is PasswordBox passwordBox)
         {
            if (DataContext is IPasswordConsumer passwordConsumer)
            {
               var securePassword = passwordBox.SecurePassword;
               passwordConsumer.UpdatePassword(securePassword.Copy());

               // The consumer keeps the copy, while the instance read from the box is disposed
               // right after the handoff.
               securePassword.Dispose();
            }
         }
      }
   }
}
