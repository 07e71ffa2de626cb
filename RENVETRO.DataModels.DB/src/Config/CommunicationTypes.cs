namespace RENVETRO.DataModels.Config;

/// <summary>
/// The link a meter is reached over.
/// </summary>
public enum CommunicationTypes
{
    Tcp,
    Serial,
    Usb
}
