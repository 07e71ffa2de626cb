using System.Collections.ObjectModel;
using System.Collections.Specialized;
using HandyControl.Tools.Extension;
using Microsoft.VisualStudio.Threading;
using Prism.Commands;
using Prism.Mvvm;
using RENVETRO.DialogueService.ViewModels.DatasetEditor;
using RENVETRO.RealTimeEngine;

namespace RENVETRO.DialogueService.ViewModels;

/// <summary>
/// The dataset editor: the dataset's name and its Group-mode rows, one RTDS group each with the parameters picked from
/// it. OK validates and closes with the dataset (Accepted); Cancel, or View mode, closes with nothing accepted.
/// </summary>
public sealed class DatasetEditorDialogViewModel : BindableBase, IDialogResultable<DatasetEditorResult>
{
    public const string NameRequiredMessage = "Enter a dataset name.";
    public const string NameDuplicateMessage = "A dataset with this name already exists.";
    public static readonly string TooManyParametersMessage =
        $"A dataset holds at most {DataSetValidationCodes.MaxParametersPerDataSet} parameters.";

    private readonly IParameterChapterFinder _finder;
    private readonly JoinableTaskContext _joinableTaskContext;
    private DatasetEditorRequest _request = new() { ModelName = string.Empty };
    private IReadOnlyList<ChapterChoice> _chapters = [];
    private string _name = string.Empty;
    private int _depth = 1;
    private string? _error;

    public DatasetEditorDialogViewModel(IParameterChapterFinder finder, JoinableTaskContext joinableTaskContext)
    {
        _finder = finder;
        _joinableTaskContext = joinableTaskContext;

        AddRowCommand = new DelegateCommand(() => AddRow(), () => !IsReadOnly);
        CloneRowCommand = new DelegateCommand<GroupRowViewModel>(row => AddRow(row.Clone(), Rows.IndexOf(row) + 1));
        RemoveRowCommand = new DelegateCommand<GroupRowViewModel>(RemoveRow);
        OkCommand = new DelegateCommand(OnOk);
        CancelCommand = new DelegateCommand(() => Close(new DatasetEditorResult()));
    }

    public ObservableCollection<GroupRowViewModel> Rows { get; } = [];

    public DatasetEditorMode Mode => _request.Mode;

    /// <summary>View mode: rows are protected and OK only closes.</summary>
    public bool IsReadOnly => Mode == DatasetEditorMode.View;

    public string Title => Mode switch
    {
        DatasetEditorMode.Create => "Create Dataset",
        DatasetEditorMode.Edit => "Edit Dataset",
        _ => "View Dataset",
    };

    public string Name
    {
        get => _name;
        set
        {
            if (SetProperty(ref _name, value))
                Error = null;
        }
    }

    public int Depth
    {
        get => _depth;
        set => SetProperty(ref _depth, value);
    }

    /// <summary>Why the last OK did not close the dialog; null after any name edit.</summary>
    public string? Error
    {
        get => _error;
        private set => SetProperty(ref _error, value);
    }

    public DelegateCommand AddRowCommand { get; }
    public DelegateCommand<GroupRowViewModel> CloneRowCommand { get; }
    public DelegateCommand<GroupRowViewModel> RemoveRowCommand { get; }
    public DelegateCommand OkCommand { get; }
    public DelegateCommand CancelCommand { get; }

    public DatasetEditorResult Result { get; set; } = new();

    public Action CloseAction { get; set; }

