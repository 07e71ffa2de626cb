// Stands in for the view registrations of Prism.Ioc in the Prism.Wpf package, which cannot be had here: only the
// members the program's modules call.
using System.Collections.Concurrent;
using Prism.Mvvm;

namespace Prism.Ioc;

public static class ContainerRegistryExtensions
{
    /// <summary>View type registered for navigation under each name, so a region can find its existing views.</summary>
    internal static readonly ConcurrentDictionary<string, Type> NavigationTargets = new();

    /// <summary>Registers the view for RequestNavigate under the name (default: the view type's name).</summary>
    public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string? name = null)
        where TView : notnull
    {
        name ??= typeof(TView).Name;
        NavigationTargets[name] = typeof(TView);
        return containerRegistry.Register<object, TView>(name);
    }

    /// <summary>As above, with the view-model the view is wired to.</summary>
    public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string? name = null)
        where TView : notnull
    {
        ViewModelLocationProvider.Register<TView, TViewModel>();
        return containerRegistry.RegisterForNavigation<TView>(name);
    }

    /// <summary>Registers the view for IDialogService.ShowDialog under the name (default: the view type's name).</summary>
    public static IContainerRegistry RegisterDialog<TView, TViewModel>(this IContainerRegistry containerRegistry, string? name = null)
        where TView : notnull
    {
        ViewModelLocationProvider.Register<TView, TViewModel>();
        return containerRegistry.Register<object, TView>(name ?? typeof(TView).Name);
    }
}
