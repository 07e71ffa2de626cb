namespace System.Runtime.CompilerServices;

/// <summary>
/// Indicates that the specified feature must be understood by the consumer
/// of this assembly.
/// </summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
internal sealed class CompilerFeatureRequiredAttribute : Attribute
{
    /// <summary>
    /// Attached alongside required members so consumers that do not understand the named feature
    /// reject them.
    /// </summary>
    public CompilerFeatureRequiredAttribute(string featureName)
    {
        FeatureName = featureName;
    }

    public string FeatureName { get; }

    /// <summary>
    /// When true, a consumer unaware of the feature may still use the member.
    /// </summary>
    public bool IsOptional { get; init; }
}
