/*
 * Holds a title and a message for a plain dialog and exposes four commands. CloseCommand closes
 * only through Prism's RequestClose with OK. OK, middle and cancel instead set Result to OK, No or
 * Cancel and then call CloseAction, without raising RequestClose. Button captions and DialogType
 * are bindable properties with defaults. Only the title and message are taken from the dialog
 * parameters.
 */
using HandyControl.Tools.Extension;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace RENVETRO.DialogueService.ViewModels
{
    /// <summary>
    /// View model for a dialog that shows a title and a message.
    /// Shown by CustomDialogService, its OK, middle and cancel buttons close it with OK, No and Cancel; the view shows
    /// Cancel only for Ask and ComplexConfirmation, and the middle button only for ComplexConfirmation.
    /// </summary>
    public class SimpleDialogViewModel : BindableBase, IDialogAware, IDialogResultable<Renvetro.Utils.Enums.DialogResult>
    {
        private string? _message;
        private string? _title;
        /// <summary>
        /// Caption defaults apply until a binding or caller changes them.
        /// </summary>
        private string _okButtonName = "OK";
        private string _middleButtonName = "No";
        private string _cancelButtonName = "Cancel";
        private DialogType _dialogType;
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
        public string OkButtonName
        {
            get => _okButtonName;
            set => SetProperty(ref _okButtonName, value);
        }
        public string MiddleButtonName
        {
            get => _middleButtonName;
            set => SetProperty(ref _middleButtonName, value);
        }
        public string CancelButtonName
        {
            get => _cancelButtonName;
            set => SetProperty(ref _cancelButtonName, value);
        }
        public DialogType DialogType
        {
            get => _dialogType;
            set => SetProperty(ref _dialogType, value);
        }
        public DelegateCommand CloseCommand { get; }
        public DelegateCommand OkCommand { get; }
        public DelegateCommand MiddleCommand { get; }
        public DelegateCommand CancelCommand { get; }
        public event Action<IDialogResult>? RequestClose;

        /// <summary>None until a button closes the dialog.</summary>
        public Renvetro.Utils.Enums.DialogResult Result { get; set; }
        public Action CloseAction { get; set; }

        public SimpleDialogViewModel()
        {
            // Leaves Result untouched and does not call CloseAction, unlike the three buttons
            // below.
            CloseCommand = new DelegateCommand(() => RequestClose?.Invoke(new DialogResult(ButtonResult.OK)));
            OkCommand = new DelegateCommand(() => Close(Renvetro.Utils.Enums.DialogResult.OK));
            MiddleCommand = new DelegateCommand(() => Close(Renvetro.Utils.Enums.DialogResult.No));
            CancelCommand = new DelegateCommand(() => Close(Renvetro.Utils.Enums.DialogResult.Cancel));
        }

        /// <summary>
        /// Result is set before CloseAction so its handler sees the choice; e.g. MiddleCommand
        /// stores No and then closes.
        /// </summary>
        private void Close(Renvetro.Utils.Enums.DialogResult result)
        {
            Result = result;
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Closing is never vetoed.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            
        }

        /// <summary>
        /// Captions and DialogType are not read here, so they keep their defaults unless set
        /// elsewhere.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            Message = parameters.GetValue<string>("message");
            Title = parameters.GetValue<string>("title");
        }
    }
}
