/*
 * A view whose filter box takes keyboard focus when a KeyPressedEvent is published, and whose text
 * narrows the "GroupedItems" collection view. NumericUpDown fields lose their min and max limits
 * while focused, and Enter moves focus away from them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using Prism.Events;
using RENVETRO.Modules.Demo.Events;
using RENVETRO.Modules.Demo.XamlHelpers;

namespace RENVETRO.Modules.Demo.Views;

/// <summary>
/// Interaction logic for BriefInfo.xaml
/// </summary>
public partial class BriefInfo : UserControl
{
    /// <summary>
    /// Registered with a default of true, so IsSyncActive reads true until it is set.
    /// </summary>
    public static readonly DependencyProperty IsSyncActiveProperty =
        DependencyProperty.Register("IsSyncActive", typeof(bool), typeof(BriefInfo), new PropertyMetadata(true));

    public bool IsSyncActive
    {
        get => (bool)GetValue(IsSyncActiveProperty);
        set => SetValue(IsSyncActiveProperty, value);
    }

    public BriefInfo(IEventAggregator eventAggregator)
    {
        InitializeComponent();
        // The subscription token is discarded, so this view stays subscribed for the aggregator's
        // lifetime.
        _ = eventAggregator.GetEvent<KeyPressedEvent>().Subscribe(OnKeyPressed);
    }

    private void OnKeyPressed(KeyEventArgs e)
    {
        if (!FilterTextBox.IsKeyboardFocused)
        {
            // Prism runs subscribers on the publishing thread by default, so the focus change is
            // marshalled to the control's dispatcher.
            Dispatcher.Invoke(() => { FilterTextBox.Focus(); });
        }
    }

    private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        var filterText = FilterTextBox.Text;
        if (Resources["GroupedItems"] is CollectionViewSource groupedItems)
        {
            var view = groupedItems.View;
            // The lambda captures this keystroke's text; items that do not implement IFilterable
            // are always hidden.
            view.Filter = item => 
                item is IFilterable filterable && filterable.MatchesFilter(filterText);
            view.Refresh();
        }
    }

    private void NumericUpDown_GotFocus(object sender, RoutedEventArgs e)
    {
        if (sender is MahApps.Metro.Controls.NumericUpDown numericUpDown)
        {
            // Any value becomes accepted while editing.
            numericUpDown.Minimum = double.MinValue;
            numericUpDown.Maximum = double.MaxValue;
        }
    }

    private void NumericUpDown_EnterUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            if (sender is MahApps.Metro.Controls.NumericUpDown numericUpDown)
            {
                // The sequence down, up, down leaves focus one element below the field, if each
                // move succeeds.
                ShiftFocus(numericUpDown, FocusNavigationDirection.Down);
                ShiftFocus(numericUpDown, FocusNavigationDirection.Up);
                ShiftFocus(numericUpDown, FocusNavigationDirection.Down);
            }
        }
    }

    private static void ShiftFocus(IInputElement? focusedElement, FocusNavigationDirection direction)
    {
        if (focusedElement is UIElement uiElement)
        {
            var traversalRequest = new TraversalRequest(direction);
            if (uiElement.MoveFocus(traversalRequest))
            {
                // Re-asserts keyboard focus on whatever element the traversal just focused.
                _ = Keyboard.Focus(Keyboard.FocusedElement);
            }
        }
    }
}
