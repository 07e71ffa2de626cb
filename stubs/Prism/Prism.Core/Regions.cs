// Stands in for the contracts of Prism.Regions (Prism.Core/Prism.Wpf packages, which cannot be had here): only the
// members the code calls. The region manager and regions themselves are in Prism.Wpf.
using Prism.Common;

namespace Prism.Regions;

public interface IRegionManager
{
    /// <summary>The regions named in the views' XAML, by name.</summary>
    IReadOnlyDictionary<string, IRegion> Regions { get; }

    /// <summary>
    /// Shows in the region the view registered for navigation under <paramref name="source"/>; the callback, if any,
    /// receives the outcome.
    /// </summary>
    void RequestNavigate(string regionName, string source, NavigationParameters? navigationParameters = null,
        Action<NavigationResult>? navigationCallback = null);

    /// <summary>Puts a view of the type in the region when the region appears (at once if it exists).</summary>
    IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
}

public interface IRegion
{
    string Name { get; }

    IEnumerable<object> Views { get; }

    IEnumerable<object> ActiveViews { get; }

    void Add(object view);

    void Remove(object view);

    void RequestNavigate(string source, NavigationParameters? navigationParameters = null,
        Action<NavigationResult>? navigationCallback = null);
}

/// <summary>
/// Implemented by a view or its view-model to take part in navigation.
/// </summary>
public interface INavigationAware
{
    void OnNavigatedTo(NavigationContext navigationContext);

    /// <summary>Whether this existing view is to be shown again for the request instead of a new one.</summary>
    bool IsNavigationTarget(NavigationContext navigationContext);

    void OnNavigatedFrom(NavigationContext navigationContext);
}

public class NavigationParameters : ParametersBase
{
}

public class NavigationContext(IRegion region, NavigationParameters? parameters)
{
    public IRegion Region { get; } = region;

    public NavigationParameters Parameters { get; } = parameters ?? new NavigationParameters();
}

public record NavigationResult(NavigationContext? Context, bool Result, Exception? Error = null);
