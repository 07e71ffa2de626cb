/*
 * Turns mouse input on the tree into calls on the DeviceTreeViewModel taken from DataContext,
 * passing it the item view model found in the DataContext of the element under the pointer. A
 * plain click selects through SelectedItemChanged. A Ctrl+click is caught in the preview event and
 * marked handled, so the TreeView does not also change its own selection. A drag starts only after
 * the pointer moves past the system drag distance, and a drop is acted on only when it lands on a
 * group.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENVETRO.Modules.Demo.ViewModels;

namespace RENVETRO.Modules.Demo.Views;

/// <summary>
/// The device tree: a click opens a device, Ctrl+click adds a device to the selection, dragging a node onto a group
/// moves it there; a node's context menu adds a device, renames or deletes.
/// </summary>
public partial class DeviceTree : UserControl
{
    /// <summary>
    /// Holds where the left button went down, relative to Tree. It is set to null once a drag
    /// starts, so one press starts at most one drag.
    /// </summary>
    private Point? _dragStart;

    public DeviceTree()
    {
        InitializeComponent();
    }

    private DeviceTreeViewModel? ViewModel => DataContext as DeviceTreeViewModel;

    /// <summary>
    /// Both element kinds are tried because the mouse source can be a content element, such as a
    /// text run, which is not a FrameworkElement.
    /// </summary>
    private static TreeItemViewModelBase? ItemOf(object source) => (source as FrameworkElement)?.DataContext as TreeItemViewModelBase
                                                                    ?? (source as FrameworkContentElement)?.DataContext as TreeItemViewModelBase;

    private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        => ViewModel?.SelectItem(e.NewValue as TreeItemViewModelBase, false);

    private void Tree_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _dragStart = e.GetPosition(Tree);
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && ItemOf(e.OriginalSource) is DeviceTreeItemViewModel device)
        {
            ViewModel?.SelectItem(device, true);
            e.Handled = true;
        }
    }

    private void Tree_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed || _dragStart is not { } start || ItemOf(e.OriginalSource) is not { } item)
            return;
        var moved = e.GetPosition(Tree) - start;
        // The drag starts only when the move on at least one axis reaches that axis's system
        // minimum. For example, 1 px across and 1 px down stays a click.
        if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            return;
        _dragStart = null;
        DragDrop.DoDragDrop(Tree, item, DragDropEffects.Move);
    }

    private void Tree_Drop(object sender, DragEventArgs e)
    {
        // DoDragDrop was given the item object itself, so the data is stored under the item's
        // runtime type and has to be looked up by each concrete type in turn.
        var source = e.Data.GetData(typeof(DeviceTreeItemViewModel)) as TreeItemViewModelBase
                     ?? e.Data.GetData(typeof(GroupTreeItemViewModel)) as TreeItemViewModelBase;
        if (source is not null && ItemOf(e.OriginalSource) is GroupTreeItemViewModel destination)
            ViewModel?.MoveItem(source, destination);
    }

    private void AddDevice_Click(object sender, RoutedEventArgs e)
    {
        if (ItemOf(sender) is GroupTreeItemViewModel group)
            ViewModel?.AddDevice(group);
    }

    private async void Remove_Click(object sender, RoutedEventArgs e)
    {
        if (ItemOf(sender) is { } item && ViewModel is { } viewModel)
            await viewModel.RemoveAsync(item);
    }
}
