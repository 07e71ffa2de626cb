using System;
using ModbusWrapper.Interfaces;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using ModbusWrapper.Utils;
using ModbusWrapper.Implementation;
using ModbusWrapper.Abstractions;

namespace RENVETRO.TcpTransport
{
    public sealed class TcpModbusConnection : ModbusConnectionBase, IModbusConnectionStr, System.IDisposable
    {
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        private TcpClient _tcpClient;
        #region Static methods

        public static async Task<IModbusConnection> CreateTcpModbusConnection(string ip, string strPort, byte deviceAddress, ushort timeout, CancellationToken token, NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Warning)
        {
            // Cancellation before any work yields null instead of an exception; cancellation after
            // this point is thrown from UpConnection.
            if (token.IsCancellationRequested) return null;
            var modbusConnection = new TcpModbusConnection(ip, strPort);
            try
            {
                await modbusConnection.UpConnection(ip, strPort, deviceAddress, loggingLevel, timeout, token).ConfigureAwait(false);
            }
            catch
            {
                // A refused, timed-out or cancelled connect leaves a half-built connection and its
                // TcpClient; they are disposed here before the error goes to the caller.
                modbusConnection.Dispose();
                throw;
            }
            // A null helper means UpConnection did not finish building the master, so the
            // half-built connection is disposed here rather than handed to the caller.
            if (modbusConnection._modbusHelper == null)
            {
                modbusConnection.Dispose();
                return null;
            }

            return modbusConnection;
        }

        /// <summary>
        /// Creates <see cref="IModbusConnection"/> on the base of <see cref="TcpClient"/>.
        /// </summary>
        /// <param name="ip"> String representation of ip address.</param>
        /// <param name="port"> Integral value that represents port for connection.</param>
        /// <param name="loggingLevel"> Integral value that reflects verbosity of library logging (most critical  = 1, all messages = 6; 3 is default).</param>
        public static IModbusConnection CreateTcpModbusConnection(string ip, int port, NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Warning)
        {
            return new TcpModbusConnection(ip, port, loggingLevel);
        }

        /// <summary>
        /// Creates <see cref="IModbusConnection"/> on the base of <see cref="TcpClient"/>.
        /// </summary>
        /// <param name="address"><see cref="IPEndPoint"/> that provides ip address and port.</param>
        /// <param name="loggingLevel"> Integral value that reflects verbosity of library logging (most critical  = 1, all messages = 6; 3 is default).</param>
        public static IModbusConnection CreateTcpModbusConnection(IPEndPoint address, NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Warning)
        {
            return new TcpModbusConnection(address ?? throw new System.ArgumentNullException(nameof(address)), loggingLevel);
        }

        #endregion
        #region Consructors

        private TcpModbusConnection(string ip, string strPort)
        {
            Ip = ip;
            Port = strPort;
        }

        private async Task UpConnection(string ip, string strPort, byte deviceAddress, NModbusLoggingLevel loggingLevel,
            ushort timeout, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            // Throws on a non-numeric or out-of-range port string before any socket is created, so
            // no TcpClient is left to clean up in that case.
            int port = int.Parse(strPort, NumberStyles.Integer, CultureInfo.InvariantCulture);
            _tcpClient = new TcpClient();

            // The timeout and token apply to establishing the link; the Modbus master below is
            // created only after the connect succeeds, so a failed or cancelled connect throws with
            // the helper still null. The same timeout then bounds the wait for each reply.
            await _tcpClient.ConnectAsync(ip, port, timeout, token).ConfigureAwait(false);
            _deviceAddress = deviceAddress;
            _modbusHelper = NModbusHelper.CreateModbusMaster(_tcpClient, loggingLevel);
            SetReadTimeoutMs(timeout * 1000);
        }

        /// <summary>
        /// This path only stores the address and port; no socket is opened and no Modbus master is
        /// created, so IsClosed reports true until a connection is made elsewhere. The logging
        /// level is not used here.
        /// </summary>
        private TcpModbusConnection(string ip, int port, NModbusLoggingLevel nModbusLoggingLevel) : this(ip, port.ToString(CultureInfo.InvariantCulture))
        {
        }

        private TcpModbusConnection(IPEndPoint address, NModbusLoggingLevel nModbusLoggingLevel) : this(address.Address.ToString(), address.Port, nModbusLoggingLevel) { }
        #endregion

