/*
 * Shows four result grids, P90, P50, Mean and P10, for the view model's data. Each grid's item
 * source, columns and merged header are rebuilt whenever the view model's UpdateColumns value
 * changes. On activation the view binds ViewModel to DataContext, subscribes to UpdateColumns and
 * gives each grid a Windows10Theme, and both subscriptions are disposed when the view deactivates.
 * GetMergedHeader groups the supplied columns under their distinct parent merged columns before
 * the header is attached.
 */
using ZenmeTix.Extensions;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.ThemePack;
using Xceed.Wpf.DataGrid.Views;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationFilteredTable
{
    /// <summary>
    /// Interaction logic for ZC_FilteredTableView.xaml
    /// </summary>
    public partial class ZC_FilteredTableView
        : ZC_FilteredTableViewBase
    {
        /// <summary>
        /// Each collection view wraps one view-model data set and is recreated on every
        /// UpdateColumns change, so a reference read earlier points to a view the grid no longer
        /// shows.
        /// </summary>
        public DataGridCollectionView P90_CollectionView { get; set; }
        public DataGridCollectionView P50_CollectionView { get; set; }
        public DataGridCollectionView Mean_CollectionView { get; set; }
        public DataGridCollectionView P10_CollectionView { get; set; }

        public ZC_FilteredTableView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // WhenAnyValue also emits the current value when subscribed, so the grids are
                // filled once on activation and again after each change.
                this.WhenAnyValue(vm => vm.ViewModel.UpdateColumns)
                    .Subscribe(_ =>
                    {
                        P90_CollectionView = new DataGridCollectionView(ViewModel.P90_Data);
                        P90_ResultsDataGrid.ItemsSource = P90_CollectionView;
                        P50_CollectionView = new DataGridCollectionView(ViewModel.P50_Data);
                        P50_ResultsDataGrid.ItemsSource = P50_CollectionView;
                        Mean_CollectionView = new DataGridCollectionView(ViewModel.Mean_Data);
                        Mean_ResultsDataGrid.ItemsSource = Mean_CollectionView;
                        P10_CollectionView = new DataGridCollectionView(ViewModel.P10_Data);
                        P10_ResultsDataGrid.ItemsSource = P10_CollectionView;

                        // P90 Grid
                        P90_ResultsDataGrid.Columns.Clear();
                        // Both columns and merged headers are cleared before being added, so
                        // repeated emissions do not stack duplicate columns or extra header rows.
                        P90_ResultsDataGrid.MergedHeaders.Clear();
                        // The header is built from the same column list that is added to the grid
                        // just below, so its child columns are the grid's own column objects.
                        P90_ResultsDataGrid.MergedHeaders.Add(GetMergedHeader(ViewModel.P90_TableColumns));
                        foreach (var c in ViewModel.P90_TableColumns)
                        {
                            P90_ResultsDataGrid.Columns.Add(c);
                        }

                        // P50 Grid
                        P50_ResultsDataGrid.Columns.Clear();
                        P50_ResultsDataGrid.MergedHeaders.Clear();
                        P50_ResultsDataGrid.MergedHeaders.Add(GetMergedHeader(ViewModel.P50_TableColumns));
                        foreach (var c in ViewModel.P50_TableColumns)
                        {
                            P50_ResultsDataGrid.Columns.Add(c);
                        }

                        // Mean Grid
                        Mean_ResultsDataGrid.Columns.Clear();
                        Mean_ResultsDataGrid.MergedHeaders.Clear();
                        Mean_ResultsDataGrid.MergedHeaders.Add(GetMergedHeader(ViewModel.Mean_TableColumns));
                        foreach (var c in ViewModel.Mean_TableColumns)
                        {
                            Mean_ResultsDataGrid.Columns.Add(c);
                        }

                        // P10 Grid
                        P10_ResultsDataGrid.Columns.Clear();
                        P10_ResultsDataGrid.MergedHeaders.Clear();
                        P10_ResultsDataGrid.MergedHeaders.Add(GetMergedHeader(ViewModel.P10_TableColumns));
                        foreach (var c in ViewModel.P10_TableColumns)
                        {
                            P10_ResultsDataGrid.Columns.Add(c);
                        }
                    })
                    .DisposeWith(disposables);

                // The theme is set once per activation, outside the subscription, so rebuilding
                // columns does not reapply it.
                P90_ResultsDataGrid.View.Theme = new Windows10Theme();
                P50_ResultsDataGrid.View.Theme = new Windows10Theme();
                Mean_ResultsDataGrid.View.Theme = new Windows10Theme();
                P10_ResultsDataGrid.View.Theme = new Windows10Theme();
            });
        }

        private MergedHeader GetMergedHeader(List<Xceed.Wpf.DataGrid.Column> columns)
        {
            var mergedHeader = new MergedHeader();
            // Distinct compares parent objects by reference. For example, columns A and B under
            // parent X and column C under parent Y give the list [X, Y].
            var mergedColumns = columns.Select(x => x.ParentMergedColumn).Distinct().ToList();

            foreach (var mc in mergedColumns)
            {
                var children = new List<Xceed.Wpf.DataGrid.Column>();

                foreach (var _c in columns)
                {
                    // Children are matched by FieldName rather than by reference, so in the
                    // example X collects A and B, and Y collects C.
                    if (_c.ParentMergedColumn != null && _c.ParentMergedColumn.FieldName == mc.FieldName)
                    {
                        children.Add(_c);
                    }
                }

                mc.ChildColumnNames = string.Empty;
                mc.ChildColumns.Clear();

                foreach (var c in children)
                {
                    // Names are joined with a trailing comma, so children A and B give "A,B,".
                    mc.ChildColumnNames += c.FieldName + ",";
                    // ChildColumnNames and ChildColumns are reset above, so passing the same column
                    // objects in again lists each child once.
                    mc.ChildColumns.Add(c);
                }

                // Parents enter the header in the order they first appear among the columns.
                mergedHeader.MergedColumns.Add(mc);
            }

            return mergedHeader;
        }
    }
}
