/*
 * Code-behind for the data log view: once its DataGrid loads, it hides the button whose Width is
 * bound to CellsPanelHorizontalOffset.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace RENVETRO.Modules.Demo.Views;

public partial class DataLogs
{
    public DataLogs()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Breadth-first walk of the visual tree that yields every descendant of type T but not the
    /// parent itself. It runs lazily, so the walk stops when the caller stops enumerating, and a
    /// null parent yields nothing.
    /// </summary>
    private static IEnumerable<T> FindChildren<T>(DependencyObject parent) where T : DependencyObject
    {
        if (parent == null) yield break;
        Queue<DependencyObject> queue = new();
        queue.Enqueue(parent);

        while (queue.Count > 0)
        {
            DependencyObject current = queue.Dequeue();
            if (current == null) continue;
            int childCount = VisualTreeHelper.GetChildrenCount(current);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(current, i);
                if (child is T result) yield return result;
                queue.Enqueue(child);
            }
        }
    }

    /// <summary>
    /// Stops at the first matching button, which gets width 0 and is hidden; buttons that don't
    /// match are searched again recursively.
    /// </summary>
    private static void FindAndAdjustButtonWithSpecialBinding(DependencyObject parent)
    {
        foreach (Button button in FindChildren<Button>(parent))
        {
            if (BindingOperations.GetBinding(button, WidthProperty) is { Path.Path: "CellsPanelHorizontalOffset" })
            {
                button.Width = 0;
                button.Visibility = Visibility.Hidden;
                return;
            }

            FindAndAdjustButtonWithSpecialBinding(button);
        }
    }

    private void DataGrid_Loaded(object sender, RoutedEventArgs e)
    {
        FindAndAdjustButtonWithSpecialBinding(sender as DependencyObject);
    }
}
