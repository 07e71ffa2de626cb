/*
 * Backs a yes/no dialog that asks the user to approve a firmware upgrade, showing the target model
 * and the current and target versions. Each of the two commands stores a boolean in Result and
 * then closes the dialog, so the caller reads Result after close to learn the choice.
 */
using HandyControl.Tools.Extension;
using Prism.Commands;
using Prism.Mvvm;

namespace RENVETRO.DialogueService.ViewModels
{
    /// <summary>
    /// View-model for the firmware upgrade approval dialog.
    /// Displays target model name, firmware versions, and upgrade confirmation.
    /// </summary>
    public sealed class FirmwareFileSelectionApproveDialogViewModel : BindableBase, IDialogResultable<bool>
    {
        private string _targetModelName;
        private string _currentVersion;
        private string _targetVersion;
        private bool _isUploading;

        public FirmwareFileSelectionApproveDialogViewModel()
        {
            // Result is set before CloseAction runs so the value is in place by the time the
            // dialog closes; CloseAction is null-conditional, so nothing closes if no host has
            // assigned it.
            StartUpgradeCommand = new DelegateCommand(() =>
            {
                Result = true;
                CloseAction?.Invoke();
            });

            // Result is false here, the same as its default, so a dialog closed without either
            // command also reads as not approved.
            CancelCommand = new DelegateCommand(() =>
            {
                Result = false;
                CloseAction?.Invoke();
            });
        }

        #region UI Properties

        public string TargetModelName
        {
            get => _targetModelName;
            set => SetProperty(ref _targetModelName, value);
        }

        public string CurrentVersion
        {
            get => _currentVersion;
            set => SetProperty(ref _currentVersion, value);
        }

        public string TargetVersion
        {
            get => _targetVersion;
            set => SetProperty(ref _targetVersion, value);
        }

        public bool IsUploading
        {
            get => _isUploading;
            set => SetProperty(ref _isUploading, value);
        }

        #endregion

        #region Commands

        public DelegateCommand StartUpgradeCommand { get; }
        public DelegateCommand CancelCommand { get; }

        #endregion

        #region Dialog Interface Implementation

        public bool Result { get; set; }
        public System.Action CloseAction { get; set; }

        #endregion
    }
}
