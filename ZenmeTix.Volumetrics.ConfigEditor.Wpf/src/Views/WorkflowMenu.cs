/*
 * Defines the workflow menu: WorkflowMenuItem describes one entry and WorkflowMenuView shows a set
 * of them in a ListBox. Selecting an item builds its content through ContentFactory when one is
 * set. Selecting a Button-type item runs its ButtonAction. Because clicking an already selected
 * item does not change selection, the view also hooks mouse-down on realized Button items after
 * the first layout pass. Item identity comes from a per-instance Guid, not from its title or
 * content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using ZenmeTix.Helpers;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf;
using WorkflowMenuItemType = ZenmeTix.Volumetrics.Wpf.Views.WorkflowMenuItemType;


namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views {
  public class WorkflowMenuItem : ReactiveObject, IEquatable<WorkflowMenuItem> {
    readonly ObservableAsPropertyHelper<System.Windows.Visibility> _Visibility;
    public System.Windows.Visibility Visibility { get { return _Visibility.Value; } }

    /// <summary>
    /// Each instance gets its own Guid, so two items with identical properties are still unequal.
    /// </summary>
    Guid guid = Guid.NewGuid();

    string _Title;
    public string Title {
      get { return _Title; }
      set { this.RaiseAndSetIfChanged(ref _Title, value); }
    }

    object _Content;
    public object Content {
      get { return _Content; }
      set { this.RaiseAndSetIfChanged(ref _Content, value); }
    }

    public Func<object> ContentFactory { get; set; }

    WorkflowMenuItemType _Type;
    public WorkflowMenuItemType Type {
      get { return _Type; }
      set { this.RaiseAndSetIfChanged(ref _Type, value); }
    }

    bool _IsEnabled;
    public bool IsEnabled {
      get { return _IsEnabled; }
      set { this.RaiseAndSetIfChanged(ref _IsEnabled, value); }
    }

    public Action ButtonAction { get; set; }

    public WorkflowMenuItem() {
      Title = "Change me";
      Content = default(object);
      Type = WorkflowMenuItemType.Screen;
      IsEnabled = true;

      // Visibility is Collapsed only when the type is Screen or SpecialScreen and both Content and
      // ContentFactory are non-null. For example, a Screen item with a factory but null content is
      // Visible until BuildContent fills Content, then Collapsed.
      this.WhenAnyValue(x => x.Type, x => x.Content, x => x.ContentFactory, (type, content, action) => {
        return (type == WorkflowMenuItemType.Screen || type == WorkflowMenuItemType.SpecialScreen) && content != null && action != null;
      }).Select(x => x ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible).ToProperty(this, "Visibility", out _Visibility);
    }

    public void BuildContent() {
      // ContentFactory must be set before this is called; the view only calls it for items whose
      // factory is non-null, and each call replaces Content with a fresh result.
      Content = ContentFactory();
    }

    /// <summary>
    /// Each value from signal is applied to this item through mutator; the caller owns the returned
    /// subscription and disposing it stops further updates.
    /// </summary>
    public IDisposable RegisterMutator<T>(IObservable<T> signal, Action<T, WorkflowMenuItem> mutator) {
      Ensure.ArgumentNotNull(mutator, "mutator");
      Ensure.ArgumentNotNull(signal, "signal");

      return signal.Subscribe(x => mutator(x, this));
    }

    #region IEquatable<WorkflowMenuItem>
    public bool Equals(WorkflowMenuItem other) {
      if (object.ReferenceEquals(other, null)) { return false; }

      return Object.Equals(other.guid, this.guid);
    }

    public override bool Equals(object obj) {
      var item = obj as WorkflowMenuItem;
      return item != null && Equals(item);
    }

    public override int GetHashCode() {
      // Only the Guid is hashed, matching Equals so equal items share a hash code.
      var code = HashCodeHelper.Initialize();
      code = code.Hash(guid);

      return code.Value;
    }

    public static bool operator ==(WorkflowMenuItem lhs, WorkflowMenuItem rhs) {
      // With a null side, Object.Equals gives true only when both are null.
      if ((object)lhs == null || (object)rhs == null) { return Object.Equals(lhs, rhs); }
      return lhs.Equals(rhs);
    }

    public static bool operator !=(WorkflowMenuItem lhs, WorkflowMenuItem rhs) {
      return !(lhs == rhs);
    }
    #endregion
  }

  public class WorkflowMenuViewBase : ReactiveUserControl<MainViewModel> { }

  public partial class WorkflowMenuView {
    public IEnumerable<WorkflowMenuItem> MenuItems {
      get { return (IEnumerable<WorkflowMenuItem>)GetValue(MenuItemsProperty); }
      set { SetValue(MenuItemsProperty, value); }
    }

    /// <summary>
    /// MenuItems defaults to null; the activation binding copies it into TheList.ItemsSource.
    /// </summary>
    public static readonly DependencyProperty MenuItemsProperty = DependencyProperty.Register("MenuItems", typeof(IEnumerable<WorkflowMenuItem>), typeof(WorkflowMenuView), new PropertyMetadata(null));

    public WorkflowMenuItem SelectedItem {
      get { return (WorkflowMenuItem)GetValue(SelectedItemProperty); }
      set { SetValue(SelectedItemProperty, value); }
    }

    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(WorkflowMenuItem), typeof(WorkflowMenuView), new PropertyMetadata(null));

    public WorkflowMenuView() {
      InitializeComponent();

      this.WhenActivated(disposables => {
        // ViewModel and ListBox bindings
        {
          this
            .WhenAnyValue(v => v.ViewModel)
            .BindTo(this, v => v.DataContext)
            .DisposeWith(disposables);

          this
            .WhenAnyValue(x => x.MenuItems)
            .BindTo(this, x => x.TheList.ItemsSource)
            .DisposeWith(disposables);
        }

        // Special menu items should be bound after their ListBoxItems have been realized
        {
          bindSpecialListItems(disposables);
        }

        // Invoke ContentFactory to build out dynamic menu items on selection
        {
          // Fires when SelectedItem changes, so re-selecting an item after moving away rebuilds
          // its content.
          this
            .WhenAnyValue(x => x.SelectedItem)
            .WhereNotNull()
            .Where(x => x.ContentFactory != null)
            .Subscribe(x => {
              x.BuildContent();
            }).DisposeWith(disposables);
        }

        // Invoke ButtonAction for menu items of Type == Button
        {
          // This covers a Button item becoming selected; a second click on the still-selected item
          // does not change SelectedItem, which bindListItems handles.
          this
            .WhenAnyValue(x => x.SelectedItem)
            .WhereNotNull()
            .Where(x => x.ButtonAction != null && x.Type == WorkflowMenuItemType.Button)
            .Subscribe(x => {
              x.ButtonAction();
            }).DisposeWith(disposables);
        }
      });
    }

    private void bindSpecialListItems(System.Reactive.Disposables.CompositeDisposable disposables) {
      // Waits for Items to be non-null, then for the first LayoutUpdated after that, and binds the
      // list items once. FirstAsync ends the chain, so only ListBoxItems present at that pass are
      // hooked.
      this
        .WhenAnyValue(x => x.TheList.Items)
        .WhereNotNull()
        .Select(_ => TheList.Events().LayoutUpdated)
        .Switch()
        .FirstAsync()
        .Select(_ => bindListItems().DisposeWith(disposables))
        .Subscribe()
        .DisposeWith(disposables);
    }

    /// <summary>
    /// Clicks on an already selected button item do not change selection, so the mouse-down hook
    /// runs the action only for an item that is already selected.
    /// </summary>
    private IDisposable bindListItems() {
      // Collects the per-item mouse subscriptions; the caller adds this to the activation
      // disposables so they end together.
      var disposables = new System.Reactive.Disposables.CompositeDisposable();

      // Tie down mouse button event for Button behaving tiles
      TheList
        .GetVisualChildren<System.Windows.Controls.ListBoxItem>()
        .Select(listBoxItem => new { listBoxItem, menuItem = listBoxItem.DataContext as WorkflowMenuItem })
        .Where(tuple => tuple.menuItem != null && tuple.menuItem.Type == WorkflowMenuItemType.Button && tuple.menuItem.ButtonAction != null)
        .ForEach(tuple => {
          // PreviewMouseLeftButtonDown runs before the ListBox changes selection, so IsSelected is
          // true only for an item that was already selected. A click on an unselected item is left
          // to the SelectedItem path, so one click runs the action once.
          tuple
            .listBoxItem
            .Events()
            .PreviewMouseLeftButtonDown
            .Where(x => tuple.listBoxItem.IsSelected)
            .Do(x => tuple.menuItem.ButtonAction())
            .Subscribe()
            .DisposeWith(disposables);
        });

      return disposables;
    }
  }
}
