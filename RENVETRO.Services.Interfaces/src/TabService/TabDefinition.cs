namespace RENVETRO.Services.Interfaces.TabService;

/// <summary>
/// Defines a tab with its header text, associated view type, and display order.
/// </summary>
/// <param name="Header">The tab header text.</param>
/// <param name="ViewType">The type of view associated with this tab.</param>
/// <param name="Order">The display order of the tab. Lower values are displayed first.</param>
public record TabDefinition(string Header, Type ViewType, int Order);
