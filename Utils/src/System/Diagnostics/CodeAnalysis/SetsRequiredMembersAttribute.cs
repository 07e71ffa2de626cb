/*
 * Marks a constructor, at most once and not inherited, as one that sets every required member.
 */
namespace System.Diagnostics.CodeAnalysis
{
    
    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
    internal sealed class SetsRequiredMembersAttribute : Attribute
    {

    }
}
