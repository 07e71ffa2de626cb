namespace RENVETRO.Modules.Demo.Views;

using RENVETRO.Modules.Demo.XamlHelpers.UserControls;

/// <summary>
/// Interaction logic for MeasurementsView.xaml
/// </summary>
public partial class MeasurementsView : TabbedFrame
{
    /// <summary>
    /// The base class must match the root element type in MeasurementsView.xaml.
    /// </summary>
    public MeasurementsView()
    {
        // Named XAML elements are only usable after this call.
        this.InitializeComponent();
    }
}
