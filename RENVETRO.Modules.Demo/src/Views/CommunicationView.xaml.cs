namespace RENVETRO.Modules.Demo.Views;

using RENVETRO.Modules.Demo.XamlHelpers.UserControls;

/// <summary>
/// Interaction logic for CommunicationView.xaml
/// </summary>
public partial class CommunicationView : TabbedFrame
{
    /// <summary>
    /// The base class must match the root element type in CommunicationView.xaml.
    /// </summary>
    public CommunicationView()
    {
        // Named XAML elements are only usable after this call.
        this.InitializeComponent();
    }
}
