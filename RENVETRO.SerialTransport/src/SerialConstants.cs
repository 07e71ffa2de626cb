namespace RENVETRO.SerialTransport;

/// <summary>
/// Provides common constants for serial port configuration and timeout values.
/// </summary>
/// <remarks>
/// This static class centralizes magic numbers and commonly used values
/// to improve code maintainability and readability across serial port implementations.
/// </remarks>
public static class SerialConstants
{
    /// <summary>
    /// Default timeout in seconds used when no explicit timeout is specified
    /// in serial port initialization or Modbus communication operations.
    /// </summary>
    /// <remarks>
    /// This value serves as a fallback for various timeout configurations
    /// throughout the serial communication pipeline, ensuring consistent
    /// default behavior when timeout parameters are not provided.
    /// </remarks>
    public const int DefaultTimeoutSeconds = 5;

    /// <summary>
    /// Millisecond timeout value used for thread blocking and task cancellation tokens
    /// </summary>
    public const int TimeoutMultiplierMs = 1000;
}
