namespace RENVETRO.SerialTransport.PortEnumeration;

/// <summary>
/// Defines a contract for components that can provide serial port information.
/// </summary>
/// <remarks>
/// <para>
/// This interface abstracts different methods of discovering available serial ports,
/// enabling the application to support multiple platforms and enumeration strategies.
/// </para>
/// <para>
/// Implementations can include platform-specific port enumeration,
/// virtual port simulators, or hardware-specific discovery mechanisms.
/// </para>
/// </remarks>
internal interface ISerialPortSource
{
    /// <summary>
    /// Gets the name of the serial port source for identification and diagnostics.
    /// </summary>
    /// <returns>
    /// A string containing the name of the serial port source, used for logging
    /// and troubleshooting purposes to identify which detection method is active.
    /// </returns>
    string Name { get; }
    
    /// <summary>
    /// Retrieves a collection of available serial port names from this source.
    /// </summary>
    /// <returns>
    /// An enumerable collection of serial port names as strings.
    /// </returns>
    IEnumerable<string> GetPortNames();
}
