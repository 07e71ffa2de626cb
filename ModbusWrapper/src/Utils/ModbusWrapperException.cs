using System;

namespace ModbusWrapper.Utils
{
    /// <summary>
    /// A Modbus request failed: the device refused it with an exception code, or no connection could be had.
    /// </summary>
    public class ModbusWrapperException : Exception
    {
        public ModbusWrapperException(string message) : base(message)
        {
        }

        public ModbusWrapperException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The device refused the request at <paramref name="register"/> with <paramref name="exceptionCode"/>
        /// (see <see cref="SlaveExceptionCodes"/>).
        /// </summary>
        public ModbusWrapperException(Exception? innerException, ushort register, int exceptionCode)
            : base($"The device refused register {register}: {(SlaveExceptionCodes)exceptionCode} ({exceptionCode}).", innerException)
        {
            Register = register;
            ExceptionCode = exceptionCode;
        }

        public ushort Register { get; }

        public int ExceptionCode { get; }
    }
}
