using System;

namespace Renvetro.Utils.Attributes;

/// <summary>
/// Marks a property that the container fills after construction (property injection).
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class InjectableAttribute : Attribute
{
}
