/*
 * Represents one device or group node in a tree, holding its Id, display name, selection,
 * expansion and editing state, and its child nodes. Changing the display name writes the new name
 * through the device or group repository and waits for it to finish. The two commands only switch
 * EditingInProcess on and off around an inline rename. Equality and hashing use Id and
 * DisplayMember together, so the same Id with names "A" and "B" counts as two different items.
 */
using System;
using RENVETRO.Core.Mvvm;
using Renvetro.Utils;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.DataService;
using System.Collections.Generic;
using ModbusProvider = RENVETRO.Services.Interfaces.Modbus.IParameterProvider;
using DeviceRepository = RENVETRO.Services.Interfaces.DataService.IDeviceRepository;
using GroupRepository = RENVETRO.Services.Interfaces.DataService.IGroupRepository;
using OptionsProvider = RENVETRO.Services.Interfaces.OptionsService.IOptionsProvider;
using IDialogService = Prism.Services.Dialogs.IDialogService;
using EventAggregator = Prism.Events.IEventAggregator;
using ConfigProvider = RENVETRO.Services.Interfaces.ConfigService.IConfigProvider;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Prism.Commands;

namespace RENVETRO.Modules.Demo.ViewModels;

 public class TreeItemViewModel : ViewModelBase, IEquatable<TreeItemViewModel>, IEqualityComparer<TreeItemViewModel>
{
    private readonly IDeviceRepository? _deviceRepository;
    private readonly IGroupRepository? _groupRepository;

    private string _displayMember;
    private bool _isSelected;
    private bool _isExpanded;
    private bool _editingInProcess;

    public int Id { get; }
    public bool IsDevice { get; }
    public DelegateCommand RenameDeviceCommand { get; private set; }

    public DelegateCommand FinishEdit { get; private set; }

    public ObservableUniqueCollection<TreeItemViewModel> Children { get; } = [];

    public TreeItemViewModel(int id, string displayMember, bool isDevice, EventAggregator eventAggregator, ConfigProvider configService, OptionsProvider optionsProvider, ModbusProvider modBusProvider, DeviceRepository deviceRepository, GroupRepository groupRepository, IDialogService dialogService, ILogger loggerService) : base(eventAggregator, configService, optionsProvider, modBusProvider, dialogService, loggerService)
    {
        Id = id;
        // This runs before IsDevice and the repositories are set, so the initial name is not
        // written back; moving those assignments above this line would rename the item in storage
        // during construction.
        DisplayMember = displayMember;
        IsDevice = isDevice;
        _deviceRepository = deviceRepository;
        _groupRepository = groupRepository;
        Initialize();
    }

    protected override void DefineCommands()
    {
        RenameDeviceCommand = new DelegateCommand(() =>
        {
            // Sets the flag for groups too, since the command does not check IsDevice.
            EditingInProcess = true;
        },
           () => true);
        CommandsList.Add(RenameDeviceCommand);

        FinishEdit = new DelegateCommand(() =>
        {
            EditingInProcess = false;
        }, () => true);
        CommandsList.Add(FinishEdit);
    }

    protected override void DefineEvents()
    {
    }

    public string DisplayMember
    {
        get => _displayMember;
        set
        {
            _ = SetProperty(ref _displayMember, value);
            if (IsDevice)
            {
                // The rename runs on the thread pool and is waited for there, so its continuations
                // do not need the UI thread this setter blocks.
                if (_deviceRepository is not null) Task.Run(() => _deviceRepository.RenameDevice(Id, value)).Wait();
                // Returns so a device rename never also goes to the group repository.
                return;
            } 
            // For groups, the write is skipped when no group repository was given.
            if (_groupRepository is not null) Task.Run(() => _groupRepository.RenameGroup(Id, value)).Wait();
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }

    public bool EditingInProcess
    {
        get => _editingInProcess;

        set => SetProperty(ref _editingInProcess, value);
    }

    public virtual bool Equals(TreeItemViewModel? x, TreeItemViewModel? y)
    {
        // Two null items compare equal, since both their Ids and their names are then null.
        return Equals(x?.Id, y?.Id) && Equals(x?.DisplayMember, y?.DisplayMember);
    }

    public virtual bool Equals(TreeItemViewModel? other) => Equals(this, other);

    /// <summary>
    /// Hashes the Id and the display name, the two parts the equality above compares.
    /// </summary>
    public virtual int GetHashCode(TreeItemViewModel obj) => HashCode.Combine(obj.Id, obj.DisplayMember);

    /// <summary>
    /// Because DisplayMember is part of the hash, renaming an item changes its hash code.
    /// </summary>
    public override int GetHashCode() => GetHashCode(this);
    
    public override string ToString()
    {
        // Example: Id 4 named "Pump" prints "4 Pump".
        return Id + " " + DisplayMember;
    }
}
