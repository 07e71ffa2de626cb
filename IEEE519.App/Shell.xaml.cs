using System.Windows;

namespace IEEE519.App;

/// <summary>
/// The shell: the view the command line asks for, in "MainRegion".
/// </summary>
public partial class Shell : Window
{
    public Shell()
    {
        InitializeComponent();
    }
}
