using IEEE519.Modules.MainModule.ViewModels;
using IEEE519.Modules.MainModule.Views;
using Prism.Ioc;

namespace IEEE519.Modules.MainModule
{
    public partial class IEEE519Module
    {
        /// <summary>
        /// The views the command line's --view navigates to, under their type names.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<PreviewDatalog>();
            containerRegistry.RegisterForNavigation<PollLogs, PollLogsViewModel>();
            containerRegistry.RegisterForNavigation<Setup>();
            containerRegistry.RegisterForNavigation<Report>();
        }
    }
}
