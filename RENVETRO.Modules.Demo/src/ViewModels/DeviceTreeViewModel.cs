using System.Collections.ObjectModel;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Threading;
using Prism.Services.Dialogs;
using RENVETRO.Core.Mvvm;
using RENVETRO.DataModels.DB;
using RENVETRO.Modules.Demo.Events;
using RENVETRO.Modules.Demo.Events.Tree;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.DataService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;
using Navigate2SelectedTreeItemEvent = RENVETRO.Modules.Demo.Events.Navigate2SelectedTreeItemEvent;
using Navigate2SelectedTreeItemEventArgs = RENVETRO.Modules.Demo.Events.Navigate2SelectedTreeItemEventArgs;

namespace RENVETRO.Modules.Demo.ViewModels;

/// <summary>
/// The device tree: the groups and their devices from the repositories (a database without groups gets the
/// "Root folder" group). Selecting a device publishes <see cref="TreeItemSelectedEvent"/>; adding several devices to
/// the selection publishes <see cref="SeveralDevicesSelected"/>; adding a device to a group publishes
/// <see cref="InitAddingDeviceEvent"/>. A device created elsewhere is shown and selected on
/// <see cref="Navigate2SelectedTreeItemEvent"/>, and shown on <see cref="CreateNewDeviceItemEvent"/>.
/// </summary>
public class DeviceTreeViewModel : ViewModelBase
{
    public const string RootGroupName = "Root folder";

    private readonly IDeviceRepository _deviceRepository;
    private readonly IGroupRepository _groupRepository;
    private readonly Dictionary<int, GroupTreeItemViewModel> _groups = [];
    private readonly List<DeviceTreeItemViewModel> _selectedDevices = [];

    public DeviceTreeViewModel(IDeviceRepository deviceRepository, IGroupRepository groupRepository,
        IEventAggregator eventAggregator, IConfigProvider configProvider, IOptionsProvider optionsProvider,
        IParameterProvider modbusProvider, IDialogService dialogService, ILogger loggerService,
        JoinableTaskContext joinableTaskContext)
        : base(eventAggregator, configProvider, optionsProvider, modbusProvider, dialogService, loggerService)
    {
        _deviceRepository = deviceRepository;
        _groupRepository = groupRepository;
        JoinableTaskContext = joinableTaskContext;
        Initialize();
        Loading = RunReportedAsync(LoadAsync);
    }

    /// <summary>
    /// The top-level nodes.
    /// </summary>
    public ObservableCollection<TreeItemViewModelBase> Items { get; } = [];

    /// <summary>
    /// The first load, started by the constructor.
    /// </summary>
    public Task Loading { get; }

    /// <summary>
    /// The devices selected now, in the order they were picked.
    /// </summary>
    public IReadOnlyList<DeviceTreeItemViewModel> SelectedDevices => _selectedDevices;

    protected override void DefineCommands()
    {
    }

    protected override void DefineEvents()
    {
        RegisterEvent(EventAggregator.GetEvent<Navigate2SelectedTreeItemEvent>()
            .Subscribe(args => _ = RunReportedAsync(() => ShowDeviceAsync(args))));
        RegisterEvent(EventAggregator.GetEvent<CreateNewDeviceItemEvent>()
            .Subscribe(args => _ = RunReportedAsync(() => AddDeviceItemAsync(args))));
    }

    /// <summary>
    /// Builds the tree again from the repositories.
    /// </summary>
    public async Task LoadAsync()
    {
        var groups = (await _groupRepository.GetAllAsync()).ToList();
        if (groups.Count == 0)
            groups.Add(await _groupRepository.CreateNewGroup(RootGroupName, 0));
        var devices = (await _deviceRepository.GetAllAsync()).ToList();
        await JoinableTaskContext.Factory.SwitchToMainThreadAsync();

        Items.Clear();
        _groups.Clear();
        _selectedDevices.Clear();
        foreach (var group in groups)
            _groups[group.Id] = new GroupTreeItemViewModel(group, _groupRepository, LoggerService, JoinableTaskContext);
        foreach (var group in groups)
        {
            if (group.ParentGroup is { } parent && _groups.TryGetValue(parent.Id, out var parentNode))
                _groups[group.Id].Parent = parentNode;
            else
                Items.Add(_groups[group.Id]);
        }
        foreach (var device in devices)
            AddDeviceNode(device);
        foreach (var group in _groups.Values)
            group.Refresh();
    }

