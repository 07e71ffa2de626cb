/*
 * Supplies the marker type C# needs for init accessors, which the positional records use.
 */
namespace System.Runtime.CompilerServices;

internal class IsExternalInit
{
}
