/*
 * Shows the workflow menu items supplied through the MenuItems dependency property and reacts to
 * selection. When an item is selected and has a content factory, its content is built; when it is
 * a button with an action, the action runs. Re-clicking an already selected item raises no
 * selection change, so button items also get a mouse-down handler that runs the action; it is
 * attached once, after the list first lays out its containers. When the active portfolio changes
 * to a non-null value and nothing is selected, the first item that is not a section header is
 * selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZenmeTix;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using ZenmeTixApp = ZenmeTix.Wpf.ZenmeTixApp;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class WorkflowMenuView : WorkflowMenuViewBase
    {
        public WorkflowMenuView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this , v => v.DataContext)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.MenuItems)
                    .BindTo(this, x => x.TheList.ItemsSource)
                    .DisposeWith(disposables);

                this.bindSpecialListItems(disposables);

                ZenmeTixApp.Current.Portfolios.ActiveChanged
                    .Where(p => p != null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(prospect =>
                    {
                        if (SelectedItem == null)
                        {
                            TheList.SelectedItem = MenuItems.Where(x => x.Type != WorkflowMenuItemType.SectionHeader).FirstOrDefault();
                        }
                    })
                    .Subscribe()
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.SelectedItem)
                    .WhereNotNull()
                    .Where(x => x.ContentFactory != null)
                    .Subscribe(x => { x.BuildContent(); })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.SelectedItem)
                    .WhereNotNull()
                    .Where(x => x.ButtonAction != null && x.Type == WorkflowMenuItemType.Button)
                    .Subscribe(x => { x.ButtonAction(); })
                    .DisposeWith(disposables);
            });
        }
        
        public static readonly DependencyProperty MenuItemsProperty = DependencyProperty.Register("MenuItems", typeof(IEnumerable<WorkflowMenuItem>), typeof(WorkflowMenuView));
        public IEnumerable<WorkflowMenuItem> MenuItems
        {
            get { return (IEnumerable<WorkflowMenuItem>)GetValue(MenuItemsProperty); }
            set { SetValue(MenuItemsProperty, value); }
        }
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(WorkflowMenuItem), typeof(WorkflowMenuView));
        public WorkflowMenuItem SelectedItem
        {
            get { return (WorkflowMenuItem)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        
        private void bindSpecialListItems(CompositeDisposable disposables)
        {
            // Waits for the first LayoutUpdated after Items is non-null, because the ListBoxItem
            // containers exist in the visual tree only after layout. Switch follows only the
            // latest event stream, and FirstAsync ends after one pass, so handlers are attached
            // once per activation.
            this.WhenAnyValue(x => x.TheList.Items)
            .WhereNotNull()
            .Select(_ => TheList.Events().LayoutUpdated)
            .Switch()
            .FirstAsync()
            .Select(_ => bindListItems().DisposeWith(disposables))
            .Subscribe()
            .DisposeWith(disposables);
        }

        private IDisposable bindListItems()
        {
            CompositeDisposable disposables = new CompositeDisposable();
            // Pairs each generated ListBoxItem with its WorkflowMenuItem data context and keeps
            // only button items that have an action.
            TheList.GetVisualChildren<ListBoxItem>()
                .Select(listBoxItem => (listBoxItem, menuItem: listBoxItem.DataContext as WorkflowMenuItem))
                .Where(tuple => tuple.Item2 != null && tuple.Item2.Type == WorkflowMenuItemType.Button && tuple.menuItem.ButtonAction != null)
                .ForEach(tuple =>
                {
                    // Fires only when the item is already selected: the first click runs the
                    // action through the selection subscription, and later clicks on the same item
                    // run it here.
                    tuple.listBoxItem.Events().PreviewMouseLeftButtonDown
                        .Where(_ => tuple.listBoxItem.IsSelected)
                        .Do(x => { tuple.menuItem.ButtonAction(); } )
                        .Subscribe()
                        .DisposeWith(disposables);
                });

            return disposables;
        }
    }
}
