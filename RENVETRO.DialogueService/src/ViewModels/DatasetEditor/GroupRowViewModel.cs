using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using Microsoft.VisualStudio.Threading;
using RENVETRO.Core.Mvvm;
using RENVETRO.DataModels.DB;
using RENVETRO.RealTimeEngine;
using Prism.Commands;

namespace RENVETRO.DialogueService.ViewModels.DatasetEditor;

/// <summary>
/// One row in the dataset editor's Group mode. Owns its own chapter +
/// parameter state and validates itself. Raises property-change
/// notifications when a parameter is toggled so bound views can refresh
/// the row's aggregate state.
/// </summary>
public sealed class GroupRowViewModel : ValidatableViewModelBase
{
    public const string ChapterRequiredMessage = "Select Group first";
    public const string ParametersRequiredMessage = "Select any parameters first";

    /// <summary>
    /// Cap on the number of Find-mode results returned. Caps the join + build
    /// cost regardless of how many chapters / parameters the model carries.
    /// </summary>
    private const int FindResultsCap = 100;

    private bool _validationActive;
    private readonly IParameterChapterFinder _finder;
    private readonly string _modelName;
    private readonly JoinableTaskContext _joinableTaskContext;
    private readonly string _sourceModel;
    private string? _selectedChapter;
    private bool _suppressChapterReset;
    private bool _syncing;

    private bool _isProtected;
    public bool IsProtected
    {
        get => _isProtected;
        set => SetProperty(ref _isProtected, value);
    }
    private bool _isAddPopupOpen;
    private string _addPopupSearchText = string.Empty;
    private ICollectionView? _addCandidatesView;

    /// <summary>
    /// Requires a finder and a JoinableTaskContext and throws ArgumentNullException for either. A
    /// null or whitespace sourceModel is stored as null, which turns the source-model fallback off.
    /// </summary>
    public GroupRowViewModel(
        IParameterChapterFinder finder,
        string modelName,
        IReadOnlyList<ChapterChoice> availableChapters,
        JoinableTaskContext joinableTaskContext,
        string? sourceModel = null)
    {
        _finder = finder ?? throw new ArgumentNullException(nameof(finder));
        _modelName = modelName;
        _joinableTaskContext = joinableTaskContext
            ?? throw new ArgumentNullException(nameof(joinableTaskContext));
        // Whitespace and null both collapse to null here, so ResolveOnSourceModel only has to test
        // for null.
        _sourceModel = string.IsNullOrWhiteSpace(sourceModel) ? null! : sourceModel;

        AvailableChapters = availableChapters;
        AvailableParameters = new ObservableCollection<ParameterChipViewModel>();
        SelectedParameters = new ObservableCollection<ParameterChipViewModel>();
        FindResults = new ObservableCollection<FindResultViewModel>();

        AvailableParameters.CollectionChanged += OnAvailableParametersChanged;
        SelectedParameters.CollectionChanged += OnSelectedParametersChanged;

        RemoveParameterCommand = new DelegateCommand<ParameterChipViewModel>(OnRemoveParameter);
        AddParameterCommand = new DelegateCommand<ParameterChipViewModel>(OnAddParameter);
        OpenAddPopupCommand = new DelegateCommand(OnOpenAddPopup);
        AddFromPopupCommand = new DelegateCommand<ParameterChipViewModel>(OnAddFromPopup);
        CloseAddPopupCommand = new DelegateCommand(() => IsAddPopupOpen = false);
        ToggleSelectAllCommand = new DelegateCommand<bool?>(OnToggleSelectAll);
        SelectFindResultCommand = new DelegateCommand<FindResultViewModel>(OnSelectFindResult);
    }

    // ---- Chapter -------------------------------------------------------

    public IReadOnlyList<ChapterChoice> AvailableChapters { get; }

    public string? SourceModel => _sourceModel;

