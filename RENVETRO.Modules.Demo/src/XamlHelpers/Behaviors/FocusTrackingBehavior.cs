/*
 * Attached properties that mirror an element's keyboard focus into a bool. Setting TrackFocus to
 * true hooks GotFocus and LostFocus on a UIElement, and those handlers write true or false into
 * IsFocused. IsFocused binds two-way by default, so a view model can observe focus through it.
 */
using System.Windows;

namespace RENVETRO.Modules.Demo.XamlHelpers.Behaviors;

public static class FocusTrackingBehavior
{
    public static readonly DependencyProperty TrackFocusProperty =
        DependencyProperty.RegisterAttached(
            "TrackFocus",
            typeof(bool),
            typeof(FocusTrackingBehavior),
            new PropertyMetadata(false, OnTrackFocusChanged));

    /// <summary>
    /// Only the focus handlers write this. It has no change callback, so setting it from a binding
    /// does not move focus.
    /// </summary>
    public static readonly DependencyProperty IsFocusedProperty =
        DependencyProperty.RegisterAttached(
            "IsFocused",
            typeof(bool),
            typeof(FocusTrackingBehavior),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static bool GetTrackFocus(DependencyObject obj) => (bool)obj.GetValue(TrackFocusProperty);
    public static void SetTrackFocus(DependencyObject obj, bool value) => obj.SetValue(TrackFocusProperty, value);

    public static bool GetIsFocused(DependencyObject obj) => (bool)obj.GetValue(IsFocusedProperty);
    public static void SetIsFocused(DependencyObject obj, bool value) => obj.SetValue(IsFocusedProperty, value);

    private static void OnTrackFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Targets that are not UIElements have no GotFocus or LostFocus, so TrackFocus can be set
        // on them but does nothing.
        if (d is not UIElement element)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            element.GotFocus += OnGotFocus;
            element.LostFocus += OnLostFocus;
        }
        else
        {
            // Unhooking a handler that was never attached has no effect.
            element.GotFocus -= OnGotFocus;
            element.LostFocus -= OnLostFocus;
        }
    }

    /// <summary>
    /// GotFocus bubbles, so focus entering a child of the tracked element also lands here with the
    /// element as sender and sets IsFocused to true.
    /// </summary>
    private static void OnGotFocus(object sender, RoutedEventArgs e)
    {
        if (sender is DependencyObject obj)
        {
            SetIsFocused(obj, true);
        }
    }

    private static void OnLostFocus(object sender, RoutedEventArgs e)
    {
        if (sender is DependencyObject obj)
        {
            SetIsFocused(obj, false);
        }
    }
}
