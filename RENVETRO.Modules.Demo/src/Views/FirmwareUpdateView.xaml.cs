namespace RENVETRO.Modules.Demo.Views;

using RENVETRO.Core.UserControls;

/// <summary>
/// Interaction logic for FirmwareUpdateView.xaml
/// </summary>
public partial class FirmwareUpdateView : GenericFrame
{
    /// <summary>
    /// The GenericFrame base class must match the XAML root element type.
    /// </summary>
    public FirmwareUpdateView()
    {
        // Named XAML elements are only usable after this call.
        this.InitializeComponent();
    }
}
