namespace RENVETRO.Modules.Demo.Views;

using RENVETRO.Modules.Demo.XamlHelpers.UserControls;

/// <summary>
/// Interaction logic for MeterInformation.xaml
/// </summary>
public partial class MeterInformation : NavigationFrame
{
    /// <summary>
    /// The NavigationFrame base class must match the XAML root element type.
    /// </summary>
    public MeterInformation()
    {
        // Named XAML elements are only usable after this call.
        this.InitializeComponent();
    }
}
