using System.Windows;
using Prism.Ioc;
using Prism.Services.Dialogs;
using RENVETRO.DialogueService;
using RENVETRO.Services.Interfaces.DialogService;

namespace RENVETRO.Modules.Demo;

/// <summary>
/// The messages the module's view-models show through Prism's dialog service.
/// </summary>
public static class DialogServiceMessages
{
    /// <summary>
    /// Tells that no device was created (no model chosen, or the repository made none).
    /// </summary>
    public static void ShowDeviceCreationImpossibleMessage(this IDialogService dialogService)
        => _ = dialogService.ShowDialogAsync("Device not created",
            "The device could not be created. Choose its model and check its connection settings.", MessageBoxImage.Error);

    /// <summary>
    /// Shows the error through the program's <see cref="ICustomDialogService"/>.
    /// </summary>
    public static Task ShowErrorAsync(this IDialogService dialogService, string message)
        => ContainerLocator.Container.Resolve<ICustomDialogService>().ShowErrorAsync(message);
}
