/*
 * Routes a selection in a find-results list to the row that owns it. It climbs from the ListBox
 * until an element's DataContext is a GroupRowViewModel, runs that row's SelectFindResultCommand
 * with the selected item, and then clears the selection.
 */
using RENVETRO.DialogueService.ViewModels.DatasetEditor;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RENVETRO.DialogueService.Views
{
   public partial class DatasetEditorDialog
   {
      public DatasetEditorDialog()
      {
         InitializeComponent();
      }

      private void OnFindResultSelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (sender is not ListBox listBox)
         {
            return;
         }

         if (listBox.SelectedItem is not FindResultViewModel findResult)
         {
            return;
         }

         DependencyObject? current = listBox;
         while(current is not null)
         {
            if(current is FrameworkElement element)
            {
               if(element.DataContext is GroupRowViewModel groupRowViewModel)
               {
                  if (groupRowViewModel.SelectFindResultCommand.CanExecute(findResult))
                  {
                     groupRowViewModel.SelectFindResultCommand.Execute(findResult);
                  }
                  // The selection is cleared even if the command cannot run, so picking the same
                  // item again raises SelectionChanged anew; the resulting null selection exits at
                  // the type check above.
                  listBox.SelectedItem = null;
                  return;
               }
            }
            // Falls back to the logical parent when there is no visual parent. The climb ends at
            // null if no row is found, and then the selection is left in place.
            current = VisualTreeHelper.GetParent(current)
               ?? LogicalTreeHelper.GetParent(current);
         }
      }
   }
}
