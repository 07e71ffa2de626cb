#nullable disable
// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices;

// This class is needed to polyfill records for older frameworks.
#pragma warning disable CS9113, CA1812
public class IsExternalInit;
#pragma warning restore CS9113, CA1812
