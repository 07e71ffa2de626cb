/*
 * Builds its control template in code: a DockPanel with the Title presenter docked at the top and
 * a second ContentPresenter filling the rest with the control's Content.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENVETRO.Core.UserControls;

/// <summary>
/// A framed content area with a title above its content.
/// </summary>
public class GenericFrame : ContentControl, IDisposable
{
    /// <summary>
    /// Typed object, so a title can be text or any element; the default null shows nothing.
    /// </summary>
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(object), typeof(GenericFrame), new PropertyMetadata(null));

    public GenericFrame()
    {
        // Set as a local value, which takes precedence over a Template assigned by a style.
        Template = CreateTemplate();
    }

    public object? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public virtual void Dispose()
    {
        // Holds no resources of its own; it only tells the runtime not to finalise the instance,
        // and a subclass can override it to release what it owns.
        GC.SuppressFinalize(this);
    }

    private static ControlTemplate CreateTemplate()
    {
        var panel = new FrameworkElementFactory(typeof(DockPanel));
        var title = new FrameworkElementFactory(typeof(ContentPresenter));
        title.SetValue(DockPanel.DockProperty, Dock.Top);
        title.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(TitleProperty));
        // No binding is set, because a ContentPresenter in a ContentControl template shows the
        // templated parent's Content by default.
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        panel.AppendChild(title);
        panel.AppendChild(content);
        return new ControlTemplate(typeof(GenericFrame)) { VisualTree = panel };
    }
}
