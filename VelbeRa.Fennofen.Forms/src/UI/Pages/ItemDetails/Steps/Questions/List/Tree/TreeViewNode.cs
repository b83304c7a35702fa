/*
 * A node in a topic/question tree, whose root keeps a flat list of the currently visible
 * descendants for a list view. Refresh rebuilds that list from the nodes' expansion flags.
 * ToggleNode and ToggleSiblingNodes then insert or remove runs of rows in place. They rely on each
 * node's visible descendants following it directly, with greater Depth, and must be called on the
 * root that owns FlatList.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using MoreLinq;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Controls.Mvvm.Collections;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree
{
    public class TreeViewNode : ExtendedBindableBase
    {
        public object Data { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Parents get a prefix that differs between expanded and collapsed; leaves show the bare
        /// Title.
        /// </summary>
        public string DisplayTitle
        {
            get
            {
                return IsParent ? (IsExpanded ? "\uF006 " : "\uF005 ") + Title : Title;
            }
        }

        public string AutomationId
        {
            get
            {
                return "AutomationId_Topic_" + Title;
            }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                SetProperty(ref _isExpanded, value);
                // DisplayTitle depends on IsExpanded, so it is re-announced on every change.
                RaisePropertyChanged(nameof(DisplayTitle));
            }
        }

        /// <summary>
        /// Set by the sibling toggles and cleared by a single-click collapse.
        /// </summary>
        public bool HasAllSiblingsExpanded { get; set; } = true;

        public List<TreeViewNode> Children { get; set; } = new List<TreeViewNode>();

        /// <summary>
        /// Only the node on which Refresh is called fills this list; for other nodes it stays
        /// empty.
        /// </summary>
        public readonly ObservableRangeCollection<TreeViewNode> FlatList = new ObservableRangeCollection<TreeViewNode>();

        public TreeViewNode ParentNode { get; set; }

        /// <summary>
        /// The root is 0, its children 1 and grandchildren 2. The value is recomputed up the parent
        /// chain on every read.
        /// </summary>
        public int Depth
        {
            get
            {
                return ParentNode?.Depth + 1 ?? 0;
            }
        }

        public bool IsParent
        {
            get
            {
                return Children.Count > 0;
            }
        }

        /// <summary>
        /// Depth 0 or 1 gives 0, depth 2 gives 15, and depth 3 gives 30.
        /// </summary>
        public int Margin
        {
            get
            {
                if (Depth <= 1)
                {
                    return 0;
                }

                return (Depth - 1) * 15;
            }
        }

        /// <summary>
        /// Children start expanded, so Refresh on a freshly built tree lists every node.
        /// </summary>
        public TreeViewNode CreateChildNode(object data)
        {
            var childNode = new TreeViewNode
            {
                ParentNode = this,
                Data = data,
                IsExpanded = true
            };

            Children.Add(childNode);

            return childNode;
        }

        /// <summary>
        /// A pre-order walk that adds each node before its children and descends only into expanded
        /// nodes. Root → [A → [Q1], collapsed B → [Q2]] yields [root, A, Q1, B], and the root is
        /// then dropped.
        /// </summary>
        public void Refresh()
        {
            // Clear the entire list before regenerating it
            FlatList.Clear();

            var elements = new List<TreeViewNode>();

            this.ToDisplayListInternal(elements);

            // we don't need the root node in the FlatList.
            elements.RemoveAt(0);

            // One Reset notification replaces per-item notifications.
            FlatList.AddRange(elements, NotifyCollectionChangedAction.Reset);
        }

        public void ToggleNode(TreeViewNode tappedNode)
        {
            if (tappedNode.IsExpanded)
            {
                CollapseNode(tappedNode, true);
            }
            else
            {
                ExpandNode(tappedNode);
            }
        }

        /// <summary>
        /// The tapped node's current state sets the direction. A collapsed node expands every
        /// sibling parent together with all their parent descendants; an expanded one collapses
        /// them all.
        /// </summary>
        public void ToggleSiblingNodes(TreeViewNode tappedNode)
        {
            bool shouldExpandChildNodes = !tappedNode.IsExpanded;

            var siblingNodes = GetSiblingNodes(tappedNode);
            foreach (var node in siblingNodes)
            {
                if (shouldExpandChildNodes)
                {
                    if (!node.IsExpanded)
                    {
                        ExpandNode(node, true);
                    }

                    node.HasAllSiblingsExpanded = true;
                }
                else
                {
                    if (node.IsExpanded)
                    {
                        CollapseNode(node, false);
                    }

                    node.HasAllSiblingsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Each removed parent row is marked collapsed, so a later ExpandNode, which inserts only
        /// direct children, stays consistent with the flags. A single click also clears
        /// HasAllSiblingsExpanded on the tapped node's siblings.
        /// </summary>
        private void CollapseNode(TreeViewNode tappedNode, bool calledBySingleClick)
        {
            tappedNode.IsExpanded = false;

            // Descendants sit right after the node in FlatList and end at the first node no deeper
            // than it. A node with no visible descendants may be the last one in the list.
            var index = FlatList.IndexOf(tappedNode) + 1;
            var node = index < FlatList.Count ? FlatList[index] : null;
            while (node != null && node.Depth > tappedNode.Depth)
            {
                if (node.IsParent)
                {
                    node.IsExpanded = false;
                    node.HasAllSiblingsExpanded = false;
                }

                FlatList.RemoveAt(index);

                // Stops when the removed row was the last in the list.
                if (FlatList.Count == index)
                {
                    break;
                }

                node = FlatList[index];
            }

            if (calledBySingleClick)
            {
                GetSiblingNodes(tappedNode).ForEach(siblingNode => siblingNode.HasAllSiblingsExpanded = false);
            }
        }

        /// <summary>
        /// Inserts the direct children, in order, right after the node: a node at index 4 with
        /// children C1 and C2 puts them at 5 and 6. Grandchildren are added only when
        /// shouldExpandAllSuccessors recurses into each child that is a parent.
        /// </summary>
        private void ExpandNode(TreeViewNode tappedNode, bool shouldExpandAllSuccessors = false)
        {
            tappedNode.IsExpanded = true;

            var index = FlatList.IndexOf(tappedNode);
            foreach (var node in tappedNode.Children)
            {
                index++;
                FlatList.Insert(index, node);
            }

            if (shouldExpandAllSuccessors)
            {
                tappedNode.Children
                          .Where(cnode => cnode.IsParent)
                          .ForEach(cnode => ExpandNode(cnode, true));
            }
        }

        /// <summary>
        /// Walks back from the node to the first shallower row and treats it as the parent, using
        /// the first row's ParentNode (the root) when none is found. It returns only parent rows at
        /// the same depth under that parent, so leaves are never included.
        /// </summary>
        private List<TreeViewNode> GetSiblingNodes(TreeViewNode node)
        {
            var index = FlatList.IndexOf(node);

            TreeViewNode parentNode = FlatList[0].ParentNode;
            for (var i = index - 1; i >= 0; i--)
            {
                var currentNode = FlatList[i];
                if (currentNode.Depth < node.Depth)
                {
                    parentNode = currentNode;
                    break;
                }
            }

            return FlatList.Where(n => n.Depth == node.Depth && n.IsParent && n.ParentNode == parentNode).ToList();
        }

        /// <summary>
        /// The recursive step of Refresh.
        /// </summary>
        void ToDisplayListInternal(List<TreeViewNode> elements)
        {
            elements.Add(this);

            if (IsExpanded && Children.Count > 0)
            {
                Children.ForEach(element => element.ToDisplayListInternal(elements));
            }
        }
    }
}
