namespace RENVETRO.Modules.Demo.Views;

using RENVETRO.Modules.Demo.XamlHelpers.UserControls;

/// <summary>
/// Interaction logic for DatasetManagerView.xaml
/// </summary>
public partial class DatasetManagerView : TabbedFrame
{
    /// <summary>
    /// The base class must match the root element type in DatasetManagerView.xaml.
    /// </summary>
    public DatasetManagerView()
    {
        // Named XAML elements are only usable after this call.
        this.InitializeComponent();
    }
}
