/*
 * Gives a subclass both IComparable interfaces and the four ordering operators, all driven by its
 * one CompareDelegate, with null ordered before every instance.
 */
namespace RENVETRO.Core.Helpers;

/// <summary>
/// An object ordered by its subclass's <see cref="CompareDelegate"/>; null sorts first.
/// </summary>
public abstract class ComparableObject<T> : IComparable<T>, IComparable where T : ComparableObject<T>
{
    protected abstract int CompareDelegate(T other);

    /// <summary>
    /// Any instance is greater than null, so CompareDelegate never receives null.
    /// </summary>
    public int CompareTo(T? other) => other is null ? 1 : CompareDelegate(other);

    /// <summary>
    /// An object that is not a T becomes null here and so compares as smaller than this instance.
    /// </summary>
    public int CompareTo(object? obj) => CompareTo(obj as T);

    public static bool operator <(ComparableObject<T>? left, ComparableObject<T>? right) => Compare(left, right) < 0;

    public static bool operator >(ComparableObject<T>? left, ComparableObject<T>? right) => Compare(left, right) > 0;

    public static bool operator <=(ComparableObject<T>? left, ComparableObject<T>? right) => Compare(left, right) <= 0;

    public static bool operator >=(ComparableObject<T>? left, ComparableObject<T>? right) => Compare(left, right) >= 0;

    /// <summary>
    /// Two nulls are equal, a null left side is smaller than anything else, and otherwise the
    /// comparison defers to the left operand.
    /// </summary>
    private static int Compare(ComparableObject<T>? left, ComparableObject<T>? right)
        => left is null ? (right is null ? 0 : -1) : left.CompareTo(right as T);
}
