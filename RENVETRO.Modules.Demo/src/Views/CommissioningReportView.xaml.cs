namespace RENVETRO.Modules.Demo.Views;

using RENVETRO.Modules.Demo.XamlHelpers.UserControls;

/// <summary>
/// Interaction logic for CommissioningReportView.xaml
/// </summary>
public partial class CommissioningReportView : TabbedFrame
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CommissioningReportView"/> class.
    /// </summary>
    public CommissioningReportView()
    {
        // Loads the content declared in the XAML file; named elements stay null until this call
        // returns.
        this.InitializeComponent();
    }
}
