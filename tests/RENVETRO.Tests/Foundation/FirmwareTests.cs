/*
 * Checks that firmware file names are split into model, version and checksum and matched against a
 * meter's model. Also checks that Intel HEX images are parsed into typed records, or rejected with
 * a line number and a reason code.
 */
using RENVETRO.Firmware;
using RENVETRO.Firmware.IntelHex;

namespace RENVETRO.Tests.Foundation;

public class FirmwareTests
{
    [Fact]
    public void FileNameIsDescribedAndCheckedAgainstTheMeter()
    {
        var file = FirmwareCompatibility.DescribeFile("/fw/pm130p_05.31.64_bc130f3b.hex");

        Assert.Equal(new FirmwareFileInfo("/fw/pm130p_05.31.64_bc130f3b.hex", "pm130p_05.31.64_bc130f3b.hex", "PM130P", "05.31.64", "BC130F3B"), file);
        // The meter's model is matched after trimming and regardless of case.
        Assert.Equal(new CompatibilityResult(true, CompatibilityReason.Ok), FirmwareCompatibility.Validate(file, " pm130p "));
        Assert.Equal(CompatibilityReason.ModelMismatch, FirmwareCompatibility.Validate(file, "EM235").Reason);
    }

    [Theory]
    [InlineData("PM130P.hex", null, null, null)]
    [InlineData("PM-130_05.31.64_XYZ.hex", null, "05.31.64", null)]
    [InlineData("PM130P_5.31_123456789.hex", "PM130P", null, null)]
    public void MalformedNamePartsFailOnTheirOwn(string name, string? model, string? version, string? checksum)
    {
        var file = FirmwareCompatibility.DescribeFile(name);

        // Each part is judged on its own: a bad model, version or checksum becomes null without
        // clearing the others.
        Assert.Equal((model, version, checksum), (file.Model, file.Version, file.Checksum));
    }

    [Fact]
    public void FileWithoutModelIsUnknownAndEmptyMeterModelIsRefused()
    {
        var file = FirmwareCompatibility.DescribeFile("image.hex");

        Assert.Equal(CompatibilityReason.UnknownFile, FirmwareCompatibility.Validate(file, "PM130P").Reason);
        Assert.Throws<ArgumentException>(() => FirmwareCompatibility.Validate(file, " "));
    }

    [Fact]
    public void IntelHexImageIsParsed()
    {
        // An Intel HEX line is a colon, byte count, 16-bit address, record type, data, then a
        // checksum that makes all bytes sum to zero modulo 256. For the second line,
        // 04+00+10+00+01+02+03+04 is 0x1E, and 0x100-0x1E gives E2. The empty third line is
        // skipped.
        const string image = ":020000040800F2\n:0400100001020304E2\n\n:00000001FF\n";

        var records = IntelHexParser.Parse(new StringReader(image))
            .Select(r => (r.Type, r.Address, Data: Convert.ToHexString(r.Data.Span)))
            .ToList();

        Assert.Equal(
            [(HexRecordType.ExtendedLinearAddress, (ushort)0, "0800"), (HexRecordType.Data, (ushort)0x10, "01020304"), (HexRecordType.EndOfFile, (ushort)0, "")],
            records);
    }

    [Theory]
    [InlineData(":0400100001020304E3\n:00000001FF", 1, "checksum")]
    [InlineData(":0400100001020304E2\n0400100001020304E2", 2, "missing-colon")]
    [InlineData(":0400100001020304E2", 1, "no-eof")]
    [InlineData(":040010000102E2", 1, "truncated-line")]
    [InlineData(":0400100901020304E2\n:00000001FF", 1, "unknown-record-type")]
    public void MalformedImageNamesLineAndReason(string image, int line, string reason)
    {
        // The last case carries E2 although type 09 would need D9, so the record type is checked
        // before the checksum. ToList makes the whole image be enumerated inside the assertion.
        var error = Assert.Throws<IntelHexFormatException>(() => IntelHexParser.Parse(new StringReader(image)).ToList());

        Assert.Equal((line, reason), (error.LineNumber, error.ReasonCode));
    }
}
