using ModbusWrapper.Utils;
using Utils;
using RENVETRO.DataModels.Config;
using RJCP.IO.Ports;

namespace RENVETRO.SerialTransport;

/// <summary>
/// Defines the contract for serial port operations used by the RENVETRO library.
/// This interface abstracts the underlying serial port implementation,
/// allowing for different providers or custom implementations while maintaining a consistent API.
/// </summary>
/// <remarks>
/// This interface inherits from <see cref="IDisposable"/> to ensure proper cleanup of serial port resources.
/// All implementing classes should properly close the port and release resources when disposed.
/// </remarks>
internal interface ISerialPort : IDisposable
{
    /// <summary>
    /// Gets the name of the serial port (e.g., "COM1", "/dev/ttyUSB0").
    /// </summary>
    /// <value>
    /// A string representing the port identifier used by the operating system.
    /// This value is set during port initialization and remains constant thereafter.
    /// </value>
    string PortName { get; }

    /// <summary>
    /// Gets the configured baud rate for serial communication.
    /// </summary>
    /// <value>
    /// The <see cref="BaudRates"/> enum value representing the current communication speed.
    /// Standard values include 9600, 115200, and other industry-standard rates.
    /// </value>
    BaudRates BaudRate { get; }

    /// <summary>
    /// Gets the number of data bits in each serial communication frame.
    /// </summary>
    /// <value>
    /// Typically 7 or 8 bits. Most modern devices use 8-bit communication.
    /// This determines how many bits are used to represent each character.
    /// </value>
    byte DataBits { get; }

    /// <summary>
    /// Gets the parity checking scheme used for error detection.
    /// </summary>
    /// <value>
    /// The <see cref="Parity"/> enum value indicating the error checking method.
    /// Common values include None, Even, and Odd parity.
    /// </value>
    Parity Parity { get; }

    /// <summary>
    /// Gets a value indicating whether RTS (Request to Send) flow control is currently enabled.
    /// </summary>
    /// <value>
    /// true if RTS flow control is enabled; otherwise, false.
    /// RTS flow control helps prevent buffer overflow during high-speed communication.
    /// </value>
    bool Rts { get; }

    /// <summary>
    /// Gets a value indicating whether the serial port is currently open and ready for communication.
    /// </summary>
    /// <value>
    /// true if the port is open and available for data transfer; otherwise, false.
    /// Operations may fail if the port is not open.
    /// </value>
    bool IsOpen { get; }

    /// <summary>
    /// Creates a Modbus RTU master instance configured for this serial port.
    /// </summary>
    /// <param name="timeoutMs">
    /// The timeout period in milliseconds for Modbus operations.
    /// This determines how long to wait for a response before timing out.
    /// </param>
    /// <param name="loggingLevel">
    /// The level of detail for Modbus communication logging.
    /// Higher levels provide more diagnostic information for troubleshooting.
    /// </param>
    /// <returns>
    /// A configured NModbusHelper instance ready for Modbus RTU communication with the connected device.
    /// </returns>
    NModbusHelper CreateMaster(int timeoutMs, NModbusLoggingLevel loggingLevel);
}
