using RENVETRO.Services.Interfaces.Modbus.Streaming;
using Prism.Events;

namespace RENVETRO.Services.Interfaces.Events;

/// <summary>
/// Publishes firmware upload progress.
/// </summary>
public sealed class FirmwareUploadProgressEvent : PubSubEvent<StreamingProgress>
{
}
