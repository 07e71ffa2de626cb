using Microsoft.VisualStudio.Threading;
using RENVETRO.Modules.Demo.ViewModels.RtDataMonitor;
using RENVETRO.Services.Interfaces.RealTime;
using Prism.Ioc;
using System.ComponentModel;
using System.Windows.Controls;

namespace RENVETRO.Modules.Demo.XamlHelpers.UserControls;

public sealed partial class ActiveRecordingIndicator : UserControl
{
    private ActiveRecordingIndicatorViewModel? _viewModel;
    
    public ActiveRecordingIndicator()
    {
        InitializeComponent();

        // The designer gets no view model, so no controller is resolved at design time.
        if (!DesignerProperties.GetIsInDesignMode(this))
        {
            IContainerProvider? container = ContainerLocator.Container;
            
            if (container is not null)
            {
                var controller = container.Resolve<IRtRecordingController>();
                
                var joinableTaskContext = container.Resolve<JoinableTaskContext>();
                
                _viewModel = new ActiveRecordingIndicatorViewModel(controller, joinableTaskContext);
                
                DataContext = _viewModel;
            }
        }

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// A control loaded again after Unloaded gets a new view model in place of the released one.
    /// </summary>
    private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_viewModel is null && DataContext is ActiveRecordingIndicatorViewModel && ContainerLocator.Container is { } container)
        {
            _viewModel = new ActiveRecordingIndicatorViewModel(
                container.Resolve<IRtRecordingController>(), container.Resolve<JoinableTaskContext>());
            DataContext = _viewModel;
        }
    }
    
    /// <summary>
    /// The view model is released on Unloaded; OnLoaded makes a new one if the control is loaded
    /// again.
    /// </summary>
    private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
    {
        _viewModel?.Dispose();
        _viewModel = null;
    }
}
