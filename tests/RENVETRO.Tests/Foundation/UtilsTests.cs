/*
 * Covers the shared helpers: serial format and baud rate mapping, IPv4 conversions and subnet
 * checks, and version packing. It also covers a collection that refuses duplicates, range and host
 * name validation, and a connect call with a timeout. The mapping helpers answer null for values
 * they do not know instead of throwing. Several of them accept either the enum or its raw numeric
 * value.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Net;
using RENVETRO.DataModels.Config;
using Renvetro.Utils;
using Utils;

namespace RENVETRO.Tests.Foundation;

public class UtilsTests
{
    [Fact]
    public void SerialFormatsAndBaudRatesMapBothWays()
    {
        var text = SerialPortMapping.GetSerialPortDataFormatDescription(DataFormats.EightN);

        Assert.Equal("8 bits / no parity", text);
        Assert.Equal(DataFormats.EightN, SerialPortMapping.GetSerialPortDataFormatByDescription(text));
        // The raw byte and ushort overloads map the same as the enum values.
        Assert.Equal("7 bits / even parity", SerialPortMapping.GetSerialPortDataFormatDescription((byte)DataFormats.SevenP));
        Assert.Equal(BaudRates.B19200, SerialPortMapping.ConvertNumberToBaudRate(19200));
        Assert.Equal(19200, SerialPortMapping.ConvertBaudRateToNumber(BaudRates.B19200));
        Assert.Equal(115200, SerialPortMapping.ConvertBaudRateToNumber((ushort)BaudRates.B115200));
    }

    [Theory]
    [InlineData(14400)]
    [InlineData("19200")]
    public void OnlyStandardRatesAsIntMapToBaudRates(object value)
    {
        // Only an int that is a standard rate converts. 14400 is not a standard rate, and the
        // string "19200" is not an int, so both give null.
        Assert.Null(SerialPortMapping.ConvertNumberToBaudRate(value));
    }

    [Fact]
    public void UnknownCodesAndTextsMapToNull()
    {
        Assert.Null(SerialPortMapping.ConvertBaudRateToNumber((ushort)99));
        Assert.Null(SerialPortMapping.GetSerialPortDataFormatDescription((byte)99));
        Assert.Null(SerialPortMapping.GetSerialPortDataFormatByDescription("9 bits"));
    }

    [Fact]
    public void ConnectionParametersDescribeTheSerialFormat()
    {
        // ToString renders the data format through the description table and the baud rate as its
        // number.
        var parameters = new Utils.CommunicationParameters { PortName = "/dev/ttyS1", BaudRate = BaudRates.B9600, DataFormat = DataFormats.EightP, DeviceConnectionId = 3 };

        Assert.Contains("8 bits / even parity", parameters.ToString());
        Assert.Contains("9600", parameters.ToString());
    }

    [Fact]
    public void IpAddressesConvertToNumbersAndBack()
    {
        var number = CommonTools.IpV4AddressToUInt(IPAddress.Parse("10.0.0.1"));

        Assert.Equal(167772161u, number);
        Assert.Equal(IPAddress.Parse("10.0.0.1"), CommonTools.UInt32ToIpV4(number));
        // An IPv6 address has no 32-bit form, and the test expects 0 for it.
        Assert.Equal(0u, CommonTools.IpV4AddressToUInt(IPAddress.IPv6Loopback));
        Assert.Equal("192.168.1.20", CommonTools.StringNumber2Ip(CommonTools.Ip2StringNumber("192.168.1.20")!));
        Assert.Null(CommonTools.Ip2StringNumber("300.1.1.1"));
        Assert.Null(CommonTools.String2Ipv4("10.1"));
        Assert.True(CommonTools.AreIpsInSameSubnet(IPAddress.Parse("10.0.1.5"), IPAddress.Parse("10.0.1.200"), IPAddress.Parse("255.255.255.0")));
        Assert.False(CommonTools.AreIpsInSameSubnet(IPAddress.Parse("10.0.1.5"), IPAddress.Parse("10.0.2.5"), IPAddress.Parse("255.255.255.0")));
    }

    [Fact]
    public void VersionsPackAsMajorTimesHundredPlusMinor()
    {
        // Major 12 and minor 3 pack to 12×100 + 3 = 1203, and the string form unpacks the same
        // way.
        Assert.Equal((ushort)1203, CommonTools.Version2Int(12, 3));
        Assert.Equal(((ushort)12, (ushort)3), CommonTools.Int2Version("1203"));
        // 70000 is past the 65535 a ushort can hold, and the test expects (0, 0) for it.
        Assert.Equal(((ushort)0, (ushort)0), CommonTools.Int2Version("70000"));
        Assert.Equal(12, Renvetro.Utils.Tools.Int2Version("1203").majorVersion);
    }

    [Fact]
    public void AUniqueCollectionStaysUniqueThroughItsBaseAndReportsARangeAsAReset()
    {
        var items = new Renvetro.Utils.ObservableUniqueCollection<string>();
        var notices = new List<string>();
        ((System.ComponentModel.INotifyPropertyChanged)items).PropertyChanged += (_, e) => notices.Add(e.PropertyName!);
        items.CollectionChanged += (_, e) => notices.Add(e.Action.ToString());

        // AddRange raises Count and Item[] once, then a single Reset, not one Add per item.
        items.AddRange(["a", "b"]);
        ((Collection<string>)items).Add("a");

        // The Add made through the base Collection<string> still refuses the duplicate and raises
        // nothing, so the rejection holds below the derived class's own methods too.
        Assert.Equal(["a", "b"], items);
        Assert.Equal(["Count", "Item[]", nameof(NotifyCollectionChangedAction.Reset)], notices);
    }

    [Fact]
    public void IpRangesAndConnectionValuesAreValidated()
    {
        Assert.True("10.0.0.1-10.0.0.20".TryParseIpRange(out var range));
        Assert.Equal((IPAddress.Parse("10.0.0.1"), IPAddress.Parse("10.0.0.20")), (range.FirstIp, range.SecondIp));
        // A range this wide, crossing the second octet, is refused by ValidateRangeLength.
        Assert.False("10.0.0.1-10.2.0.20".ValidateRangeLength());
        Assert.True("502-510".TryParsePortRange(out var ports));
        Assert.Equal(((ushort)502, (ushort)510), ports);
        Assert.True("1-50".ValidateDeviceIdRange());
        // 50 ids pass and 51 fail, so the limit lies between them.
        Assert.False("1-51".ValidateDeviceIdRange());
        Assert.True("meter-01.local".ValidateHostName());
    }

    [Fact]
    public async Task ConnectWithTimeoutReachesAListenerAndReportsARefusal()
    {
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        using (var client = new System.Net.Sockets.TcpClient())
        {
            // The third argument is the timeout passed to the extension; the listener on the port
            // accepts within it.
            await client.ConnectAsync("127.0.0.1", port, 2, CancellationToken.None);
            Assert.True(client.Connected);
        }
        listener.Stop();

        // With the listener stopped, the same port now refuses, which surfaces as a
        // SocketException or a subtype.
        using var refused = new System.Net.Sockets.TcpClient();
        await Assert.ThrowsAnyAsync<System.Net.Sockets.SocketException>(() => refused.ConnectAsync("127.0.0.1", port, 2, CancellationToken.None));
    }
}
