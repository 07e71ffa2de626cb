/*
 * Clears a list box's selection after every change, so items act as one-shot clicks and stay
 * unselected.
 */
using System.Windows.Controls;

namespace RENVETRO.Modules.Demo.Views;

public partial class DeviceDiscoveryView
{
    public DeviceDiscoveryView()
    {
        InitializeComponent();
    }

    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox listBox) listBox.SelectedIndex = -1;
    }
}
