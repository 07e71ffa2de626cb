using Renvetro.Utils;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using NModbus;
using NModbus.IO;
using RJCP.IO.Ports;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ModbusWrapper.Implementation {
	public sealed class ModbusConnection : IModbusConnection, IModbusConnectionStr {
		/// <summary>
		/// Cleans the device authorization.
		/// </summary>
		public async Task CleanAuthorization() {
			try {
				if (_authRegister != 0) {
					// This sets the stored password to -1 and then writes that -1 to the device.
					// After this call, TryAuthorize no longer unlocks until SetAuthorization is
					// called again. Every exception is swallowed, so a failed lock is not
					// reported.
					SetAuthorization(_authRegister, -1);
					await this.WriteValueAsync((ushort)_authRegister, _authorization).ConfigureAwait(false);
				}
			}
			catch {
			}
		}

		private readonly string SerialPortName;
		private readonly byte Bits;
		private readonly Parity Parity;
		private readonly bool Rts;
		private readonly BaudRates BaudRate;

		public static IModbusConnection CreateModbusConnection(string serialPortName, BaudRates? baudRate, byte bits,
			Parity parity, byte deviceId, bool rts, int timeout, NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Warning) {
			// This throws when the baud rate is null or has no number mapping, so the later
			// null-forgiving cast is reached only with a value.
			var baudNum = SerialPortMapping.ConvertBaudRateToNumber(baudRate) ??
			              throw new ModbusWrapperException($"BaudRate [{baudRate}] incorrect");
			// The constructor only stores the settings. The port is opened by UpConnection, and if
			// opening fails the exception propagates and no connection is returned.
			var connection = new ModbusConnection(serialPortName, bits, parity, deviceId, rts, (BaudRates)baudRate!, loggingLevel);

			connection.UpConnection(serialPortName, bits, parity, deviceId, rts, baudNum, timeout, loggingLevel);
			return connection;
		}

		private void UpConnection(
			string serialPortName, byte bits, Parity parity, byte deviceId,
			bool rts, int baudRate, int timeout, NModbusLoggingLevel loggingLevel) {
			// timeout is given in seconds and applied to both read and write. For example, 3
			// becomes 3000 ms.
			var timeoutInMs = timeout * 1000;
			_serialClient = new SerialPortStream(serialPortName) {
				BaudRate = baudRate,
				StopBits = StopBits.One,
				DataBits = bits,
				Parity = parity,
				Handshake = rts ? Handshake.RequestToSend : Handshake.None,
				WriteTimeout = timeoutInMs,
				ReadTimeout = timeoutInMs
			};

			_serialClient.Open();
			_deviceAddress = deviceId;
			_modbusHelper = NModbusHelper.CreateModbusMaster(_serialClient, timeoutInMs, loggingLevel);
		}

		public static async Task<IModbusConnection?> CreateModbusConnection(
			[NotNull] string ip, [NotNull] string strPort, byte deviceAddress, ushort timeout, CancellationToken token,
			NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Warning) {
			// If the token is already cancelled, this returns null, and no instance or socket is
			// created.
			if (token.IsCancellationRequested) {
				return null;
			}

			var modbusConnection = new ModbusConnection(ip, strPort);
			await modbusConnection.UpConnection(ip, strPort, deviceAddress, loggingLevel, timeout, token)
				.ConfigureAwait(false);

			return modbusConnection;
		}

		/// <summary>
		/// Nothing is connected here. Until a connect step assigns a master, every read or write
		/// throws InvalidOperationException through ModbusHelper.
		/// </summary>
		public static IModbusConnection CreateModbusConnection(string ip, int port,
			NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Warning) {
			return new ModbusConnection(ip, port, loggingLevel);
		}

		public static IModbusConnection CreateModbusConnection(IPEndPoint address,
			NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Warning) {
			return new ModbusConnection(address ?? throw new ArgumentNullException(nameof(address)), loggingLevel);
		}

		private int _authorization = -1;

		private ModbusConnection([NotNull] string ip, [NotNull] string strPort) {
			Ip = ip;
			Port = strPort;
		}

		private async Task UpConnection([NotNull] string ip, [NotNull] string strPort, byte deviceAddress,
			NModbusLoggingLevel loggingLevel, ushort timeout, CancellationToken token) {
			if (token.IsCancellationRequested) {
				return;
			}

			// The port text must be a plain invariant integer, or FormatException is thrown before
			// any socket is opened.
			var port = int.Parse(strPort, NumberStyles.Integer, CultureInfo.InvariantCulture);

			_tcpClient = new TcpClient();
			await _tcpClient.ConnectAsync(ip, port, timeout, token).ConfigureAwait(false);

			//specifies the slave node with which the master wants to communicate.
			_deviceAddress = deviceAddress;

			_modbusHelper = NModbusHelper.CreateModbusMaster(_tcpClient, loggingLevel);
		}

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
		///     Asynchronously reads from 1 to [2000 – 0x7D0] contiguous holding registers.
		/// </summary>
		/// <param name="startRegister">Holding registers to read.</param>
		/// <param name="finishRegister">Holding registers to read.</param>
		/// <returns>The task object representing the asynchronous operation.</returns>
		public async Task<ushort[]> ReadHoldingRegistersAsync(ushort startRegister,
			ushort finishRegister) {
			// Both bounds are inclusive: 100..103 gives 4 registers. If finishRegister is below
			// startRegister, the ushort cast wraps to a large count instead of failing.
			var numberOfPoints = (ushort)(finishRegister - startRegister + 1);

			return await ModbusHelper.ReadHoldingRegistersAsync(_deviceAddress, startRegister, numberOfPoints)
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Reads the values async.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="startRegister">The start register.</param>
		/// <param name="finishRegister">The finish register.</param>
		public async Task<T[]> ReadValuesAsync<T>(ushort startRegister, ushort finishRegister)
			where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T> {
			var rawValues = await this.ReadHoldingRegistersAsync(startRegister, finishRegister).ConfigureAwait(false);
			var skip = Tools.GetNumberOfWordsInValue<T>();
			var list = new List<T>();
			var cp = 0;
			// The raw words are cut into chunks of the value's word count. If the range is not a
			// whole multiple, the last chunk is short, and StackWords then has fewer bytes than
			// the type needs.
			while (cp < rawValues.Length) {
				var item = this.StackWords<T>(rawValues.Skip(cp).Take(skip).ToArray());
				list.Add(item);
				cp += skip;
			}

			return list.ToArray();
		}

		/// <summary>
		/// Reads the values async.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="startPointId">The start point identifier.</param>
		/// <param name="finishPointId">The finish point identifier.</param>
		public async Task<T[]> ReadValuesAsync<T>(int startPointId, int finishPointId)
			where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T> {
			var startRegister = Tools.GetRegisterFromPointId<T>(startPointId);
			// The finish register is the last word of the final value, not its first word. With
			// 2-word values whose points map to registers 10 and 14, this gives 14 - 1 + 2 = 15,
			// so registers 10..15 are read.
			var finishRegister = (ushort)(Tools.GetRegisterFromPointId<T>(finishPointId) - 1 + Tools.GetNumberOfWordsInValue<T>());
			return await this.ReadValuesAsync<T>(startRegister, finishRegister).ConfigureAwait(false);
		}

		/// <summary>
		/// Reads from 1 to 2000 holding register(s).
		/// </summary>
		/// <param name="pointId">The point id.</param>
		/// <returns>The task object representing the asynchronous operation.</returns>
		public async Task<T> ReadValueAsync<T>(int pointId)
			where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T> {
			var startRegister = Tools.GetRegisterFromPointId<T>(pointId);
			return await this.ReadValueAsync<T>(startRegister).ConfigureAwait(false);
		}

		/// <summary>
		/// Reads from 1 to 2000 holding register(s).
		/// </summary>
		/// <param name="givenRegister">The given register.</param>
		/// <returns>The task object representing the asynchronous operation.</returns>
		public async Task<T> ReadValueAsync<T>(ushort givenRegister)
			where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T> {
			var values = await ModbusHelper.ReadHoldingRegistersAsync(_deviceAddress, givenRegister,
				Tools.GetNumberOfWordsInValue<T>()).ConfigureAwait(false);
			return this.StackWords<T>(values);
		}

		/// <summary>
		///     Reads the value of a ASCII string where the least significant byte of the holding
		///     register contains the first character of the string.
		///     The second character of the string is stored in the most significant byte
		///     of the ModbusWrapper holding register.
		/// </summary>
		/// <param name="startRegister">The start register.</param>
		/// <param name="finishRegister">The registers.</param>
		/// <returns>
		///     The task object representing the asynchronous operation.
		/// </returns>
		public async Task<string> ReadValueAsync(ushort startRegister, ushort finishRegister) {
			var rawValues = await this.ReadValuesAsync<ushort>(startRegister, finishRegister).ConfigureAwait(false);
			// Registers holding 0 are skipped, and each remaining register contributes its low
			// byte first (BitConverter on a little-endian host), so "AB" is stored as 0x4241.
			// Trailing NUL and '@' padding are trimmed from both ends of the result.
			return rawValues.Aggregate(new StringBuilder(), (sb, register) => register != 0 ? sb.Append(Encoding.ASCII.GetString(BitConverter.GetBytes(register))) : sb, sb => sb.ToString().Trim('\0', '@'));
		}

		/// <summary>
		/// Reads the date time async.
		/// </summary>
		/// <param name="pointId">The point identifier.</param>
		public async Task<DateTime> ReadPackedDateAsync(int pointId) {
			var date = await this.ReadValueAsync<uint>(pointId).ConfigureAwait(false);
			// The value is parsed as decimal digits in yyMMdd form: 240315 gives 15 March 2024.
			// There is no zero padding here, so a value with fewer than 6 digits fails to parse.
			return DateTime.ParseExact(date.ToString(CultureInfo.InvariantCulture), "yyMMdd", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reads the time span the async.
		/// </summary>
		/// <param name="pointId">The point identifier.</param>
		public async Task<TimeSpan> ReadPackedTimeAsync(int pointId) {
			var time = await this.ReadValueAsync<uint>(pointId).ConfigureAwait(false);
			// The value is padded to six digits first, so 93005 becomes "093005", which is
			// 09:30:05. Values of 240000 or above throw.
			return DateTime.ParseExact(time.ToString(@"D6", CultureInfo.InvariantCulture), "HHmmss", CultureInfo.InvariantCulture).TimeOfDay;
		}

		/// <summary>
		/// Reads the date time async.
		/// </summary>
		/// <param name="pointId">The point id.</param>
		public async Task<DateTime> ReadPackedDateTimeAsync(int pointId) {
			var date = await ReadPackedDateAsync(pointId).ConfigureAwait(false);
			// The time is read at the next point id, so the date and time must be at consecutive
			// points. These are two separate reads, not one atomic read.
			var time = await ReadPackedTimeAsync(pointId + 1).ConfigureAwait(false);
			return date + time;
		}

		/// <summary>
		/// Reads the date time async.
		/// </summary>
		/// <param name="pointId">The point identifier.</param>
		public async Task<DateTime> ReadDateTimeAsync(int pointId) {
			var secondsRegister = await this.ReadValueAsync<uint>(pointId).ConfigureAwait(false);
			var millisecondsRegister = await this.ReadValueAsync<uint>(pointId + 1).ConfigureAwait(false);

			// The first value is whole seconds since 1970-01-01 UTC and the second adds
			// milliseconds. For example, 1000000000 and 500 give 2001-09-09 01:46:40.5.
			return DateTime.UnixEpoch
				.AddSeconds(secondsRegister)
				.AddMilliseconds(millisecondsRegister);
		}

		/// <summary>
		/// Reads the float async.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="pointId">The point identifier.</param>
		/// <param name="factor">The factor.</param>
		public async Task<double> ReadFloatAsync<T>(int pointId, double factor)
			where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T> {
			// Only Int32 and UInt32 are accepted, so signed and unsigned raw values are scaled by
			// the same factor. Any other T throws after no read is made.
			switch (Type.GetTypeCode(typeof(T))) {
				case TypeCode.Int32:
					return await this.ReadValueAsync<int>(pointId).ConfigureAwait(false) * factor;
				case TypeCode.UInt32:
					return await this.ReadValueAsync<uint>(pointId).ConfigureAwait(false) * factor;
			}

			throw new TypeLoadException("Incorrect integral numeric type.");
		}

		/// <summary>
		/// Gets a value indicating whether the underlying Stream object is closed.
		/// </summary>
		/// <value><c>true</c> if this instance is closed; otherwise, <c>false</c>.</value>
		public bool IsClosed => _tcpClient != null ? !_tcpClient.Connected : _serialClient == null || !_serialClient.IsOpen;

		/// <summary>
		/// Récupère l'adresse IP du device.
		/// </summary>
		/// <returns>System.String.</returns>
		public string GetAddress() {
			return Ip;
		}

		private string Ip { get; }

		/// <summary>
		/// Récupère le port du device.
		/// </summary>
		/// <returns>System.String.</returns>
		public string GetPort() {
			return Port;
		}

		private string Port { get; }

		/// <summary>
		/// Endpoint ( IPaddress ; Port).
		/// </summary>
		/// <returns>(System.String address, System.String Port)</returns>
		public (string address, string Port) EndPoint() {
			return (GetAddress(), GetPort());
		}

		/// <summary>
		///     Asynchronously writes a value to a single holding register.
		/// </summary>
		/// <param name="startRegister">Holding register address.</param>
		/// <param name="value">The value to write.</param>
		/// <returns>The task object representing the asynchronous operation.</returns>
		public async Task WriteValueAsync<T>(ushort startRegister, T value)
			where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T> {
			// Writes to the password register itself skip TryAuthorize. Without that, writing the
			// password would first read and possibly rewrite the same register.
			if (startRegister != _authRegister) {
				await TryAuthorize().ConfigureAwait(false);
			}

			ushort[] val;
			switch (Type.GetTypeCode(typeof(T))) {
				case TypeCode.UInt16:
					val = GetRegistersArray(BitConverter.GetBytes((ushort)(object)value));
					break;
				case TypeCode.UInt32:
					val = GetRegistersArray(BitConverter.GetBytes((uint)(object)value));
					break;
				case TypeCode.UInt64:
					val = GetRegistersArray(BitConverter.GetBytes((ulong)(object)value));
					break;
				case TypeCode.Int16:
					val = GetRegistersArray(BitConverter.GetBytes((short)(object)value));
					break;
				case TypeCode.Int32:
					val = GetRegistersArray(BitConverter.GetBytes((int)(object)value));
					break;
				case TypeCode.Int64:
					val = GetRegistersArray(BitConverter.GetBytes((long)(object)value));
					break;
				default:
					throw new TypeLoadException("Incorrect integral numeric type.");
			}

			await ModbusHelper.WriteMultipleRegistersAsync(_deviceAddress, startRegister, val.ToArray()).ConfigureAwait(false);
		}

		/// <summary>
		/// Writes a value after unlocking the authentication register, then locks it again.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="startRegister">The start register.</param>
		/// <param name="value">The value.</param>
		/// <param name="authRegister">The authentication register.</param>
		/// <param name="password">The password.</param>
		public async Task WriteValueAuthAsync<T>(ushort startRegister, T value, ushort authRegister, int password)
			where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T> {
			// A read of -1 is taken to mean the password register is locked, so the password is
			// written only then. The register is always written back to -1 afterwards, even if it
			// was already unlocked before the call.
			if (await this.ReadValueAsync<int>(authRegister).ConfigureAwait(false) == -1) {
				await this.WriteValueAsync(authRegister, password).ConfigureAwait(false);
			}
			await this.WriteValueAsync(startRegister, value).ConfigureAwait(false);
			await this.WriteValueAsync(authRegister, -1).ConfigureAwait(false);
		}

		/// <summary>
		/// Writes the values after authorization.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="startRegister">The start register.</param>
		/// <param name="finishRegister">The finish register.</param>
		/// <param name="values">The values.</param>
		/// <returns>The task object representing the asynchronous operation.</returns>
		public async Task WriteValuesAuthorizedAsync<T>(ushort startRegister, ushort finishRegister, T[] values)
			where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T> {
			if (startRegister != _authRegister) {
				await TryAuthorize().ConfigureAwait(false);
			}

			await this.WriteValuesAsync<T>(startRegister, values).ConfigureAwait(false);
		}

		/// <summary>
		/// Writes the values async.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="startRegister">The start register.</param>
		/// <param name="val">The value.</param>
		public async Task WriteValuesAsync<T>(ushort startRegister, IEnumerable<T> val)
			where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T> {
			var value = val.ToArray();

			// Buffer.ByteLength and BlockCopy accept only arrays of primitive types. The values
			// are copied in memory order, so each multi-word value is sent low word first,
			// matching StackWords on read.
			var localSize = Buffer.ByteLength(value);
			var data = new byte[localSize];
			Buffer.BlockCopy(value, 0, data, 0, localSize);

			var val2 = GetRegistersArray(data);

			await ModbusHelper.WriteMultipleRegistersAsync(_deviceAddress, startRegister, val2).ConfigureAwait(false);
		}

		/// <summary>
		/// Gets an array of registers from bytes array.
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <returns>An array of ushort.</returns>
		private static ushort[] GetRegistersArray(IReadOnlyCollection<byte> bytes) {
			var values = new List<ushort>();

			// Bytes are paired little-end first into registers, so {0x34, 0x12} becomes 0x1234. An
			// odd trailing byte is dropped, and an empty input yields an empty array.
			for (var i = 0; i < bytes.Count - 1; i += 2) {
				values.Add(
					BitConverter.ToUInt16(bytes.Skip(i).Take(2).ToArray(), 0));
			}

			return values.ToArray();
		}

		public object StackWords(IEnumerable<ushort> registers, string type) {
			if (Type.GetType(type) == null) {
				throw new TypeLoadException($"Type not found: {type}");
			}

			// Each register is expanded into two bytes, low byte first, and the words are
			// concatenated in order. For UInt32, registers {0x5678, 0x1234} therefore give
			// 0x12345678: the first register is the low word.
			var bytes = registers.SelectMany(BitConverter.GetBytes).ToArray();

			switch (Type.GetTypeCode(Type.GetType(type))) {
				case TypeCode.UInt16:
					return BitConverter.ToUInt16(bytes, 0);
				case TypeCode.UInt32:
					return BitConverter.ToUInt32(bytes, 0);
				case TypeCode.UInt64:
					return BitConverter.ToUInt64(bytes, 0);
				case TypeCode.Int16:
					return BitConverter.ToInt16(bytes, 0);
				case TypeCode.Int32:
					return BitConverter.ToInt32(bytes, 0);
				case TypeCode.Int64:
					return BitConverter.ToInt64(bytes, 0);
				case TypeCode.String:
					// Each byte becomes one char, including NUL bytes, before the text is cleaned.
					// A null result is replaced by the literal "NULL".
					return Tools.CleanModelName(new string(bytes.Select(u => (char)u).ToArray())) ?? "NULL";
				default:
					throw new TypeLoadException($"Unsupported type: {Type.GetType(type)}");
			}
		}

		/// <summary>
		/// Converts a ushort array of registers into a value of the given type.
		/// </summary>
		/// <param name="registers"></param>
		/// <typeparam name="T"></typeparam>
		T StackWords<T>(ushort[] registers)
			where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T> {
			// The type is resolved by its full name through Type.GetType. This works here because
			// only core-library primitive types reach it.
			var value = StackWords(registers, typeof(T).FullName
			                                  ?? throw new TypeLoadException($"{typeof(T)} is incorrect"));

			if (value == null) {
				throw new TypeLoadException($"Unsupported type: {typeof(T).FullName}");
			}

			return (T)value;
		}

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
			// This is a linear map from raw 0..9999 onto engLo..engHi*pt. With the defaults, a raw
			// value of 9999 gives 828 and 5000 gives about 414.04.
			return rawData * (engHi * pt - engLo) / (rawHi - rawLo) + engLo;
		}

		public static double Scale16(short rawData, double engHi = 828, int pt = 1, int engLo = 0,
			double rawHi = 9999, int rawLo = 0) {
			return rawData * (engHi * pt - engLo) / (rawHi - rawLo) + engLo;
		}

		public void SetAuthorization(ushort reg, int password) {
			_authorization = password;
			_authRegister = reg;
		}

		public async Task TryAuthorize() {
			// The device is read only when a password is stored. With _authorization at -1 the &&
			// short-circuits and no Modbus request is sent at all.
			var isWriteAuthorization = _authorization != -1 && await this.ReadValueAsync<int>(_authRegister).ConfigureAwait(false) == -1;

			if (isWriteAuthorization) {
				await this.WriteValueAsync(_authRegister, _authorization).ConfigureAwait(false);
			}
		}

		public override string ToString() {
			// A serial connection has no TCP client, so this returns null.
			return _tcpClient?.Client.RemoteEndPoint.ToString();
		}

		private TcpClient _tcpClient;
		private IModbusMaster _modbusHelper;
		private ushort _authRegister;
		private bool _isDisposed;

		private IModbusMaster ModbusHelper => _modbusHelper ?? throw new InvalidOperationException("Modbus master was not initialized yet.");
		private byte _deviceAddress;
		private SerialPortStream _serialClient;

		private void Dispose(bool disposing) {
			if (!disposing || _isDisposed) {
				return;
			}

			// The master is disposed before the clients are closed. A second call returns early
			// because of _isDisposed.
			DisposableLogic.Dispose(ref _modbusHelper);
			_tcpClient?.Close();
			_serialClient?.Close();
			DisposableLogic.Dispose(ref _tcpClient);
			DisposableLogic.Dispose(ref _serialClient);

			_isDisposed = true;
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public bool Equals(IModbusConnection? other) {
			// Equality depends only on address and port, compared case-insensitively. The device
			// address is ignored, and serial connections have null for both, so any two serial
			// connections compare equal.
			return
				string.Equals(GetAddress(), other?.GetAddress(), StringComparison.OrdinalIgnoreCase) &&
				string.Equals(GetPort(), other?.GetPort(), StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object? obj) {
			if (ReferenceEquals(null, obj)) {
				return false;
			}

			if (ReferenceEquals(this, obj)) {
				return true;
			}

			if (obj.GetType() != GetType()) {
				return false;
			}

			return Equals((IModbusConnection)obj);
		}

		public override int GetHashCode() {
			unchecked {
				return (GetAddress() != null
					       ? StringComparer.OrdinalIgnoreCase.GetHashCode(GetAddress())
					       : 0) * 397 ^
				       (GetPort() != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(GetPort()) : 0);
			}
		}

		public static bool operator ==(ModbusConnection left, ModbusConnection right) {
			return Equals(left, right);
		}

		public static bool operator !=(ModbusConnection left, ModbusConnection right) {
			return !Equals(left, right);
		}

		public bool Equals(CommunicationParameters cp) {
			if (cp == null) {
				return false;
			}

			// This matches TCP parameters or serial parameters, and in both cases the device id
			// must also match.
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
			var finishRegister = (ushort)(Tools.GetRegisterFromPointId<T>(finishPointId) - 1 +
			                              Tools.GetNumberOfWordsInValue<T>());

			var registers = await this.ReadValuesAsync<T>(startRegister, finishRegister).ConfigureAwait(false);

			// Every value is rendered with ToString(), which uses the current culture.
			return registers.Select(r => r.ToString()).ToArray();
		}

		async Task<string[]> IModbusConnectionStr.ReadValuesAsync<T>(ushort startRegister, ushort finishRegister) {
			var registers = await this.ReadValuesAsync<T>(startRegister, finishRegister).ConfigureAwait(false);
			return registers.Select(r => r.ToString()).ToArray();
		}

		async Task<string> IModbusConnectionStr.ReadValueAsync<T>(int pointId) {
			var register = await this.ReadValueAsync<T>(pointId).ConfigureAwait(false);
			return register.ToString();
		}

		async Task<string> IModbusConnectionStr.ReadValueAsync<T>(ushort givenRegister) {
			var register = await this.ReadValueAsync<T>(givenRegister).ConfigureAwait(false);
			return register.ToString();
		}

		async Task<string> IModbusConnectionStr.ReadPackedDateAsync(int pointId, string format) {
			var date = await this.ReadPackedDateAsync(pointId).ConfigureAwait(false);
			return date.ToString(format, DateTimeFormatInfo.InvariantInfo);
		}

		async Task<string> IModbusConnectionStr.ReadPackedTimeAsync(int pointId, string format) {
			var timeSpan = await this.ReadPackedTimeAsync(pointId).ConfigureAwait(false);
			// The time of day is placed on DateTime.MinValue so that DateTime format strings can
			// be applied to it.
			return DateTime.MinValue.Add(timeSpan).ToString(format, DateTimeFormatInfo.InvariantInfo);
		}

		async Task<string> IModbusConnectionStr.ReadPackedDateTimeAsync(int pointId, string format) {
			var date = await this.ReadPackedDateTimeAsync(pointId).ConfigureAwait(false);
			return date.ToString(format, DateTimeFormatInfo.InvariantInfo);
		}

		async Task<string> IModbusConnectionStr.ReadFloatAsync<T>(int pointId, double factor) {
			var float32 = await this.ReadFloatAsync<T>(pointId, factor).ConfigureAwait(false);
			return float32.ToString(CultureInfo.InvariantCulture);
		}
	}
}