        #region Properties
        /// <summary>
        /// Determine if <see cref="IModbusConnection"/> is closed, by polling the underlying <see cref="TcpClient"/>.
        /// </summary>
        /// <remarks>
        /// If <see cref="TcpClient"/> is connected, this member tests connection health 
        /// by polling  underlying connection.
        /// </remarks>
        public override bool IsClosed
        {
            get
            {
                if (_tcpClient == null) return true;
                if (!_tcpClient.Connected) return true;
                try
                {
                    // A socket is readable with nothing to read only once the peer has closed or
                    // reset the link, so readable plus zero available bytes means closed; readable
                    // with data waiting still counts as open. The zero timeout makes this a
                    // non-blocking check.
                    return _tcpClient.Client.Poll(0, SelectMode.SelectRead) && (_tcpClient.Client.Available == 0);
                }
                catch (SocketException)
                {
                    return true;
                }
                catch (System.ObjectDisposedException)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Gets whether the underlying connection is healthy
        /// </summary>
        public bool IsHealthy => !_isDisposed && !IsClosed;

        /// <summary>
        /// Returns IP address of connection related device.
        /// </summary>
        public override string GetAddress()
        {
            return Ip;
        }
        private string Ip { get; }

        /// <summary>
        /// Returns TCP port of connection related device.
        /// </summary>
        public override string GetPort()
        {
            return Port;
        }
        private string Port { get; }

        #endregion

        #region Scalers

        public static double Scale16(ushort rawData, double engHi = 828d, int pt = 1, int engLo = 0, double rawHi = 9999d, int rawLo = 0)
        {
            // Linear map from the raw range onto the engineering range, with engHi multiplied by
            // pt. With the defaults, a raw reading of 4999.5 gives 4999.5 * 828 / 9999 = 414.
            // rawLo only shortens the divisor and is not subtracted from rawData, so results match
            // a full linear map only when rawLo is 0. rawHi equal to rawLo divides by zero, giving
            // infinity or NaN rather than throwing.
            return rawData * ((engHi * pt) - engLo) / (rawHi - rawLo) + engLo;
        }

        /// <summary>
        /// Same formula for signed readings; a negative raw value scales to a value below engLo.
        /// </summary>
        public static double Scale16(short rawData, double engHi = 828f, int pt = 1, int engLo = 0, double rawHi = 9999f, int rawLo = 0)
        {
            return rawData * ((engHi * pt) - engLo) / (rawHi - rawLo) + engLo;
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            // Null when no client exists; RemoteEndPoint may be null on a socket that never
            // connected.
            return _tcpClient?.Client.RemoteEndPoint.ToString();
        }

        
        public override void Dispose()
        {
            // Repeated calls return here, so the helper and socket are released only once.
            if (_isDisposed) return;
            // The Modbus master is released before the TcpClient it was built on.
            _modbusHelper?.Dispose();
            _modbusHelper = null;
            _tcpClient?.Close();
            _tcpClient?.Dispose();
            _tcpClient = null;
            _isDisposed = true;
        }

        public override bool Equals(ConnectionDescriptor descriptor)
        {
            // Port is kept as text, so the comparison is done on the text of the configured port,
            // and the device id must also match.
            return descriptor?.Transport is TcpTransportConfig tcpCfg &&
                   tcpCfg.Address == Ip &&
                   tcpCfg.Port.ToString() == Port &&
                   descriptor.DeviceId == _deviceAddress;
        }

        [System.Obsolete("Use Equals(ConnectionDescriptor) instead")]
        public override bool Equals(CommunicationParameters cp)
        {
            return cp != null && cp.TcpAddress == Ip && cp.Port == Port && cp.DeviceConnectionId ==
                   _deviceAddress;
        }

        public static bool operator ==(TcpModbusConnection left, TcpModbusConnection right) => Equals(left, right);

        public static bool operator !=(TcpModbusConnection left, TcpModbusConnection right) => !Equals(left, right);


        #endregion
        #region Implementation of IModbusConnectionStr 
     
        async Task<string[]> IModbusConnectionStr.ReadValuesAsync<T>(int startPointId, int finishPointId)
        {
            var startRegister = Tools.GetRegisterFromPointId<T>(startPointId);
            //subtract 1 from finishId, as finishId is also read;
            var finishRegister = (ushort)(Tools.GetRegisterFromPointId<T>(finishPointId) - 1 +
                                          Tools.GetNumberOfWordsInValue<T>());
            return await ((IModbusConnectionStr)this).ReadValuesAsync<T>(startRegister, finishRegister).ConfigureAwait(false);
        }

        async Task<string[]> IModbusConnectionStr.ReadValuesAsync<T>(ushort startRegister, ushort finishRegister)
        {
            var values = await this.ReadValuesAsync<T>(startRegister, finishRegister).ConfigureAwait(false);
            return values.Select(r => r.ToString()).ToArray();
        }

        async Task<string> IModbusConnectionStr.ReadValueAsync<T>(int pointId)
        {
            return await ((IModbusConnectionStr) this).ReadValueAsync<T>(Tools.GetRegisterFromPointId<T>(pointId)).ConfigureAwait(false);
        }

        async Task<string> IModbusConnectionStr.ReadValueAsync<T>(ushort givenRegister)
        {
            var result = await this.ReadValueAsync<T>(givenRegister).ConfigureAwait(false);
            return result.ToString();
        }

        async Task<string> IModbusConnectionStr.ReadPackedDateAsync(int pointId, string format)
        {
            var dateTime =
                await this.ReadPackedDateAsync(pointId).ConfigureAwait(false);
            return dateTime.ToString(format, DateTimeFormatInfo.InvariantInfo);
        }

        async Task<string> IModbusConnectionStr.ReadPackedTimeAsync(int pointId, string format)
        {
            var time =
                await this.ReadPackedTimeAsync(pointId).ConfigureAwait(false);
            // The time span is added to DateTime.MinValue so the date and time format strings can
            // be applied to it; date parts in the format come out as the minimum date.
            return DateTime.MinValue.Add(time).ToString(format, DateTimeFormatInfo.InvariantInfo);
        }

        async Task<string> IModbusConnectionStr.ReadPackedDateTimeAsync(int pointId, string format)
        {
            var dateTime =
               await this.ReadPackedDateTimeAsync(pointId).ConfigureAwait(false);
            return dateTime.ToString(format, DateTimeFormatInfo.InvariantInfo);
        }

        async Task<string> IModbusConnectionStr.ReadFloatAsync<T>(int pointId, double factor)
        {
            // Invariant culture keeps the decimal separator as '.' whatever the current culture
            // is.
            return (await this.ReadFloatAsync<T>(pointId, factor).ConfigureAwait(false)).ToString(CultureInfo.InvariantCulture);
        }

        #endregion


    }
}
