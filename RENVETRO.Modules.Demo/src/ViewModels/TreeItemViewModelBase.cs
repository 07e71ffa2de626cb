/*
 * Base for the nodes of a tree of groups and devices. Each node holds an Id, a display text,
 * selection, expansion and visibility flags, and a Children collection. Setting Parent keeps both
 * sides in step by removing the node from the old parent's Children and adding it to the new
 * one's. Renaming runs through three commands: Start turns EditingInProcess on, and Cancel and
 * Finish, which subclasses implement, are enabled only while it is on. Equality uses the concrete
 * type, Id and DisplayMember, and the static helpers check whether moving a node under a group
 * keeps the tree free of cycles.
 */
using MvvmHelpers.Commands;
using RENVETRO.Core.Mvvm;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Threading;
using Utils;
using System.Windows.Input;
using System.Collections.Generic;
using RENVETRO.Services.Interfaces.ConfigService;

namespace RENVETRO.Modules.Demo.ViewModels
{
    public abstract class TreeItemViewModelBase : ViewModelBase, IEquatable<TreeItemViewModelBase>, IEqualityComparer<TreeItemViewModelBase>
    {
        private TreeItemViewModelBase _parent;
        private string _displayMember;
        private bool _isSelected;
        private bool _isExpanded;
        private bool _isVisible;
        private bool _editingInProcess;

        public ObservableUniqueCollection<TreeItemViewModelBase> Children { get; }

        public ICommand CancelEditingCommand { get; private set; }

        public string DisplayMember
        {
            get => _displayMember;
            set => SetProperty(ref _displayMember, value);
        }

        public bool EditingInProcess
        {
            get => _editingInProcess;
            protected set => SetProperty(ref _editingInProcess, value);
        }

        public ICommand FinishEditingCommand { get; private set; }

        public int Id { get; }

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

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public ICommand StartEditingCommand { get; private set; }

        public TreeItemViewModelBase Parent
        {
            get => _parent;
            set
            {
                var oldParent = _parent;
                // SetProperty returns false when the value is unchanged, so re-assigning the same
                // parent touches neither Children collection.
                if (!SetProperty(ref _parent, value))
                {
                    return;
                }

                if (oldParent != null)
                {
                    oldParent.Children.Remove(this);
                }

                _parent?.Children.Add(this);
            }
        }

        public void Move(int index)
        {
            // A negative index is refused. An item with no parent is left where it is.
            if (index < 0 || _parent == null)
            {
                return;
            }

            // IndexOf finds this node through Equals, that is by type, Id and DisplayMember.
            _parent.Children.Move(_parent.Children.IndexOf(this), index);
        }

        protected TreeItemViewModelBase(int id, string displayMember, ILogger logger,
            JoinableTaskContext joinableTaskContext)
        {
            Id = id;
            // Assigned to the field so that no change notification is raised during construction.
            _displayMember = displayMember;
            IsVisible = true;
            JoinableTaskContext = joinableTaskContext;
            LoggerService = logger;
            // The commands stay null until DefineCommands assigns them.
            CancelEditingCommand = null;
            FinishEditingCommand = null;
            StartEditingCommand = null;
            Children = [];
            Initialize();
        }

        protected override void DefineCommands()
        {
            CancelEditingCommand = new AsyncCommand(CancelEditingExecuteAsync, _ => EditingInProcess);
            CommandsList.Add(CancelEditingCommand);
            FinishEditingCommand = new AsyncCommand(FinishEditingExecuteAsync, _ => EditingInProcess);
            CommandsList.Add(FinishEditingCommand);
            StartEditingCommand = new Command(() =>
            {
                EditingInProcess = true;
            }, () => !EditingInProcess);
            CommandsList.Add(StartEditingCommand);
        }

        protected override void DefineEvents()
        {
        }

        public virtual bool Equals(TreeItemViewModelBase x, TreeItemViewModelBase y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // Two items are equal when they are of one kind (device ids and group ids come from
            // different tables) and share both Id and DisplayMember. Renaming an item therefore
            // changes its equality, which matters for ObservableUniqueCollection.
            return x.GetType() == y.GetType() && x.Id == y.Id && x.DisplayMember == y.DisplayMember;
        }

        public virtual bool Equals(TreeItemViewModelBase other) => Equals(this, other);

        /// <summary>
        /// Hashes the same three values that Equals compares, so equal items give equal hash codes;
        /// for example, a device and a group that both have Id 3 and the name "A" still differ by
        /// type.
        /// </summary>
        public virtual int GetHashCode(TreeItemViewModelBase obj) => HashCode.Combine(obj.GetType(), obj.Id, obj.DisplayMember);

        public override int GetHashCode() => GetHashCode(this);

        /// <summary>
        /// For example, Id 7 named "Main" gives "7 Main".
        /// </summary>
        public override string ToString() => Id + " " + DisplayMember;

        public virtual Task RemoveSelfAsync()
        {
            Parent?.Children.Remove(this);
            // Clearing Parent through its setter raises the change notification; the setter's own
            // removal from the old parent then targets a node that was already taken out above.
            Parent = null;
            return Task.CompletedTask;
        }

        public static bool IsSelfOrDescendantOf(TreeItemViewModelBase potentialDescendant, TreeItemViewModelBase potentialAncestor)
        {
            TreeItemViewModelBase current = potentialDescendant;
            // Walks up the Parent chain comparing references. For example, with A the parent of B
            // and B the parent of C, (C, A) visits C, B and A and returns true, while (A, C) stops
            // at A's null parent and returns false.
            while (current != null)
            {
                if (ReferenceEquals(current, potentialAncestor))
                {
                    return true;
                }

                current = current.Parent;
            }

            return false;
        }

        public static bool CanMoveItem(TreeItemViewModelBase source, GroupTreeItemViewModel destination)
        {
            // Moving a node onto itself, or onto the group that already holds it, would change
            // nothing.
            if (ReferenceEquals(source, destination) || ReferenceEquals(source.Parent, destination))
            {
                return false;
            }

            // A node without a parent is never movable here.
            if (source.Parent == null)
            {
                return false;
            }

            // A group moved into its own subtree would become its own ancestor. For example, with
            // group G holding group H, moving G into H walks H and then G, and the move is
            // refused.
            if (source is GroupTreeItemViewModel && IsSelfOrDescendantOf(destination, source))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Re-reads the displayed state from the underlying entity.
        /// </summary>
        public abstract void Refresh();
        protected abstract Task CancelEditingExecuteAsync();
        protected abstract Task FinishEditingExecuteAsync();
    }
}
