/*
 * Code-behind for the multiple-device operations view; only loads its XAML.
 */
using System.Windows.Controls;

namespace RENVETRO.Modules.Demo.Views;

public partial class MultipleDeviceOperations
{
    public MultipleDeviceOperations()
    {
        InitializeComponent();
    }
}
