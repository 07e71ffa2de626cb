using Prism.Mvvm;

namespace RENVETRO.DialogueService.ViewModels.DatasetEditor
{
    /// <summary>
    /// A single match in the dataset <c>Find</c> panel. Exposes the parameter's
    /// merged display text in two halves the view can render differently, and the
    /// chapter it lives in so the panel can group matches.
    /// </summary>
    public sealed class FindResultViewModel : BindableBase
    {
        /// <summary>
        /// Separator between <see cref="Name"/> and <see cref="Description"/>
        /// in the display text.
        /// </summary>
        private static readonly string[] NameDescriptionSeparators = { " / " };

        /// <summary>
        /// Gets the parameter's unique id within the device type — used to scroll to
        /// the matching row when the commissioner selects this result.
        /// </summary>
        public required string ParameterId { get; init; }

        /// <summary>
        /// Gets the chapter the parameter belongs to — used to group the matches.
        /// </summary>
        public required string ChapterName { get; init; }

        /// <summary>
        /// Gets the parameter's full merged display text — the device type's
        /// <c>DisplayName</c> format applied to the name and description.
        /// </summary>
        public required string DisplayName { get; init; }

        /// <summary>
        /// Gets the parameter's Name half of <see cref="DisplayName"/> — the text
        /// before the first <c>" / "</c>, or the whole text when there is none.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(DisplayName))
                    return string.Empty;

                int idx = DisplayName.IndexOf(NameDescriptionSeparators[0], System.StringComparison.Ordinal);
                // idx > 0 treats a separator at position 0 as no split, so " / x" returns the
                // whole text as Name.
                return idx > 0 ? DisplayName[..idx] : DisplayName;
            }
        }

        /// <summary>
        /// Gets the parameter's Description half of <see cref="DisplayName"/> — the
        /// text after <c>" / "</c>. Empty when the format has no description block.
        /// </summary>
        public string Description
        {
            get
            {
                if (string.IsNullOrEmpty(DisplayName))
                    return string.Empty;

                string sep = NameDescriptionSeparators[0];
                int idx = DisplayName.IndexOf(sep, System.StringComparison.Ordinal);
                // Needs text after the separator, e.g. "A / B" gives "B" while "A / " gives empty;
                // a leading separator also gives empty, matching Name's whole-text fallback.
                return (idx > 0 && idx + sep.Length < DisplayName.Length)
                    ? DisplayName[(idx + sep.Length)..]
                    : string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter has a non-empty
        /// <see cref="Description"/>. Drives the second-line visibility in the view.
        /// </summary>
        public bool HasDescription => !string.IsNullOrEmpty(Description);
    }
}
