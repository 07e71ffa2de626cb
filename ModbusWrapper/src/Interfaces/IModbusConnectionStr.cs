/*
 * String-returning counterpart of the IModbusConnection reads: the same register-range, point-ID,
 * packed date and time, and scaled-float lookups, each yielding text instead of typed values. It
 * has no writes, authorization or endpoint members. The packed reads take a .NET date/time format
 * string, defaulting to the standard short-date ("d"), long-time ("T") and general long-time ("G")
 * patterns.
 */
using System;
using System.Threading.Tasks;

namespace ModbusWrapper.Interfaces
{
    public interface IModbusConnectionStr: IDisposable
    {
        Task<string[]> ReadValuesAsync<T>(int startPointId, int finishPointId) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        Task<string[]> ReadValuesAsync<T>(ushort startRegister, ushort finishRegister) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        Task<string> ReadValueAsync<T>(int pointId) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        Task<string> ReadValueAsync<T>(ushort givenRegister) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
        Task<string> ReadPackedDateAsync(int pointId, string format = "d");
        Task<string> ReadPackedTimeAsync(int pointId, string format = "T");
        Task<string> ReadPackedDateTimeAsync(int pointId, string format = "G");
        Task<string> ReadFloatAsync<T>(int pointId,  double factor) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>;
    }
}
