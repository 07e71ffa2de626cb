using System;
using System.Runtime.CompilerServices;

namespace Utils
{
    /// <summary>
    /// Register arithmetic and text cleaning used by the Modbus connections.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Number of 16-bit registers a value of type T takes: 1 for 16-bit, 2 for 32-bit, 4 for 64-bit types.
        /// </summary>
        public static ushort GetNumberOfWordsInValue<T>() where T : struct
        {
            return (ushort)Math.Max(1, Unsafe.SizeOf<T>() / 2);
        }

        /// <summary>
        /// First register of the value at a point id. Points number consecutive values of type T, so point n of a
        /// 2-register type starts at register 2n and point n + 1 follows it directly. Throws OverflowException for
        /// a point beyond the register space.
        /// </summary>
        public static ushort GetRegisterFromPointId<T>(int pointId) where T : struct
        {
            return checked((ushort)(pointId * GetNumberOfWordsInValue<T>()));
        }

        /// <summary>
        /// Cleaned model name, or the raw text when cleaning leaves nothing or changes nothing
        /// (see <see cref="ModelNameFormatExtension.CleanModelName(string?, out bool)"/>).
        /// </summary>
        public static string? CleanModelName(string? rawModelName)
        {
            return ModelNameFormatExtension.CleanModelName(rawModelName, out _);
        }
    }
}
