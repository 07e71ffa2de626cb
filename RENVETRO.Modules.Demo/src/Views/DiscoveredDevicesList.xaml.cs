namespace RENVETRO.Modules.Demo.Views;

using RENVETRO.Modules.Demo.XamlHelpers.UserControls;

/// <summary>
/// Interaction logic for DiscoveredDevicesList.xaml
/// </summary>
public partial class DiscoveredDevicesList : NavigationFrame
{
    /// <summary>
    /// The NavigationFrame base class must match the XAML root element type.
    /// </summary>
    public DiscoveredDevicesList()
    {
        // Named XAML elements are only usable after this call.
        this.InitializeComponent();
    }
}
