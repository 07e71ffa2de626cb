/*
 * Shows WPF message boxes and a Prism password dialog on the UI thread, using a
 * JoinableTaskContext stored once through Configure. The message-box path switches to the main
 * thread when a context is set and owns the box to a topmost or main window; without a context it
 * shows the box unowned on the calling thread. The password path requires Configure first. It runs
 * Prism's dialog on the main thread and turns the close callback into a TaskCompletionSource that
 * the caller awaits.
 */
using Microsoft.VisualStudio.Threading;
using Prism.Services.Dialogs;
using System.Security;
using System.Windows;
using System.Linq;

namespace RENVETRO.DialogueService
{
    public static class DialogServiceExtensions
    {
        /// <summary>
        /// Shared by both show methods and null until Configure runs; a later Configure call
        /// replaces the earlier context.
        /// </summary>
        private static JoinableTaskContext? _joinableTaskContext;

        public static void Configure(JoinableTaskContext joinableTaskContext)
        {
            _joinableTaskContext = joinableTaskContext;
        }
        public static async Task<IDialogResult> ShowDialogAsync(
            this IDialogService dialogService,
            string title,
            string message,
            MessageBoxImage messageBoxImage = MessageBoxImage.None,
            MessageBoxButton buttons = MessageBoxButton.OK)
        {
            if (_joinableTaskContext is not null)
            {
                // WPF windows belong to the dispatcher thread, so the switch must come before
                // reading Application.Current.Windows or showing an owned box.
                await _joinableTaskContext.Factory.SwitchToMainThreadAsync();
                var owner = GetTopmostWindow();
                if (owner is not null)
                {
                    return ToDialogResult(MessageBox.Show(owner, message, title, buttons, messageBoxImage, MessageBoxResult.OK));
                }
            }

            // Reached when no context is set or no owner window exists; the box is shown unowned.
            return ToDialogResult(MessageBox.Show(message, title, buttons, messageBoxImage, MessageBoxResult.OK));
        }

        public static async Task<SecureString> ShowPasswordDialogAsync(
            this IDialogService dialogService,
            string title,
            string message)
        {
            if (_joinableTaskContext is null)
            {
                throw new InvalidOperationException(
                    $"{nameof(JoinableTaskContext)} has not been configured.");
            }

            var parameters = new DialogParameters
            {
                { "title", title },
                { "message", message },
            };

            // Bridges the callback-based Prism ShowDialog into an awaitable result; TrySetResult
            // makes any second completion a no-op.
            var tcs = new TaskCompletionSource<SecureString?>();

            await _joinableTaskContext.Factory.RunAsync(async () =>
            {
                await _joinableTaskContext.Factory.SwitchToMainThreadAsync();
                // The "password" key read below must match the key the password view model writes
                // on OK.
                dialogService.ShowDialog("RequestPasswordDialog", parameters, (IDialogResult result) =>
                {
                    if (result.Result == ButtonResult.OK)
                    {
                        tcs.TrySetResult(result.Parameters.GetValue<SecureString>("password"));
                    }
                    else
                    {
                        // Cancel, or any result other than OK, completes with null.
                        _ = tcs.TrySetResult(null);
                    }
                });
            });


            // A non-OK close returns null here; the ! only silences the nullable warning, so
            // callers must check for null.
            return (await tcs.Task.ConfigureAwait(false))!;
        }

        /// <summary>
        /// Maps one-to-one, e.g. MessageBoxResult.Yes becomes ButtonResult.Yes; any other value,
        /// such as None, throws ArgumentOutOfRangeException.
        /// </summary>
        private static DialogResult ToDialogResult(this MessageBoxResult messageBoxResult)
        {
            var buttonResult = messageBoxResult switch
            {
                MessageBoxResult.OK => ButtonResult.OK,
                MessageBoxResult.Cancel => ButtonResult.Cancel,
                MessageBoxResult.Yes => ButtonResult.Yes,
                MessageBoxResult.No => ButtonResult.No,
                _ => throw new ArgumentOutOfRangeException(nameof(messageBoxResult), messageBoxResult, null)
            };
            return new DialogResult(buttonResult);
        }

        /// <summary>
        /// MaxBy on a bool key prefers a window with IsActive true, otherwise the first topmost
        /// window. With no topmost windows MaxBy yields null, so MainWindow is used, and that can
        /// be null too.
        /// </summary>
        private static Window? GetTopmostWindow()
        {
            var topmost = Application.Current.Windows
                .OfType<Window>()
                .Where(w => w.Topmost)
                .MaxBy(w => w.IsActive);

            return topmost ?? Application.Current.MainWindow;
        }


    }
}
