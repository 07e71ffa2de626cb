/*
 * Wraps either a serial port stream or a TCP client as a Modbus master, chosen by which static
 * factory is called. The serial factory and the async TCP factory build the object with its
 * settings, then call a private UpConnection that opens the transport, records the device address
 * and creates the master through NModbusHelper; if that throws, they dispose the object and
 * rethrow. The synchronous TCP factories only record the address and port text and open nothing.
 * Equality against descriptors and communication parameters compares address and port, or serial
 * port name and baud rate, together with the device id. The explicit IModbusConnectionStr members
 * forward to the typed reads and turn the results into strings.
 */
using Utils;
using RENVETRO.DataModels.Config;
using ModbusWrapper.Abstractions;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using NModbus;
using NModbus.IO;
using RJCP.IO.Ports;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ModbusWrapper.Implementation {
	public sealed class ModbusConnection : ModbusConnectionBase, IModbusConnectionStr {
		/// <summary>
		/// These serial settings are set only by the serial constructor, so on a TCP connection
		/// they stay null or default.
		/// </summary>
		private readonly string SerialPortName;
		private readonly byte Bits;
		private readonly Parity Parity;
		private readonly bool Rts;
		private readonly BaudRates BaudRate;

		public static IModbusConnection CreateModbusConnection(string serialPortName, BaudRates? baudRate, byte bits,
			Parity parity, byte deviceId, bool rts, int timeout, NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Warning) {
			// When the mapping yields null the factory throws before any object exists, which is
			// what lets the later cast of baudRate use the null-forgiving operator.
			var baudNum = Renvetro.Utils.SerialPortMapping.ConvertBaudRateToNumber(baudRate) ??
			              throw new ModbusWrapperException($"BaudRate [{baudRate}] incorrect");
			// The constructor only stores the settings. The port is opened by UpConnection, and if
			// opening fails the half-built connection and its port are disposed, the exception
			// propagates and no connection is returned.
			var connection = new ModbusConnection(serialPortName, bits, parity, deviceId, rts, (BaudRates)baudRate!, loggingLevel);

			try {
				connection.UpConnection(serialPortName, bits, parity, deviceId, rts, baudNum, timeout, loggingLevel);
			} catch {
				connection.Dispose();
				throw;
			}
			return connection;
		}

		private void UpConnection(
			string serialPortName, byte bits, Parity parity, byte deviceId,
			bool rts, int baudRate, int timeout, NModbusLoggingLevel loggingLevel) {
			// The timeout parameter is in seconds, so 3 becomes 3000 ms, used for both the port's
			// read and write timeouts and the master.
			var timeoutInMs = timeout * 1000;
			// Stop bits are fixed at one, and the rts flag only chooses between RequestToSend
			// handshaking and none.
			_serialClient = new SerialPortStream(serialPortName) {
				BaudRate = baudRate,
				StopBits = StopBits.One,
				DataBits = bits,
				Parity = parity,
				Handshake = rts ? Handshake.RequestToSend : Handshake.None,
				WriteTimeout = timeoutInMs,
				ReadTimeout = timeoutInMs
			};

			// The port is opened before the master is created, so a failing Open leaves
			// _modbusHelper unset when the factory disposes the object.
			_serialClient.Open();
			_deviceAddress = deviceId;
			_modbusHelper = NModbusHelper.CreateModbusMaster(_serialClient, timeoutInMs, loggingLevel);
		}

		/// <summary>
		/// When the token is already cancelled this returns null without building anything, so
		/// callers must handle a null connection.
		/// </summary>
		public static async Task<IModbusConnection?> CreateModbusConnection(
			[NotNull] string ip, [NotNull] string strPort, byte deviceAddress, ushort timeout, CancellationToken token,
			NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Warning) {
			if (token.IsCancellationRequested) {
				return null;
			}

			var modbusConnection = new ModbusConnection(ip, strPort);
			try {
				await modbusConnection.UpConnection(ip, strPort, deviceAddress, loggingLevel, timeout, token)
					.ConfigureAwait(false);
			} catch {
				modbusConnection.Dispose();
				throw;
			}

			return modbusConnection;
		}

		/// <summary>
		/// No socket is created here, so IsClosed reports true and ToString returns null for the
		/// returned object.
		/// </summary>
		public static IModbusConnection CreateModbusConnection(string ip, int port,
			NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Warning) {
			return new ModbusConnection(ip, port, loggingLevel);
		}

		public static IModbusConnection CreateModbusConnection(IPEndPoint address,
			NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Warning) {
			// A null endpoint throws ArgumentNullException before any of its members are read.
			return new ModbusConnection(address ?? throw new ArgumentNullException(nameof(address)), loggingLevel);
		}

		private ModbusConnection([NotNull] string ip, [NotNull] string strPort) {
			Ip = ip;
			Port = strPort;
		}

		private async Task UpConnection([NotNull] string ip, [NotNull] string strPort, byte deviceAddress,
			NModbusLoggingLevel loggingLevel, ushort timeout, CancellationToken token) {
			// A cancellation seen here returns without connecting and leaves both clients null, so
			// the factory hands back an object whose IsClosed is true.
			if (token.IsCancellationRequested) {
				return;
			}

			// A port string that is not an integer, or is out of int range, throws here, and the
			// factory then disposes the object and rethrows.
			var port = int.Parse(strPort, NumberStyles.Integer, CultureInfo.InvariantCulture);

			_tcpClient = new TcpClient();
			// Any failure or cancellation from the connect call propagates to the factory's catch,
			// which disposes the half-built TcpClient.
			await _tcpClient.ConnectAsync(ip, port, timeout, token).ConfigureAwait(false);

			//specifies the slave node with which the master wants to communicate.
			_deviceAddress = deviceAddress;

			// Unlike the serial path, the TCP master is created without a timeout argument.
			_modbusHelper = NModbusHelper.CreateModbusMaster(_tcpClient, loggingLevel);
		}

		/// <summary>
		/// The port is stored as invariant text so that the Equals overloads can compare it as a
		/// string.
		/// </summary>
		private ModbusConnection([NotNull] string ip, int port, NModbusLoggingLevel nModbusLoggingLevel) :
			this(ip, port.ToString(CultureInfo.InvariantCulture)) {
		}

		private ModbusConnection([NotNull] IPEndPoint address, NModbusLoggingLevel nModbusLoggingLevel) :
			this(address.Address.ToString(), address.Port, nModbusLoggingLevel) {
		}

		private ModbusConnection([NotNull] string serialPortName,
			byte bits, Parity parity, byte deviceId, bool rts, BaudRates baudRate, NModbusLoggingLevel loggingLevel) {
			SerialPortName = serialPortName;
			Bits = bits;
			Parity = parity;
			_deviceAddress = deviceId;
			Rts = rts;
			BaudRate = baudRate;
		}

		/// <summary>
		/// Gets a value indicating whether the underlying Stream object is closed.
		/// </summary>
		/// <value><c>true</c> if this instance is closed; otherwise, <c>false</c>.</value>
		public override bool IsClosed => _tcpClient != null ? !_tcpClient.Connected : _serialClient == null || !_serialClient.IsOpen;

		/// <summary>
		/// Récupère l'adresse IP du device.
		/// </summary>
		/// <returns>System.String.</returns>
		public override string GetAddress() {
			// For serial connections Ip was never set, so this returns null.
			return Ip;
		}

		private string Ip { get; }

		/// <summary>
		/// Récupère le port du device.
		/// </summary>
		/// <returns>System.String.</returns>
		public override string GetPort() {
			return Port;
		}

		private string Port { get; }

		/// <summary>
		///     Scales a raw 16-bit value to engineering units.
		/// </summary>
		/// <param name="rawData">in range 0-9999</param>
		/// <param name="engHi">828 default</param>
		/// <param name="pt"></param>
		/// <param name="engLo">0 default</param>
		/// <param name="rawHi">9999 default</param>
		/// <param name="rawLo">0 default</param>
		public static double Scale16(ushort rawData, double engHi = 828, int pt = 1, int engLo = 0,
			double rawHi = 9999, int rawLo = 0) {
			// The point factor multiplies only engHi; with the defaults a raw 5000 gives 5000 ×
			// 828 / 9999 ≈ 414.04.
			return rawData * (engHi * pt - engLo) / (rawHi - rawLo) + engLo;
		}

		public static double Scale16(short rawData, double engHi = 828, int pt = 1, int engLo = 0,
			double rawHi = 9999, int rawLo = 0) {
			// Same formula for signed input, so a negative raw value scales to a negative result,
			// for example -100 gives about -8.28.
			return rawData * (engHi * pt - engLo) / (rawHi - rawLo) + engLo;
		}

		public override string ToString() {
			// Returns null for serial connections or when no TcpClient was created.
			return _tcpClient?.Client.RemoteEndPoint.ToString();
		}

		private TcpClient _tcpClient;

		private SerialPortStream _serialClient;

		private void Dispose(bool disposing) {
			// A repeated Dispose is a no-op because of the _isDisposed flag, and a call with
			// disposing false releases nothing.
			if (!disposing || _isDisposed) {
				return;
			}

			// The master is disposed first, then the transports under it are closed and disposed.
			DisposableLogic.Dispose(ref _modbusHelper);
			_tcpClient?.Close();
			_serialClient?.Close();
			DisposableLogic.Dispose(ref _tcpClient);
			DisposableLogic.Dispose(ref _serialClient);

			_isDisposed = true;
		}

		public override void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public static bool operator ==(ModbusConnection left, ModbusConnection right) {
			// object.Equals treats two nulls as equal, one null as unequal, and otherwise calls
			// left's Equals(object).
			return Equals(left, right);
		}

		public static bool operator !=(ModbusConnection left, ModbusConnection right) {
			return !Equals(left, right);
		}

		/// <summary>
		/// The TCP port is compared as invariant text because Port is stored as a string.
		/// </summary>
		public override bool Equals(ConnectionDescriptor? descriptor) {
			// This matches a TCP or a serial descriptor, and in both cases the device id must also match.
			return descriptor != null && descriptor.DeviceId == _deviceAddress && descriptor.Transport switch {
				TcpTransportConfig tcp => tcp.Address == Ip && tcp.Port.ToString(CultureInfo.InvariantCulture) == Port,
				SerialTransportConfig serial => serial.PortName == SerialPortName && serial.BaudRate == BaudRate,
				_ => false
			};
		}

		public override bool Equals(CommunicationParameters cp) {
			if (cp == null) {
				return false;
			}

			// The TCP match is tried before the serial one; both also require the device id to
			// match.
			if (cp.TcpAddress == Ip && cp.Port == Port && cp.DeviceConnectionId == _deviceAddress) {
				return true;
			}

			if (cp.PortName == SerialPortName && cp.BaudRate == BaudRate && cp.DeviceConnectionId == _deviceAddress) {
				return true;
			}

			return false;
		}

		async Task<string[]> IModbusConnectionStr.ReadValuesAsync<T>(int startPointId, int finishPointId) {
			var startRegister = Tools.GetRegisterFromPointId<T>(startPointId);
			// The finish register is the last point's first register plus its word count minus
			// one: a last point at register 100 with a two-word T gives 101, so the whole last
			// value is read.
			var finishRegister = (ushort)(Tools.GetRegisterFromPointId<T>(finishPointId) - 1 +
			                              Tools.GetNumberOfWordsInValue<T>());

			var values = await this.ReadValuesAsync<T>(startRegister, finishRegister).ConfigureAwait(false);

			// Each value is converted with its own ToString, so the text follows the current
			// culture, unlike ReadFloatAsync below.
			return values.Select(r => r.ToString()).ToArray();
		}

		async Task<string[]> IModbusConnectionStr.ReadValuesAsync<T>(ushort startRegister, ushort finishRegister) {
			var values = await this.ReadValuesAsync<T>(startRegister, finishRegister).ConfigureAwait(false);
			return values.Select(r => r.ToString()).ToArray();
		}

		async Task<string> IModbusConnectionStr.ReadValueAsync<T>(int pointId) {
			var value = await this.ReadValueAsync<T>(pointId).ConfigureAwait(false);
			return value.ToString();
		}

		async Task<string> IModbusConnectionStr.ReadValueAsync<T>(ushort givenRegister) {
			var value = await this.ReadValueAsync<T>(givenRegister).ConfigureAwait(false);
			return value.ToString();
		}

		async Task<string> IModbusConnectionStr.ReadPackedDateAsync(int pointId, string format) {
			var date = await this.ReadPackedDateAsync(pointId).ConfigureAwait(false);
			// The invariant format info keeps the date text independent of the machine's culture.
			return date.ToString(format, DateTimeFormatInfo.InvariantInfo);
		}

		async Task<string> IModbusConnectionStr.ReadPackedTimeAsync(int pointId, string format) {
			var timeSpan = await this.ReadPackedTimeAsync(pointId).ConfigureAwait(false);
			// Adding the span to DateTime.MinValue lets time format strings apply, so 13:05 with
			// "HH:mm" gives "13:05"; a span of a day or more moves into the day part, which a
			// time-only format does not show.
			return DateTime.MinValue.Add(timeSpan).ToString(format, DateTimeFormatInfo.InvariantInfo);
		}

		async Task<string> IModbusConnectionStr.ReadPackedDateTimeAsync(int pointId, string format) {
			var date = await this.ReadPackedDateTimeAsync(pointId).ConfigureAwait(false);
			return date.ToString(format, DateTimeFormatInfo.InvariantInfo);
		}

		async Task<string> IModbusConnectionStr.ReadFloatAsync<T>(int pointId, double factor) {
			var value = await this.ReadFloatAsync<T>(pointId, factor).ConfigureAwait(false);
			// Invariant culture makes the decimal separator always a dot.
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
