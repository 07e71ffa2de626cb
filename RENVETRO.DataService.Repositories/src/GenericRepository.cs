using Microsoft.EntityFrameworkCore;
using RENVETRO.DataAccess;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.DataService;

namespace RENVETRO.DataService.Repositories;

/// <summary>
/// Repository over one context: Add and Remove change only pending state until Save or SaveAsync.
/// </summary>
public abstract class GenericRepository<T>(DbAccess context) : IGenericRepository<T> where T : DbBaseModel
{
    protected DbAccess Context { get; } = context;

    public event Action? EntityChanged;

    protected void OnEntityChanged() => EntityChanged?.Invoke();

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public async Task<T> GetByIdAsync(int id) => (await Context.Set<T>().FindAsync(id))!;

    public async Task<IEnumerable<T>> GetAllAsync() => await Context.Set<T>().ToListAsync();

    public virtual async Task SaveAsync() => await Context.SaveChangesAsync();

    public void Save() => Context.SaveChanges();

    public bool HasChanges() => Context.ChangeTracker.HasChanges();

    /// <summary>
    /// The model and what it reaches are added, except entities already stored (their key set, e.g. catalogue
    /// parameters saved through another context), which are attached unchanged.
    /// </summary>
    public void Add(T model) =>
        Context.ChangeTracker.TrackGraph(model, node => node.Entry.State = node.Entry.IsKeySet ? EntityState.Unchanged : EntityState.Added);

    public void Remove(T model) => Context.Set<T>().Remove(model);

    /// <summary>
    /// An unknown id removes nothing.
    /// </summary>
    public async Task RemoveAsync(int id)
    {
        if (await GetByIdAsync(id) is { } model)
        {
            Remove(model);
        }
    }

    public void Dispose() => Context.Dispose();

    public ValueTask DisposeAsync() => Context.DisposeAsync();
}
