/*
 * A model with a settable Id and an init-only Name that sorts and displays by Name.
 */
using RENVETRO.Core.Helpers;

namespace RENVETRO.Modules.Demo.XamlHelpers;

public class IndexedModel : ComparableObject<IndexedModel>
{
    public int Id { get; set; }
    public string Name { get; init; }

    /// <summary>
    /// Compares by Name with a case-insensitive ordinal comparison; Id plays no part.
    /// </summary>
    protected override int CompareDelegate(IndexedModel other) => string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
    
    public override string ToString() => Name ?? string.Empty;
}
