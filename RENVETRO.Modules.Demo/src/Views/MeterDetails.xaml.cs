/*
 * Code-behind for the meter details view; only loads its XAML.
 */
using System.Windows.Controls;

namespace RENVETRO.Modules.Demo.Views;

public partial class MeterDetails
{
    public MeterDetails()
    {
        InitializeComponent();
    }
}