    // Chapter is no longer Required at the property level because the
    // combobox is editable. All chapter-presence checks go through
    // HasChapter; non-empty validation lives at the row's
    // SelectedParameters binding (which surfaces ParametersError).
    public string? SelectedChapter
    {
        get => _selectedChapter;
        set
        {
            if (SetProperty(ref _selectedChapter, value))
            {
                SilenceValidation();

                // SeedChapter sets this flag so a chapter can be applied without wiping a
                // selection it wants to keep. Clone and the seeding API depend on that.
                if (!_suppressChapterReset)
                {
                    foreach (var chip in SelectedParameters)
                        chip.PropertyChanged -= OnChipPropertyChanged;
                    SelectedParameters.Clear();
                }

                // Runs after the clear, so a rebuilt chip is only reused from SelectedParameters
                // when the chapter was seeded.
                RebuildAvailableParameters();
                RaisePropertyChanged(nameof(IsRowValid));
                RaisePropertyChanged(nameof(IsInFindMode));
                RaisePropertyChanged(nameof(HasChapter));
                RaisePropertyChanged(nameof(ChapterError));
            }
        }
    }

    public bool HasChapter => !string.IsNullOrWhiteSpace(SelectedChapter);

    // ---- Parameters ----------------------------------------------------

    public ObservableCollection<ParameterChipViewModel> AvailableParameters { get; }
    public ObservableCollection<ParameterChipViewModel> SelectedParameters { get; }

    public bool HasSelectableParameters => AvailableParameters.Count > 0;
    public bool HasInvalidParameters =>
        System.Linq.Enumerable.Any(SelectedParameters, p => p.IsInvalid);

    // String error surfaced to the WPF Validation template via the
    // ValidatesOnDataErrors binding on SelectedParameters. Returns null
    // until StartValidation runs — fields that have never been touched
    // stay visually clean regardless of their actual valid/invalid state,
    // and the validation fires only on the OK transition.
    public string? ParametersError =>
        _validationActive && SelectedParameters.Count == 0
            ? ParametersRequiredMessage
            : null;

    // Mirror of ParametersError for the chapter combobox. Returns null
    // until StartValidation runs so the combobox stays visually clean
    // before the user attempts to submit, then surfaces the missing-
    // chapter error once OK fires.
    public string? ChapterError =>
        _validationActive && string.IsNullOrWhiteSpace(SelectedChapter)
            ? ChapterRequiredMessage
            : null;

    public bool IsRowEmpty =>
        string.IsNullOrWhiteSpace(SelectedChapter) && SelectedParameters.Count == 0;

    public bool IsRowValid =>
        !string.IsNullOrWhiteSpace(SelectedChapter) && SelectedParameters.Count > 0;

    // ---- Master checkbox + aggregate count -----------------------------

    public string SelectedParameterCountText =>
        SelectedParameters.Count == 0
            ? "Select Parameters"
            : $"Selected {SelectedParameters.Count} Parameters";

    public bool? IsAllSelected
    {
        get
        {
            // An empty pool reports false rather than null so the master checkbox is unchecked,
            // not indeterminate.
            if (AvailableParameters.Count == 0) return false;
            int selectedCount = System.Linq.Enumerable.Count(AvailableParameters, p => p.IsSelected);
            if (selectedCount == 0) return false;
            if (selectedCount == AvailableParameters.Count) return true;
            // Some chips are selected but not all, so the master checkbox shows its indeterminate
            // state.
            return null;
        }
    }

    // ---- Find-mode ----------------------------------------------------

    /// <summary>
    /// Cross-chapter results when the user types in Find mode. Re-built on
    /// every <see cref="FindSearchText"/> change.
    /// </summary>
    public ObservableCollection<FindResultViewModel> FindResults { get; }

    /// <summary>
    /// "Find mode" baseline. A row is in Find mode whenever its chapter hasn't
    /// been picked yet — the parameter-search box is the active surface, not
    /// the chapter combobox.
    /// </summary>
    private bool _isFindModeActive;
    /// <summary>
    /// Uses IsNullOrEmpty, unlike HasChapter's IsNullOrWhiteSpace. A chapter of "  " is therefore
    /// not in Find mode and also has no chapter.
    /// </summary>
    public bool IsInFindMode => string.IsNullOrEmpty(SelectedChapter);

    /// <summary>
    /// Drives the Find-button toggle. Setting to false empties
    /// <see cref="FindSearchText"/> so a re-entry into Find mode starts
    /// with a blank search regardless of what the user typed before.
    /// </summary>
    public bool IsFindModeActive
    {
        get => _isFindModeActive;
        set
        {
            // Only the true-to-false transition clears the search. Turning Find mode on keeps any
            // existing text.
            if (SetProperty(ref _isFindModeActive, value) && !value)
                FindSearchText = string.Empty;
        }
    }

