/*
 * Shows a tree of selectable items from an ISelectorTreeViewModel, with static helpers that build
 * and split delimited path strings and static commands that select, deselect, expand or collapse a
 * subtree recursively. Once the control is activated, it pushes its Mode into the view model,
 * shows the view model's VisualTree in the TreeView and rebuilds that tree when the view model
 * sets its reset flag. It also sends the four control-panel button clicks to the view model's
 * subtree methods. The recursive helpers walk Children depth-first, setting IsSelected on leaf
 * items and IsExpanded on nodes.
 */
using ZenmeTix.Extensions;
using ReactiveUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace ZenmeTix.Wpf.Controls
{
  public partial class SelectorTree : SelectorTreeBase
  {
    /// <summary>
    /// Shared by CombinePath and SplitPath, so changing it affects every instance and stops older
    /// path strings from splitting correctly.
    /// </summary>
    public static char Separator = '|';


    /// <summary>
    /// Joins the non-empty parts with the separator padded by spaces, so CombinePath("A", "", null,
    /// "B") gives "A | B"; null and empty parts leave no empty segments.
    /// </summary>
    public static string CombinePath(params string[] pathStrings)
    {
      return string.Join(
        string.Format(" {0} ", Separator),
        pathStrings.Where(x => !string.IsNullOrEmpty(x)));
    }


    public static string CombinePath(IEnumerable<string> pathStrings)
    {
      return string.Join(
        string.Format(" {0} ", Separator),
        pathStrings.Where(x => !string.IsNullOrEmpty(x)));
    }


    /// <summary>
    /// Inverse of CombinePath: "A | B" is split on the bare separator and each part is trimmed,
    /// giving "A" and "B". Empty segments are kept, so "A || B" yields "A", "" and "B".
    /// </summary>
    public static IEnumerable<string> SplitPath(string path)
    {
      return path.Split(Separator).Select(x => x.Trim());
    }


    public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
      "Mode",
      typeof(SelectorMode),
      typeof(SelectorTree),
      new PropertyMetadata(SelectorMode.MultipleSelection));


    public static readonly DependencyProperty ControlPanelVisibilityProperty = DependencyProperty.Register(
      "ControlPanelVisibility",
      typeof(Visibility),
      typeof(SelectorTree),
      new PropertyMetadata(Visibility.Collapsed));


    public static readonly DependencyProperty DataTemplateSelectorProperty = DependencyProperty.Register(
      "DataTemplateSelector",
      typeof(DataTemplateSelector),
      typeof(SelectorTree),
      new PropertyMetadata(SelectorTreeDataTemplateSelector.Instance));


    /// <summary>
    /// The four commands are static, so one instance is shared by every SelectorTree; the tree item
    /// to act on arrives as the command parameter.
    /// </summary>
    public static ReactiveCommand<ISelectorTreeItem, Unit> SelectAll { get; } = ReactiveCommand.Create<ISelectorTreeItem>(
      x => SetSelectedInTreeItem(x, true));


    public static ReactiveCommand<ISelectorTreeItem, Unit> DeselectAll { get; } = ReactiveCommand.Create<ISelectorTreeItem>(
      x => SetSelectedInTreeItem(x, false));


    public static ReactiveCommand<ISelectorTreeItem, Unit> ExpandAll { get; } = ReactiveCommand.Create<ISelectorTreeItem>(
      x => SetIsExpandedInTreeItem(x, true));


    public static ReactiveCommand<ISelectorTreeItem, Unit> CollapseAll { get; } = ReactiveCommand.Create<ISelectorTreeItem>(
      x => SetIsExpandedInTreeItem(x, false));


    public SelectorTree()
    {
      InitializeComponent();
      this.WhenActivated(disposables =>
      {
        this.WhenAnyValue(x => x.ViewModel)
          .BindTo(this, x => x.DataContext)
          .DisposeWith(disposables);

        // Flows one way, from the Mode dependency property into the view model, so a Mode set only
        // on the view model is overwritten on activation and whenever the property changes.
        this.WhenAnyValue(x => x.Mode)
          .BindTo(this, x => x.ViewModel.Mode)
          .DisposeWith(disposables);

        this.OneWayBind(
          ViewModel,
          x => x.VisualTree,
          x => x.TreeView.ItemsSource)
          .DisposeWith(disposables);

        this.WhenAnyValue(x => x.ViewModel.ShouldResetVisualTree)
          .Subscribe(reset =>
        {
          if (reset)
          {
            // Clearing ItemsSource before assigning the same collection again forces the TreeView
            // to regenerate its containers; assigning the same reference alone would not count as
            // a change.
            TreeView.ItemsSource = null;
            TreeView.ItemsSource = ViewModel.VisualTree;
            // Clearing the flag makes this a one-shot reset; the false value it produces passes
            // through this subscription with no effect.
            ViewModel.ShouldResetVisualTree = false;
          }
        })
        .DisposeWith(disposables);

        ExpandAllButton.Events()
          .Click
          .Do(_ => ViewModel.ExpandSubTree())
          .Subscribe()
          .DisposeWith(disposables);

        CollapseAllButton.Events()
          .Click
          .Do(_ => ViewModel.CollapseSubTree())
          .Subscribe()
          .DisposeWith(disposables);

        SelectAllButton.Events()
          .Click
          .Do(_ => ViewModel.SelectSubTree())
          .Subscribe()
          .DisposeWith(disposables);

        DeselectAllButton.Events()
          .Click
          .Do(_ => ViewModel.DeselectSubTree())
          .Subscribe()
          .DisposeWith(disposables);
      });
    }


    public SelectorMode Mode
    {
      get => (SelectorMode)GetValue(ModeProperty);
      set => SetValue(ModeProperty, value);
    }


    public Visibility ControlPanelVisibility
    {
      get => (Visibility)GetValue(ControlPanelVisibilityProperty);
      set => SetValue(ControlPanelVisibilityProperty, value);
    }


    public DataTemplateSelector DataTemplateSelector
    {
      get => (DataTemplateSelector)GetValue(DataTemplateSelectorProperty);
      set => SetValue(DataTemplateSelectorProperty, value);
    }


    /// <summary>
    /// Set <see cref="ISelectorItemViewModel.IsSelected"/> performing a depth-first
    /// search of all items.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="isSelected"></param>
    internal static void SetSelectedInTreeItem(ISelectorTreeItem item, bool isSelected)
    {
      // Leaf items take the flag directly. A node is not selected itself: it passes the flag to
      // each child and is then expanded when selecting and collapsed when deselecting. Leaf is
      // checked first, so an item implementing both interfaces is treated as a leaf.
      if (item is ISelectorItemViewModel itemViewModel)
      {
        itemViewModel.IsSelected = isSelected;
      }
      else if (item is ISelectorTreeNode nodeViewModel)
      {
        nodeViewModel.Children.ForEach(x => SetSelectedInTreeItem(x, isSelected));
        nodeViewModel.IsExpanded = isSelected;
      }
    }


    /// <summary>
    /// Set <see cref="ISelectorTreeNode.IsExpanded"/> performing a depth-first
    /// search of all items.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="isExpanded"></param>
    internal static void SetIsExpandedInTreeItem(ISelectorTreeItem item, bool isExpanded)
    {
      // Leaf items are left alone; each node's children are handled before the node itself, so the
      // subtree changes bottom-up.
      if (item is ISelectorTreeNode nodeViewModel)
      {
        nodeViewModel.Children.ForEach(x => SetIsExpandedInTreeItem(x, isExpanded));
        nodeViewModel.IsExpanded = isExpanded;
      }
    }
  }
}
