/*
 * Holds one device parameter's value as a database entity, storing it as an invariant-culture
 * string and linking it to its Parameter, from which the name, identifier, unit, range and type
 * name are read. ParseNumberAndScale multiplies a raw number by the scale from TryParseScale, and
 * ParseScaledNumberBack divides by that same scale and converts the result to the parameter's
 * type. ValidateNumericValueInRange clamps Value to the parameter's range. The two GetValue
 * methods convert the string into typed objects. Equality is decided by Parameter, while sorting
 * uses the parameter name.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;

namespace RENVETRO.DataModels.DB;
public class ConfigValue : DbBaseModel, IEquatable<ConfigValue>, IComparable<ConfigValue>
{
    public virtual Parameter? Parameter { get; set; }

    [NotMapped]
    public virtual string ParameterName
    {
        // Gives an empty string when no Parameter is linked, so CompareTo sorts unlinked values
        // together under "".
        get => Parameter?.ParameterName ?? string.Empty;
        // The empty init body discards any value given in an initializer, so the property always
        // reflects Parameter.
        init { }
    }

    [NotMapped]
    public virtual int? ParameterIdentifier
    {
        get => Parameter?.UniqueIdentifier;
        init { }
    }

    /// <summary>
    /// Raw register value - could be an integer, double, float, or string.
    /// </summary>
    public virtual string? Value { get; set; }

    /// <summary>
    /// Set when the value read from the meter fell outside the parameter's range.
    /// </summary>
    [NotMapped]
    public virtual bool IsOutOfRange { get; set; }

    /// <summary>
    /// The value as read when it was out of range (<see cref="Value"/> then holds the nearer bound).
    /// </summary>
    [NotMapped]
    public virtual object? RawOutOfRangeValue { get; set; }

    /// <summary>
    /// Decimals to show, from a fractional unit scale (0.1 gives 1).
    /// </summary>
    [NotMapped]
    public virtual int DecimalPlaces { get; set; }

    #region Object overrides

    public override string ToString()
    {
        return $"{Id} | {Parameter} | {Value}";
    }

    /// <summary>
    /// For comparing two registers - should be equal if they have the same address
    /// </summary>
    public bool Equals(ConfigValue? other)
    {
        if (other == null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Value is not compared, so two readings of the same parameter count as equal.
        return Parameter == other.Parameter;
    }

    /// <inheritdoc/>
    public override bool Equals(object? obj) =>
        ReferenceEquals(this, obj) || (obj is ConfigValue other && Equals(other));

    /// <inheritdoc/>
    public override int GetHashCode() =>
        ParameterIdentifier.HasValue ? ParameterIdentifier.GetHashCode() : 0;

    /// <inheritdoc/>
    public int CompareTo(ConfigValue? other)
    {
        if (ReferenceEquals(this, other)) return 0;
        if (other == null) return 1;
        // Case-insensitive ordering, so "Voltage" and "voltage" compare as 0.
        return string.Compare(ParameterName, other.ParameterName, StringComparison.InvariantCultureIgnoreCase);
    }

    #endregion Object overrides

    /// <summary>
    /// If Value is not numeric or the unit gives no scale, Value is left unchanged. Example:
    /// "230.5" with unit "U1" and ptRatio 1 gives scale 0.1 and 2305 before the type conversion.
    /// </summary>
    public void ParseScaledNumberBack(double ptRatio = 1)
    {
        if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var doubleValue) && TryParseScale(Parameter, out var scale, ptRatio))
        {
            var typeStr = Parameter?.ParameterValType
                          ?? throw new InvalidOperationException($"Parameter should have a type: {Parameter}");

            // The type name is resolved ignoring case, and a double converted to an integer type
            // is rounded, so 2304.9999 becomes 2305.
            if (Type.GetType(typeStr, false, true) is { } valueType)
                Value = Convert.ChangeType(doubleValue / scale, valueType, CultureInfo.InvariantCulture).ToString();
            else
                throw new InvalidOperationException($"Unsupported type: {Parameter?.ParameterValType}");
        }
    }

    /// <summary>
    /// Needs a linked, named Parameter. Example: "2305" with unit "U1" and ptRatio 1 becomes
    /// "230.5".
    /// </summary>
    public void ParseNumberAndScale(double ptRatio = 1d)
    {
        if (!string.IsNullOrEmpty(ParameterName)
            && double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var doubleValue)
            && TryParseScale(Parameter, out var scale, ptRatio))
        {
            // Written with the invariant culture, as the other methods parse it.
            Value = (doubleValue * scale).ToString(CultureInfo.InvariantCulture);
        }
    }

    public static bool TryParseScale(Parameter? parameter, out double scale, double ptRatio = 1d)
    {
        // Starts at 1, so a false return still leaves a neutral multiplier.
        scale = 1;
        // A numeric unit is accepted only when its base-10 log is a whole, nonzero number. "1000"
        // gives 1000, while "1" (log 0) and "5" fall through to the switch.
        if (double.TryParse(parameter?.Unit, NumberStyles.Float, CultureInfo.InvariantCulture, out double unitScale))
        {
            double log = Math.Log10(unitScale);
            if (log % 1 == 0 && log != 0)
            {
                scale = unitScale;
                return true;
            }
        }
        switch (parameter?.Unit)
        {
            // When ptRatio is above 1, U1 and U3 become scale 1. A null or unknown unit returns
            // false.
            case "U1":
                scale = ptRatio > 1 ? 1 : 0.1;
                break;
            case "U2":
                scale = 0.01;
                break;
            case "U3":
                scale = ptRatio > 1 ? 1 : 1000;
                break;
            default:
                return false;
        }

        return true;
    }

    /// <summary>
    ///  Range validation in case there is a problem with it
    /// </summary>
    public bool ValidateNumericValueInRange()
    {
        // A value without a Parameter is reported as invalid.
        if (Parameter == null)
        {
            return false;
        }
        // A negative-infinity bound means no range is set, and Value is accepted unparsed.
        if (double.IsNegativeInfinity(Parameter.Range.Item1) || double.IsNegativeInfinity(Parameter.Range.Item2))
        {
            return true;
        }
        if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
        {
            // Clamps and returns false. With range (0, 100), "120" becomes "100". Non-numeric text
            // returns false unchanged.
            if (value < Parameter.Range.Item1)
            {
                Value = Parameter.Range.Item1.ToString(CultureInfo.InvariantCulture);
                return false;
            }
            if (value > Parameter.Range.Item2)
            {
                Value = Parameter.Range.Item2.ToString(CultureInfo.InvariantCulture);
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Throws InvalidCastException on a blank Value, a missing or unresolvable type name, or a
    /// failed conversion.
    /// </summary>
    public object GetValueAsModbusNativeType()
    {
        Type? targetType = null;
        if (!string.IsNullOrWhiteSpace(Value) && !string.IsNullOrWhiteSpace(this.Parameter?.ParameterValType))
        {
            // This lookup is case-sensitive, unlike the one in ParseScaledNumberBack.
            targetType = Type.GetType(this.Parameter.ParameterValType, false);
        }
        if (targetType is null)
        {
            throw new InvalidCastException($"Value [{this.Value}] cannot be casted to [{this.Parameter?.ParameterValType}]");
        }
        try
        {
            // Parses the string with the invariant culture, so "230.5" to Int32 fails and is
            // wrapped in the exception.
            return Convert.ChangeType(Value, targetType, CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            throw new InvalidCastException($"Value [{this.Value}] cannot be casted to [{this.Parameter?.ParameterValType}]", ex);
        }
    }

    public T GetValueAsTargetType<T>()
    {
        if (string.IsNullOrWhiteSpace(Value))
        {
            throw new InvalidCastException("Value is empty.");
        }
        try
        {
            // Unwraps nullable types, so "42" requested as int? converts through int. A blank
            // Value still throws.
            var effectiveType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(Value, effectiveType, CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            throw new InvalidCastException($"Value [{this.Value}] cannot be casted to [{this.Parameter?.ParameterValType}]", ex);
        }
    }
}
