using RENVETRO.DataAccess;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.DataService;

namespace RENVETRO.DataService.Repositories;

/// <summary>
/// Repository for device groups; a group nests under the group of its parent id.
/// </summary>
public class GroupRepository(DbAccess context) : GenericRepository<Group>(context), IGroupRepository
{
    /// <summary>
    /// Saves the new name; an unknown id throws <see cref="KeyNotFoundException"/>.
    /// </summary>
    public async Task RenameGroup(int groupId, string newName)
    {
        var group = await GetByIdAsync(groupId) ?? throw new KeyNotFoundException("Group not found");
        group.Name = newName;
        await SaveAsync();
    }

    /// <summary>
    /// Saves a group under the parent of that id; an id of no group (e.g. 0) makes a top-level group.
    /// </summary>
    public async Task<Group> CreateNewGroup(string name, int parentGroupId)
    {
        var group = new Group { Name = name, ParentGroup = await GetByIdAsync(parentGroupId) };
        Add(group);
        await SaveAsync();
        return group;
    }
}
