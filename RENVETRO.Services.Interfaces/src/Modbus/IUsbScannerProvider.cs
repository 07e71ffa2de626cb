namespace RENVETRO.Services.Interfaces.Modbus;

/// <summary>
/// Scanner for USB links that also counts the attached devices.
/// </summary>
public interface IUsbScannerProvider : INewScannerProvider
{
    int GetAttachedDeviceCount();
}
