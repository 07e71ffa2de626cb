/*
 * Ties the dialog's width to its host window. On load it finds the containing window, sizes itself
 * once and subscribes to the window's SizeChanged. On unload it removes that handler and drops the
 * window reference.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENVETRO.DialogueService.Views
{
   public partial class CreateReportDialog
   {
      private Window? _window;
      private SizeChangedEventHandler? _sizeChangedHandler;

      public CreateReportDialog()
      {
         InitializeComponent();

         Loaded += OnLoaded;
         Unloaded += OnUnloaded;
      }

      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         _window = Window.GetWindow(this);

         if (_window is null) return;

         // The delegate is stored so OnUnloaded can remove exactly this subscription.
         _sizeChangedHandler = (_, _) => UpdateDialogWidth(_window);

         UpdateDialogWidth(_window);

         _window.SizeChanged += _sizeChangedHandler;
      }

      private void OnUnloaded(object sender, RoutedEventArgs e)
      {
         if (_window is not null && _sizeChangedHandler is not null)
         {
            _window.SizeChanged -= _sizeChangedHandler;
            _sizeChangedHandler = null;
            _window = null;
         }
      }

      private void UpdateDialogWidth(Window window)
      {
         // Width is the smaller of 70% of the window and the window minus 120, but never below
         // MinWidth. A 1000-wide window gives min(700, 880) = 700, while a 300-wide one gives
         // min(210, 180) = 180.
         var maxWidthBasedOnWindow = window.ActualWidth * 0.7;
         var maxWidthWithMargin = window.ActualWidth - 120;

         Width = Math.Max(
            MinWidth,
            Math.Min(
               maxWidthBasedOnWindow,
               maxWidthWithMargin
            )
         );
      }
   }
}
