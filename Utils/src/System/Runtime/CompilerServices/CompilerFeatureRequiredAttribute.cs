/*
 * Declares an attribute that may appear repeatedly on any target, holding a feature name fixed at
 * construction and an init-only optional flag.
 */
namespace System.Runtime.CompilerServices
{
    // Needed to mark a type with 'required ' members.
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    internal sealed class CompilerFeatureRequiredAttribute : Attribute
    {
        public CompilerFeatureRequiredAttribute(string featureName)
        {
            FeatureName = featureName;
        }
        public string FeatureName { get; }
        public bool IsOptional { get; init; }
    }
}
