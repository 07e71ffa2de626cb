/*
 * Pairs a Parameter with a text value, as stored in a record's field sets, and is packed by
 * MessagePack under keys 0 and 1. Equality and hashing use the parameter's hash-based identifier
 * plus the value compared ignoring case, so a LogValue must have a Parameter before it enters a
 * hash set. The remaining methods read the text as a number or as a given type: scaling it by the
 * parameter's unit, clamping it to the parameter's range, or converting it to the type the
 * parameter names.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using MessagePack;

namespace RENVETRO.DataModels.DB
{
    [MessagePackObject]
    public class LogValue : DbBaseModel, IEquatable<LogValue>, IComparable<LogValue>
    {
        #region IEquatable<LogValue>

        public bool Equals(LogValue? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // A value without a parameter equals only itself. Two values of the same parameter
            // that differ only in letter case are equal.
            return ParameterIdentifier != null && ParameterIdentifier == other.ParameterIdentifier
                                               && string.Equals(Value, other.Value,
                                                   StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object? obj)
        {
            return ReferenceEquals(this, obj) || (obj is LogValue otherLogValue && Equals(otherLogValue));
        }

        /// <summary>
        /// Throws when there is no Parameter, so adding such a value to a HashSet fails.
        /// </summary>
        public sealed override int GetHashCode()
        {
            if (ParameterIdentifier == null)
                throw new NullReferenceException("LogValue has no Parameter");
            return ParameterIdentifier.GetHashCode() * 397 ^ (Value != null
                ? StringComparer.OrdinalIgnoreCase.GetHashCode(Value)
                : 0);
        }

        #endregion

        #region IComparable<LogValue>

        public int CompareTo(LogValue? other)
        {
            if (ReferenceEquals(this, other)) return 0;
            if (ReferenceEquals(null, other)) return 1;
            // Sorts by parameter name ignoring case; a null argument sorts first.
            return string.Compare(ParameterName, other.ParameterName, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion

        #region Ctors

        public LogValue()
        {
        }

        public LogValue(ConfigValue configValue)
            : this()
        {
            // Copies every public readable and writable property, then every public field, by
            // matching names only, and skips any name this class lacks. A value whose type does
            // not fit the target makes SetValue throw. ParameterName, ParameterIdentifier and
            // UniqueIdentifier have empty init bodies, so values copied into them are dropped.
            var lvType = GetType();
            var cfType = configValue.GetType();

            // Копирование свойств
            foreach (var cfProperty in
                     cfType.GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                var lvProperty = lvType.GetProperty(cfProperty.Name);
                if (lvProperty == null || !lvProperty.CanWrite) continue;
                var value = cfProperty.GetValue(configValue);
                lvProperty.SetValue(this, value);
            }

            // Копирование полей
            foreach (var cfField in cfType.GetFields())
            {
                var lvField = lvType.GetField(cfField.Name);
                if (lvField == null) continue;
                var value = cfField.GetValue(configValue);
                lvField.SetValue(this, value);
            }
        }

        #endregion

        #region fields properties

        /// <summary>
        /// Only Parameter and Value are packed; Id is excluded by its IgnoreMember attribute in the
        /// base class.
        /// </summary>
        [Key(0)]
        public virtual Parameter? Parameter { get; set; }

        [NotMapped]
        [IgnoreMember]
        public virtual string ParameterName
        {
            // Derived from Parameter; an assigned value is discarded.
            get => Parameter?.ParameterName ?? string.Empty;
            init { }
        }


        [NotMapped]
        [IgnoreMember]
        public virtual int? ParameterIdentifier
        {
            get => Parameter?.UniqueIdentifier;
            init { }
        }

        [NotMapped]
        [IgnoreMember]
        public int UniqueIdentifier
        {
            // The same number as the hash code, so reading it throws when there is no Parameter.
            get => GetHashCode();
            init { }
        }

        [Key(1)]
        public virtual string? Value { get; set; }

        #endregion

        public override string ToString()
        {
            object? v = Value;
            // "time2" is tested first because every name containing it also contains "time". It is
            // read as Unix milliseconds, while other "time" names are read as Unix seconds. Text
            // that does not parse shows as the epoch.
            if (ParameterName?.Contains("time2", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                _ = long.TryParse(Value, out var t);
                v = DateTimeOffset.FromUnixTimeMilliseconds(t).DateTime;
            }
            else if (ParameterName?.Contains("time", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                _ = long.TryParse(Value, out var t);
                v = DateTimeOffset.FromUnixTimeSeconds(t).DateTime;
            }

            return $"{Id} | {Parameter} | {v}";
        }

        #region Exporting as parsed (physical) values

        public void ParseNumberAndScale(double ptRatio = 1)
        {
            // Leaves the value unchanged when the name is empty or is one of the two PT names,
            // when the value is not a number, or when the unit yields no scale. For example,
            // "12.5" with unit "100" becomes "1250".
            if (string.IsNullOrEmpty(ParameterName)
                || ParameterName.Contains("PT ratio (primary to secondary ratio)")
                || ParameterName.Contains("PT secondary (Line-to-Line)")
                || !double.TryParse(Value, out var value)
                || !TryParseScale(Parameter!, out var scale, ptRatio)) return;
            // The multiplication goes through decimal. A number outside decimal's range makes the
            // cast throw an OverflowException.
            Value = ((double)((decimal)value * (decimal)scale)).ToString(CultureInfo.CurrentCulture);
        }

        public static bool TryParseScale(Parameter parameter, out double scale, double ptRatio = 1)
        {
            // Left as negative infinity whenever false is returned.
            scale = double.NegativeInfinity;
            if (double.TryParse(parameter.Unit, out var unitScale))
            {
                // A numeric unit counts only when it is a power of ten other than 1. For example,
                // "100" gives log 2 and a scale of 100. "1" gives log 0 and "5" gives a
                // non-integer log, so both fall through to the code table and then fail.
                var log = Math.Log10(unitScale);
                if (log % 1 == 0 && log != 0)
                {
                    scale = unitScale;
                    return true;
                }
            }

            switch (parameter.Unit)
            {
                case "U1":
                    // For these codes, a ptRatio above 1 makes the scale 1.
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
        /// Ensures value is within parameter range
        /// </summary>
        /// <returns> true if value is valid and in range, false otherwise</returns>
        public bool ValidateNumericValueInRange()
        {
            // A negative infinity in either bound means the parameter has no range, so any value
            // passes.
            if (double.IsNegativeInfinity(Parameter!.Range.Item1) ||
                double.IsNegativeInfinity(Parameter!.Range.Item2)) return true;
            if (!double.TryParse(Value, out var doubleValue)) return false;
            // An out-of-range value is overwritten with the nearer bound, written in invariant
            // form, and false is still returned.
            if (doubleValue < Parameter!.Range.Item1)
            {
                Value = Parameter!.Range.Item1.ToString(CultureInfo.InvariantCulture);
                return false;
            }

            if (!(doubleValue > Parameter!.Range.Item2)) return true;
            Value = Parameter!.Range.Item2.ToString(CultureInfo.InvariantCulture);
            return false;
        }

        /// <summary>
        /// Returns value according to a descriptor.
        /// </summary>
        /// <returns>Value as number (double)</returns>
        /// <exception cref="InvalidCastException"></exception>
        public object GetValueAsModbusNativeType()
        {
            Type? type;

            // The type name is resolved with Type.GetType without throwing. An empty value, a
            // missing type name, or a name that does not resolve all reach the final throw.
            if (!string.IsNullOrWhiteSpace(Value) && !string.IsNullOrWhiteSpace(Parameter?.ParameterValType) &&
                (type = Type.GetType(Parameter.ParameterValType, false)) != null)
                try
                {
                    return Convert.ChangeType(Value, type, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    throw new InvalidCastException(
                        $"Value [{Value}] cannot be casted to [{Parameter?.ParameterValType}]. (Parameter: {ParameterName} )",
                        e);
                }

            throw new InvalidCastException($"Value [{Value}] cannot be casted to [{Parameter?.ParameterValType}]");
        }

        public T GetValueAsTargetType<T>()
        {
            if (string.IsNullOrWhiteSpace(Value))
                throw new InvalidCastException("Value is empty.");
            try
            {
                // Nullable targets are converted to their underlying type. For example, int?
                // converts "5" to the int 5. The text is parsed with the current culture.
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(Value, type, CultureInfo.CurrentCulture);
            }
            catch (Exception e)
            {
                throw new InvalidCastException(
                    $"Value [{Value}] cannot be casted to [{Parameter?.ParameterValType}]", e);
            }
        }

        #endregion
    }
}
