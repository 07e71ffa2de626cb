using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace RENVETRO.DialogueService.ViewModels
{
    /// <summary>
    /// View model for a dialog that shows a title and a message; closing always reports OK.
    /// </summary>
    public class SimpleDialogViewModel : BindableBase, IDialogAware
    {
        private string? _message;
        private string? _title;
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
        public DelegateCommand CloseCommand { get; }
        public event Action<IDialogResult>? RequestClose;

        public SimpleDialogViewModel()
        {
            // There is no cancel path, so every close through this command returns OK.
            CloseCommand = new DelegateCommand(() => RequestClose?.Invoke(new DialogResult(ButtonResult.OK)));
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            
        }

        /// <summary>
        /// Takes the title and message from the "title" and "message" parameters.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            Message = parameters.GetValue<string>("message");
            Title = parameters.GetValue<string>("title");
        }
    }
}
