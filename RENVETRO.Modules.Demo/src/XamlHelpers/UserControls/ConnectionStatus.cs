/*
 * Three connection levels, where Connected is zero, so an unset value reads as Connected.
 */
namespace RENVETRO.Modules.Demo.XamlHelpers.UserControls;

public enum ConnectionStatus
{
    Connected,
    Poor,
    Disconnected,
}
