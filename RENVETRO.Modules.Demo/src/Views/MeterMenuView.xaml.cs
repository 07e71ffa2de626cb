using RENVETRO.Modules.Demo.ViewModels;
using RENVETRO.Modules.Demo.ViewModels.MeterMenu;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace RENVETRO.Modules.Demo.Views
{
    /// <summary>
    /// This class is the UI for the <see cref="MeterMenuViewModel"/> class.
    /// </summary>
    public partial class MeterMenuView : UserControl
    {
        #region Private Fields
        private Window? _parentWindow;
        private EventHandler? _windowDeactivatedHandler;
        private Popup? _activeSubMenuPopup;
        private DispatcherTimer? _popupCloseTimer;
        #endregion

        #region Public Constructors
        /// <summary>Initializes a new instance of the <see cref="MeterMenuView"/> class.</summary>
        public MeterMenuView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
            // The 150 ms delay lets the pointer travel from the header across the gap into the
            // popup; entering the popup border stops the timer before it ticks.
            _popupCloseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
            _popupCloseTimer.Tick += PopupCloseTimer_Tick;
        }
        #endregion

        #region Private Methods – Window & Focus Management
        /// <summary>Called when the user control is loaded into the visual tree.</summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Window? window = Window.GetWindow(this);
            // Loaded can fire again after re-parenting; returning for the same window avoids
            // subscribing a second handler to Deactivated.
            if (window == null || window == _parentWindow)
            {
                return;
            }

            // Detach from any previous window first, so an old window's deactivation no longer
            // closes these popups.
            UnsubscribeWindowDeactivated();

            _parentWindow = window;
            // The handler is kept in a field so the same delegate instance can be removed later; a
            // fresh lambda would never unsubscribe.
            _windowDeactivatedHandler = (_, _) => CloseAllPopups();
            _parentWindow.Deactivated += _windowDeactivatedHandler;
        }

        /// <summary>Called when the user control is unloaded from the visual tree.</summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeWindowDeactivated();
            // Stop the timer on unload so a pending tick does not run against a control no longer
            // in the tree.
            _popupCloseTimer?.Stop();
        }

        /// <summary>Unsubscribes from the parent window's Deactivated event.</summary>
        private void UnsubscribeWindowDeactivated()
        {
            if (_parentWindow != null && _windowDeactivatedHandler != null)
            {
                _parentWindow.Deactivated -= _windowDeactivatedHandler;
                _windowDeactivatedHandler = null;
                _parentWindow = null;
            }
        }

        /// <summary>Closes all open popups when keyboard focus leaves the menu entirely.</summary>
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool isFocusWithin && !isFocusWithin)
            {
                // Skip closing while a submenu is open: clicking into the popup moves focus out of
                // this control, and closing here would dismiss the submenu before the click lands.
                if (_activeSubMenuPopup == null || !_activeSubMenuPopup.IsOpen)
                {
                    CloseAllPopups();
                }
            }
        }
        #endregion

        #region Private Methods – Group Header Hover / Popup
        /// <summary>Opens the submenu popup on mouse enter for a collapsed, non-toggle group.</summary>
        private void GroupHeaderContainer_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is not Grid container)
            {
                return;
            }

            if (container.DataContext is not MenuGroupViewModel groupVm || !groupVm.HasChildren)
            {
                return;
            }

            if (DataContext is not MeterMenuViewModel viewModel || viewModel.IsMenuExpanded)
            {
                return;
            }

            Popup? popup = FindChildPopup(container, "SubMenuPopup");
            if (popup == null)
            {
                return;
            }

            // Cancel a pending close started by leaving another header, otherwise the newly opened
            // popup would close on the next tick.
            _popupCloseTimer?.Stop();

            // Close any previously open popup
            if (_activeSubMenuPopup != null && _activeSubMenuPopup != popup && _activeSubMenuPopup.IsOpen)
            {
                _activeSubMenuPopup.IsOpen = false;
            }

            // The popup is tracked so leave, click and timer handlers all act on the one currently
            // shown.
            _activeSubMenuPopup = popup;
            popup.IsOpen = true;
        }

        /// <summary>Starts the close timer when the mouse leaves the group header.</summary>
        private void GroupHeaderContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            // The timer starts only when a popup is open, so passing over headers with no submenu
            // schedules nothing.
            if (_activeSubMenuPopup != null && _activeSubMenuPopup.IsOpen)
            {
                _popupCloseTimer?.Start();
            }
        }
        #endregion

        #region Private Methods – Flyout Item Interaction
        /// <summary>Closes the submenu popup when a child item is clicked.</summary>
        private void FlyoutItem_Click(object sender, RoutedEventArgs e)
        {
            _popupCloseTimer?.Stop();

            if (_activeSubMenuPopup != null && _activeSubMenuPopup.IsOpen)
            {
                _activeSubMenuPopup.IsOpen = false;
                _activeSubMenuPopup = null;
            }
        }

        /// <summary>Cancels the close timer while the mouse is over the popup itself.</summary>
        private void SubMenuPopupBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            _popupCloseTimer?.Stop();
        }

        /// <summary>Starts the close timer when the mouse leaves the popup border.</summary>
        private void SubMenuPopupBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_activeSubMenuPopup != null && _activeSubMenuPopup.IsOpen)
            {
                _popupCloseTimer?.Start();
            }
        }
        #endregion

        #region Private Methods – Popup Timer & Cleanup
        /// <summary>Handles the popup close timer. Closes the active popup when the timer elapses.</summary>
        private void PopupCloseTimer_Tick(object? sender, EventArgs e)
        {
            // Stop first so the tick runs once per leave; a DispatcherTimer otherwise repeats
            // every interval.
            _popupCloseTimer?.Stop();

            if (_activeSubMenuPopup != null && _activeSubMenuPopup.IsOpen)
            {
                _activeSubMenuPopup.IsOpen = false;
                _activeSubMenuPopup = null;
            }
        }

        /// <summary>Immediately closes every open popup in the visual tree.</summary>
        private void CloseAllPopups()
        {
            _popupCloseTimer?.Stop();
            // Clear the tracked popup before walking the tree so later leave events do not restart
            // the timer for a popup already closed.
            _activeSubMenuPopup = null;
            ClosePopupsInVisualTree(this);
        }

        /// <summary>Recursively walks the visual tree and closes any open Popup.</summary>
        private static void ClosePopupsInVisualTree(DependencyObject parent)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is Popup popup && popup.IsOpen)
                {
                    popup.IsOpen = false;
                }

                // Recurse into every child, including closed popups, because nested groups may
                // hold open popups deeper in the tree.
                ClosePopupsInVisualTree(child);
            }
        }

        /// <summary>Returns the <see cref="Popup"/> with the given name inside the container Grid.</summary>
        private static Popup? FindChildPopup(Grid container, string popupName)
        {
            // Only direct children of the header Grid are searched; a popup nested deeper returns
            // null and no submenu opens.
            foreach (UIElement child in container.Children)
            {
                if (child is Popup popup && popup.Name == popupName)
                {
                    return popup;
                }
            }

            return null;
        }
        #endregion
    }
}
