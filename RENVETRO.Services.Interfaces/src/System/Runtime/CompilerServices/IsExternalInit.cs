/*
 * Supplies the type C# needs to compile init-only property setters.
 */
namespace System.Runtime.CompilerServices;

internal class IsExternalInit
{ }
