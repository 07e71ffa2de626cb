using System.Windows;
using System.Windows.Controls;

namespace RENVETRO.DialogueService.Navigation;

/// <summary>
/// A decorator that skips measuring and arranging its single child while <see cref="IsLayoutFrozen"/>
/// is set; while frozen it reports no desired size. When unfrozen the child's natural extent is reported normally.
/// </summary>
internal sealed class LayoutFreezingDecorator : Decorator
{
    /// <summary>
    /// Both metadata flags matter: toggling the flag must re-run measure and arrange, or unfreezing
    /// would not show the child's current size.
    /// </summary>
    public static readonly DependencyProperty IsLayoutFrozenProperty = DependencyProperty.Register(
        nameof(IsLayoutFrozen), typeof(bool), typeof(LayoutFreezingDecorator), new FrameworkPropertyMetadata(defaultValue: false, flags: FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

    public bool IsLayoutFrozen
    {
        get { return (bool)GetValue(IsLayoutFrozenProperty); }
        set { SetValue(IsLayoutFrozenProperty, value); }
    }

    protected override Size MeasureOverride(Size constraint)
    {
        // While frozen the child is never measured, so a size change inside it cannot ripple
        // layout up through the dialog.
        if (IsLayoutFrozen)
        {
            return new Size(0, 0);
        }
        var child = Child;
        if (child is null)
        {
            return new Size(0, 0);
        }
        child.Measure(constraint);
        return child.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        if (IsLayoutFrozen)
        {
            // Arrange is skipped too, leaving the child at its last arranged bounds until
            // unfrozen.
            return arrangeSize;
        }
        Child?.Arrange(new Rect(arrangeSize));
        return arrangeSize;
    }
}
