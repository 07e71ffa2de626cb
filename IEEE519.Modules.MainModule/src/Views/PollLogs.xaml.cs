/*
 * Hides its host window as soon as the view loads. It then shows or hides the window each time the
 * data context reports a change to CanShowWindow.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace IEEE519.Modules.MainModule.Views
{
    public partial class PollLogs : UserControl
    {
        private const string WindowVisibilityProperty = "CanShowWindow";

        public PollLogs()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window is null)
            {
                // A view loaded without a host window cannot manage its visibility, so loading
                // fails.
                throw new InvalidOperationException();
            }
            window.Visibility = Visibility.Hidden;
            if (DataContext is INotifyPropertyChanged notifier)
            {
                // The handler is attached only if the data context implements change notification
                // at load time. The property is read by reflection, and a missing or non-bool
                // value hides the window.
                notifier.PropertyChanged += (_, args) =>
                {
                    if (args.PropertyName == WindowVisibilityProperty)
                    {
                        // Invoke runs the change on the view's dispatcher thread, since the event
                        // may be raised from another thread.
                        Dispatcher.Invoke(() =>
                        {
                            window.Visibility = notifier.GetType().GetProperty(WindowVisibilityProperty)?.GetValue(notifier) is bool value && value
                                ? Visibility.Visible
                                : Visibility.Hidden;
                        });
                    }
                };
            }
        }
    }
}
