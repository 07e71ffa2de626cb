/*
 * Checks LimitCellText.TryParse: a number with surrounding spaces and at most one trailing
 * asterisk parses. Two asterisks, a comma decimal and blank text fail, leaving 0.
 */
using RENVETRO.WordService;

namespace RENVETRO.Tests.WordService;

public class LimitCellTextTests
{
    [Theory]
    [InlineData("8", true, 8)]
    [InlineData(" 8.5 *", true, 8.5)]
    [InlineData("8**", false, 0)]
    [InlineData("8,5", false, 0)]
    [InlineData(" ", false, 0)]
    public void LimitCellsParseWithOneOptionalAsterisk(string text, bool parsed, double value)
    {
        Assert.Equal((parsed, value), (LimitCellText.TryParse(text, out var result), result));
    }
}
