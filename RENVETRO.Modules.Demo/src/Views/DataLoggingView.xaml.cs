namespace RENVETRO.Modules.Demo.Views;

using RENVETRO.Modules.Demo.XamlHelpers.UserControls;

/// <summary>
/// Interaction logic for DataLoggingView.xaml
/// </summary>
public partial class DataLoggingView : TabbedFrame
{
    /// <summary>
    /// The base class must match the root element type in DataLoggingView.xaml.
    /// </summary>
    public DataLoggingView()
    {
        // Named XAML elements are only usable after this call.
        this.InitializeComponent();
    }
}
