/*
 * Describes one parameter as an immutable record combining a register range, display text, a CLR
 * type, an access mode and flags.
 */
using System;
using RENVETRO.DataModels.Config;

namespace T4Utils;

public record MasterParameter
{
    /// <summary>
    /// default! only silences nullable warnings, so any string an initializer omits stays null at
    /// runtime.
    /// </summary>
    public string ParameterId { get; init; } = default!;
    public long StartRegister { get; init; }
    public long EndRegister { get; init; }
    public string ParameterName { get; init; } = default!;
    public string Options { get; init; } = default!;
    public string Unit { get; init; } = default!;
    public uint? PointId { get; init; }
    public Type DbType { get; init; } = default!;
    public string ValType { get; init; } = default!;
    public ReadWrite RW { get; init; }
    public bool Queryable { get; init; }
    public string UnionTag { get; init; } = default!;
}
