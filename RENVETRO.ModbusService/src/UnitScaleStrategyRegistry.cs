/*
 * Maps unit strings to scale factors and display units. An exact unit code is matched first
 * against strategies found by reflection over this assembly on first use. Failing that, a plain
 * power of ten such as "100" is its own scale. A power-of-ten number followed by text, such as
 * "10kW", uses its number as the scale. Display units follow the same order, stripping any leading
 * number.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using RENVETRO.ModbusService.Attributes;
using RENVETRO.ModbusService.Strategies;

namespace RENVETRO.ModbusService;

public sealed class UnitScaleStrategyRegistry
{
    private readonly object _discoveryLock = new();
    /// <summary>
    /// Null until the first lookup, then filled once under _discoveryLock and reused after that.
    /// </summary>
    private IReadOnlyDictionary<string, IUnitScaleStrategy>? _strategies;

    public bool TryResolveScale(string unit, UnitScaleContext context, out double scale)
    {
        scale = 1.0;

        if (string.IsNullOrWhiteSpace(unit))
        {
            return false;
        }

        var strategies = EnsureStrategiesLoaded();

        // Matching is exact and case-sensitive, because the dictionary is built with the default
        // string comparer.
        if (strategies.TryGetValue(unit, out var exactStrategy))
        {
            scale = exactStrategy.ResolveScale(context);
            return true;
        }

        if (TryParseNumericScale(unit, out scale))
        {
            return true;
        }

        if (TryParseCompoundScale(unit, out scale))
        {
            return true;
        }

        // Text such as "kW", or a number such as "5" that is not a power of ten, ends here with
        // scale 1.0.
        scale = 1.0;
        return false;
    }

    public string GetDisplayUnit(string unit, UnitScaleContext context)
    {
        if (string.IsNullOrWhiteSpace(unit))
        {
            return string.Empty;
        }

        var strategies = EnsureStrategiesLoaded();

        if (strategies.TryGetValue(unit, out var exactStrategy))
        {
            return exactStrategy.GetDisplayUnit(context);
        }

        // A bare number has no unit text, so "10" displays as an empty string.
        if (double.TryParse(unit, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
        {
            return string.Empty;
        }

        var numericBoundary = FindNumericSuffixBoundary(unit);
        // Unlike scale parsing, any numeric prefix counts here, so "5kW" shows "kW" even though
        // its scale does not resolve.
        if (numericBoundary > 0
            && numericBoundary < unit.Length
            && double.TryParse(unit[..numericBoundary], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
        {
            return unit[numericBoundary..];
        }

        return unit;
    }

    public bool HasStrategy(string unit)
    {
        if (string.IsNullOrWhiteSpace(unit))
        {
            return false;
        }

        return EnsureStrategiesLoaded().ContainsKey(unit);
    }

    private IReadOnlyDictionary<string, IUnitScaleStrategy> EnsureStrategiesLoaded()
    {
        if (_strategies is not null)
        {
            return _strategies;
        }

        lock (_discoveryLock)
        {
            // The second check inside the lock lets only the first thread run discovery.
            return _strategies ??= DiscoverStrategies();
        }
    }

    private static Dictionary<string, IUnitScaleStrategy> DiscoverStrategies()
    {
        // Each UnitCode on a concrete strategy class becomes one entry, so one class can serve
        // several codes. Two classes sharing a code make ToDictionary throw. Activator needs a
        // public parameterless constructor.
        return typeof(IUnitScaleStrategy).Assembly
            .GetTypes()
            .Where(type => type.IsClass
                && !type.IsAbstract
                && typeof(IUnitScaleStrategy).IsAssignableFrom(type))
            .SelectMany(type => type.GetCustomAttributes<UnitCodeAttribute>()
                .Select(attr => new { attr.Code, Type = type }))
            .ToDictionary(
                pair => pair.Code,
                pair => (IUnitScaleStrategy)Activator.CreateInstance(pair.Type)!);
    }

    private static bool TryParseNumericScale(string unit, out double scale)
    {
        scale = 1.0;

        if (!double.TryParse(unit, NumberStyles.Float, CultureInfo.InvariantCulture, out var numericValue))
        {
            return false;
        }

        // Only exact powers of ten other than 1 pass: "100" gives log 2 and scale 100, "1" gives
        // log 0, "5" a fractional log, and 0 or negatives give NaN, which fails.
        var log = Math.Log10(numericValue);
        if (log % 1.0 == 0.0 && log != 0.0)
        {
            scale = numericValue;
            return true;
        }

        return false;
    }

    private static bool TryParseCompoundScale(string unit, out double scale)
    {
        scale = 1.0;

        var boundary = FindNumericSuffixBoundary(unit);
        // Needs both a number and trailing text: "10kW" has boundary 2 and scale 10, while "10" or
        // "kW" is rejected here.
        if (boundary <= 0 || boundary >= unit.Length)
        {
            return false;
        }

        if (!double.TryParse(unit[..boundary], NumberStyles.Float, CultureInfo.InvariantCulture, out var numericPrefix))
        {
            return false;
        }

        var log = Math.Log10(numericPrefix);
        if (log % 1.0 == 0.0 && log != 0.0)
        {
            scale = numericPrefix;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Counts the leading characters that form an optional sign, digits and at most one decimal
    /// point, or returns 0 if there is no digit: "-1.5kV" gives 4, "1.2.3" gives 3, "+.x" gives 0.
    /// </summary>
    private static int FindNumericSuffixBoundary(string value)
    {
        var index = 0;
        if (index < value.Length && (value[index] == '-' || value[index] == '+'))
        {
            index++;
        }

        var hasDigits = false;
        var hasDecimalPoint = false;

        while (index < value.Length)
        {
            var currentChar = value[index];

            if (char.IsDigit(currentChar))
            {
                hasDigits = true;
                index++;
                continue;
            }

            if (currentChar == '.' && !hasDecimalPoint)
            {
                hasDecimalPoint = true;
                index++;
                continue;
            }

            break;
        }

        return hasDigits ? index : 0;
    }
}
