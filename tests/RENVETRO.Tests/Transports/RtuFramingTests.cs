using MeterStandIn;
using ModbusWrapper.Utils;
using NModbus.IO;

namespace RENVETRO.Tests.Transports;

/// <summary>
/// Modbus RTU as the serial and USB connections drive it: an RTU master from NModbusHelper over a stream
/// resource whose other end is the meter stand-in's RTU slave.
/// </summary>
public class RtuFramingTests
{
    /// <summary>A line to the slave: each request written is answered, the first BrokenReplies with a wrong CRC.</summary>
    private sealed class SlaveLine(ModbusRtuSlave slave) : IStreamResource
    {
        private readonly Queue<byte> _incoming = new();
        public readonly List<byte[]> Requests = new();
        public int BrokenReplies;

        public int InfiniteTimeout => -1;
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }

        public void Receive(params byte[] bytes) => bytes.ToList().ForEach(_incoming.Enqueue);

        public void DiscardInBuffer() => _incoming.Clear();

        public void Write(byte[] buffer, int offset, int count)
        {
            var request = buffer[offset..(offset + count)];
            Requests.Add(request);
            var reply = slave.HandleFrame(request);
            if (reply != null && BrokenReplies-- > 0)
            {
                reply[^1] ^= 0xFF;
            }

            Receive(reply ?? []);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (_incoming.Count == 0)
            {
                throw new TimeoutException();
            }

            var read = 0;
            for (; read < count && _incoming.Count > 0; read++)
            {
                buffer[offset + read] = _incoming.Dequeue();
            }

            return read;
        }

        public void Dispose()
        {
        }
    }

    private static SlaveLine LineToMeter() => new(new ModbusRtuSlave(Meter.Parse("0 = 1 2 3 4 5 6 7 8 9 10")));

    [Fact]
    public async Task RequestsCarryTheCrcAndRepliesAreRead()
    {
        var line = LineToMeter();
        using var master = NModbusHelper.CreateRtuMasterFromStreamResource(line, 100, NModbusLoggingLevel.None);
        line.Receive(0x01, 0x03, 0x02, 0xFF, 0xFF); // bytes left from an earlier exchange are dropped before a request

        var registers = await master.ReadHoldingRegistersAsync(1, 0, 10);
        await master.WriteMultipleRegistersAsync(1, 2, [0xABCD]);

        Assert.Equal(new ushort[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, registers);
        Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, line.Requests[0]);
        Assert.Equal(new ushort[] { 0xABCD }, await master.ReadHoldingRegistersAsync(1, 2, 1));
        Assert.Equal(3, line.Requests.Count);
    }

    [Theory]
    [InlineData(1, 2)]
    [InlineData(9, 4)]
    public async Task AReplyWithABrokenCrcIsAskedAgainUpToThreeTimes(int brokenReplies, int requests)
    {
        var line = LineToMeter();
        line.BrokenReplies = brokenReplies;
        using var master = NModbusHelper.CreateRtuMasterFromStreamResource(line, 100, NModbusLoggingLevel.None);

        var read = master.ReadHoldingRegistersAsync(1, 0, 1);

        if (requests < 4)
        {
            Assert.Equal(new ushort[] { 1 }, await read);
        }
        else
        {
            await Assert.ThrowsAsync<IOException>(() => read);
        }

        Assert.Equal(requests, line.Requests.Count);
    }

    [Fact]
    public async Task AnExceptionReplyEndsInModbusWrapperException()
    {
        var line = LineToMeter();
        using var master = NModbusHelper.CreateRtuMasterFromStreamResource(line, 100, NModbusLoggingLevel.None);

        var error = await Assert.ThrowsAsync<ModbusWrapperException>(() => master.ReadHoldingRegistersAsync(1, 8, 5));

        Assert.Equal((8, (int)SlaveExceptionCodes.IllegalDataAddress), (error.Register, error.ExceptionCode));
        Assert.Single(line.Requests);
    }
}
