/*
 * Code-behind for the trial table grid. On activation it binds the view model as DataContext and
 * wraps the view model's Resources in a DataGridCollectionView sorted ascending by
 * PseudoTrialNumber. Each time UpdateColumns changes, it rebuilds the grid's columns and merged
 * header from the view model's TableColumns. GetMergedHeader groups those columns under their
 * ParentMergedColumn entries. Every subscription is tied to the activation's disposables, so it
 * ends when the view deactivates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.ThemePack;
using Xceed.Wpf.DataGrid.Views;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using Column = Xceed.Wpf.DataGrid.Column;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable
{
    public partial class UnfilteredTrialTableView : UnfilteredTrialTableViewBase
    {
       

        public UnfilteredTrialTableView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                
                this
                    .WhenAnyValue(v => v.ViewModel)
                    .BindTo(this,v => v.DataContext)
                    .DisposeWith(disposables);


                this.WhenAnyValue(vm => vm.ViewModel.Resources)
                    .Subscribe(_ =>
                    {
                        // A fresh collection view is built for every new Resources value, so the
                        // sort description is added again each time.
                        this.CollectionView = new DataGridCollectionView(base.ViewModel.Resources);
                        
                        this.CollectionView.SortDescriptions.Add(new System.ComponentModel.SortDescription("PseudoTrialNumber",System.ComponentModel.ListSortDirection.Ascending));
                        ResultsDataGrid.ItemsSource = CollectionView;
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.UpdateColumns)
                    .Subscribe(resetColumns =>
                    {
                        // Null or empty TableColumns leaves the grid's current columns as they
                        // are.
                        if (base.ViewModel.TableColumns.IsNullOrEmpty())
                        {
                            return;
                        }

                        // Cleared first so repeated emissions replace, rather than duplicate, the
                        // columns and merged headers.
                        ResultsDataGrid.Columns.Clear();
                        ResultsDataGrid.MergedHeaders.Clear();

                        ResultsDataGrid.MergedHeaders.Add(GetMergedHeader(base.ViewModel.TableColumns));
                        foreach (var col in base.ViewModel.TableColumns)
                        {
                            ResultsDataGrid.Columns.Add(col);
                        }
                    })
                    .DisposeWith(disposables);

                // The theme is set again on each activation.
                ResultsDataGrid.View.Theme = new Windows10Theme();
            });
        }
        public DataGridCollectionView CollectionView { get; set; }
        private MergedHeader GetMergedHeader(List<Column> columns)
        {
            var result = new MergedHeader();

            // One entry per distinct parent column; columns without a parent contribute a null
            // entry.
            var list = columns.Select(x => x.ParentMergedColumn).Distinct().ToList();

            foreach (var col in list)
            {
                var childCols = new List<Column>();
                foreach (var col2 in columns)
                {
                    // Children are matched to a parent by FieldName, not by reference.
                    if (col2.ParentMergedColumn != null && col2.ParentMergedColumn.FieldName == col.FieldName )
                    {
                        childCols.Add(col2);
                    }
                }

                // Reset so that calling this again does not keep children from an earlier build.
                if (col != null)
                {
                    col.ChildColumnNames = string.Empty;
                    col.ChildColumns.Clear();
                }

                foreach (var col3 in childCols)
                {
                    // Appends to the names with a trailing comma, e.g. children A and B
                    // give "A,B,"; the names are rebuilt on each call.
                    col.ChildColumnNames = col.ChildColumnNames + col3.FieldName + ",";
                    col.ChildColumns.Add(col3);
                }

                // Each parent goes into the header with its rebuilt ChildColumns and
                // ChildColumnNames.
                result.MergedColumns.Add(col);
            }

            return result;
        }

    }
}
