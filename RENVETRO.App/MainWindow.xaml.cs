using System.Windows;

namespace RENVETRO.App;

/// <summary>
/// The shell: the navigation tree on the left, the selected page in "ContentRegion".
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
