/*
 * Wraps one device entity as a tree node. The node shows the entity's name, exposes its
 * temporary-connection flag, and reads a communication type from configuration. Renames, flag
 * changes and removal are saved through the device repository. Edits are written into the entity
 * first and SaveAsync is then called; when saving fails, the entity and the bound properties are
 * set back to their earlier values on the main thread. Refresh runs once from the constructor and
 * re-reads the name, the flag and the communication type from the entity.
 */
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Threading;
using MvvmHelpers.Commands;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.DataService;
using System.Windows.Input;

namespace RENVETRO.Modules.Demo.ViewModels
{
    public sealed class DeviceTreeItemViewModel : TreeItemViewModelBase
    {
        private readonly IDeviceRepository _deviceRepository;

        private CommunicationTypes _communicationType;

        private bool _isOnline;

        public ICommand ChangeIsTemporaryConnectionCommand { get; private set; }

        public CommunicationTypes CommunicationType
        {
            get => _communicationType;
            private set => SetProperty(ref _communicationType, value);
        }

        public DeviceTreeItemViewModel(Device device, IConfigProvider configProvider, IDeviceRepository deviceRepository,
            ILogger logger,
            JoinableTaskContext joinableTaskContext) : base(device.Id, device.Name, logger, joinableTaskContext)
        {
            _deviceRepository = deviceRepository;
            Device = device;
            ConfigProvider = configProvider;
            Refresh();
        }

        public Device Device { get; }

        public bool IsOnline
        {
            get => _isOnline;
            set => SetProperty(ref _isOnline, value);
        }

        /// <summary>
        /// Reads and writes the entity directly, with no backing field, so only this setter or
        /// Refresh raise its change notification; setting it does not save anything.
        /// </summary>
        public bool IsTemporaryConnection
        {
            get => Device.IsTemporary;
            set
            {
                if (Device.IsTemporary != value)
                {
                    Device.IsTemporary = value;
                    RaisePropertyChanged();
                }
            }
        }

        protected override void DefineCommands()
        {
            base.DefineCommands();
            // If the save fails, the user is told and the entity gets the old value back, so a
            // later save does not store it.
            ChangeIsTemporaryConnectionCommand = new AsyncCommand<bool>(async value =>
            {
                bool oldValue = IsTemporaryConnection;
                try
                {
                    IsTemporaryConnection = value;
                    await _deviceRepository.SaveAsync();
                }
                catch (Exception ex)
                {
                    LoggerService.LogError(ex, "Unable change IsTemporary of device {Id}: {MemberName}", Id,
                        DisplayMember);
                    await DialogService.ShowErrorAsync("Unexpected error occurred while changing the connection of device.");
                    // The awaits above can resume off the main thread, and the restore below
                    // raises a bound property change, so it runs only after switching back.
                    await JoinableTaskContext.Factory.SwitchToMainThreadAsync();
                    IsTemporaryConnection = oldValue;
                }
            });
        }

        public override async Task RemoveSelfAsync()
        {
            // The entity is removed and saved before the node leaves the tree; if either call
            // throws, the exception reaches the caller and the node stays under its parent.
            await _deviceRepository.RemoveAsync(Id);
            await _deviceRepository.SaveAsync();
            await JoinableTaskContext.Factory.SwitchToMainThreadAsync();
            await base.RemoveSelfAsync();
        }

        public override void Refresh()
        {
            DisplayMember = Device.Name;
            // Raised by hand because the value lives on the entity, which may have changed without
            // passing through the setter.
            RaisePropertyChanged(nameof(IsTemporaryConnection));
            if (ConfigProvider == null)
            {
                return;
            }

            // A missing parameter or config value gives null through ?., so TryParse fails and
            // CommunicationType keeps its previous value, which is the enum default on the first
            // call.
            var parameter = ConfigProvider.GetParameterByName(Device.Model, "Communication type");
            if (Enum.TryParse(Device.GetConfigValueByParameterData(parameter)?.Value, out CommunicationTypes type))
            {
                CommunicationType = type;
            }
        }

        protected override Task CancelEditingExecuteAsync()
        {
            // A rename changes only DisplayMember until FinishEditing copies it into the entity,
            // so cancelling just reloads the entity's name.
            DisplayMember = Device.Name;
            EditingInProcess = false;
            return Task.CompletedTask;
        }

        protected override async Task FinishEditingExecuteAsync()
        {
            string oldDeviceName = Device.Name;
            try
            {
                // The entity holds the new name before the save. After a failure both the entity
                // and DisplayMember get the old name back, so a later save does not store it.
                Device.Name = DisplayMember;
                await _deviceRepository.SaveAsync();
            }
            catch (Exception e)
            {
                await DialogService.ShowErrorAsync("Unexpected error occurred while renaming device.");
                // The log runs before the restore below, so NewName still records the rejected
                // name.
                LoggerService.LogError(e, "An error occurred while renaming device with Id:{Id}; OldName:{OldName}; NewName:{NewName}", Id, oldDeviceName, Device.Name);
                await JoinableTaskContext.Factory.SwitchToMainThreadAsync();
                Device.Name = oldDeviceName;
                DisplayMember = oldDeviceName;
            }
            finally
            {
                // Runs on success and failure alike, ending edit mode so that Cancel and Finish
                // are disabled and Start is enabled again.
                EditingInProcess = false;
            }
        }
    }
}
