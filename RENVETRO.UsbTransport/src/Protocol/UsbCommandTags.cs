namespace RENVETRO.UsbTransport.Protocol;

/// <summary>
/// Command tags for the RENVETRO &lt;-&gt; USB Host named pipe protocol.
/// Tags 0x01-0x09 are commands sent by RENVETRO; 0x81/0x82 are responses from the host.
/// </summary>
internal static class UsbCommandTags
{
    /// <summary>
    /// Command values must match the host helper exactly; changing one breaks the pipe protocol on
    /// both sides.
    /// </summary>
    public const byte CMD_INIT = 0x01;
    public const byte CMD_WRITE = 0x02;
    public const byte CMD_READ = 0x03;
    public const byte CMD_RESET_PIPE = 0x04;
    public const byte CMD_SET_TIMEOUT = 0x05;
    public const byte CMD_IS_CONNECTED = 0x06;
    public const byte CMD_UNINIT = 0x07;
    public const byte CMD_HEARTBEAT = 0x08;
    public const byte CMD_LIST_DEVICES = 0x09;
    /// <summary>
    /// Response tags have the high bit set, keeping them apart from every command tag.
    /// </summary>
    public const byte RSP_OK = 0x81;
    public const byte RSP_ERROR = 0x82;
}
