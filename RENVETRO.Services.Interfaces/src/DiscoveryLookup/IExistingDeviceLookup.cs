using RENVETRO.DataModels.Config;
using RENVETRO.Services.Interfaces.Modbus.Dto;

namespace RENVETRO.Services.Interfaces.DiscoveryLookup;

/// <summary>
/// Snapshot of already-added devices, keyed by identity for the new dialog's
/// "Already Added" badge. Built once up front; consumers query per row.
/// </summary>
public interface IExistingDeviceLookup
{
    /// <summary>
    /// True when the discovered device corresponds to a connection already
    /// persisted in the database. The check is keyed by the parameter set that
    /// matches the detected transport (TCP address+port+device-id when the
    /// scan recorded them; serial port+baud+device-id when present).
    /// </summary>
    bool IsAlreadyAdded(DeviceScanInfo scan, CommunicationTypes communicationType);
}
