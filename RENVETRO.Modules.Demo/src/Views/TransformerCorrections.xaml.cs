using System.Windows.Controls;

namespace RENVETRO.Modules.Demo.Views;

/// <summary>
/// The transformer-corrections page: each channel's ratio correction factor beside its phase angle error.
/// </summary>
public partial class TransformerCorrections : UserControl
{
    public TransformerCorrections()
    {
        InitializeComponent();
    }
}