    /// <summary>
    /// A plain selection replaces the selection; adding toggles the device in it. One selected device is opened,
    /// several are handed on together. A group is not opened.
    /// </summary>
    public void SelectItem(TreeItemViewModelBase? item, bool addToSelection)
    {
        if (!addToSelection)
            _selectedDevices.Clear();
        if (item is not DeviceTreeItemViewModel device)
            return;
        if (!addToSelection || !_selectedDevices.Remove(device))
            _selectedDevices.Add(device);

        if (_selectedDevices.Count > 1)
        {
            var selected = _selectedDevices.Select(d => new TreeItemViewModel(d.Id, d.DisplayMember, true, EventAggregator,
                ConfigProvider, OptionsProvider, ModbusProvider, _deviceRepository, _groupRepository, DialogService, LoggerService)).ToList();
            EventAggregator.GetEvent<SeveralDevicesSelected>().Publish(new SeveralDevicesSelectedArgs(selected));
        }
        else if (_selectedDevices.Count == 1)
        {
            EventAggregator.GetEvent<TreeItemSelectedEvent>().Publish(
                new TreeItemSelectedEventArgs(_selectedDevices[0].Id, _selectedDevices[0].DisplayMember));
        }
    }

    public void AddDevice(GroupTreeItemViewModel group)
        => EventAggregator.GetEvent<InitAddingDeviceEvent>().Publish(new ManipulateDeviceRecordEventArgs(group.Id, group.DisplayMember));

    /// <summary>
    /// Deletes the item from the database and the tree; a failure is shown and leaves it in place.
    /// </summary>
    public async Task RemoveAsync(TreeItemViewModelBase item)
    {
        try
        {
            await item.RemoveSelfAsync();
            Items.Remove(item);
            if (item is DeviceTreeItemViewModel device)
                _selectedDevices.Remove(device);
            else
                _groups.Remove(item.Id);
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "Removing {Item} failed", item);
            await DialogService.ShowErrorAsync($"{item.DisplayMember} could not be deleted.");
        }
    }

    /// <summary>
    /// Moves the item into the group where <see cref="TreeItemViewModelBase.CanMoveItem"/> allows it, and keeps the move
    /// in the database; a failed save is shown and puts the item back.
    /// </summary>
    public bool MoveItem(TreeItemViewModelBase source, GroupTreeItemViewModel destination)
    {
        if (!TreeItemViewModelBase.CanMoveItem(source, destination))
            return false;
        var oldParent = source.Parent;
        source.Parent = destination;
        destination.IsExpanded = true;
        _ = KeepMoveAsync(source, destination, oldParent);
        return true;
    }

    private async Task KeepMoveAsync(TreeItemViewModelBase source, GroupTreeItemViewModel destination, TreeItemViewModelBase oldParent)
    {
        try
        {
            if (source is DeviceTreeItemViewModel)
            {
                await _deviceRepository.MoveDevice(source.Id, destination.Id);
                return;
            }
            // The group nodes come from the group repository, so both groups are entities of its context.
            var group = await _groupRepository.GetByIdAsync(source.Id);
            group.ParentGroup = await _groupRepository.GetByIdAsync(destination.Id);
            await _groupRepository.SaveAsync();
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "Moving {Item} failed", source);
            await DialogService.ShowErrorAsync($"{source.DisplayMember} could not be moved.");
            await JoinableTaskContext.Factory.SwitchToMainThreadAsync();
            source.Parent = oldParent;
        }
    }

    private async Task ShowDeviceAsync(Navigate2SelectedTreeItemEventArgs args)
    {
        if (args.FullReload || FindDevice(args.Id) is null)
            await LoadAsync();
        await JoinableTaskContext.Factory.SwitchToMainThreadAsync();
        if (FindDevice(args.Id) is not { } device)
            return;
        for (var parent = device.Parent; parent is not null; parent = parent.Parent)
            parent.IsExpanded = true;
        // The view's TreeViewItem follows IsSelected and reports the selection back through SelectItem.
        device.IsSelected = true;
    }

    private async Task AddDeviceItemAsync(DeviceActionEventArgs args)
    {
        if (FindDevice(args.Id) is not null || await _deviceRepository.GetByIdAsync(args.Id) is not { } device)
            return;
        await JoinableTaskContext.Factory.SwitchToMainThreadAsync();
        var node = AddDeviceNode(device);
        if (args.Expand && node.Parent is { } parent)
            parent.IsExpanded = true;
    }

    private DeviceTreeItemViewModel AddDeviceNode(Device device)
    {
        var node = new DeviceTreeItemViewModel(device, ConfigProvider, _deviceRepository, LoggerService, JoinableTaskContext);
        if (device.Group is { } group && _groups.TryGetValue(group.Id, out var groupNode))
            node.Parent = groupNode;
        else
            Items.Add(node);
        return node;
    }

    private DeviceTreeItemViewModel? FindDevice(int id) => Descendants(Items).OfType<DeviceTreeItemViewModel>().FirstOrDefault(d => d.Id == id);

    private static IEnumerable<TreeItemViewModelBase> Descendants(IEnumerable<TreeItemViewModelBase> items)
        => items.SelectMany(item => Descendants(item.Children).Prepend(item));

    private async Task RunReportedAsync(Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "The device tree could not be loaded");
        }
    }
}
