/*
 * Sizes the hamburger menu 240 wide when open and 48 when closed; a click sets the width opposite
 * to IsPaneOpen as read then.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENVETRO.Modules.Demo.Views;

public partial class Navigation : UserControl
{
    public Navigation()
    {
        InitializeComponent();
        HamburgerMenuControl.Width = HamburgerMenuControl.IsPaneOpen ? 240 : 48;
    }

    private void OnHamburgerButtonClick(object sender, RoutedEventArgs e)
    {
        HamburgerMenuControl.Width = HamburgerMenuControl.IsPaneOpen ? 48 : 240;
    }
}
