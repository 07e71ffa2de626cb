using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Prism.Events;
using RENVETRO.Modules.Demo.Events;

namespace RENVETRO.App;

/// <summary>
/// The shell: the navigation tree and the device's side menu on the left, the selected page in "ContentRegion".
/// </summary>
public partial class MainWindow : Window
{
    private readonly IEventAggregator _eventAggregator;

    public MainWindow(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
        InitializeComponent();
    }

    /// <summary>
    /// Key presses outside text boxes are published (a page may take them, e.g. into its filter box).
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.OriginalSource is not TextBoxBase)
            _eventAggregator.GetEvent<KeyPressedEvent>().Publish(e);
    }
}
