/*
 * Holds the password typed in the view and enables OK only while it is non-empty. Each button
 * closes through two channels: Prism's RequestClose, with the password under "password" on OK, and
 * HandyControl's IDialogResultable, by setting Result and then invoking CloseAction.
 * UpdatePassword takes ownership of every instance it receives and disposes the one it replaces.
 * Title and message are read from the dialog parameters when the dialog opens.
 */
using HandyControl.Tools.Extension;
using RENVETRO.DialogueService.Helpers;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System.Security;
using System.Windows;
using System.Windows.Interop;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace RENVETRO.DialogueService.ViewModels
{
    /// <summary>
    /// Collects a password from the view and returns it under the "password" key when OK is
    /// pressed. Shown by CustomDialogService, it closes with the password as its Result (null on Cancel).
    /// </summary>
    public class RequestPasswordDialogViewModel : BindableBase, IDialogAware, IPasswordConsumer, IDialogResultable<SecureString?>
    {
        /// <summary>
        /// Owned here; on OK the same instance is handed out, not copied, both in the parameters
        /// and as Result.
        /// </summary>
        private SecureString? _password;
        private string? _message;
        private string? _title;

        public RequestPasswordDialogViewModel()
        {
            // When _password is null, the comparison is null > 0, which is false, so OK starts
            // disabled. Typing "a" gives length 1 and enables it; deleting it gives 0 and disables
            // it again.
            OkCommand = new DelegateCommand(OnOk, () => _password?.Length > 0);
            CancelCommand = new DelegateCommand(OnCancel);
        }

        public event Action<IDialogResult>? RequestClose;

        /// <summary>
        /// GetHbitmap creates a GDI handle that the garbage collector does not free, so it must be
        /// deleted explicitly.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(nint hObject);

        /// <summary>
        /// Builds a new bitmap from the system shield icon on every read; the GDI bitmap it is
        /// copied from is freed again.
        /// </summary>
        public static BitmapSource QuestionIcon
        {
            get
            {
                using var imgSource = SystemIcons.Shield.ToBitmap();
                var hBitmap = imgSource.GetHbitmap();
                try
                {
                    // The pixels are copied into the BitmapSource, which is why the handle can be
                    // deleted in finally; Int32Rect.Empty takes the whole bitmap.
                    return Imaging.CreateBitmapSourceFromHBitmap(
                        bitmap: hBitmap,
                        palette: nint.Zero,
                        sourceRect: Int32Rect.Empty,
                        sizeOptions: BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
        }

        public DelegateCommand CancelCommand { get; }
        public DelegateCommand OkCommand { get; }

        public string? Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public string? Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public SecureString? Result { get; set; }

        /// <summary>
        /// Null-conditional invocations below let the dialog close through RequestClose alone when
        /// no host sets this.
        /// </summary>
        public Action CloseAction { get; set; }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {

        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Message = parameters.GetValue<string>("message");
            Title = parameters.GetValue<string>("title");
        }

        public void UpdatePassword(SecureString securePassword)
        {
            _password?.Dispose();
            _password = securePassword;
            // Re-runs the OK guard so the button follows the new length.
            OkCommand.RaiseCanExecuteChanged();
        }

        private void OnCancel()
        {
            // Cancel raises RequestClose without parameters, so the awaiting caller receives null.
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
            Result = null;
            CloseAction?.Invoke();
        }

        private void OnOk()
        {
            var parameters = new DialogParameters
            {
                { "password", _password! }
            };
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK, parameters));
            // Result is set before CloseAction so the handler reads the final value.
            Result = _password;
            CloseAction?.Invoke();
        }
    }
}
