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
                
                var jtc = container.Resolve<JoinableTaskContext>();
                
                _viewModel = new ActiveRecordingIndicatorViewModel(controller, jtc);
                
                DataContext = _viewModel;
            }
        }

        Unloaded += OnUnloaded;
    }
    
    /// <summary>
    /// The view model is released on Unloaded and not recreated, so a control reloaded later has no
    /// working DataContext.
    /// </summary>
    private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
    {
        _viewModel?.Dispose();
        _viewModel = null;
    }
}
