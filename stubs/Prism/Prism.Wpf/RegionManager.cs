// Stands in for Prism.Regions.RegionManager and the regions of the Prism.Wpf package, which cannot be had here: only
// the members the code calls. A region is a ContentControl (shows one view: the active one) or an ItemsControl (shows
// all its views) named in XAML with prism:RegionManager.RegionName.
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions;

public sealed class RegionManager(IContainerProvider container) : IRegionManager
{
    public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
        "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

    private readonly Dictionary<string, IRegion> _regions = [];
    private readonly Dictionary<string, List<Type>> _registeredViews = [];

    public static string? GetRegionName(DependencyObject regionTarget) => (string?)regionTarget.GetValue(RegionNameProperty);

    public static void SetRegionName(DependencyObject regionTarget, string? regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

    /// <summary>
    /// The host joins the program's region manager as soon as its XAML names it; a host named again later replaces the
    /// earlier region of that name.
    /// </summary>
    private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is string name && d is ContentControl or ItemsControl && ContainerLocator.Container is { } container)
            ((RegionManager)container.Resolve<IRegionManager>()).AddRegion(name, (Control)d);
    }

    public IReadOnlyDictionary<string, IRegion> Regions => _regions;

    public void RequestNavigate(string regionName, string source, NavigationParameters? navigationParameters = null,
        Action<NavigationResult>? navigationCallback = null)
    {
        if (_regions.TryGetValue(regionName, out var region))
            region.RequestNavigate(source, navigationParameters, navigationCallback);
        else
            Region.Report(new NavigationResult(null, false, new InvalidOperationException($"No region is named {regionName}.")), navigationCallback);
    }

    public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
    {
        if (!_registeredViews.TryGetValue(regionName, out var views))
            _registeredViews[regionName] = views = [];
        views.Add(viewType);
        if (_regions.TryGetValue(regionName, out var region))
            region.Add(ViewModelLocator.WireIfUnset(container.Resolve(viewType)));
        return this;
    }

    private void AddRegion(string name, Control host)
    {
        var region = new Region(name, host, container);
        _regions[name] = region;
        foreach (var viewType in _registeredViews.GetValueOrDefault(name) ?? [])
            region.Add(ViewModelLocator.WireIfUnset(container.Resolve(viewType)));
    }
}

internal sealed class Region(string name, Control host, IContainerProvider container) : IRegion
{
    private readonly List<object> _views = [];

    public string Name { get; } = name;

    public IEnumerable<object> Views => _views;

    public IEnumerable<object> ActiveViews => host is ContentControl contentControl
        ? _views.Where(v => v == contentControl.Content)
        : _views;

    /// <summary>A ContentControl shows the first view added until navigation shows another.</summary>
    public void Add(object view)
    {
        _views.Add(view);
        if (host is ItemsControl itemsControl)
            itemsControl.Items.Add(view);
        else if (host is ContentControl { Content: null })
            Activate(view);
    }

    public void Remove(object view)
    {
        _views.Remove(view);
        if (host is ItemsControl itemsControl)
            itemsControl.Items.Remove(view);
        else if (host is ContentControl contentControl && contentControl.Content == view)
            contentControl.Content = null;
    }

    /// <summary>
    /// Shows an existing view of the registered type that agrees to be the target, else a new one from the container;
    /// the views shown before hear OnNavigatedFrom, the view shown hears OnNavigatedTo (view first, then its
    /// view-model). Views navigated away from stay in the region.
    /// </summary>
    public void RequestNavigate(string source, NavigationParameters? navigationParameters = null,
        Action<NavigationResult>? navigationCallback = null)
    {
        var context = new NavigationContext(this, navigationParameters);
        try
        {
            var viewType = ContainerRegistryExtensions.NavigationTargets.GetValueOrDefault(source);
            var view = _views.FirstOrDefault(v => v.GetType() == viewType && IsNavigationTarget(v, context))
                ?? ViewModelLocator.WireIfUnset(container.Resolve(typeof(object), source));

            foreach (var active in ActiveViews.ToList())
                Notify(active, aware => aware.OnNavigatedFrom(context));
            if (!_views.Contains(view))
                Add(view);
            Activate(view);
            Notify(view, aware => aware.OnNavigatedTo(context));
            Report(new NavigationResult(context, true), navigationCallback);
        }
        catch (Exception e)
        {
            Report(new NavigationResult(context, false, e), navigationCallback);
        }
    }

    private void Activate(object view)
    {
        if (host is ContentControl contentControl)
            contentControl.Content = view;
        else if (host is Selector selector)
            selector.SelectedItem = view;
    }

    private static bool IsNavigationTarget(object view, NavigationContext context)
        => (view as INavigationAware ?? (view as FrameworkElement)?.DataContext as INavigationAware)?.IsNavigationTarget(context) ?? true;

    private static void Notify(object view, Action<INavigationAware> call)
    {
        if (view is INavigationAware aware)
            call(aware);
        if ((view as FrameworkElement)?.DataContext is INavigationAware viewModel && viewModel != view)
            call(viewModel);
    }

    /// <summary>A failed navigation without a callback is written to the trace.</summary>
    internal static void Report(NavigationResult result, Action<NavigationResult>? navigationCallback)
    {
        if (navigationCallback is not null)
            navigationCallback(result);
        else if (result.Error is not null)
            Trace.TraceError($"Navigation failed: {result.Error}");
    }
}
