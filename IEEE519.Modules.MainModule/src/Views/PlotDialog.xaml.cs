/*
 * Code-behind for a dialog view that commits a text box's bound value on Enter and makes spinner
 * buttons step the NumericUpDown they sit inside.
 */
using HandyControl.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TextBox = System.Windows.Controls.TextBox;

namespace IEEE519.Modules.MainModule.Views {
    public partial class PlotDialog : UserControl {
        public PlotDialog() {
            InitializeComponent();
        }

        /// <summary>
        /// Enter pushes the Text binding to its source at once, without waiting for the box to lose
        /// focus.
        /// </summary>
        private void NumericTextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                var tb = sender as TextBox;
                tb?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }

        private void SpinnerButton_Click(object sender, RoutedEventArgs e) {
            if (sender is RepeatButton btn) {
                DependencyObject parent = btn;
                // Walks up the visual tree and ends at null, doing nothing, if no enclosing
                // NumericUpDown exists.
                while (parent != null && !(parent is NumericUpDown)) {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                if (parent is NumericUpDown ctrl) {
                    // Any button not named PART_IncreaseButton decreases.
                    bool isIncrease = btn.Name == "PART_IncreaseButton";
                    // A zero Increment falls back to 1, so a click still moves the value.
                    double step = ctrl.Increment == 0 ? 1.0 : ctrl.Increment;
                    double newValue = isIncrease ? ctrl.Value + step : ctrl.Value - step;
                    // Clamps to the range, e.g. Value 9.5, step 1, Maximum 10 gives 10.
                    ctrl.Value = Math.Max(ctrl.Minimum, Math.Min(ctrl.Maximum, newValue));
                }
            }
        }
    }
}
