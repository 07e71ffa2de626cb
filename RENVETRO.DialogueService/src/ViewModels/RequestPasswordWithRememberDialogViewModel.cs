/*
 * View model for a dialog that asks for a password, with an optional remember checkbox and back
 * button. The view passes the typed password in through UpdatePassword. The OK, Cancel and Back
 * commands each record an outcome and then call CloseAction, which the host supplies. Result is
 * then built from that outcome and the stored password.
 */
using HandyControl.Tools.Extension;
using RENVETRO.DialogueService.Helpers;
using RENVETRO.Services.Interfaces.DialogService;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Security;

namespace RENVETRO.DialogueService.ViewModels
{
    public class RequestPasswordWithRememberDialogViewModel : BindableBase, IPasswordConsumer, IDialogResultable<PasswordWithRememberDialogResult>
    {
        /// <summary>
        /// Owned by this view model: the previous instance is disposed whenever UpdatePassword
        /// stores a new one.
        /// </summary>
        private SecureString? _password;
        private bool _rememberPassword = true;
        private bool _showRememberOption = true;
        private bool _showBackButton;
        private int _sessionDurationMinutes;
        private string _message;
        private string _title;
        private string _errorMessage;
        /// <summary>
        /// Null means cancelled or not yet closed, and Result then returns null.
        /// </summary>
        private AuthorizationDialogOutcome? _outcome;

        public RequestPasswordWithRememberDialogViewModel()
        {
            _message = string.Empty;
            _title = string.Empty;

            // Предотвращаем закрытие окна если пароль пустой
            OkCommand = new DelegateCommand(() =>
                {
                    _outcome = AuthorizationDialogOutcome.Confirmed;
                    CloseAction?.Invoke();
                },
                () => _password?.Length > 0  // CanExecute
            );

            CancelCommand = new DelegateCommand(() =>
            {
                UpdatePassword(null);
                // Clearing the outcome makes Result null even if Back or OK had set it earlier.
                _outcome = null;
                CloseAction?.Invoke();
            });

            BackCommand = new DelegateCommand(() =>
            {
                UpdatePassword(null);
                _outcome = AuthorizationDialogOutcome.Back;
                CloseAction?.Invoke();
            });
        }

        public DelegateCommand OkCommand { get; }
        public DelegateCommand CancelCommand { get; }
        public DelegateCommand BackCommand { get; }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public bool RememberPassword
        {
            get => _rememberPassword;
            set => SetProperty(ref _rememberPassword, value);
        }

        public bool ShowRememberOption
        {
            get => _showRememberOption;
            set => SetProperty(ref _showRememberOption, value);
        }

        public bool ShowBackButton
        {
            get => _showBackButton;
            set => SetProperty(ref _showBackButton, value);
        }

        public int SessionDurationMinutes
        {
            get => _sessionDurationMinutes;
            set => SetProperty(ref _sessionDurationMinutes, value);
        }

        // Реализация IDialogResultable
        public PasswordWithRememberDialogResult? Result
        {
            get
            {
                // Back carries no password and always reports remember as false.
                if (_outcome == AuthorizationDialogOutcome.Back)
                {
                    return new PasswordWithRememberDialogResult(AuthorizationDialogOutcome.Back, null, false);
                }

                // If the password was cleared after confirming, this check fails and Result falls
                // through to null.
                if (_outcome == AuthorizationDialogOutcome.Confirmed && _password != null)
                {
                    return new PasswordWithRememberDialogResult(
                        AuthorizationDialogOutcome.Confirmed,
                        _password,
                        _rememberPassword
                    );
                }

                return null;
            }
            // Assignments are ignored because Result is always computed from the outcome and the
            // password.
            set { }
        }

        /// <summary>
        /// If the host never sets this, the commands still record an outcome but the dialog stays
        /// open.
        /// </summary>
        public Action? CloseAction { get; set; }

        public void UpdatePassword(SecureString? securePassword)
        {
            // Очищаем старый пароль
            _password?.Dispose();
            // Takes the caller's instance as is. Passing null clears the password, which disables
            // OK.
            _password = securePassword;

            // Обновляем команды
            RaisePropertyChanged(nameof(Result));
            // Needed because the OK button's enabled state depends on the password length.
            OkCommand.RaiseCanExecuteChanged();
        }
    }
}
