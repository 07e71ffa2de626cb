/*
 * Chooses an item container style per DiscoveredDeviceInfo: items with SubDeviceScanInfos set get
 * MultiDeviceItemStyle, and all others get SingleDeviceItemStyle.
 */
using RENVETRO.Modules.Demo.Dto;
using System.Windows;
using System.Windows.Controls;

namespace RENVETRO.Modules.Demo.XamlHelpers.TemplateSelectors;

public sealed class FoundDevicesItemStyleSelector : StyleSelector
{
    public Style SingleDeviceItemStyle { get; set; } = null!;
    public Style MultiDeviceItemStyle { get; set; } = null!;
    
    public override Style? SelectStyle(object item, DependencyObject container)
    {
        if (item is not DiscoveredDeviceInfo info) 
        { 
            // Returning null selects no style for items of other types.
            return null; 
        }

        // Only null counts as a single device; the contents of SubDeviceScanInfos are not
        // inspected.
        return info.SubDeviceScanInfos is not null
            ? MultiDeviceItemStyle
            : SingleDeviceItemStyle; 
    }
}
