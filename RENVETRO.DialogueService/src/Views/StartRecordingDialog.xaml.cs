/*
 * Builds the dialog from its markup and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace RENVETRO.DialogueService.Views
{
   public partial class StartRecordingDialog
   {
      public StartRecordingDialog()
      {
         InitializeComponent();
      }
   }
}
