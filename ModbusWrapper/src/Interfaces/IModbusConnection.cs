/*
 * Contract for a Modbus connection: typed reads and writes addressed either by raw register
 * numbers (ushort) or by point IDs (int), along with packed date and time reads, scaled-float
 * reads, raw holding-register reads, password authorization, read timeout and endpoint access.
 * Every generic member limits T to value types implementing IConvertible, IFormattable and the
 * comparison interfaces, which admits the primitive numeric types. Connections can be disposed and
 * compared with each other or with connection settings.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ModbusWrapper.Abstractions;
using Utils;

namespace ModbusWrapper.Interfaces
{
    public interface IModbusConnection : IDisposable, IEquatable<IModbusConnection>
    {
        #region Authorization
        void SetAuthorization(ushort reg, int password);
        Task CleanAuthorization();
        #endregion

        Task<T[]> ReadValuesAsync<T>(ushort startRegister, ushort finishRegister) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        /// <summary>
        /// Differs from the register overload only by int versus ushort. Plain int arguments such
        /// as ReadValuesAsync&lt;int&gt;(1, 5) therefore bind here as point IDs, so cast to ushort
        /// to address registers.
        /// </summary>
        Task<T[]> ReadValuesAsync<T>(int startPointId, int finishPointId) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        Task<T> ReadValueAsync<T>(int pointId) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        Task<T> ReadValueAsync<T>(ushort givenRegister) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        Task<T> ReadValueAsync<T>(ushort givenRegister, CancellationToken token) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        Task<string> ReadValueAsync(ushort startRegister, ushort finishRegister);
        Task<DateTime> ReadPackedDateAsync(int pointId);
        Task<TimeSpan> ReadPackedTimeAsync(int pointId);
        Task<DateTime> ReadPackedDateTimeAsync(int pointId);
        Task<DateTime> ReadDateTimeAsync(int pointId);
        /// <summary>
        /// T chooses the raw type read at the point, yet the result is always a double, with factor
        /// as the scaling input.
        /// </summary>
        Task<double> ReadFloatAsync<T>(int pointId,  double factor) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        Task<ushort[]> ReadHoldingRegistersAsync(ushort startRegister, ushort finishRegister);
        Task<ushort[]> ReadHoldingRegistersAsync(ushort startRegister, ushort finishRegister, CancellationToken token);
        Task WriteValueAsync<T>(ushort startRegister, T value) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        Task WriteValueAuthAsync<T>(ushort startRegister, T value, ushort authRegister, int password) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        /// <summary>
        /// Takes no authorization register or password, unlike WriteValueAuthAsync, which receives
        /// both on each call.
        /// </summary>
        Task WriteValuesAuthorizedAsync<T>(ushort startRegister, ushort finishRegister, T[] values) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        /// <summary>
        /// Only the start register is passed; no finish register bounds the values.
        /// </summary>
        Task WriteValuesAsync<T>(ushort startRegister, IEnumerable<T> values) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        /// <summary>
        /// Returns no result; TryAuthorizeAndVerifyAsync reports whether the device unlocked.
        /// </summary>
        Task TryAuthorize();
        /// <summary>
        /// Authorizes with the stored password, then reads the authorization register back; false while
        /// the device stays locked.
        /// </summary>
        Task<bool> TryAuthorizeAndVerifyAsync();

        /// <summary>
        /// Read timeout of the transport in milliseconds.
        /// </summary>
        int GetReadTimeoutMs();
        void SetReadTimeoutMs(int ms);

        bool IsClosed { get; }
        string GetAddress();
        string GetPort();

        (string addr, string port) EndPoint();

        bool Equals(CommunicationParameters cp);
        bool Equals(ConnectionDescriptor descriptor);

        /// <summary>
        /// Returns object, so callers must cast the result to the type named by the type string.
        /// </summary>
        object StackWords(IEnumerable<ushort> registers, string type);
    }
}
