/*
 * Checks two conversions the Modbus service relies on. A unit code, with a PT ratio and a count of
 * energy decimals, resolves to a scale factor and a display unit. A typed config value becomes the
 * 16-bit words written to registers.
 */
using RENVETRO.DataModels.DB;
using RENVETRO.ModbusService;
using RENVETRO.ModbusService.Strategies;

namespace RENVETRO.Tests.ModbusService;

public class UnitScaleAndWordTests
{
    /// <summary>
    /// The same code can depend on the context: U1 gives 0.1 V at ratio 1 but 1.0 V at ratio 120,
    /// and U5 with 7 decimals gives 0.001 kWh; "1" and "kWh" fail to resolve, leave scale 1.0, and
    /// still return a display unit.
    /// </summary>
    [Theory]
    [InlineData("U1", 1.0, 0, true, 0.1, "V")]
    [InlineData("U1", 120.0, 0, true, 1.0, "V")]
    [InlineData("U2", 120.0, 0, true, 0.01, "A")]
    [InlineData("U3", 1.0, 0, true, 1000.0, "W")]
    [InlineData("U3", 120.0, 0, true, 1.0, "kW")]
    [InlineData("U4", 1.0, 0, true, 0.1, "V")]
    [InlineData("U5", 1.0, 7, true, 0.001, "kWh")]
    [InlineData("1000", 1.0, 0, true, 1000.0, "")]
    [InlineData("0.1kWh", 1.0, 0, true, 0.1, "kWh")]
    [InlineData("1", 1.0, 0, false, 1.0, "")]
    [InlineData("kWh", 1.0, 0, false, 1.0, "kWh")]
    public void AUnitResolvesToItsScaleAndDisplayUnit(string unit, double ptRatio, int energyDecimals, bool resolved, double scale, string display)
    {
        var registry = new UnitScaleStrategyRegistry();
        var context = new UnitScaleContext(ptRatio, energyDecimals);

        Assert.Equal(resolved, registry.TryResolveScale(unit, context, out var actual));
        // The scale is compared to 12 decimal places, so tiny floating-point differences such as
        // 0.1 against 0.1000000000001 do not fail the row.
        Assert.Equal(scale, actual, 12);
        Assert.Equal(display, registry.GetDisplayUnit(unit, context));
    }

    /// <summary>
    /// Words go low word first: Int32 -2 is 0xFFFFFFFE, giving 0xFFFE then 0xFFFF, and 70000 is
    /// 0x00011170, giving 0x1170 then 0x0001. Strings pack two characters per word with the first
    /// in the low byte, and an odd length leaves a zero high byte.
    /// </summary>
    [Theory]
    [InlineData("System.UInt16", "65535", new ushort[] { 0xFFFF })]
    [InlineData("System.Int32", "-2", new ushort[] { 0xFFFE, 0xFFFF })]
    [InlineData("System.UInt32", "70000", new ushort[] { 0x1170, 0x0001 })]
    [InlineData("System.String", "ABC", new ushort[] { 0x4241, 0x0043 })]
    public void AValueBecomesWordsLowWordFirst(string type, string value, ushort[] words) =>
        Assert.Equal(words, ParameterProvider.ConvertToWords(new ConfigValue { Parameter = new Parameter { ParameterValType = type }, Value = value }));
}
