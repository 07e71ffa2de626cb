namespace System.Runtime.CompilerServices
{
    // Needed to do `init` on a target framework earlier than .NET 5.
    internal class IsExternalInit
    {
    }
}
