/*
 * Picks a template by looking up a named DataTemplate in the resources of the enclosing
 * SelectorTree, which is found through the visual tree first and the logical tree second. Groups
 * get the node template, other tree items get the item template, and anything unmatched falls back
 * to the base selector.
 */
using ReactiveUI;
using System;
using System.Windows;
using System.Windows.Controls;


namespace ZenmeTix.Wpf.Controls
{
  /// <summary>
  /// Chooses an appropriate data template for any <see cref="SelectorTree"/> item.
  /// </summary>
  public class SelectorTreeDataTemplateSelector : DataTemplateSelector
  {
    /// <summary>
    /// Created on the first read of Instance; SelectorTree's DataTemplateSelector property uses it
    /// as its default value.
    /// </summary>
    private static readonly Lazy<SelectorTreeDataTemplateSelector> _instance =
      new Lazy<SelectorTreeDataTemplateSelector>();


    public static SelectorTreeDataTemplateSelector Instance => _instance.Value;


    public virtual string NodeTemplateName { get; set; } = "DefaultTreeNodeTemplate";


    public virtual string ItemTemplateName { get; set; } = "DefaultTreeItemTemplate";


    public override DataTemplate SelectTemplate(
      object item,
      DependencyObject container)
    {
      // Throws when the container has no SelectorTree ancestor in either tree, so this selector
      // works only for containers inside one.
      var selector = container.GetVisualParent<SelectorTree>()
        ?? container.GetLogicalParent<SelectorTree>()
        ?? throw new InvalidOperationException(
          "There's no Selector to operate on?!");

      // Tree nodes
      if (item is SelectorTreeGroup _)
      {
        var template = selector.FindResourceOrDefault<DataTemplate>(NodeTemplateName);
        if (template != null) return template;
      }

      // Tree items
      if (item is ISelectorTreeItem _2)
      {
        var template = selector.FindResourceOrDefault<DataTemplate>(ItemTemplateName);
        if (template != null) return template;
      }

      return base.SelectTemplate(
        item,
        container);
    }
  }
}
