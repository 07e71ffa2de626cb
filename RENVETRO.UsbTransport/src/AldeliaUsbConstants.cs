namespace RENVETRO.UsbTransport;

public static class AldeliaUsbConstants
{
    // USB Vendor ID
    public const ushort VendorId = 0x1204;

    // Default product ID for ALDELIA PM/SA300 devices
    public const int DefaultProductId = 0x0010;
    /// <summary>
    /// Both product IDs are probed during a scan; the order here sets the probe order.
    /// </summary>
    public const int Sa300ProductId = 0x0300;

    // Default USB pipe numbers
    public const uint PipeOut = 0x02;
    /// <summary>
    /// The high bit marks an IN endpoint, so 0x81 reads from the device and 0x02 writes to it.
    /// </summary>
    public const uint PipeIn = 0x81;

    // Default timeout
    public const int DefaultTimeoutMs = 10000;

    /// <summary>
    /// Seconds to wait for the USB host executable to initialize.
    /// </summary>
    public const int DeviceWaitTimeoutSec = 5;

    // USB Host process name
    public const string HostExeName = "AldeliaUsbHost.exe";
}
