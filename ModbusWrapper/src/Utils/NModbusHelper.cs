using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using NModbus;
using NModbus.IO;
using RJCP.IO.Ports;

namespace ModbusWrapper.Utils
{
    /// <summary>
    /// One Modbus master (TCP, or RTU over a serial port or any stream) with the two functions the connections
    /// use. A refusal by the device becomes a <see cref="ModbusWrapperException"/> carrying the register and
    /// the exception code. Requests on one helper go one at a time, so several connections may share it.
    /// </summary>
    public sealed class NModbusHelper : IDisposable
    {
        private readonly IModbusMaster _master;

        private NModbusHelper(IModbusMaster master)
        {
            _master = master;
        }

        /// <summary>
        /// A Modbus TCP master over a connected client.
        /// </summary>
        public static NModbusHelper CreateModbusMaster(TcpClient client, NModbusLoggingLevel loggingLevel)
        {
            return new NModbusHelper(CreateFactory(loggingLevel).CreateMaster(client));
        }

        /// <summary>
        /// A Modbus RTU master on an open serial port; the timeout applies to each read and write.
        /// </summary>
        public static NModbusHelper CreateModbusMaster(SerialPortStream port, int timeoutMs, NModbusLoggingLevel loggingLevel)
        {
            return CreateRtuMasterFromStreamResource(new SerialPortStreamResource(port), timeoutMs, loggingLevel);
        }

        /// <summary>
        /// A Modbus RTU master over any byte stream; the timeout applies to each read and write.
        /// </summary>
        public static NModbusHelper CreateRtuMasterFromStreamResource(IStreamResource stream, int timeoutMs, NModbusLoggingLevel loggingLevel)
        {
            var master = CreateFactory(loggingLevel).CreateRtuMaster(stream);
            master.Transport.ReadTimeout = timeoutMs;
            master.Transport.WriteTimeout = timeoutMs;
            return new NModbusHelper(master);
        }

        private static ModbusFactory CreateFactory(NModbusLoggingLevel loggingLevel)
        {
            return new ModbusFactory(loggingLevel >= NModbusLoggingLevel.None
                ? NullModbusLogger.Instance
                : new ConsoleModbusLogger((LoggingLevel)loggingLevel));
        }

        /// <summary>
        /// Milliseconds a read waits for the device's reply.
        /// </summary>
        public int ReadTimeout
        {
            get => _master.Transport.ReadTimeout;
            set => _master.Transport.ReadTimeout = value;
        }

        public async Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            try
            {
                return await _master.ReadHoldingRegistersAsync(slaveAddress, startAddress, numberOfPoints).ConfigureAwait(false);
            }
            catch (SlaveException e)
            {
                throw new ModbusWrapperException(e, startAddress, e.SlaveExceptionCode);
            }
        }

        public async Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            try
            {
                await _master.WriteMultipleRegistersAsync(slaveAddress, startAddress, data).ConfigureAwait(false);
            }
            catch (SlaveException e)
            {
                throw new ModbusWrapperException(e, startAddress, e.SlaveExceptionCode);
            }
        }

        /// <summary>
        /// Disposes the master and the stream or client under it.
        /// </summary>
        public void Dispose()
        {
            _master.Dispose();
        }

        /// <summary>
        /// The serial port as the stream an RTU master talks over.
        /// </summary>
        private sealed class SerialPortStreamResource : IStreamResource
        {
            private readonly SerialPortStream _port;

            public SerialPortStreamResource(SerialPortStream port)
            {
                _port = port ?? throw new ArgumentNullException(nameof(port));
            }

            public int InfiniteTimeout => -1;

            public int ReadTimeout
            {
                get => _port.ReadTimeout;
                set => _port.ReadTimeout = value;
            }

            public int WriteTimeout
            {
                get => _port.WriteTimeout;
                set => _port.WriteTimeout = value;
            }

            public void DiscardInBuffer() => _port.DiscardInBuffer();

            public int Read(byte[] buffer, int offset, int count) => _port.Read(buffer, offset, count);

            public void Write(byte[] buffer, int offset, int count) => _port.Write(buffer, offset, count);

            public void Dispose() => _port.Dispose();
        }
    }
}
