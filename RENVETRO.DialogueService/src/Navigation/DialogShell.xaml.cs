using System.Windows;
using System.Windows.Controls;

namespace RENVETRO.DialogueService.Navigation;

/// <summary>
/// Shell control of a dialog. Owns the dialog-navigation host and displays the current outer view.
/// </summary>
internal sealed partial class DialogShell : UserControl
{
    public DialogShell()
    {
        InitializeComponent();
        // The host is created once per shell and never replaced, so bindings to it stay valid for
        // the shell's lifetime.
        Host = new NavigationHost();
    }

    // ── outer view ────────────────────────────────────────────────────────────────────────────

    public static readonly DependencyProperty OuterViewProperty = DependencyProperty.Register(
        nameof(OuterView), typeof(FrameworkElement), typeof(DialogShell), new PropertyMetadata(default(FrameworkElement)));

    /// <summary>
    /// The XAML presenter binds to this property through its UserControl ancestor; setting it swaps
    /// the displayed view.
    /// </summary>
    public FrameworkElement OuterView
    {
        get { return (FrameworkElement)GetValue(OuterViewProperty); }
        set { SetValue(OuterViewProperty, value); }
    }

    public NavigationHost Host { get; }
}
