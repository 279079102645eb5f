/*
 * Adds a list of child items and an expanded flag to a tree item.
 */
using System.Collections.Generic;

namespace ZenmeTix.Wpf.Controls
{
    public interface ISelectorTreeNode : ISelectorTreeItem
    {
        IList<ISelectorTreeItem> Children { get; }
        bool IsExpanded { get; set; }
    }
}
