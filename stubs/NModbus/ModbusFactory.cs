// Stand-in for the NModbus package: ModbusFactory and IModbusMaster with the two functions RENVETRO uses,
// FC 03 Read Holding Registers and FC 16 Write Multiple Registers.
using System.IO;
using System.Net.Sockets;
using NModbus.IO;

namespace NModbus
{
    public interface IModbusMaster : IDisposable
    {
        IModbusTransport Transport { get; }

        /// <summary>FC 03: reads 1 to 125 contiguous holding registers.</summary>
        Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        /// <summary>FC 16: writes 1 to 123 contiguous holding registers.</summary>
        Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    public class ModbusFactory
    {
        private readonly IModbusLogger _logger;

        /// <summary>
        /// Only a logger can be passed to this stub's constructor; the NModbus ModbusFactory
        /// constructor also takes a list of function services and a flag for including the built-in
        /// ones, both optional, ahead of the logger.
        /// </summary>
        public ModbusFactory(IModbusLogger logger = null)
        {
            _logger = logger ?? NullModbusLogger.Instance;
        }

        /// <summary>A Modbus RTU master over a serial-like stream.</summary>
        public IModbusMaster CreateRtuMaster(IStreamResource streamResource) =>
            new ModbusMaster(new ModbusRtuTransport(streamResource, _logger));

        /// <summary>A Modbus TCP master over a connected client.</summary>
        public IModbusMaster CreateMaster(TcpClient client) =>
            new ModbusMaster(new ModbusIpTransport(new TcpClientAdapter(client), _logger));
    }

    internal sealed class ModbusMaster : IModbusMaster
    {
        private readonly ModbusTransport _transport;

        public ModbusMaster(ModbusTransport transport)
        {
            _transport = transport;
        }

        public IModbusTransport Transport => _transport;

        public Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            if (numberOfPoints is 0 or > 125)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfPoints), numberOfPoints, "FC 03 reads 1 to 125 registers.");
            }

            return Task.Run(() =>
            {
                var reply = _transport.UnicastMessage(slaveAddress,
                    [3, (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints]);
                if (reply.Length != 2 + numberOfPoints * 2 || reply[1] != numberOfPoints * 2)
                {
                    throw new IOException($"Reply with {reply.Length - 2} data bytes to a read of {numberOfPoints} registers.");
                }

                // Registers travel high byte first.
                var registers = new ushort[numberOfPoints];
                for (var i = 0; i < registers.Length; i++)
                {
                    registers[i] = (ushort)(reply[2 + i * 2] << 8 | reply[3 + i * 2]);
                }

                return registers;
            });
        }

        public Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            if (data is null || data.Length is 0 or > 123)
            {
                throw new ArgumentOutOfRangeException(nameof(data), data?.Length, "FC 16 writes 1 to 123 registers.");
            }

            return Task.Run(() =>
            {
                var request = new byte[6 + data.Length * 2];
                request[0] = 16;
                request[1] = (byte)(startAddress >> 8);
                request[2] = (byte)startAddress;
                request[3] = (byte)(data.Length >> 8);
                request[4] = (byte)data.Length;
                request[5] = (byte)(data.Length * 2);
                for (var i = 0; i < data.Length; i++)
                {
                    request[6 + i * 2] = (byte)(data[i] >> 8);
                    request[7 + i * 2] = (byte)data[i];
                }

                // The slave echoes the start address and the register count.
                var reply = _transport.UnicastMessage(slaveAddress, request);
                if (reply.Length != 5 || reply[1] != request[1] || reply[2] != request[2] || reply[3] != request[3] || reply[4] != request[4])
                {
                    throw new IOException("The reply does not echo the written address and count.");
                }
            });
        }

        public void Dispose() => _transport.Dispose();
    }
}
