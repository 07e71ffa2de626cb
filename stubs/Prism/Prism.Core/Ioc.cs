// Stands in for Prism.Ioc of the Prism.Core package, which cannot be had here: only the members the code and the
// program's start call. The container hands on to Microsoft.Extensions.DependencyInjection.
using Microsoft.Extensions.DependencyInjection;

namespace Prism.Ioc;

public interface IContainerProvider
{
    /// <summary>
    /// A registered type, else a concrete class built with its constructor's services.
    /// </summary>
    object Resolve(Type type);

    /// <summary>
    /// A type registered under a name (views for navigation, dialogs).
    /// </summary>
    object Resolve(Type type, string name);
}

public interface IContainerRegistry
{
    /// <summary>A new TTo at each resolve.</summary>
    IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

    IContainerRegistry Register<TFrom, TTo>(string name) where TTo : TFrom;

    IContainerRegistry Register<T>(Func<IContainerProvider, object> factoryMethod);

    /// <summary>One TTo, made at the first resolve.</summary>
    IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

    IContainerRegistry RegisterSingleton<T>() where T : notnull;

    IContainerRegistry RegisterSingleton<T>(Func<IContainerProvider, object> factoryMethod);

    IContainerRegistry RegisterInstance<T>(T instance);

    bool IsRegistered<T>();
}

public static class ContainerProviderExtensions
{
    public static T Resolve<T>(this IContainerProvider containerProvider) => (T)containerProvider.Resolve(typeof(T));
}

/// <summary>
/// Collects registrations in a service collection and builds the provider at the next resolve after a registration,
/// so modules may register after the first resolves. Singletons keep their instance across such rebuilds.
/// </summary>
public sealed class ContainerExtension : IContainerRegistry, IContainerProvider
{
    private readonly IServiceCollection _services = new ServiceCollection();
    private readonly Lock _gate = new();
    private ServiceProvider? _provider;

    public ContainerExtension()
    {
        RegisterInstance<IContainerProvider>(this);
        RegisterInstance<IContainerRegistry>(this);
    }

    public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        => Add(ServiceDescriptor.Transient(typeof(TFrom), typeof(TTo)));

    public IContainerRegistry Register<TFrom, TTo>(string name) where TTo : TFrom
        => Add(ServiceDescriptor.KeyedTransient(typeof(TFrom), name, typeof(TTo)));

    public IContainerRegistry Register<T>(Func<IContainerProvider, object> factoryMethod)
        => Add(ServiceDescriptor.Transient(typeof(T), _ => factoryMethod(this)));

    public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        => RegisterSingleton<TFrom>(_ => ActivatorUtilities.CreateInstance(Provider, typeof(TTo)));

    public IContainerRegistry RegisterSingleton<T>() where T : notnull => RegisterSingleton<T, T>();

    public IContainerRegistry RegisterSingleton<T>(Func<IContainerProvider, object> factoryMethod)
    {
        object? instance = null;
        var gate = new Lock();
        return Add(ServiceDescriptor.Transient(typeof(T), _ =>
        {
            lock (gate)
                return instance ??= factoryMethod(this);
        }));
    }

    public IContainerRegistry RegisterInstance<T>(T instance) => Add(ServiceDescriptor.Singleton(typeof(T), instance!));

    public bool IsRegistered<T>()
    {
        lock (_gate)
            return _services.Any(d => d.ServiceType == typeof(T));
    }

    public object Resolve(Type type)
    {
        var provider = Provider;
        return provider.GetService(type)
            ?? (type.IsAbstract || type.IsInterface
                ? throw new InvalidOperationException($"{type} is not registered.")
                : ActivatorUtilities.CreateInstance(provider, type));
    }

    public object Resolve(Type type, string name) => Provider.GetRequiredKeyedService(type, name);

    private ServiceProvider Provider
    {
        get
        {
            lock (_gate)
                return _provider ??= _services.BuildServiceProvider();
        }
    }

    private ContainerExtension Add(ServiceDescriptor descriptor)
    {
        lock (_gate)
        {
            _services.Add(descriptor);
            _provider = null;
        }
        return this;
    }
}

/// <summary>
/// The program's container, for code that is not built by it (controls, helpers).
/// </summary>
public static class ContainerLocator
{
    public static IContainerProvider Container { get; private set; } = null!;

    public static void SetContainerExtension(IContainerProvider container) => Container = container;
}
