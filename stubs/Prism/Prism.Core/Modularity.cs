// Stands in for Prism.Modularity of the Prism.Core package, which cannot be had here: only the members the code and
// the program's start call.
using Prism.Ioc;

namespace Prism.Modularity;

/// <summary>
/// A part of the program: the start builds it through the container, calls RegisterTypes, then OnInitialized.
/// </summary>
public interface IModule
{
    void RegisterTypes(IContainerRegistry containerRegistry);

    void OnInitialized(IContainerProvider containerProvider);
}

public interface IModuleCatalog
{
    IModuleCatalog AddModule<T>() where T : IModule;
}

public class ModuleCatalog : IModuleCatalog
{
    private readonly List<Type> _modules = [];

    /// <summary>The module types, in the order they were added (and are initialised).</summary>
    public IReadOnlyList<Type> Modules => _modules;

    public IModuleCatalog AddModule<T>() where T : IModule
    {
        _modules.Add(typeof(T));
        return this;
    }
}
