using RENVETRO.DataModels.DB;

using System.Threading.Tasks;

namespace RENVETRO.Services.Interfaces.DataService;

/// <summary>
/// Group store; groups nest under a parent group id.
/// </summary>
public interface IGroupRepository : IGenericRepository<Group>
{
    public Task RenameGroup(int groupId, string newName);
    public Task<Group> CreateNewGroup(string name, int parentGroupId);
}
