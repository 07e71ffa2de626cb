// Stands in for MahApps.Metro.Controls.HamburgerMenu (MahApps.Metro package, which cannot be had here): only the
// members the code and its XAML use. A side menu: a toggle button above a list of items.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MahApps.Metro.Controls;

/// <summary>
/// The menu button raises <see cref="HamburgerButtonClick"/>, then opens or closes the pane (<see cref="IsPaneOpen"/>);
/// an item click executes <see cref="ItemCommand"/> with the clicked item. While the pane is closed only the glyphs show.
/// </summary>
public class HamburgerMenu : Control
{
    public static readonly DependencyProperty IsPaneOpenProperty = DependencyProperty.Register(
        nameof(IsPaneOpen), typeof(bool), typeof(HamburgerMenu), new PropertyMetadata(false, (d, _) => ((HamburgerMenu)d).ShowItems()));

    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource), typeof(IEnumerable), typeof(HamburgerMenu), new PropertyMetadata(null, (d, _) => ((HamburgerMenu)d).ShowItems()));

    public static readonly DependencyProperty ItemCommandProperty = DependencyProperty.Register(
        nameof(ItemCommand), typeof(ICommand), typeof(HamburgerMenu), new PropertyMetadata(null));

    public static readonly RoutedEvent HamburgerButtonClickEvent = EventManager.RegisterRoutedEvent(
        nameof(HamburgerButtonClick), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(HamburgerMenu));

    private readonly ListBox _items = new();
    private readonly DockPanel _root;

    public HamburgerMenu()
    {
        var button = new Button { Content = "\u2630", HorizontalAlignment = HorizontalAlignment.Left, Width = 48 };
        button.Click += (_, _) =>
        {
            RaiseEvent(new RoutedEventArgs(HamburgerButtonClickEvent, this));
            SetCurrentValue(IsPaneOpenProperty, !IsPaneOpen);
        };
        _items.PreviewMouseLeftButtonUp += (_, e) =>
        {
            if (ItemsControl.ContainerFromElement(_items, (DependencyObject)e.OriginalSource) is ListBoxItem container)
                ExecuteItemCommand(container.DataContext);
        };
        var panel = new DockPanel();
        DockPanel.SetDock(button, Dock.Top);
        panel.Children.Add(button);
        panel.Children.Add(_items);
        AddVisualChild(panel);
        _root = panel;
    }

    public bool IsPaneOpen
    {
        get => (bool)GetValue(IsPaneOpenProperty);
        set => SetValue(IsPaneOpenProperty, value);
    }

    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public ICommand? ItemCommand
    {
        get => (ICommand?)GetValue(ItemCommandProperty);
        set => SetValue(ItemCommandProperty, value);
    }

    public event RoutedEventHandler HamburgerButtonClick
    {
        add => AddHandler(HamburgerButtonClickEvent, value);
        remove => RemoveHandler(HamburgerButtonClickEvent, value);
    }

    private void ExecuteItemCommand(object item)
    {
        if (ItemCommand?.CanExecute(item) == true)
            ItemCommand.Execute(item);
    }

    /// <summary>
    /// An open pane lists the items with their text, a closed one with their glyphs only.
    /// </summary>
    private void ShowItems()
    {
        _items.ItemsSource = ItemsSource?.Cast<object>()
            .Select(item => new ListBoxItem { Content = IsPaneOpen || item is not HamburgerMenuGlyphItem glyph ? item.ToString() : glyph.Glyph, DataContext = item })
            .ToList();
    }

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _root;

    protected override Size MeasureOverride(Size constraint)
    {
        _root.Measure(constraint);
        return _root.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _root.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }
}