    // ---- Find mode ----------------------------------------------------
    //
    // Find mode is "domain=parameters": the parameter box becomes the
    // active search surface, and any parameter the user finds carries its
    // own chapter. Selecting a result sets SelectedChapter, populates
    // SelectedParameters with that one parameter, and leaves Find mode,
    // which clears the search.

    private string _findSearchText = string.Empty;

    /// <summary>
    /// Live filter token typed by the user in Find mode. Setting this
    /// rebuilds <see cref="FindResults"/> by scanning every RTDS group's
    /// parameter list and filtering by case-insensitive substring match
    /// against <c>ParameterName</c>. Result is capped at
    /// <see cref="FindResultsCap"/>; the scan runs off the UI thread.
    /// </summary>
    public string FindSearchText
    {
        get => _findSearchText;
        set
        {
            // A null value is stored as empty. Each real change starts a new rebuild that cancels
            // the one before it.
            if (SetProperty(ref _findSearchText, value ?? string.Empty))
                _joinableTaskContext.Factory.RunAsync(RebuildFindResultsAsync);
        }
    }

    public DelegateCommand<ParameterChipViewModel> RemoveParameterCommand { get; }
    public DelegateCommand<ParameterChipViewModel> AddParameterCommand { get; }
    public DelegateCommand<FindResultViewModel> SelectFindResultCommand { get; }

    // ---- Select all ---------------------------------------------------

    public DelegateCommand<bool?> ToggleSelectAllCommand { get; }

    // ---- Add popup ----------------------------------------------------

    public DelegateCommand OpenAddPopupCommand { get; }
    public DelegateCommand<ParameterChipViewModel> AddFromPopupCommand { get; }
    public DelegateCommand CloseAddPopupCommand { get; }

    public bool IsAddPopupOpen
    {
        get => _isAddPopupOpen;
        set
        {
            if (SetProperty(ref _isAddPopupOpen, value))
            {
                if (value)
                {
                    // Clears the search before the view exists, so its first Refresh already sees
                    // an empty filter.
                    AddPopupSearchText = string.Empty;
                    EnsureAddCandidatesView();
                    AddCandidatesView?.Refresh();
                }
            }
        }
    }

    public string AddPopupSearchText
    {
        get => _addPopupSearchText;
        set
        {
            if (SetProperty(ref _addPopupSearchText, value))
                AddCandidatesView?.Refresh();
        }
    }

    public ICollectionView AddCandidatesView
    {
        get
        {
            EnsureAddCandidatesView();
            return _addCandidatesView!;
        }
    }

    // ---- Public seeding API -------------------------------------------

    public void SeedChapter(string chapterName)
    {
        _suppressChapterReset = true;
        try { SelectedChapter = chapterName; }
        finally { _suppressChapterReset = false; }
    }

    /// <summary>
    /// Adds the chip whose ParameterId matches; returns false if there's
    /// no chip in AvailableParameters with that id, or if the row already
    /// has the parameter selected.
    /// </summary>
    public bool TryAddParameterById(string parameterId)
    {
        // Duplicate check runs first, so a parameter already on the row returns false even when it
        // is in the pool. Ids compare case-insensitively.
        if (SelectedParameters.Any(c =>
                string.Equals(c.ParameterId, parameterId, StringComparison.OrdinalIgnoreCase)))
            return false;

        var chip = AvailableParameters.FirstOrDefault(c =>
            string.Equals(c.ParameterId, parameterId, StringComparison.OrdinalIgnoreCase));
        if (chip is null)
            return false;

        SelectedParameters.Add(chip);
        return true;
    }

