/*
 * Exception with a fixed message: the meter refused firmware-update entry on this connection and
 * accepts firmware updates over a serial port only.
 */
namespace RENVETRO.Services.Interfaces.Commands;

public sealed class FirmwareTransportNotSupportedException : Exception
{
    public FirmwareTransportNotSupportedException()
        : base("The meter refused firmware-update entry on this connection. This model accepts firmware updates over a serial port only.") { }
}
