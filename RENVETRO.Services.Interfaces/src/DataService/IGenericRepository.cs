using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RENVETRO.Services.Interfaces.DataService;

/// <summary>
/// Disposable repository; Add and Remove change only pending state until Save or SaveAsync is
/// called.
/// </summary>
public interface IGenericRepository<T> : IDisposable, IAsyncDisposable
{
    Task<T> GetByIdAsync(int id);

    Task<IEnumerable<T>> GetAllAsync();

    Task SaveAsync();

    bool HasChanges();

    void Add(T model);

    void Remove(T model);

	Task RemoveAsync(int id);

    void Save();

}
