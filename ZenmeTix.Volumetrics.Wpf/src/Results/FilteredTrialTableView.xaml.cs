/*
 * Shows filtered trial data in a data grid and keeps the grid in step with its view-model while
 * the view is active. On activation it binds the view-model as DataContext, rebuilds the grid's
 * item source when the filter's FilteredTrialData changes, and rebuilds the grid's columns when
 * UpdateColumns changes. The filter control is given the same TrialFilterVm that the grid reads
 * its rows from.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.ThemePack;
using Xceed.Wpf.DataGrid.Views;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using Oxy = OxyPlot;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
  //========================================================================================================================
  /// <summary>Base class for an FilteredTrialTableView that has a view-model</summary>
  //========================================================================================================================
  public class FilteredTrialTableViewBase: ReactiveUserControl<FilteredTrialTableViewModel>
  {
    //==================================================================================================================
    /// <summary>Default constructor</summary>
    //==================================================================================================================
    public FilteredTrialTableViewBase() {
    }
  }

  //========================================================================================================================
  /// <summary>Interaction logic for FilteredTrialTableView.xaml</summary>
  //========================================================================================================================
  public partial class FilteredTrialTableView : FilteredTrialTableViewBase
  {
    //==================================================================================================================
    /// <summary>Default constructor</summary>
    //==================================================================================================================
    public FilteredTrialTableView() {
      InitializeComponent();

      // This runs on each activation, and everything added to disposables is released on
      // deactivation, so the subscriptions do not outlive the shown view.
      this.WhenActivated(disposables => {
        this.WhenAnyValue(v => v.ViewModel)
           .BindTo(this, v => v.DataContext)
           .DisposeWith(disposables);

        // WhenAnyValue also emits the current value when subscribed, so the grid is filled on
        // activation. Each change wraps the collection in a new DataGridCollectionView.
        this.WhenAnyValue(vm => vm.ViewModel.TrialFilterVm.FilteredTrialData)
          .Subscribe(_ => ResultsDataGrid.ItemsSource = new DataGridCollectionView(ViewModel!.TrialFilterVm.FilteredTrialData))
          .DisposeWith(disposables);

        // The emitted value itself is ignored, so any change to UpdateColumns causes a rebuild
        // from TableColumns.
        this.WhenAnyValue(x => x.ViewModel.UpdateColumns)
          .Subscribe(resetColumns => {
            // Returning before Clear keeps the existing columns when IsNullOrEmpty reports true.
            if(this.ViewModel!.TableColumns.IsNullOrEmpty()) { return; }

            // Clearing first stops the same columns from being added twice when the rebuild
            // repeats.
            this.ResultsDataGrid.Columns.Clear();
            foreach(var c in ViewModel!.TableColumns) {
              this.ResultsDataGrid.Columns.Add(c);
            }
          })
          .DisposeWith(disposables);

        // The filter control and the grid both read from the same TrialFilterVm.
        this.ResultsFilter.ViewModel = this.ViewModel!.TrialFilterVm;
        this.ResultsDataGrid.View.Theme = new Windows10Theme();
      });
    }
  }
}
