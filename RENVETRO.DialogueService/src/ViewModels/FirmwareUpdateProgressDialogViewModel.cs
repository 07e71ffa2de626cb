/*
 * Holds the live state of a firmware update dialog (file name, version, percent, estimated time
 * remaining, streaming phase and reboot flag) for the view to bind to. Its only command is a
 * one-shot cancel: it disables itself, sets Result to true and raises CancelRequested, but never
 * calls CloseAction. Closing the dialog and stopping the transfer are left to whoever handles
 * CancelRequested. Setting CanCancel to false from outside, for example once the device is
 * rebooting, also disables the command.
 */
using HandyControl.Tools.Extension;
using RENVETRO.Services.Interfaces.Modbus.Streaming;
using Prism.Commands;
using Prism.Mvvm;

namespace RENVETRO.DialogueService.ViewModels
{
    public sealed class FirmwareUpdateProgressDialogViewModel : BindableBase, IDialogResultable<bool>
    {
        private string _fileName = string.Empty;
        private string _version;
        private double _percent;
        private System.TimeSpan? _estimatedTimeRemaining;
        private StreamingPhase _phase;
        private bool _canCancel = true;
        private bool _isDeviceRebooting;

        public FirmwareUpdateProgressDialogViewModel()
        {
            // The execute guard repeats the CanExecute check, so a second invocation, even one
            // that bypasses CanExecute, does nothing after the first.
            CancelCommand = new DelegateCommand(
                () =>
                {
                    if (!CanCancel)
                    {
                        return;
                    }

                    // CanCancel is cleared before CancelRequested runs, so a handler that
                    // re-enters the command finds it already disabled.
                    CanCancel = false;
                    Result = true;
                    CancelRequested?.Invoke();
                },
                () => CanCancel);
        }

        /// <summary>
        /// Invoked when the user requests cancellation of the update.
        /// </summary>
        public System.Action CancelRequested { get; set; }

        #region Observable Properties

        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        public string Version
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }

        public double Percent
        {
            get => _percent;
            set => SetProperty(ref _percent, value);
        }

        public System.TimeSpan? EstimatedTimeRemaining
        {
            get => _estimatedTimeRemaining;
            set => SetProperty(ref _estimatedTimeRemaining, value);
        }

        public StreamingPhase Phase
        {
            get => _phase;
            set => SetProperty(ref _phase, value);
        }

        /// <summary>
        /// False once the user may no longer cancel; drives the cancel command's
        /// availability.
        /// </summary>
        public bool CanCancel
        {
            get => _canCancel;
            // CanExecuteChanged is raised only when the value actually changes, because
            // SetProperty returns false for an unchanged value.
            set
            {
                if (SetProperty(ref _canCancel, value))
                    CancelCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Becomes true once the device is rebooting.
        /// </summary>
        public bool IsDeviceRebooting
        {
            get => _isDeviceRebooting;
            set => SetProperty(ref _isDeviceRebooting, value);
        }

        #endregion

        #region Commands

        public DelegateCommand CancelCommand { get; }

        #endregion

        #region Dialog Interface Implementation

        public bool Result { get; set; }
        public System.Action CloseAction { get; set; }

        #endregion
    }
}
