/*
 * Wraps one group entity as a tree node. Its renames and its removal are saved through the group
 * repository, and a failed save restores the old name on the main thread. Its visibility is
 * derived from its children.
 */
using RENVETRO.DataModels.DB;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Threading;
using MvvmHelpers.Commands;
using RENVETRO.Services.Interfaces.DataService;

namespace RENVETRO.Modules.Demo.ViewModels
{
     public sealed class GroupTreeItemViewModel : TreeItemViewModelBase
    {
        private readonly IGroupRepository _groupRepository;
        private readonly Group _group;

        public GroupTreeItemViewModel(Group group, IGroupRepository groupRepository, ILogger logger, JoinableTaskContext joinableTaskContext)
            : base(group.Id, group.Name, logger, joinableTaskContext)
        {
            _groupRepository = groupRepository;
            _group = group;
        }

        public override async Task RemoveSelfAsync()
        {
            // The repository removal and save come before the node is detached, and the switch to
            // the main thread comes before the bound Children collection is changed.
            await _groupRepository.RemoveAsync(Id);
            await _groupRepository.SaveAsync();
            await JoinableTaskContext.Factory.SwitchToMainThreadAsync();
            await base.RemoveSelfAsync();
        }

        public override void Refresh()
        {
            DisplayMember = _group.Name;
            // Only direct children are checked, not deeper levels, so children must be refreshed
            // first; an empty group, or one whose children are all hidden, becomes hidden. Until
            // Refresh runs, IsVisible stays true as the base constructor sets it.
            IsVisible = Children.Count > 0 && Children.Any(child => child.IsVisible);
        }

        protected override Task CancelEditingExecuteAsync()
        {
            DisplayMember = _group.Name;
            EditingInProcess = false;
            return Task.CompletedTask;
        }

        protected override async Task FinishEditingExecuteAsync()
        {
            string oldGroupName = _group.Name;
            try
            {
                // On failure both _group.Name and DisplayMember get the old name back.
                _group.Name = DisplayMember;
                await _groupRepository.SaveAsync();
            }
            catch (Exception e)
            {
                await DialogService.ShowErrorAsync("Unexpected error occurred while renaming group.");
                // NewName is read from _group.Name before it is restored below, so the log shows
                // the rejected name.
                LoggerService.LogError(e, "An error occurred while renaming group with Id:{Id}; OldName:{OldName}; NewName:{NewName}", Id, oldGroupName, _group.Name);
                await JoinableTaskContext.Factory.SwitchToMainThreadAsync();
                _group.Name = oldGroupName;
                DisplayMember = oldGroupName;
            }
            finally
            {
                EditingInProcess = false;
            }
        }
    }
}
