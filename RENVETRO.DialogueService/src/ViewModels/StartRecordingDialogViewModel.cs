/*
 * Collects the settings for a new recording (log name, dataset, polling rate in whole seconds and
 * an auto-stop mode with its duration or record limit) and returns them as a
 * StartRecordingFormResult. Configure must run before the dialog is shown: it fills the dataset
 * list, loads the existing log names into a case-insensitive set and resets every field. On
 * confirm, the field rules run together, then the code checks that a dataset is selected and asks
 * the user about a duplicate name through Dialogs. Only then does it build Result and close.
 * Cancel closes with a null Result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using HandyControl.Tools.Extension;
using MvvmHelpers.Commands;
using Renvetro.Utils.Attributes;
using Renvetro.Utils.Enums;
using RENVETRO.Core.Mvvm;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.DialogService;
using Prism.Commands;

namespace RENVETRO.DialogueService.ViewModels
{
    /// <summary>
    /// Recording start flow. Asks for the log name, the dataset to capture,
    /// the polling rate and the auto-stop condition.
    /// </summary>
    /// <remarks>
    /// Validation is armed only on submit, so the form opens clean. Any edit
    /// after a submit attempt silences validation and clears the errors until
    /// the next submit.
    /// </remarks>
    public class StartRecordingDialogViewModel : ValidatableViewModelBase, IDialogResultable<StartRecordingFormResult>
    {
        public const string NameRequiredMessage = "Log name is required.";
        public const string DurationRequiredMessage = "Enter a duration greater than zero.";
        public const string RecordLimitRequiredMessage = "Enter a record count greater than zero.";
        public const string DuplicateNameTitle = "Duplicate Log Name";

        private string _logName = string.Empty;
        private string _selectedDatasetName;
        private int _pollingRateSeconds = 1;
        private RecordingAutoStopMode _autoStopMode;
        private int _durationSeconds;
        private int _recordLimit;
        private bool _validationActive;
        private bool _isBusy;
        /// <summary>
        /// Starts as an empty array so that the duplicate check works even before Configure runs.
        /// Configure replaces it with an OrdinalIgnoreCase HashSet, and Enumerable.Contains defers
        /// to that set's own Contains, so "Run1" matches an existing "run1".
        /// </summary>
        private IReadOnlyCollection<string> _existingLogNames = Array.Empty<string>();

        [Injectable]
        public ICustomDialogService Dialogs { get; init; }

        public ObservableCollection<string> AvailableDatasets { get; } = new();

        public StartRecordingDialogViewModel()
        {
            // Confirm is disabled while IsBusy is true, which is why both IsBusy and LogName raise
            // CanExecuteChanged.
            ConfirmCommand = new AsyncCommand(OnConfirmAsync, _ => !IsBusy);
            CancelCommand = new DelegateCommand(OnCancel);
        }

        #region Bindable properties

        public string LogName
        {
            get => _logName;
            set
            {
                if (SetProperty(ref _logName, value))
                {
                    SilenceValidation();
                    ConfirmCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string SelectedDatasetName
        {
            get => _selectedDatasetName;
            set => SetProperty(ref _selectedDatasetName, value);
        }

        public int PollingRateSeconds
        {
            get => _pollingRateSeconds;
            set
            {
                // Values below 1 are clamped to 1 (0 or -5 becomes 1), so PollingIntervalMs is
                // never under 1000.
                int seconds = value < 1 ? 1 : value;
                if (SetProperty(ref _pollingRateSeconds, seconds))
                    RaisePropertyChanged(nameof(PollingIntervalMs));
            }
        }

        /// <summary>
        /// Derived from the stored seconds, for example 5 gives 5000 ms.
        /// </summary>
        public int PollingIntervalMs => _pollingRateSeconds * 1000;

        public RecordingAutoStopMode AutoStopMode
        {
            get => _autoStopMode;
            set
            {
                // The three boolean views of the mode are notified here because their getters read
                // AutoStopMode and have no backing fields of their own.
                if (SetProperty(ref _autoStopMode, value))
                {
                    SilenceValidation();
                    RaisePropertyChanged(nameof(IsManual));
                    RaisePropertyChanged(nameof(IsDuration));
                    RaisePropertyChanged(nameof(IsRecordLimit));
                }
            }
        }

        public bool IsManual
        {
            get => AutoStopMode == RecordingAutoStopMode.Manual;
            // False is ignored, so when a radio button is unchecked because a sibling was checked,
            // the mode chosen by the sibling is not overwritten.
            set
            {
                if (value)
                    AutoStopMode = RecordingAutoStopMode.Manual;
            }
        }

        public bool IsDuration
        {
            get => AutoStopMode == RecordingAutoStopMode.Duration;
            set
            {
                if (value)
                    AutoStopMode = RecordingAutoStopMode.Duration;
            }
        }

        public bool IsRecordLimit
        {
            get => AutoStopMode == RecordingAutoStopMode.RecordLimit;
            set
            {
                if (value)
                    AutoStopMode = RecordingAutoStopMode.RecordLimit;
            }
        }

        public int DurationSeconds
        {
            get => _durationSeconds;
            set
            {
                if (SetProperty(ref _durationSeconds, value))
                    SilenceValidation();
            }
        }

        public int RecordLimit
        {
            get => _recordLimit;
            set
            {
                if (SetProperty(ref _recordLimit, value))
                    SilenceValidation();
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (SetProperty(ref _isBusy, value))
                    ConfirmCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region Commands

        public AsyncCommand ConfirmCommand { get; }

        public DelegateCommand CancelCommand { get; }

        #endregion

        #region IDialogResultable

        /// <summary>
        /// Null means the user cancelled; otherwise it holds the validated settings built in
        /// OnConfirmAsync.
        /// </summary>
        public StartRecordingFormResult Result { get; set; }

        public Action CloseAction { get; set; }

        #endregion

        /// <summary>
        /// Fixes the dialog's choices from the dialog request before it is shown.
        /// </summary>
        /// <param name="request">The start-recording dialog request.</param>
        public void Configure(StartRecordingDialogRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            AvailableDatasets.Clear();
            foreach (string name in request.AvailableDatasets)
                AvailableDatasets.Add(name);

            // Duplicates in the request collapse, and names that differ only in case count as the
            // same name.
            _existingLogNames = new HashSet<string>(request.ExistingLogNames, StringComparer.OrdinalIgnoreCase);

            // The default dataset is used only if it is non-blank and present in the list;
            // otherwise the first entry is used, or null when the list is empty.
            SelectedDatasetName = !string.IsNullOrWhiteSpace(request.DefaultDatasetName) &&
                                  AvailableDatasets.Contains(request.DefaultDatasetName)
                ? request.DefaultDatasetName
                : AvailableDatasets.FirstOrDefault();

            // Integer division truncates: 2500 ms gives 2 s, 500 ms gives 0 and is raised to 1,
            // and 0 or a negative value gives 1.
            PollingRateSeconds = request.DefaultPollingIntervalMs > 0
                ? Math.Max(1, request.DefaultPollingIntervalMs / 1000)
                : 1;

            LogName = string.Empty;
            AutoStopMode = RecordingAutoStopMode.Manual;
            DurationSeconds = 0;
            RecordLimit = 0;
            // The setters above clear errors only if validation was armed, and only when a value
            // changes, so the reset is repeated here unconditionally so that a reused dialog opens
            // clean.
            _validationActive = false;
            ClearAllErrors();
        }

        /// <summary>
        /// Per-property rules.
        /// </summary>
        /// <param name="propertyName">The property to evaluate.</param>
        /// <returns>The rule violations, or an empty list.</returns>
        protected override IReadOnlyList<string> GetPropertyErrors(string propertyName)
        {
            // While validation is unarmed every property reports no errors, so the form shows
            // nothing until the first submit.
            if (!_validationActive)
                return Array.Empty<string>();

            // The duration and record-limit rules apply only in their own mode. For example,
            // Duration mode with 0 seconds gives an error, while Manual mode with 0 seconds gives
            // none.
            return propertyName switch
            {
                nameof(LogName) => string.IsNullOrWhiteSpace(_logName)
                    ? new[] { NameRequiredMessage }
                    : Array.Empty<string>(),

                nameof(DurationSeconds) => AutoStopMode == RecordingAutoStopMode.Duration && _durationSeconds <= 0
                    ? new[] { DurationRequiredMessage }
                    : Array.Empty<string>(),

                nameof(RecordLimit) => AutoStopMode == RecordingAutoStopMode.RecordLimit && _recordLimit <= 0
                    ? new[] { RecordLimitRequiredMessage }
                    : Array.Empty<string>(),

                _ => Array.Empty<string>()
            };
        }

        private async Task OnConfirmAsync()
        {
            // Arm validation first so the form reports every violation at once.
            _validationActive = true;
            // All three properties are evaluated before HasErrors is checked, so every field error
            // appears together rather than one per submit.
            ValidateProperty(nameof(LogName));
            ValidateProperty(nameof(DurationSeconds));
            ValidateProperty(nameof(RecordLimit));
            if (HasErrors)
                return;

            // A missing dataset is reported in an error dialog, not as a field error, and the form
            // stays open.
            if (string.IsNullOrWhiteSpace(SelectedDatasetName))
            {
                await Dialogs.ShowErrorAsync("Select a dataset to record.", "Dataset Required", "");
                return;
            }

            // The trimmed name is used for both the duplicate check and the result, so "  Log A "
            // is compared and saved as "Log A".
            string logName = LogName.Trim();
            if (_existingLogNames.Contains(logName))
            {
                DialogResult decision = await Dialogs.ShowConfirmationAsync(
                    $"A recording named \"{logName}\" already exists for this device. Continue with this name, or cancel to rename?",
                    DuplicateNameTitle, "Continue", "Rename", "");

                // Any answer other than OK, including "Rename", returns with the dialog still open
                // so the user can change the name.
                if (decision != DialogResult.OK)
                    return;
            }

            // IsBusy disables Confirm while the result is built and the dialog closes; the finally
            // block clears it even if CloseAction throws.
            IsBusy = true;
            try
            {
                // Duration and RecordLimit are null unless their own mode is selected and the
                // value is positive, so the result carries at most one stop limit.
                Result = new StartRecordingFormResult
                {
                    LogName = logName,
                    DatasetName = SelectedDatasetName,
                    PollingIntervalMs = PollingIntervalMs,
                    AutoStopMode = ToReason(AutoStopMode),
                    Duration = AutoStopMode == RecordingAutoStopMode.Duration && _durationSeconds > 0
                        ? TimeSpan.FromSeconds(_durationSeconds)
                        : null,
                    RecordLimit = AutoStopMode == RecordingAutoStopMode.RecordLimit && _recordLimit > 0
                        ? _recordLimit
                        : null
                };

                CloseAction?.Invoke();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnCancel()
        {
            Result = null;
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Drops the submit-only validation state and clears the errors it left.
        /// </summary>
        private void SilenceValidation()
        {
            // Errors are cleared only when validation was armed, so ordinary edits before a submit
            // do no extra work.
            if (!_validationActive)
                return;

            _validationActive = false;
            ClearAllErrors();
        }

        /// <summary>
        /// Any mode not listed, including Manual, maps to AutoStopReason.Manual.
        /// </summary>
        private static AutoStopReason ToReason(RecordingAutoStopMode mode) => mode switch
        {
            RecordingAutoStopMode.Duration    => AutoStopReason.Duration,
            RecordingAutoStopMode.RecordLimit => AutoStopReason.RecordLimit,
            _                                 => AutoStopReason.Manual
        };
    }
}
