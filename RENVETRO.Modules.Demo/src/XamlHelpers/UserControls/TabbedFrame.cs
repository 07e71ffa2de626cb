/*
 * Builds a tabbed frame from TabDefinitions. Each definition's view type is resolved from the
 * Prism container in Order and kept in _tabViews, and a TabControl of headers becomes the Title
 * while the selected view becomes Content. SelectedTabIndex is bound two-way to that TabControl,
 * so a click or an assignment swaps Content, the action bar content and the
 * Read/Send/message/banner bindings over to the new view's view model. Once the frame is loaded,
 * view models implementing ITabbedContent are activated one by one with DeviceId and ViewMode. A
 * rebuild or Dispose cancels any activation still running and deactivates them.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using RENVETRO.Core.Mvvm;
using RENVETRO.Core.UserControls;
using RENVETRO.Services.Interfaces.TabService;
using Prism.Ioc;
using Prism.Mvvm;

namespace RENVETRO.Modules.Demo.XamlHelpers.UserControls;

/// <summary>
/// Preset of the standard frame that displays a banner, a TabControl and Read/Send
/// action bar in a single user control
/// </summary>
public class TabbedFrame : GenericFrame
{
    /// <summary>
    /// Views in definition Order; indexes here match TabControl item indexes and SelectedTabIndex.
    /// </summary>
    private readonly List<FrameworkElement> _tabViews = new();
    /// <summary>
    /// A new source is created for each build. Cancelling it stops an activation pass started for
    /// an earlier set of tabs.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Gates OnSelectedTabIndexChanged, so selection changes made before the views exist do
    /// nothing.
    /// </summary>
    private bool _tabsBuilt;
    /// <summary>
    /// Until this is set, UpdateSelectedTab sends no selection calls, so view models hear about
    /// selection only after activation.
    /// </summary>
    private bool _tabsActivated;
    /// <summary>
    /// Set when ActivateTabViewModelsAsync starts, so a second Loaded during activation does not
    /// start it again.
    /// </summary>
    private bool _activationStarted;
    /// <summary>
    /// Index of the view model that last got OnTabSelected; -1 means none has been notified yet.
    /// </summary>
    private int _shownTabIndex = -1;
    private bool _isLoaded;
    /// <summary>
    /// Set when TabDefinitions changes before Loaded, so that OnLoaded builds once.
    /// </summary>
    private bool _pendingBuild;

    // Set with SetTabActionBarContent(tabView, content)
    public static readonly DependencyProperty TabActionBarContentProperty = DependencyProperty.RegisterAttached(
        "TabActionBarContent", typeof(object), typeof(TabbedFrame), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Attach this to a tab's view. While that tab is shown, SwitchToActiveTab puts this content in
    /// the action bar and gives it the view's DataContext.
    /// </summary>
    public static void SetTabActionBarContent(DependencyObject element, object? value)
    {
        element.SetValue(TabActionBarContentProperty, value);
    }

    public static object? GetTabActionBarContent(DependencyObject element)
    {
        return element.GetValue(TabActionBarContentProperty);
    }

    /// <summary>
    /// Like InfoMessage, ReadCommand and SendCommand, this is re-bound to the shown tab's view
    /// model by BindToActiveTabViewModel. That replaces any value or binding set on the frame
    /// itself.
    /// </summary>
    public BannerType BannerType
    {
        get => (BannerType)GetValue(BannerTypeProperty);
        set => SetValue(BannerTypeProperty, value);
    }
    public static readonly DependencyProperty BannerTypeProperty = DependencyProperty.Register(
        nameof(BannerType), typeof(BannerType), typeof(TabbedFrame), new PropertyMetadata(BannerType.Info));

    public string InfoMessage
    {
        get => (string)GetValue(InfoMessageProperty);
        set => SetValue(InfoMessageProperty, value);
    }
    public static readonly DependencyProperty InfoMessageProperty =
        DependencyProperty.Register(nameof(InfoMessage), typeof(string), typeof(TabbedFrame));

    public ICommand? ReadCommand
    {
        get => (ICommand?)GetValue(ReadCommandProperty);
        set => SetValue(ReadCommandProperty, value);
    }
    public static readonly DependencyProperty ReadCommandProperty =
        DependencyProperty.Register(nameof(ReadCommand), typeof(ICommand), typeof(TabbedFrame));

    public ICommand? SendCommand
    {
        get => (ICommand?)GetValue(SendCommandProperty);
        set => SetValue(SendCommandProperty, value);
    }
    public static readonly DependencyProperty SendCommandProperty =
        DependencyProperty.Register(nameof(SendCommand), typeof(ICommand), typeof(TabbedFrame));

    public bool ShowActionBar
    {
        get => (bool)GetValue(ShowActionBarProperty);
        set => SetValue(ShowActionBarProperty, value);
    }
    public static readonly DependencyProperty ShowActionBarProperty = DependencyProperty.Register(
        nameof(ShowActionBar), typeof(bool), typeof(TabbedFrame), new PropertyMetadata(true));

    /// <summary>
    /// Replaces the Read/Send buttons of the action bar with custom content
    /// </summary>
    public object? ActionBarContent
    {
        get => GetValue(ActionBarContentProperty);
        set => SetValue(ActionBarContentProperty, value);
    }
    public static readonly DependencyProperty ActionBarContentProperty =
        DependencyProperty.Register(nameof(ActionBarContent), typeof(object), typeof(TabbedFrame));

    public bool ShowInfoBanner
    {
        get => (bool)GetValue(ShowInfoBannerProperty);
        set => SetValue(ShowInfoBannerProperty, value);
    }
    public static readonly DependencyProperty ShowInfoBannerProperty = DependencyProperty.Register(
        nameof(ShowInfoBanner), typeof(bool), typeof(TabbedFrame), new PropertyMetadata(true));

    public bool IsContentScrollable
    {
        get => (bool)GetValue(IsContentScrollableProperty);
        set => SetValue(IsContentScrollableProperty, value);
    }
    public static readonly DependencyProperty IsContentScrollableProperty = DependencyProperty.Register(
        nameof(IsContentScrollable), typeof(bool), typeof(TabbedFrame), new PropertyMetadata(true));

    public IReadOnlyList<TabDefinition>? TabDefinitions
    {
        get => (IReadOnlyList<TabDefinition>?)GetValue(TabDefinitionsProperty);
        set => SetValue(TabDefinitionsProperty, value);
    }
    /// <summary>
    /// Only assigning a new list runs the callback. Changing the same list in place builds nothing.
    /// </summary>
    public static readonly DependencyProperty TabDefinitionsProperty = DependencyProperty.Register(
        nameof(TabDefinitions), typeof(IReadOnlyList<TabDefinition>), typeof(TabbedFrame),
        new PropertyMetadata(null, OnTabDefinitionsChanged));

    public int SelectedTabIndex
    {
        get => (int)GetValue(SelectedTabIndexProperty);
        set => SetValue(SelectedTabIndexProperty, value);
    }
    /// <summary>
    /// The default of 0 shows the first tab in Order. Two-way by default, so a view model can both
    /// follow and set the shown tab.
    /// </summary>
    public static readonly DependencyProperty SelectedTabIndexProperty = DependencyProperty.Register(
        nameof(SelectedTabIndex), typeof(int), typeof(TabbedFrame),
        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTabIndexChanged));

    public int DeviceId
    {
        get => (int)GetValue(DeviceIdProperty);
        set => SetValue(DeviceIdProperty, value);
    }
    /// <summary>
    /// Read once when an activation pass starts and handed to every ActivateAsync. Later changes do
    /// not re-activate tabs.
    /// </summary>
    public static readonly DependencyProperty DeviceIdProperty = DependencyProperty.Register(
        nameof(DeviceId), typeof(int), typeof(TabbedFrame), new PropertyMetadata(0));

    public string? ViewMode
    {
        get => (string?)GetValue(ViewModeProperty);
        set => SetValue(ViewModeProperty, value);
    }
    public static readonly DependencyProperty ViewModeProperty =
        DependencyProperty.Register(nameof(ViewMode), typeof(string), typeof(TabbedFrame));

    static TabbedFrame()
    {
        // Makes WPF look up a default style keyed by TabbedFrame rather than the base class's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TabbedFrame), new FrameworkPropertyMetadata(typeof(TabbedFrame)));
    }

    public TabbedFrame()
    {
        // GenericFrame sets its own template; clearing it lets the default style of Themes/Generic.xaml apply.
        ClearValue(TemplateProperty);
        // Building and activation wait for Loaded, because OnTabDefinitionsChanged defers its work
        // until _isLoaded is set.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void DeactivateTabViewModels()
    {
        // Every view model implementing ITabbedContent is deactivated, whether or not its
        // activation ran or finished.
        foreach (ITabbedContent tabbed in GetTabsViewModels())
        {
            tabbed.Deactivate();
        }
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        _isLoaded = true;

        // Covers definitions set before the control was loaded. BuildTabs clears
        // _activationStarted, so the check below activates the new tabs.
        if (_pendingBuild)
        {
            _pendingBuild = false;
            BuildTabs();
        }

        // A later Loaded, such as after Unloaded and a reattach, does not activate again, because
        // _activationStarted stays set until the next BuildTabs.
        if (!_activationStarted && _tabViews.Count > 0)
        {
            await ActivateTabViewModelsAsync();
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Only the flag is cleared. Tab view models stay active across Unloaded until a rebuild or
        // Dispose.
        _isLoaded = false;
    }

    private static void OnTabDefinitionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TabbedFrame frame)
        {
            return;
        }

        // Building before Loaded is deferred to OnLoaded, which activates the built tabs; after
        // Loaded the new tabs are activated here.
        if (frame._isLoaded)
        {
            frame.BuildTabs();

            if (frame._tabViews.Count > 0)
            {
                // Not awaited. A later rebuild or Dispose stops it through the cancellation source
                // BuildTabs created.
                _ = frame.ActivateTabViewModelsAsync();
            }
        }
        else
        {
            frame._pendingBuild = true;
        }
    }

    private static void OnSelectedTabIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Fires on TabControl selection change (two-way binding) and on programmatic assignment.
        if (d is TabbedFrame { _tabsBuilt: true } frame)
        {
            // Swaps the view, action bar and bindings, then sends selection calls if activation
            // has finished.
            frame.SwitchToActiveTab();
        }
    }

    private void BuildTabs()
    {
        // Cancelling first stops an activation loop from the previous build before its view models
        // are deactivated below.
        if (_cancellationTokenSource is not null)
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = null;
        }

        // Deactivation reads the old views from _tabViews, so it has to run before Clear.
        DeactivateTabViewModels();
        _tabViews.Clear();

        _tabsBuilt = false;
        _tabsActivated = false;
        _activationStarted = false;
        _shownTabIndex = -1;

        IReadOnlyList<TabDefinition>? definitions = TabDefinitions;

        if (definitions is not { Count: > 0 })
        {
            return;
        }

        _cancellationTokenSource = new CancellationTokenSource();

        // OrderBy is stable, so definitions with equal Order keep their list order. The spread
        // takes a separate snapshot.
        IEnumerable<TabDefinition> orderedDefinitions = [.. definitions.OrderBy(d => d.Order)];

        IContainerProvider containerProvider = ContainerLocator.Container;

        // Removals go to this copy, so the collection being enumerated below never changes. For
        // example, with Orders 2, 1 and 3 and the Order-1 view failing to resolve, both _tabViews
        // and the headers hold 2 then 3 at indexes 0 and 1.
        var orderedDefinitionsList = orderedDefinitions.ToList();
        
        foreach (TabDefinition tabDefinition in orderedDefinitions)
        {
            // A type that does not resolve to a FrameworkElement is skipped with its header, so tab
            // indexes stay in step with _tabViews.
            var view = containerProvider.Resolve(tabDefinition.ViewType) as FrameworkElement;

            if (view is null)
            {
                orderedDefinitionsList.Remove(tabDefinition);
                continue;
            }

            // Prism wires a view model into DataContext; only view models implementing
            // ITabbedContent are activated and deactivated.
            ViewModelLocator.SetAutoWireViewModel(view, true);

            _tabViews.Add(view);
        }
        
        BuildTabHeaderControl(orderedDefinitionsList);

        // Set before SwitchToActiveTab, so selection changes from now on swap the view.
        _tabsBuilt = true;

        // Shows the tab at SelectedTabIndex. Selection calls wait, since _tabsActivated was just
        // cleared.
        SwitchToActiveTab();
    }

    private void BuildTabHeaderControl(List<TabDefinition> orderedDefinitions)
    {
        // Each build creates a new TabControl that replaces the previous one in Title.
        var tabControl = new TabControl();

        if (TryFindResource("TabControlCustom") is Style tabControlStyle)
        {
            tabControl.Style = tabControlStyle;
        }

        var selectionBinding = new Binding(nameof(SelectedTabIndex))
        {
            Source = this,
            Mode = BindingMode.TwoWay
        };

        // Two-way, so a header click writes SelectedTabIndex, and its change callback swaps the
        // shown view.
        tabControl.SetBinding(Selector.SelectedIndexProperty, selectionBinding);

        Style? tabItemStyle = TryFindResource("TabItemCustom") as Style;


        // One header per resolved definition, in the same order as _tabViews, so a TabControl
        // index is a _tabViews index.
        foreach (TabDefinition tabDefinition in orderedDefinitions)
        {
            var item = new TabItem()
            {
                Header = tabDefinition.Header,
                Style = tabItemStyle
            };
            
            tabControl.Items.Add(item);
        }


        // SetCurrentValue changes the value without removing a binding on Title.
        SetCurrentValue(TitleProperty, tabControl);
    }

    private void SwitchToActiveTab()
    {
        int index = SelectedTabIndex;

        // An out-of-range index, such as -1 when the TabControl has no selection, leaves the
        // current view shown.
        if (index < 0 || index >= _tabViews.Count)
        {
            return;
        }

        FrameworkElement activeView = _tabViews[index];

        SetCurrentValue(ContentControl.ContentProperty, activeView);
        
        var barContent =  GetTabActionBarContent(activeView);
        
        // The bar content is given the view's DataContext so its bindings resolve against the
        // tab's view model.
        if (barContent is FrameworkElement barContentElement)
        {
            barContentElement.DataContext = activeView.DataContext;
        }
        
        // Null when the tab attached nothing, which clears bar content left by the previous tab.
        SetCurrentValue(ActionBarContentProperty, barContent);

        BindToActiveTabViewModel(activeView);

        UpdateSelectedTab(index);
    }

    private void UpdateSelectedTab(int newIndex)
    {
        // After activation, switching from tab 0 to tab 2 deselects 0 and selects 2. Setting 2
        // again while 2 is shown sends nothing.
        if (!_tabsActivated || newIndex == _shownTabIndex)
        {
            return;
        }

        // Only view models implementing ITabSelectionAware are told.
        if (_shownTabIndex >= 0 && _shownTabIndex < _tabViews.Count
            && _tabViews[_shownTabIndex].DataContext is ITabSelectionAware previouslyShown)
        {
            previouslyShown.OnTabDeselected();
        }

        _shownTabIndex = newIndex;

        if (_tabViews[newIndex].DataContext is ITabSelectionAware shown)
        {
            shown.OnTabSelected();
        }
    }

    private void BindToActiveTabViewModel(FrameworkElement activeView)
    {
        object? viewModel = activeView.DataContext;

        // A view with no DataContext keeps whatever bindings the previous tab set.
        if (viewModel is null)
        {
            return;
        }

        // These bind by property name against the view model object, so they follow its later
        // property changes. Any object exposing those names binds, whether or not it implements
        // ITabbedContent.
        SetBinding(ReadCommandProperty, new Binding(nameof(ITabbedContent.ReadFromDeviceCommand)) { Source = viewModel });
        SetBinding(SendCommandProperty, new Binding(nameof(ITabbedContent.WriteToDeviceCommand)) { Source = viewModel });
        SetBinding(InfoMessageProperty, new Binding(nameof(ITabbedContent.StatusMessage)) { Source = viewModel });
        // An IsOnline of true gives Success; false or null gives Error.
        SetBinding(BannerTypeProperty, new Binding(nameof(ITabbedContent.IsOnline))
        {
            Source = viewModel,
            Converter = OnlineToBannerTypeConverter.Default
        });
    }

    /// <summary>
    /// _tabsActivated is set only once every view model has finished ActivateAsync.
    /// </summary>
    private async Task ActivateTabViewModelsAsync()
    {
        // Set before the first await, so a Loaded that arrives during activation sees it and does
        // not start another pass.
        _activationStarted = true;

        // Captured once, so cancelling this build's source stops this loop even after BuildTabs
        // has replaced the source.
        CancellationToken token = _cancellationTokenSource?.Token ?? CancellationToken.None;

        // Read once, so every view model gets the same DeviceId and ViewMode even if they change
        // mid-pass.
        int deviceId = DeviceId;
        string? viewMode = ViewMode;

        // ToArray takes a snapshot, since BuildTabs can clear _tabViews while this loop awaits.
        foreach (ITabbedContent tabbed in GetTabsViewModels().ToArray())
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            // View models are activated one at a time in tab order. Cancellation is checked only
            // between calls, so an ActivateAsync already running is not interrupted.
            await tabbed.ActivateAsync(deviceId, viewMode);
        }

        if (token.IsCancellationRequested)
        {
            return;
        }

        // A cancelled pass returns before this, so the tabs of an old build get no selection
        // calls.
        _tabsActivated = true;

        // Selections made during activation were skipped by UpdateSelectedTab, so the current tab
        // gets OnTabSelected now.
        UpdateSelectedTab(SelectedTabIndex);
    }

    public override void Dispose()
    {
        // Unhooking stops a later Loaded from building or activating after disposal.
        Loaded -= OnLoaded;
        Unloaded -= OnUnloaded;

        // Stops an activation still running, so no view model is activated or selected after it
        // is deactivated below.
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;

        DeactivateTabViewModels();

        base.Dispose();
    }

    /// <summary>
    /// Views without a view model, or with one that is not ITabbedContent, are passed over.
    /// </summary>
    private IEnumerable<ITabbedContent> GetTabsViewModels()
    {
        // Evaluated lazily, so each enumeration reads the views' current DataContext.
        return _tabViews
            .Select(view => view.DataContext)
            .OfType<ITabbedContent>();
    }

    // true -> BannerType.Success ; anything else -> BannerType.Error
    private sealed class OnlineToBannerTypeConverter : IValueConverter
    {
        /// <summary>
        /// Stateless, so one shared instance serves every banner binding.
        /// </summary>
        public static readonly OnlineToBannerTypeConverter Default = new();

        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is true ? BannerType.Success : BannerType.Error;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
