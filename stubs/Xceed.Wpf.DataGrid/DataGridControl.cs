// Stand-in for the Xceed grid control: a plain ItemsControl that holds its columns, merged headers
// and items, shows one DataRow of DataCells per item under a row of column titles, makes one column
// per field of a DataView source, lets editable cells be typed into, and deletes the current
// DataView row on Delete.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridControl : ItemsControl
    {
        public static readonly RoutedEvent SelectedItemsDeletedEvent =
            EventManager.RegisterRoutedEvent("SelectedItemsDeleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DataGridControl));

        private readonly StackPanel _header = new StackPanel { Orientation = Orientation.Horizontal };
        private bool _refreshPending;

        public DataGridControl()
        {
            Columns.CollectionChanged += OnColumnsChanged;

            // Column titles above the rows; the rows are virtualized, so only rows on screen have a DataRow.
            var header = new FrameworkElementFactory(typeof(ContentControl), "PART_Header");
            header.SetValue(DockPanel.DockProperty, Dock.Top);
            header.SetValue(ClipToBoundsProperty, true);
            var items = new FrameworkElementFactory(typeof(ItemsPresenter));
            var scroll = new FrameworkElementFactory(typeof(ScrollViewer), "PART_Scroll");
            scroll.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scroll.SetValue(ScrollViewer.CanContentScrollProperty, true);
            scroll.AppendChild(items);
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(header);
            dock.AppendChild(scroll);
            Template = new ControlTemplate(typeof(DataGridControl)) { VisualTree = dock };
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(VirtualizingStackPanel)));
        }

        /// <summary>Raised after Delete removed the current row from the items.</summary>
        public event RoutedEventHandler SelectedItemsDeleted
        {
            add { AddHandler(SelectedItemsDeletedEvent, value); }
            remove { RemoveHandler(SelectedItemsDeletedEvent, value); }
        }

        public ColumnCollection Columns { get; } = new ColumnCollection();

        public ObservableCollection<MergedHeader> MergedHeaders { get; } = new ObservableCollection<MergedHeader>();

        public Views.ViewBase View { get; set; } = new TableView();

        /// <summary>The item of the cell that last took the keyboard focus.</summary>
        public object CurrentItem { get; internal set; }

        /// <summary>The field name of the column of the cell that last took the keyboard focus.</summary>
        public string CurrentColumnFieldName { get; internal set; }

        /// <summary>The row shown for the item, or null while it has none.</summary>
        public DependencyObject GetContainerFromItem(object item)
        {
            return ItemContainerGenerator.ContainerFromItem(item);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var header = GetTemplateChild("PART_Header") as ContentControl;

            if (header != null)
            {
                header.Content = _header;
            }

            if (GetTemplateChild("PART_Scroll") is ScrollViewer scroll)
            {
                // The titles follow the rows sideways.
                scroll.ScrollChanged += (s, e) => _header.RenderTransform = new TranslateTransform(-e.HorizontalOffset, 0);
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataRow;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataRow();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((DataRow)element).Build(this, item);
        }

        /// <summary>A source that describes its fields (a DataView) gets one column per field it has no column for.</summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            foreach (var auto in Columns.Where(c => c.IsAutoCreated).ToList())
            {
                Columns.Remove(auto);
            }

            if (newValue is ITypedList typed)
            {
                foreach (PropertyDescriptor field in typed.GetItemProperties(null))
                {
                    if (Columns[field.Name] == null)
                    {
                        Columns.Add(new Column
                        {
                            FieldName = field.Name,
                            Title = field.DisplayName,
                            ReadOnly = field.IsReadOnly,
                            IsAutoCreated = true
                        });
                    }
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Handled || e.Key != Key.Delete || !(CurrentItem is DataRowView row) || !row.DataView.AllowDelete)
            {
                return;
            }

            if (e.OriginalSource is DependencyObject source && source.FindParent<Cell>()?.IsBeingEdited == true)
            {
                return;
            }

            row.Delete();
            CurrentItem = null;
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(SelectedItemsDeletedEvent, this));
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_refreshPending)
            {
                return;
            }

            // Callers add columns one by one: rows and titles are rebuilt once, after the last.
            _refreshPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                _refreshPending = false;
                _header.Children.Clear();

                foreach (var column in Columns)
                {
                    var title = new ContentControl { ContentTemplate = column.TitleTemplate, Width = DataRow.CellWidth };
                    title.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Column.Title)) { Source = column });
                    _header.Children.Add(title);
                }

                Items.Refresh();
            }));
        }
    }
}