    /// <summary>
    /// Offers the RTDS groups that have parameters on the request's model, and seeds one row per chapter of the
    /// request's dataset (a chapter without a parameter list takes its whole pool; an id missing on the model is kept as
    /// an invalid chip), or one empty row.
    /// </summary>
    public void Configure(DatasetEditorRequest request)
    {
        _request = request;
        _chapters = _finder.GetRtdsGroups()
            .Where(g => _finder.GetRtdsGroupParameters(request.ModelName, g.Name).Count > 0)
            .Select(g => new ChapterChoice(g.Name, g.Name))
            .ToList();

        foreach (var row in Rows.ToList())
            DetachRow(row);
        Name = request.Dataset?.Name ?? string.Empty;
        Depth = request.Dataset?.Depth ?? 1;
        foreach (var chapter in request.Dataset?.Chapters ?? [])
        {
            var row = AddRow();
            row.SeedChapter(chapter.Chapter);
            if (chapter.Parameters is null)
                row.ToggleSelectAllCommand.Execute(true);
            else
                foreach (var id in chapter.Parameters)
                    if (!row.TryAddParameterById(id))
                        row.AppendInvalidChip(id);
        }
        if (Rows.Count == 0)
            AddRow();

        Error = null;
        RaisePropertyChanged(nameof(Mode));
        RaisePropertyChanged(nameof(IsReadOnly));
        RaisePropertyChanged(nameof(Title));
        AddRowCommand.RaiseCanExecuteChanged();
    }

    private GroupRowViewModel AddRow(GroupRowViewModel? row = null, int index = -1)
    {
        row ??= new GroupRowViewModel(_finder, _request.ModelName, _chapters, _joinableTaskContext, _request.SourceModel);
        row.IsProtected = IsReadOnly;
        row.SelectedParameters.CollectionChanged += OnRowParametersChanged;
        Rows.Insert(index < 0 ? Rows.Count : index, row);
        MarkDuplicates();
        return row;
    }

    /// <summary>The last row is emptied rather than removed.</summary>
    private void RemoveRow(GroupRowViewModel row)
    {
        if (Rows.Count == 1)
            row.ResetToEmpty();
        else
            DetachRow(row);
    }

    private void DetachRow(GroupRowViewModel row)
    {
        row.SelectedParameters.CollectionChanged -= OnRowParametersChanged;
        row.DetachAll();
        Rows.Remove(row);
        MarkDuplicates();
    }

    private void OnRowParametersChanged(object? sender, NotifyCollectionChangedEventArgs e) => MarkDuplicates();

    /// <summary>
    /// Flags each selected chip whose parameter an earlier chip of the dataset already holds.
    /// </summary>
    private void MarkDuplicates()
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var chip in Rows.SelectMany(r => r.SelectedParameters))
            chip.IsDuplicate = !seen.Add(chip.ParameterId);
    }

    /// <summary>
    /// Rows left empty are dropped; every other row must have a chapter and parameters (their errors show once OK is
    /// pressed). The name must be given and not taken (ignoring case), and the dataset may hold at most
    /// <see cref="DataSetValidationCodes.MaxParametersPerDataSet"/> parameters.
    /// </summary>
    private void OnOk()
    {
        if (IsReadOnly)
        {
            Close(new DatasetEditorResult());
            return;
        }

        var rows = Rows.Where(r => !r.IsRowEmpty).ToList();
        if (rows.Count == 0)
            rows.Add(Rows[0]);
        foreach (var row in rows)
            row.StartValidation();

        var name = Name.Trim();
        Error = name.Length == 0 ? NameRequiredMessage
            : _request.ExistingNames.Contains(name, StringComparer.OrdinalIgnoreCase) ? NameDuplicateMessage
            : rows.Sum(r => r.SelectedParameters.Count) > DataSetValidationCodes.MaxParametersPerDataSet ? TooManyParametersMessage
            : null;
        if (Error is not null || rows.Any(r => !r.IsRowValid))
            return;

        foreach (var row in rows)
            row.StopValidation();
        Close(new DatasetEditorResult
        {
            Accepted = true,
            Dataset = new DatasetDefinition
            {
                Name = name,
                Depth = Depth,
                Chapters = rows.Select(r => new DatasetChapter
                {
                    Chapter = r.SelectedChapter!,
                    Parameters = r.SelectedParameters.Select(c => c.ParameterId).ToList(),
                }).ToList(),
            },
        });
    }

    private void Close(DatasetEditorResult result)
    {
        Result = result;
        CloseAction?.Invoke();
    }
}
