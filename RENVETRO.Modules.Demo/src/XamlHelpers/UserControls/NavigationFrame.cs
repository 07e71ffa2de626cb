using RENVETRO.Core.UserControls;

namespace RENVETRO.Modules.Demo.XamlHelpers.UserControls;

/// <summary>
/// Preset of the standard frame for the pages shown one after another (discovered devices, meter information).
/// </summary>
public class NavigationFrame : GenericFrame
{
}
