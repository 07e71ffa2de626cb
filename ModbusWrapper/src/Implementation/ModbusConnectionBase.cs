using ModbusWrapper.Abstractions;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Utils;

namespace ModbusWrapper.Implementation {
	/// <summary>
	/// Typed register reads and writes, password authorization and identity shared by the connections of
	/// every transport (TCP, serial, USB). A subclass opens its transport, sets <see cref="_modbusHelper"/>
	/// and <see cref="_deviceAddress"/>, and tells its state and endpoint.
	/// </summary>
	public abstract class ModbusConnectionBase : IModbusConnection {
		public abstract bool IsClosed { get; }

		public abstract string GetAddress();

		public abstract string GetPort();

		public abstract void Dispose();

		/// <summary>
		/// Whether this connection is the one the descriptor names (transport endpoint and device id).
		/// </summary>
		public abstract bool Equals(ConnectionDescriptor? descriptor);

		public abstract bool Equals(CommunicationParameters? cp);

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
					await this.WriteValueAsync(_authRegister, _password).ConfigureAwait(false);
				}
			}
			catch {
			}
		}

		private int _password = -1;

		protected NModbusHelper _modbusHelper;
		private ushort _authRegister;
		protected bool _isDisposed;

		private NModbusHelper ModbusHelper => _modbusHelper ?? throw new InvalidOperationException("Modbus master was not initialized yet.");
		protected byte _deviceAddress;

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
			var offset = 0;
			// The raw words are cut into chunks of the value's word count. If the range is not a
			// whole multiple, the last chunk is short, and StackWords then has fewer bytes than
			// the type needs.
			while (offset < rawValues.Length) {
				var item = this.StackWords<T>(rawValues.Skip(offset).Take(skip).ToArray());
				list.Add(item);
				offset += skip;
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
			// The value is padded to six digits first, so 50315 (a date of 2005) becomes "050315".
			return DateTime.ParseExact(date.ToString(@"D6", CultureInfo.InvariantCulture), "yyMMdd", CultureInfo.InvariantCulture);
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
		/// Endpoint ( IPaddress ; Port).
		/// </summary>
		/// <returns>(System.String addr, System.String port)</returns>
		public (string addr, string port) EndPoint() {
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

			ushort[] registers;
			switch (Type.GetTypeCode(typeof(T))) {
				case TypeCode.UInt16:
					registers = GetRegistersArray(BitConverter.GetBytes((ushort)(object)value));
					break;
				case TypeCode.UInt32:
					registers = GetRegistersArray(BitConverter.GetBytes((uint)(object)value));
					break;
				case TypeCode.UInt64:
					registers = GetRegistersArray(BitConverter.GetBytes((ulong)(object)value));
					break;
				case TypeCode.Int16:
					registers = GetRegistersArray(BitConverter.GetBytes((short)(object)value));
					break;
				case TypeCode.Int32:
					registers = GetRegistersArray(BitConverter.GetBytes((int)(object)value));
					break;
				case TypeCode.Int64:
					registers = GetRegistersArray(BitConverter.GetBytes((long)(object)value));
					break;
				default:
					throw new TypeLoadException("Incorrect integral numeric type.");
			}

			await ModbusHelper.WriteMultipleRegistersAsync(_deviceAddress, startRegister, registers).ConfigureAwait(false);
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
		/// <param name="values">The values.</param>
		public async Task WriteValuesAsync<T>(ushort startRegister, IEnumerable<T> values)
			where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T> {
			var valueArray = values.ToArray();

			// Buffer.ByteLength and BlockCopy accept only arrays of primitive types. The values
			// are copied in memory order, so each multi-word value is sent low word first,
			// matching StackWords on read.
			var byteCount = Buffer.ByteLength(valueArray);
			var data = new byte[byteCount];
			Buffer.BlockCopy(valueArray, 0, data, 0, byteCount);

			var registers = GetRegistersArray(data);

			await ModbusHelper.WriteMultipleRegistersAsync(_deviceAddress, startRegister, registers).ConfigureAwait(false);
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

		public void SetAuthorization(ushort reg, int password) {
			_password = password;
			_authRegister = reg;
		}

		public async Task TryAuthorize() {
			// The device is read only when a password is stored. With _password at -1 the &&
			// short-circuits and no Modbus request is sent at all.
			var isWriteAuthorization = _password != -1 && await this.ReadValueAsync<int>(_authRegister).ConfigureAwait(false) == -1;

			if (isWriteAuthorization) {
				await this.WriteValueAsync(_authRegister, _password).ConfigureAwait(false);
			}
		}

		public bool Equals(IModbusConnection? other) {
			// Equality depends on address and port, compared case-insensitively, and on the device
			// address, so connections to two devices behind one gateway stay apart.
			return other is ModbusConnectionBase connection && connection._deviceAddress == _deviceAddress &&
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
				       (GetPort() != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(GetPort()) : 0) * 397 ^
				       _deviceAddress;
			}
		}

		/// <summary>
		/// Reads the registers from startRegister to finishRegister, both included, unless the token is
		/// cancelled first.
		/// </summary>
		public Task<ushort[]> ReadHoldingRegistersAsync(ushort startRegister, ushort finishRegister, CancellationToken token) {
			return ReadHoldingRegistersAsync(startRegister, finishRegister).WaitAsync(token);
		}

		/// <summary>
		/// Reads one value starting at the given register, unless the token is cancelled first.
		/// </summary>
		public Task<T> ReadValueAsync<T>(ushort givenRegister, CancellationToken token)
			where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T> {
			return ReadValueAsync<T>(givenRegister).WaitAsync(token);
		}

		/// <summary>
		/// Milliseconds a read waits for the device's reply.
		/// </summary>
		public int GetReadTimeoutMs() {
			return ModbusHelper.ReadTimeout;
		}

		public void SetReadTimeoutMs(int ms) {
			ModbusHelper.ReadTimeout = ms;
		}

		/// <summary>
		/// Unlocks the device with the stored password, then reads the authorization register back:
		/// true once it no longer reads -1 (locked).
		/// </summary>
		public async Task<bool> TryAuthorizeAndVerifyAsync() {
			await TryAuthorize().ConfigureAwait(false);
			return await this.ReadValueAsync<int>(_authRegister).ConfigureAwait(false) != -1;
		}
	}
}
