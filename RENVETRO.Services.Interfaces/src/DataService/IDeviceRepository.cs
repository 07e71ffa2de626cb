using System;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;

using System.Threading.Tasks;

using Utils;

namespace RENVETRO.Services.Interfaces.DataService;

/// <summary>
/// Device store that raises EntityChanged when its entities change.
/// </summary>
public interface IDeviceRepository : IGenericRepository<Device>
{
    event Action EntityChanged;

    /// <summary>
    /// Creates a device under the given parent group with the given link settings and name.
    /// </summary>
    public Task<Device> CreateNewDevice(int parentGroupId, CommunicationParameters parameters, string deviceName,
                                        CommunicationTypes communicationTypes);
    public Task RenameDevice(int deviceId, string newName);

    /// <summary>
    /// Saves the device in the group of that id, as this repository's context holds it.
    /// </summary>
    public Task MoveDevice(int deviceId, int groupId);
}
