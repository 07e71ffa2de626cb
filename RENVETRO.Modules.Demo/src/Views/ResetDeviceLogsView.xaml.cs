using RENVETRO.Modules.Demo.XamlHelpers.UserControls;

namespace RENVETRO.Modules.Demo.Views;
/// <summary>
/// Interaction logic for ResetDeviceLogsView.xaml
/// </summary>
public partial class ResetDeviceLogsView : TabbedFrame
{
    #region Public Constructors
    /// <summary>Initializes a new instance of the <see cref="ResetDeviceLogsView"/> class.</summary>
    public ResetDeviceLogsView() => InitializeComponent();
    #endregion
}
