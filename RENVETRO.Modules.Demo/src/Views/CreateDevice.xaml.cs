using System.Windows.Controls;

namespace RENVETRO.Modules.Demo.Views;

/// <summary>
/// Interaction logic for CreateDevice.xaml
/// </summary>
public partial class CreateDevice : UserControl
{ 
    /// <summary>
    /// Has no logic beyond loading the layout defined in XAML.
    /// </summary>
    public CreateDevice()
    {
        InitializeComponent();   
    }
}
