/*
 * Marks a strategy class with one or more unit codes that the registry maps to it.
 */
namespace RENVETRO.ModbusService.Attributes;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class UnitCodeAttribute : Attribute
{
    public UnitCodeAttribute(string code)
    {
        Code = code;
    }

    public string Code { get; }
}
