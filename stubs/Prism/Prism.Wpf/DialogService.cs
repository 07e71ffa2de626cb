// Stands in for Prism.Services.Dialogs.DialogService of the Prism.Wpf package, which cannot be had here: only the
// members the code calls.
using System.Windows;
using System.Windows.Data;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Services.Dialogs;

/// <summary>
/// Shows the view registered with RegisterDialog in a modal window titled by its view-model, which must be
/// IDialogAware. The window closes when the view-model raises RequestClose (if CanCloseDialog allows); closing it
/// otherwise gives ButtonResult.None.
/// </summary>
public sealed class DialogService(IContainerProvider container) : IDialogService
{
    public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
    {
        var view = (FrameworkElement)ViewModelLocator.WireIfUnset(container.Resolve(typeof(object), name));
        if (view.DataContext is not IDialogAware viewModel)
            throw new InvalidOperationException($"The view-model of dialog {name} must implement {nameof(IDialogAware)}.");

        var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
            ?? (Application.Current?.MainWindow is { IsVisible: true } main ? main : null);
        var window = new Window
        {
            Content = view,
            DataContext = viewModel,
            Owner = owner,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner
        };
        window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)));

        IDialogResult? result = null;
        void OnRequestClose(IDialogResult requested)
        {
            result = requested;
            window.Close();
        }
        viewModel.RequestClose += OnRequestClose;
        window.Closing += (_, e) =>
        {
            if (viewModel.CanCloseDialog())
                return;
            e.Cancel = true;
            result = null;
        };
        window.Closed += (_, _) =>
        {
            viewModel.RequestClose -= OnRequestClose;
            viewModel.OnDialogClosed();
            callback(result ?? new DialogResult(ButtonResult.None));
        };

        viewModel.OnDialogOpened(parameters);
        window.ShowDialog();
    }
}
