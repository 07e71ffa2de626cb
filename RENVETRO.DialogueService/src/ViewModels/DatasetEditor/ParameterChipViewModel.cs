using Prism.Mvvm;

namespace RENVETRO.DialogueService.ViewModels.DatasetEditor;

/// <summary>
/// Single parameter chip in either a row's available pool or its
/// selected set. Pure display data — the row owns the move-between-list
/// commands so chips don't have to coordinate sibling collections.
/// <para>
/// Identity semantics: <see cref="ParameterId"/> is REQUIRED and serves as
/// the invariant identity; <see cref="DisplayName"/> is the resolved
/// friendly name when available. When lookup fails the chip is
/// constructed with <c>DisplayName = ParameterId</c> and
/// <see cref="IsInvalid"/> = <c>true</c> — the parameter is preserved
/// verbatim so the user sees its identifier, with PNP-styled red chrome
/// flagging it for removal.
/// </para>
/// </summary>
public sealed class ParameterChipViewModel : BindableBase
{
    public const string InvalidTooltip =
        "This parameter is not applicable for this model and will be excluded from polling.";
    public const string DuplicateTooltip = "This parameter is already in the dataset.";

    /// <summary>
    /// The array holds one entry, and Name and Description only ever read index 0.
    /// </summary>
    private static readonly string[] NameDescriptionSeparators = { " / " };

    public required string ParameterId { get; init; }
    public required string DisplayName { get; init; }

    /// <summary>
    /// Back-pointer to the chapter the chip belongs to. Chapter names are
    /// model-agnostic, so the chip can be re-resolved on another model.
    /// </summary>
    public required string ChapterName { get; init; }

    /// <summary>
    /// Name half of <see cref="DisplayName"/>: everything before the first
    /// " / " separator, or the whole display name when there is none.
    /// </summary>
    public string Name
    {
        get
        {
            if (string.IsNullOrEmpty(DisplayName)) return string.Empty;
            int i = DisplayName.IndexOf(NameDescriptionSeparators[0], StringComparison.Ordinal);
            // A separator at index 0 is not treated as a split. For example, " / x" returns the
            // whole string as the name.
            return i > 0 ? DisplayName[..i] : DisplayName;
        }
    }

    public string Description
    {
        get
        {
            if (string.IsNullOrEmpty(DisplayName)) return string.Empty;
            var sep = NameDescriptionSeparators[0];
            int i = DisplayName.IndexOf(sep, StringComparison.Ordinal);
            // A trailing separator gives no description. For example, "Temp / " has Name "Temp"
            // and Description "".
            if (i <= 0 || i + sep.Length >= DisplayName.Length) return string.Empty;
            return DisplayName[(i + sep.Length)..];
        }
    }

    public bool HasDescription => !string.IsNullOrEmpty(Description);

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// True when the parameter id doesn't resolve to a known parameter
    /// for the selected chapter on the active model. The chip stays
    /// visible so the user can spot and remove it.
    /// </summary>
    public bool IsInvalid { get; init; }

    private bool _isDuplicate;
    /// <summary>
    /// Flags a chip whose parameter is already in the dataset. Drives the
    /// PNP red-outline overlay alongside <see cref="IsInvalid"/>.
    /// </summary>
    public bool IsDuplicate
    {
        get => _isDuplicate;
        set => SetProperty(ref _isDuplicate, value);
    }
}
