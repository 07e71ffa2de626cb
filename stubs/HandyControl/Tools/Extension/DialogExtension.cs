// Stands in for HandyControl.Tools.Extension.DialogExtension of the HandyControl package, which cannot be had here:
// only the members the code calls.
using System.Windows;
using HandyControl.Controls;

namespace HandyControl.Tools.Extension;

/// <summary>
/// Works on the view-model of a shown dialog: the DataContext of its content.
/// </summary>
public static class DialogExtension
{
    /// <summary>
    /// Runs <paramref name="configure"/> on the dialog's view-model; throws if it is not a <typeparamref name="TViewModel"/>.
    /// </summary>
    public static Dialog Initialize<TViewModel>(this Dialog dialog, Action<TViewModel> configure)
    {
        configure(GetViewModel<TViewModel>(dialog));
        return dialog;
    }

    /// <summary>
    /// Sets the view-model's CloseAction to close the dialog; the task completes with the view-model's Result once the
    /// dialog is closed. A view-model that is no <see cref="IDialogResultable{T}"/> faults the task.
    /// </summary>
    public static Task<TResult> GetResultAsync<TResult>(this Dialog dialog)
    {
        var completion = new TaskCompletionSource<TResult>();
        try
        {
            var viewModel = GetViewModel<IDialogResultable<TResult>>(dialog);
            if (dialog.IsClosed)
            {
                completion.TrySetResult(viewModel.Result);
            }
            else
            {
                dialog.Closed += () => completion.TrySetResult(viewModel.Result);
                viewModel.CloseAction = dialog.Close;
            }
        }
        catch (Exception e)
        {
            completion.TrySetException(e);
        }
        return completion.Task;
    }

    private static T GetViewModel<T>(Dialog dialog)
        => dialog.Content is FrameworkElement { DataContext: T viewModel }
            ? viewModel
            : throw new InvalidOperationException($"The dialog's content has no {typeof(T).Name} as its DataContext.");
}