    /// <summary>
    /// Returns the <c>Parameter</c> strict-resolved on the currently-
    /// active model, or null when the parameter isn't on this model.
    /// Backs the chips handed out by the public API.
    /// </summary>
    private Parameter? ResolveOnCurrentModel(string parameterId, string chapterName)
    {
        if (string.IsNullOrWhiteSpace(parameterId) || string.IsNullOrWhiteSpace(chapterName))
            return null;

        // Compares with p?.ParameterId because the finder may return null entries, as the rebuild
        // loop also assumes.
        return _finder
            .GetRtdsGroupParameters(_modelName, chapterName)
            .FirstOrDefault(p => string.Equals(p?.ParameterId, parameterId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Resolves the parameter against the editor's <b>source</b> model
    /// (the one the snapshot was loaded from). Returns null when there
    /// is no source model or when the parameter doesn't exist there either.
    /// </summary>
    private Parameter? ResolveOnSourceModel(string parameterId, string chapterName)
    {
        if (_sourceModel == null
            || string.IsNullOrWhiteSpace(parameterId)
            || string.IsNullOrWhiteSpace(chapterName))
            return null;

        return _finder
            .GetRtdsGroupParameters(_sourceModel, chapterName)
            .FirstOrDefault(p => string.Equals(p?.ParameterId, parameterId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Build a chip from id alone. Two-stage resolve so rows render with
    /// their friendly name instead of a raw ParamId:
    /// 1. Strict resolve on the active (current) model.
    /// 2. Fallback to the source model for the friendly name.
    /// 3. If both miss, raw id is the last resort.
    ///
    /// Marks the chip <c>IsInvalid</c> when the active model doesn't
    /// carry the parameter.
    /// </summary>
    public ParameterChipViewModel MakeChipFromId(string parameterId, string chapterName)
    {
        var resolved      = ResolveOnCurrentModel(parameterId, chapterName);

        // Display name comes from the current model, then the source model, then the raw id. The
        // invalid flag depends only on the current model.
        var displayName = resolved?.ParameterName
            ?? ResolveOnSourceModel(parameterId, chapterName)?.ParameterName
            ?? parameterId;

        return new ParameterChipViewModel
        {
            ParameterId = parameterId,
            DisplayName = displayName,
            ChapterName = chapterName,
            IsInvalid   = resolved is null,
        };
    }

    /// <summary>
    /// Appends a chip built from the raw id. Used by the parent when a
    /// snapshot's id has no match on the active model — keeps the entry
    /// visible with PNP styling so the user can spot and remove it.
    /// </summary>
    public ParameterChipViewModel AppendInvalidChip(string parameterId)
    {
        // A row with no chapter resolves against an empty chapter name. That always misses, so the
        // chip is invalid and shows its raw id.
        var chip = MakeChipFromId(parameterId, SelectedChapter ?? string.Empty);
        SelectedParameters.Add(chip);
        return chip;
    }

    // ---- Internals ----------------------------------------------------

    private void RebuildAvailableParameters()
    {
        // Unhooks chip handlers before Clear. A Reset event carries no OldItems, so
        // OnAvailableParametersChanged cannot unhook them itself.
        foreach (var c in AvailableParameters)
            c.PropertyChanged -= OnChipPropertyChanged;

        // The _syncing guard is set around Clear, but OnAvailableParametersChanged does not read
        // it.
        _syncing = true;
        try { AvailableParameters.Clear(); }
        finally { _syncing = false; }

        if (string.IsNullOrWhiteSpace(SelectedChapter))
            return;

        foreach (var p in _finder.GetRtdsGroupParameters(_modelName, SelectedChapter))
        {
            if (p is null) continue;
            // Write-only or non-queryable parameters are never offered. ComputeFindResults applies
            // the same rule, so both lists agree.
            if (!p.Queryable || p.RW == DataModels.Config.ReadWrite.WriteOnly) continue;
            // Falls back to the name when the id is blank. For example, a parameter with id "" and
            // name "Temp" gets the id "Temp".
            var id = !string.IsNullOrWhiteSpace(p.ParameterId) ? p.ParameterId : p.ParameterName;
            if (string.IsNullOrWhiteSpace(id)) continue;
            // Drops repeats case-insensitively; "ABC" and "abc" count as one parameter.
            if (AvailableParameters.Any(a => string.Equals(a.ParameterId, id, StringComparison.OrdinalIgnoreCase)))
                continue;

            string display = !string.IsNullOrWhiteSpace(p.ParameterName) ? p.ParameterName : id;

            // Reuse the chip from SelectedParameters when this parameter
            // is already on the row (e.g. a seeded chapter kept its
            // selection); otherwise build a fresh, unselected chip.
            var chip = SelectedParameters.FirstOrDefault(s =>
                string.Equals(s.ParameterId, id, StringComparison.OrdinalIgnoreCase))
                ?? new ParameterChipViewModel
                {
                    ParameterId = id,
                    DisplayName = display,
                    ChapterName = SelectedChapter!,
                    IsInvalid   = false,
                    IsSelected  = false,
                };
            AvailableParameters.Add(chip);
        }

        // Available just got a fresh chip set. Raise the aggregate
        // notifications so the view shows "Selected N Parameters"
        // instead of the placeholder.
        RaisePropertyChanged(nameof(HasInvalidParameters));
        RaisePropertyChanged(nameof(SelectedParameterCountText));
        RaisePropertyChanged(nameof(IsAllSelected));
    }

    private void OnAvailableParametersChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Subscribes every chip in the pool, so toggling IsSelected on a pool chip routes through
        // OnChipPropertyChanged.
        if (e.NewItems is not null)
            foreach (ParameterChipViewModel p in e.NewItems)
                p.PropertyChanged += OnChipPropertyChanged;

        if (e.OldItems is not null)
            foreach (ParameterChipViewModel p in e.OldItems)
                p.PropertyChanged -= OnChipPropertyChanged;

        RaisePropertyChanged(nameof(HasSelectableParameters));
    }

    private void OnSelectedParametersChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Any user-or-programmatic edit to the selected set silences
        // validation — the user is correcting the row, the prior missing-
        // parameters error no longer applies. Mirrors SilenceValidation's
        // contract on the chapter side.
        SilenceValidation();

        // Validation is silenced before the guard. A change made from inside a chip toggle or
        // select-all still clears shown errors.
        if (_syncing)
            return;

        _syncing = true;
        try
        {
            if (e.NewItems is not null)
                foreach (ParameterChipViewModel p in e.NewItems)
                {
                    // Setting IsSelected raises the chip's change event. _syncing stops
                    // OnChipPropertyChanged from adding the chip again.
                    p.IsSelected = true;
                    if (!AvailableParameters.Contains(p))
                    {
                        // Chips outside the pool, such as invalid ones, get their own handler.
                        // Removing before adding prevents a double subscription.
                        p.PropertyChanged -= OnChipPropertyChanged;
                        p.PropertyChanged += OnChipPropertyChanged;
                    }
                }
            if (e.OldItems is not null)
            {
                foreach (ParameterChipViewModel p in e.OldItems)
                {
                    p.IsSelected = false;
                    // Pool chips keep their handler after deselection so they can be re-ticked.
                    // Only chips outside the pool are unhooked.
                    if (!AvailableParameters.Contains(p))
                        p.PropertyChanged -= OnChipPropertyChanged;
                }
            }
        }
        finally
        {
            _syncing = false;
        }

        RaisePropertyChanged(nameof(HasInvalidParameters));
        RaisePropertyChanged(nameof(SelectedParameterCountText));
        RaisePropertyChanged(nameof(IsAllSelected));
        RaisePropertyChanged(nameof(ParametersError));
        RaisePropertyChanged(nameof(IsRowValid));
    }

    // ---- Pre-OK silencing ---------------------------------------------

    /// <summary>
    /// Called by the parent at the start of OnOk to surface this row's
    /// missing-chapter / missing-parameters errors. Subsequent edits
    /// silence them again via the matching setter paths above.
    /// </summary>
    public void StartValidation()
    {
        // Errors appear only from this point. Any later chapter or selection change calls
        // SilenceValidation, which hides them again.
        _validationActive = true;
        // Re-fire the chapter-required evaluation so its diagnostic
        // reflects the now-active state. Parameters get notified via
        // their own ParametersError getter rising from null to the
        // required message.
        ValidateProperty(nameof(SelectedChapter));
        RaisePropertyChanged(nameof(ParametersError));
        RaisePropertyChanged(nameof(ChapterError));
    }

    /// <summary>
    /// Called by the parent after a successful OK so the next Group-mode
    /// open starts clean.
    /// </summary>
    public void StopValidation() => SilenceValidation();

    /// <summary>
    /// Reverts this row to its empty / default state. Goes through the
    /// public <see cref="SelectedChapter"/> setter (which triggers
    /// <see cref="RebuildAvailableParameters"/> and clears
    /// SelectedParameters) rather than fiddling with the backing field
    /// directly; finishes with <see cref="SilenceValidation"/> so the
    /// just-cleared fields don't paint red errors.
    /// </summary>
    public void ResetToEmpty()
    {
        SelectedChapter = null;
        StopValidation();
    }

    private void SilenceValidation()
    {
        // Returns early when validation is not active, so repeated edits do not raise
        // ClearAllErrors and property notifications each time.
        if (!_validationActive)
            return;

        _validationActive = false;
        ClearAllErrors();
        RaisePropertyChanged(nameof(ParametersError));
        RaisePropertyChanged(nameof(ChapterError));
    }

    protected override IReadOnlyList<string> GetPropertyErrors(string? propertyName)
    {
        if (!_validationActive)
            return Array.Empty<string>();

        // Only the chapter produces an INotifyDataErrorInfo error. A missing parameter selection
        // is reported through ParametersError instead.
        return propertyName switch
        {
            nameof(SelectedChapter) when string.IsNullOrWhiteSpace(SelectedChapter)
                => new[] { ChapterRequiredMessage },
            _   => Array.Empty<string>(),
        };
    }

    private void OnChipPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // IsInvalid is init-only, so this branch only matters if a chip raises that name itself.
        if (e.PropertyName == nameof(ParameterChipViewModel.IsInvalid))
        {
            RaisePropertyChanged(nameof(HasInvalidParameters));
            return;
        }
        if (e.PropertyName != nameof(ParameterChipViewModel.IsSelected))
            return;
        // Ignores toggles made while the row is syncing the collections, which would otherwise add
        // or remove twice.
        if (_syncing)
            return;
        if (sender is not ParameterChipViewModel chip)
            return;

        _syncing = true;
        try
        {
            if (chip.IsSelected)
            {
                if (!SelectedParameters.Contains(chip))
                    SelectedParameters.Add(chip);
            }
            else
            {
                if (SelectedParameters.Contains(chip))
                    SelectedParameters.Remove(chip);
            }
        }
        finally
        {
            _syncing = false;
        }

        RaisePropertyChanged(nameof(HasInvalidParameters));
        RaisePropertyChanged(nameof(SelectedParameterCountText));
        RaisePropertyChanged(nameof(IsAllSelected));
        RaisePropertyChanged(nameof(ParametersError));
        RaisePropertyChanged(nameof(IsRowValid));
    }

    private void OnToggleSelectAll(bool? newState)
    {
        // The indeterminate click state (null) counts as select all.
        bool desired = newState ?? true;
        _syncing = true;
        try
        {
            if (desired)
            {
                foreach (var p in AvailableParameters)
                {
                    p.IsSelected = true;
                    if (!SelectedParameters.Contains(p))
                        SelectedParameters.Add(p);
                }
            }
            else
            {
                foreach (var p in AvailableParameters)
                    p.IsSelected = false;
                // Deselect all removes only pool chips. Chips selected from outside the pool, such
                // as invalid ones, stay on the row.
                var pool = SelectedParameters.Where(c => AvailableParameters.Contains(c)).ToList();
                foreach (var p in pool)
                    SelectedParameters.Remove(p);
            }
        }
        finally
        {
            _syncing = false;
        }

        RaisePropertyChanged(nameof(HasInvalidParameters));
        RaisePropertyChanged(nameof(SelectedParameterCountText));
        RaisePropertyChanged(nameof(IsAllSelected));
        RaisePropertyChanged(nameof(ParametersError));
        RaisePropertyChanged(nameof(IsRowValid));
    }

    private void OnRemoveParameter(ParameterChipViewModel? chip)
    {
        if (chip is null) return;
        SelectedParameters.Remove(chip);
    }

    private void OnAddParameter(ParameterChipViewModel? chip)
    {
        if (chip is null) return;
        if (SelectedParameters.Contains(chip)) return;
        SelectedParameters.Add(chip);
    }

    private void OnOpenAddPopup()
    {
        IsAddPopupOpen = true;
    }

    private void OnAddFromPopup(ParameterChipViewModel? chip)
    {
        if (chip is null) return;
        if (SelectedParameters.Contains(chip)) return;
        SelectedParameters.Add(chip);
        AddCandidatesView?.Refresh();
    }

    private void OnAddCandidatesSourceChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        _addCandidatesView?.Refresh();
    }

    private void EnsureAddCandidatesView()
    {
        if (_addCandidatesView is not null) return;
        _addCandidatesView = new ListCollectionView(AvailableParameters);
        _addCandidatesView.Filter = item =>
        {
            if (item is not ParameterChipViewModel chip) return false;
            if (SelectedParameters.Contains(chip)) return false;
            if (string.IsNullOrWhiteSpace(_addPopupSearchText)) return true;
            // A null DisplayName makes the comparison null, which is not >= 0, so such a chip is
            // hidden while a search is typed.
            return chip.DisplayName?.IndexOf(_addPopupSearchText, StringComparison.OrdinalIgnoreCase) >= 0;
        };

        // Runs once, guarded by the null check above, so each collection gets only one refresh
        // handler.
        SelectedParameters.CollectionChanged += OnAddCandidatesSourceChanged;
        AvailableParameters.CollectionChanged += OnAddCandidatesSourceChanged;
    }

    public void DetachAll()
    {
        AvailableParameters.CollectionChanged -= OnAvailableParametersChanged;
        SelectedParameters.CollectionChanged  -= OnSelectedParametersChanged;
        SelectedParameters.CollectionChanged  -= OnAddCandidatesSourceChanged;
        AvailableParameters.CollectionChanged -= OnAddCandidatesSourceChanged;

        foreach (var p in AvailableParameters)
            p.PropertyChanged -= OnChipPropertyChanged;
        foreach (var p in SelectedParameters)
            p.PropertyChanged -= OnChipPropertyChanged;

        // Tear down the Find-mode CTS alongside the chip subscriptions.
        // We don't await the in-flight rebuild task — it's fire-and-forget
        // and will observe the cancelled token before reaching its main-
        // thread write-back, so the disposal here is safe to do once.
        var cts = Interlocked.Exchange(ref _findSearchCts, null);
        cts?.Cancel();
        cts?.Dispose();
    }

    /// <summary>
    /// Returns a deep-enough clone: a new <see cref="GroupRowViewModel"/>
    /// with the same chapter and the same selected parameters. The
    /// available-parameters list is rebuilt from the new chapter the same
    /// way the property setter does it, so the clone is fully usable on
    /// its own. The new row tracks its own validation state from
    /// scratch — clones aren't part of the parent's pre-OK validation
    /// window unless the parent explicitly calls StartValidation on
    /// them.
    /// </summary>
    public GroupRowViewModel Clone()
    {
        var copy = new GroupRowViewModel(_finder, _modelName, AvailableChapters, _joinableTaskContext, _sourceModel);
        // SeedChapter keeps the empty selection of the new copy from being cleared again, and it
        // builds the copy's pool.
        if (SelectedChapter is not null)
            copy.SeedChapter(SelectedChapter);

        foreach (ParameterChipViewModel chip in SelectedParameters)
        {
            // Carry the chip across as-is by id when it's already
            // present in the copy's available list; otherwise construct
            // a fresh chip with the same identity (preserves invalid
            // flag for cloned-with-unmatched-id rows).
            if (!copy.TryAddParameterById(chip.ParameterId))
                copy.SelectedParameters.Add(new ParameterChipViewModel
                {
                    ParameterId = chip.ParameterId,
                    DisplayName = chip.DisplayName,
                    ChapterName = chip.ChapterName,
                    IsInvalid = chip.IsInvalid,
                    IsSelected = true,
                });
        }

        return copy;
    }

    // ---- Find mode ----------------------------------------------------

    // Cancellation source for the in-flight Find-results rebuild. Re-typing
    // the search cancels the previous scan so a slow scan from "te" can't
    // overwrite results from a newer scan from "temp".
    private CancellationTokenSource? _findSearchCts;

    /// <summary>
    /// Re-runs the cross-chapter parameter scan against the captured model
    /// name + the current search text. Cancels any in-flight prior scan
    /// before starting so rapid keystrokes don't interleave results.
    /// </summary>
    private async Task RebuildFindResultsAsync()
    {
        // Installs the new source before cancelling the old one, so a rebuild that starts
        // meanwhile cancels this scan, not a stale one. The token is taken first, because that
        // newer rebuild disposes the source.
        var own = new CancellationTokenSource();
        var ct = own.Token;
        var previous = Interlocked.Exchange(ref _findSearchCts, own);
        if (previous is not null)
        {
            // CancelAsync is the awaitable twin of Cancel; the in-flight
            // scan throws OperationCanceledException at its next ct check
            // instead of writing a stale snapshot back.
            await previous.CancelAsync();
            previous.Dispose();
        }

        var query = _findSearchText?.Trim() ?? string.Empty;
        var modelName = _modelName;

        // An empty query or model clears results right away, without starting a background scan.
        if (query.Length == 0 || string.IsNullOrWhiteSpace(modelName))
        {
            FindResults.Clear();
            return;
        }

        List<FindResultViewModel> results;
        try
        {
            results = await System.Threading.Tasks.Task.Run(
                () => ComputeFindResults(modelName, query, ct), ct);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // FindResults is bound to the popup's ItemsSource, which lives on
        // the UI thread — marshal back via JoinableTaskContext so we don't
        // hop the parent VM off its captured context.
        await _joinableTaskContext.Factory.SwitchToMainThreadAsync(ct);
        // Checks again after the hop, because a newer keystroke may have cancelled this scan
        // during the switch.
        if (ct.IsCancellationRequested) return;

        FindResults.Clear();
        foreach (var r in results)
            FindResults.Add(r);
    }

    /// <summary>
    /// Background-thread scan. Iterates every RTDS group's parameter list,
    /// keeps parameters that match the substring filter (case-insensitive),
    /// dedups by parameter id, and stops at <see cref="FindResultsCap"/>.
    /// </summary>
    private List<FindResultViewModel> ComputeFindResults(string modelName, string query, CancellationToken ct)
    {
        var results = new List<FindResultViewModel>();
        // Find results are de-duplicated across groups: a parameter in two chapters is listed
        // once, under the first group that has it.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var group in _finder.GetRtdsGroups())
        {
            ct.ThrowIfCancellationRequested();
            var chapterName = group.Name;
            if (string.IsNullOrWhiteSpace(chapterName)) continue;

            foreach (var p in _finder.GetRtdsGroupParameters(modelName, chapterName))
            {
                if (p is null) continue;
                if (!p.Queryable || p.RW == DataModels.Config.ReadWrite.WriteOnly) continue;
                var id = !string.IsNullOrWhiteSpace(p.ParameterId) ? p.ParameterId : p.ParameterName;
                // An id is marked seen before the text filter runs, so a non-matching first copy
                // still hides later ones.
                if (string.IsNullOrWhiteSpace(id) || !seen.Add(id)) continue;

                string display = !string.IsNullOrWhiteSpace(p.ParameterName) ? p.ParameterName : id;
                if (display.IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0) continue;

                results.Add(new FindResultViewModel
                {
                    ParameterId = id,
                    DisplayName = display,
                    ChapterName = chapterName,
                });
                // Stops at 100 matches. Results are therefore the first 100 in group order, not
                // the best matches.
                if (results.Count >= FindResultsCap)
                    return results;
            }
        }

        return results;
    }

    /// <summary>
    /// User clicked a Find-mode result. Switch to standard mode with the
    /// chapter, normalise the active parameter set to exactly one entry
    /// (the clicked parameter), and exit Find mode (which clears the search).
    /// Order matters: the standard-mode flip must happen BEFORE we mutate
    /// SelectedParameters so the chapter setter's own clear-on-change
    /// shape stays predictable, and because the row stops being "empty"
    /// the moment we add the parameter (which is what triggers the
    /// disabled → enabled button transition the user expects).
    /// </summary>
    private void OnSelectFindResult(FindResultViewModel? result)
    {
        if (result is null) return;
        if (string.IsNullOrWhiteSpace(result.ChapterName)) return;

        // Standard mode + chapter binding. SelectedChapter's setter silences
        // validation, rebuilds AvailableParameters from the new chapter, and
        // clears SelectedParameters as a side effect — every step we want
        // before stamping in the post-click parameter set.
        SelectedChapter = result.ChapterName;

        // Selecting a Find result must replace whatever was in
        // SelectedParameters with exactly this one parameter. Going
        // through TryAddParameterById first preserves chip identity if
        // it's already in AvailableParameters (the common case post-
        // rebuild); otherwise we synthesise a chip from the result's
        // own metadata so the click still produces a valid selection.
        if (!TryAddParameterById(result.ParameterId))
        {
            SelectedParameters.Add(new ParameterChipViewModel
            {
                ParameterId = result.ParameterId,
                DisplayName = result.DisplayName,
                ChapterName = result.ChapterName,
                IsInvalid = ResolveOnCurrentModel(result.ParameterId, result.ChapterName) is null,
                IsSelected = true,
            });
        }

        // Clearing Find mode last also clears the search text, which starts an empty rebuild that
        // clears FindResults.
        IsFindModeActive = false;
    }
}
