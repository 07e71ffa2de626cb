namespace RENVETRO.Modules.Demo.Views;

using RENVETRO.Core.UserControls;

/// <summary>
/// Interaction logic for LicenseView.xaml
/// </summary>
public partial class LicenseView : GenericFrame
{
    /// <summary>
    /// The GenericFrame base class must match the XAML root element type.
    /// </summary>
    public LicenseView()
    {
        // Named XAML elements are only usable after this call.
        this.InitializeComponent();
    }
}
