namespace System.Runtime.CompilerServices;

/// <summary>
/// Specifies that a type has required members or that a member is required.
/// </summary>
[AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Struct |
    AttributeTargets.Field |
    AttributeTargets.Property,
    AllowMultiple = false,
    Inherited = false)]
internal sealed class RequiredMemberAttribute : Attribute
{
    /// <summary>
    /// Emitted on types and members declared required; defined locally so required properties
    /// compile on .NET Standard 2.1.
    /// </summary>
    public RequiredMemberAttribute() { }
}
