/*
 * Drives the hamburger menu. Selecting an item turns its Tag into a navigation of "ContentRegion",
 * passing the tag as "Mode" along with the Id received when this view was navigated to. The menu's
 * open state is read from the options provider and saved back to it.
 */
using System.Linq;
using MahApps.Metro.Controls;
using RENVETRO.Core.Mvvm;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System.Collections.Generic;
using System;
using ModbusProvider = RENVETRO.Services.Interfaces.Modbus.IParameterProvider;
using RegionManager = Prism.Regions.IRegionManager;
using EventAggregator = Prism.Events.IEventAggregator;
using ConfigProvider = RENVETRO.Services.Interfaces.ConfigService.IConfigProvider;
using OptionsProvider = RENVETRO.Services.Interfaces.OptionsService.IOptionsProvider;
using IDialogService = Prism.Services.Dialogs.IDialogService;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace RENVETRO.Modules.Demo.ViewModels;

public class NavigationViewModel : RegionViewModelBase
{
    /// <summary>
    /// Stays zero until OnNavigatedTo supplies "Id", then is passed along with every menu
    /// navigation.
    /// </summary>
    private int Id { get; set; }

    public DelegateCommand<HamburgerMenuGlyphItem> MenuItemSelectedCommand { get; private set; }

    /// <summary>
    /// All tags in this list open the same BriefInfo view, which tells them apart through the Mode
    /// parameter.
    /// </summary>
    private readonly List<string> simpleConfigViewList = new(){ "BriefInfo", "Communication", "GeneralSetup"};

    private bool _isHamburgerOpen = true;

    public NavigationViewModel(RegionManager regionManager, EventAggregator eventAggregator, ConfigProvider configService, OptionsProvider optionsProvider, ModbusProvider modBusProvider, IDialogService dialogService, ILogger loggerService) :
        base(regionManager, eventAggregator, configService, optionsProvider, modBusProvider, dialogService, loggerService)
    {
        // The menu starts open unless the stored option is false.
        IsHamburgerOpen = OptionsProvider.GetOption<bool>("IsHamburgerOpen") != false;
        Initialize();
    }

    public override void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        Id = navigationContext.Parameters.GetValue<int>("Id");
    }

    private void OnMenuItemSelected(HamburgerMenuGlyphItem menuItem)
    {
        var tag = menuItem.Tag?.ToString();

        // Items without a tag do not navigate.
        if (string.IsNullOrWhiteSpace(tag)) return;

        var parameters = new NavigationParameters
        {
            { "Mode", tag },
            { "Id", Id }
        };

        // Example: tag "communication" matches ignoring case, so it opens "BriefInfo" with Mode
        // "communication"; any other tag is used as the view name itself.
        var viewName = simpleConfigViewList.Any(vn => string.Equals(vn, tag, StringComparison.OrdinalIgnoreCase)) ?
            "BriefInfo" : tag;

        RegionManager.RequestNavigate("ContentRegion", viewName, parameters);
    }

    protected override void DefineCommands()
    {
        MenuItemSelectedCommand = new DelegateCommand<HamburgerMenuGlyphItem>(OnMenuItemSelected);
        CommandsList.Add(MenuItemSelectedCommand);
    }

    protected override void DefineEvents()
    {
    }

    public bool IsHamburgerOpen
    {
        get => _isHamburgerOpen;
        set
        {
            _ = SetProperty(ref _isHamburgerOpen, value);
            // Saves on every assignment, including the one in the constructor, even when the value
            // is unchanged.
            OptionsProvider.SetOption("IsHamburgerOpen", value);
        }
    }

    public override string Error { get; }

    public override string this[string columnName] => string.Empty;
}
