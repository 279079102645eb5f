/*
 * Keeps selector item view models in a tree built from each item's separator-delimited path,
 * alongside a flat DynamicData source list of the same items. Adding walks the path segments,
 * reusing or creating a group for each prefix, and places the item at its last segment. Removal
 * walks the same prefixes to find and dispose the item. The source list feeds SelectionChanged and
 * SelectorAdded, and in single-selection mode selecting one item deselects the others. Bulk
 * expand, collapse, select and deselect operations recurse through the tree.
 */
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Immutable;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using System.Linq;
using System;
using ZenmeTix.Extensions;
using ReactiveUI;
using DynamicData;

namespace ZenmeTix.Wpf.Controls
{
    public class SelectorTreeViewModel<T> : 
        SelectorViewModel<T>,
        ISelectorTreeViewModel
        where T : ISelectorTreeItem, ISelectorItemViewModel
    {
        /// <summary>
        /// Flat list of every item placed in the tree; its Connect streams drive SelectionChanged,
        /// SelectorAdded and single-selection handling.
        /// </summary>
        private readonly SourceList<T> _selectorSourceList;
        /// <summary>
        /// Optional; when set, it builds each new group from the combined path alone, without the
        /// display segment.
        /// </summary>
        private readonly Func<string, ISelectorTreeNode> _selectorTreeNodeFactory;

        public SelectorTreeViewModel(IEnumerable<T> initialContents = null, Func<string, ISelectorTreeNode> selectorTreeNodeFactory = null)
        {
            _selectorSourceList = new SourceList<T>();
            _selectorTreeNodeFactory = selectorTreeNodeFactory;

            if (initialContents != null)
            {
                // Initial items use the private path overload, so no VisualTree notification is
                // raised and items that already match are skipped.
                initialContents.ForEach(item => addItem(_VisualTree, item.Path, item, SelectorTreeExistingItemHandling.SkipAdd));
            }

            // Merges IsSelected changes of every item in the list; Publish and RefCount share one
            // upstream subscription among observers.
            SelectionChanged =
                _selectorSourceList
                    .Connect()
                    .MergeMany(selector =>
                            selector.ObservableForProperty(s => s.IsSelected))
                    .Publish()
                    .RefCount();
                

            // Connect first emits the items already present, so initial contents also reach
            // SelectorAdded, which replays everything to later subscribers.
            _selectorSourceList.Connect()
                .OnItemAdded(selector => _SelectorAdded.OnNext(selector))
                .Subscribe();

            // Only changes to true pass the filter, so the resulting deselections do not trigger
            // this subscription again.
            SelectionChanged.Where(x => x.Sender.IsSelected && Mode == SelectorMode.SingleSelection)
                .Select(x => x.Sender)
                .Subscribe(item => _selectorSourceList.Items.Where(x => !x.Equals(item)).ForEach(x => x.IsSelected = false));
        }

        protected readonly List<ISelectorTreeItem> _VisualTree = new List<ISelectorTreeItem>();

        public IEnumerable<ISelectorTreeItem> VisualTree => _VisualTree;
        IEnumerable ISelectorTreeViewModel.VisualTree => _VisualTree;

        private readonly ISubject<T> _SelectorAdded = new ReplaySubject<T>();
        public IObservable<T> SelectorAdded => _SelectorAdded;

        public IObservable<IObservedChange<T, bool>> SelectionChanged { get; }

        /// <summary>
        /// Exposes the source list; the inherited ItemVMs list is a separate collection this class
        /// never adds to.
        /// </summary>
        public IEnumerable<T> ItemVMs => _selectorSourceList.Items;

        public void AddRoot(string name)
            => addGroup(_VisualTree, name, name);

        /// <summary>
        /// Reuses the group whose Path equals path exactly, otherwise appends a new one;
        /// displayString only reaches the default SelectorTreeGroup.
        /// </summary>
        internal ISelectorTreeNode addGroup(IList<ISelectorTreeItem> nodes, string displayString, string path)
        {
            ISelectorTreeNode createGroup(string ds, string p) => new SelectorTreeGroup(ds, p);

            var (found, node) = tryFindNode(nodes, path);
            if (!found)
            {
                var group = _selectorTreeNodeFactory?.Invoke(path) ?? createGroup(displayString, path);
                nodes.Add(group);
                return group;
            }
            return node;
        }

        public void AddItem(T item, SelectorTreeExistingItemHandling existingItemHandling = SelectorTreeExistingItemHandling.SkipAdd)
            => AddItem(item.Path.Split(SelectorTree.Separator).Select(x => x.Trim()), item, existingItemHandling);

        public void AddItem(IEnumerable<string> pathStrings, T item, SelectorTreeExistingItemHandling existingItemHandling = SelectorTreeExistingItemHandling.SkipAdd)
        {
            this.RaisePropertyChanging(nameof(VisualTree));
            addItem(_VisualTree, pathStrings.ToList(), 0, item, existingItemHandling);
            this.RaisePropertyChanged(nameof(VisualTree));
        }

        private void addItem(IList<ISelectorTreeItem> nodes, string path, T item, SelectorTreeExistingItemHandling existingItemHandling)
            => addItem(nodes, 
                path.Split(SelectorTree.Separator).Select(x => x.Trim()).ToList(), 
                0, item, existingItemHandling);

        public Func<ISelectorTreeItem, T, bool> ItemEqualityPredicate
        {
            // The default compares paths, so two entries with null paths count as equal; assigning
            // null restores this default.
            get => _ItemEqualityPredicate ?? ((item, t) => (item?.Path) == (t?.Path));
            set => _ItemEqualityPredicate = value;
        }

        private Func<ISelectorTreeItem, T, bool> _ItemEqualityPredicate = null;

        /// <summary>
        /// Checks for a matching item at each level before placing or descending; returns true only
        /// if the item was actually added.
        /// </summary>
        private bool addItem(
            IList<ISelectorTreeItem> nodes,
            IList<string> pathStrings,
            int depth,
            T item, SelectorTreeExistingItemHandling existingItemHandling)
        {

            var existingItem = nodes.FirstOrDefault(x => ItemEqualityPredicate(x, item));
            if (existingItem is T toBeReplaced)
            {
                if (existingItemHandling == SelectorTreeExistingItemHandling.SkipAdd)
                    return false;

                // Replace removes the matching entry from the root down and disposes it; any other
                // non-skip value keeps the old entry and adds the new one beside it.
                if (existingItemHandling == SelectorTreeExistingItemHandling.Replace)
                    Remove(item);

                item.IsSelected = toBeReplaced.IsSelected;
            }

            //last path segment reached, add the item here
            if (depth >= pathStrings.Count - 1)
            {
                // A single-segment path is placed at depth 0 in the root list.
                nodes.Add(item);
                _selectorSourceList.Add(item);
                return true;
            }

            var ret = false;
            //is still in the hierarchie, delegate downwards
            if (pathStrings.Count > 1)
            {
                // For segments A, B, C at depth 1 the needle combines A and B, so same-named
                // groups under different parents stay distinct.
                var needle = SelectorTree.CombinePath(pathStrings.Take(depth + 1));
                
                var group = addGroup(nodes, pathStrings[depth], needle);
                ret = addItem(group.Children, pathStrings, depth + 1, item, existingItemHandling);
                // Success propagates upward, so every ancestor group of a selected new item ends
                // up expanded.
                if (ret && item.IsSelected)
                {
                    group.IsExpanded = true;
                }
            }
            return ret;
        }

        private (bool, ISelectorTreeNode) tryFindNode(IEnumerable<ISelectorTreeItem> nodes, string needle)
        {
            // Exact match: the first group whose path equals the needle is reused.
            var node =
                nodes.OfType<ISelectorTreeNode>().FirstOrDefault(group => group.Path == needle);
            return (node != null, node);
        }

        public bool Remove(T item)
        {
            return removeItem(_VisualTree, SelectorTree.SplitPath(item.Path), 0, item);
        }

        private bool removeItem(
            IList<ISelectorTreeItem> nodes,
            IEnumerable<string> pathStrings,
            int depth,
            T item)
        {
            var existingItem = nodes.FirstOrDefault(x => ItemEqualityPredicate(x, item));
            if (existingItem is T toBeRemoved)
            {
                // Disposal comes first; because of &&, the source list is touched only if removal
                // from this level succeeds.
                toBeRemoved.Dispose();
                return nodes.Remove(toBeRemoved) && _selectorSourceList.Remove(toBeRemoved);
            }

            //ok, not an item, therefore must be a node. Find it:
            var pathToNextStep = SelectorTree.CombinePath(pathStrings.Take(depth + 1));
            // Only groups are descended, and groups left empty stay in the tree.
            var nodeItem = nodes.OfType<ISelectorTreeNode>().FirstOrDefault(x => x.Path == pathToNextStep);
            if (nodeItem != null)
            {
                if (depth + 1 > pathStrings.Count() - 1)
                    return false;
                else
                    return removeItem(nodeItem.Children, pathStrings, depth + 1, item);
            }
            return false;
        }

        public void ExpandSubTree()
        {
            // Only top-level groups are visited; root-level items are skipped.
            VisualTree.OfType<ISelectorTreeNode>().ForEach(x =>
            {
                setIsExpandedForSubTree(x, true);
            });
        }

        public void ExpandSubTree(ISelectorTreeNode node) => setIsExpandedForSubTree(node, true);

        public void CollapseSubTree()
        {
            VisualTree.OfType<ISelectorTreeNode>().ForEach(x =>
            {
                setIsExpandedForSubTree(x, false);
            });
        }

        public void CollapseSubTree(ISelectorTreeNode node) => setIsExpandedForSubTree(node, false);

        private void setIsExpandedForSubTree(ISelectorTreeNode node, bool isExpanded)
        {
            node.IsExpanded = isExpanded;
            foreach (var subNode in node.Children.OfType<ISelectorTreeNode>())
            {
                setIsExpandedForSubTree(subNode, isExpanded);
            }
        }

        public void SelectSubTree()
        {
            VisualTree.ForEach(x => setIsSelectedForSubTree(x, true));
        }

        public void DeselectSubTree()
        {
            VisualTree.ForEach(x => setIsSelectedForSubTree(x, false));
        }

        private void setIsSelectedForSubTree(ISelectorTreeItem item, bool isSelected)
        {
            // The item check comes first, so an entry that is both an item and a node is set
            // without visiting its children.
            if (item is ISelectorItemViewModel svm)
            {
                svm.IsSelected = isSelected;
                return;
            }
            if (item is ISelectorTreeNode stn)
                stn.Children.ForEach(x => setIsSelectedForSubTree(x, isSelected));
        }

        /// <summary>
        /// Only stores the flag and raises a change notification; nothing in this class reads it.
        /// </summary>
        public bool ShouldResetVisualTree
        {
            get => _ResetVisualTree;
            set => this.RaiseAndSetIfChanged(ref _ResetVisualTree, value);
        }

        private bool _ResetVisualTree = false;
    }
}
