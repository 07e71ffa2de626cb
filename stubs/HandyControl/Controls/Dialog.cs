// Stands in for HandyControl.Controls.Dialog of the HandyControl package, which cannot be had here: only the members
// the code calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace HandyControl.Controls;

/// <summary>
/// A dialog over a window: its content is centred on a dimmed layer (which takes the clicks meant for the window) in
/// the adorner layer of the element registered for the token, or of the active window (else the main window) when the
/// token is empty. It stays until <see cref="Close"/>.
/// </summary>
public class Dialog : ContentControl
{
    private static readonly Dictionary<string, FrameworkElement> Containers = [];

    private AdornerLayer? _layer;
    private Adorner? _adorner;

    public bool IsClosed { get; private set; }

    /// <summary>Raised once, by <see cref="Close"/>.</summary>
    internal event Action? Closed;

    /// <summary>
    /// Dialogs shown with <paramref name="token"/> go over <paramref name="element"/> (a window: over its content).
    /// </summary>
    public static void Register(string token, FrameworkElement element) => Containers[token] = element;

    public static Dialog Show<T>(string token = "") where T : new() => Show(new T()!, token);

    /// <summary>
    /// Throws InvalidOperationException when there is no such element, or it has no adorner layer.
    /// </summary>
    public static Dialog Show(object content, string token = "")
    {
        var host = Host(token);
        var adorned = host is Window window ? window.Content as UIElement : host;
        var layer = adorned is null ? null : AdornerLayer.GetAdornerLayer(adorned);
        if (layer is null)
            throw new InvalidOperationException(string.IsNullOrEmpty(token)
                ? "There is no window to show the dialog in."
                : $"No element with an adorner layer is registered for the dialog token '{token}'.");

        var dialog = new Dialog { Content = content };
        dialog._layer = layer;
        dialog._adorner = new DialogAdorner(adorned!, dialog);
        layer.Add(dialog._adorner);
        return dialog;
    }

    public void Close()
    {
        if (IsClosed)
            return;
        IsClosed = true;
        _layer?.Remove(_adorner);
        Closed?.Invoke();
    }

    private static FrameworkElement? Host(string token)
    {
        if (!string.IsNullOrEmpty(token))
            return Containers.GetValueOrDefault(token);
        var application = Application.Current;
        return application?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application?.MainWindow;
    }

    /// <summary>
    /// Covers the adorned element with a dimmed layer holding the dialog.
    /// </summary>
    private sealed class DialogAdorner : Adorner
    {
        private readonly Grid _layer;

        public DialogAdorner(UIElement adornedElement, Dialog dialog) : base(adornedElement)
        {
            _layer = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
            _layer.Children.Add(new Border
            {
                Background = SystemColors.WindowBrush,
                Padding = new Thickness(16),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = dialog
            });
            AddVisualChild(_layer);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _layer;

        protected override Size MeasureOverride(Size constraint)
        {
            _layer.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _layer.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
