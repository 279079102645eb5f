/*
 * Code-behind for a ReactiveUI view that shows zone-combination results in an Xceed DataGrid with
 * summary figures beside it. On activation it sets the view model as DataContext and rebuilds the
 * grid's items source and columns whenever UpdateColumns changes. It also binds counts,
 * percentages and volumes to text blocks, and shows the commercial-only panels just for a
 * Commercial selection. GetMergedHeader groups the new columns under their parent merged columns
 * for that rebuild. ColorCells queues one idle-priority callback per row, and each callback paints
 * the row's Pg cells green or red from its "Successful Zones" text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts;
using ZenmeTix.Wpf;
using ReactiveUI;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.ThemePack;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationTable
{
    /// <summary>
    /// Interaction logic for ZoneCombinationsTableView.xaml
    /// </summary>
    public partial class ZoneCombinationsTableView
    {
        public ZoneCombinationsTableView()
        {
            InitializeComponent();

            // Every binding and subscription made here is added to disposables, so all of them are
            // torn down when the view deactivates and created again on the next activation.
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext).DisposeWith(disposables);

                this.WhenAnyValue(vm => vm.ViewModel.SelectedResultZoneCombinations)
                    .Subscribe(x =>
                    {
                    }).DisposeWith(disposables);

                // This runs for the current value of UpdateColumns and for every later change, and
                // the value itself is ignored. The items source is replaced with a new
                // DataGridCollectionView over the current SelectedResultZoneCombinations each
                // time, so rows refresh even when no columns are supplied.
                this.WhenAnyValue(x => x.ViewModel.UpdateColumns)
                    .Subscribe(resetColumns =>
                    {
                        ZoneCombinationDataGrid.ItemsSource = new DataGridCollectionView(ViewModel.SelectedResultZoneCombinations);
                        // Without table columns, the grid keeps the columns and merged headers it
                        // already had and only the rows change.
                        if (ViewModel.TableColumns.IsNullOrEmpty())
                        {
                            return;
                        }
                        
                        // Both collections are cleared first so a rebuild replaces the previous
                        // layout instead of adding to it.
                        ZoneCombinationDataGrid.Columns.Clear();
                        ZoneCombinationDataGrid.MergedHeaders.Clear();

                        // A single merged header is built from the same column list that is added
                        // just below.
                        ZoneCombinationDataGrid.MergedHeaders.Add(GetMergedHeader(ViewModel.TableColumns));

                        foreach (var column in ViewModel.TableColumns)
                        {
                            ZoneCombinationDataGrid.Columns.Add(column);
                        }
                    }).DisposeWith(disposables);

                // NUMBERS ON ABOVE ARE RESULTS FROM SELECTED SCENARIO MC SIM
                this.OneWayBind(ViewModel, vm => vm.NumberOfModeledZones, v => v.NumModeledZones.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.NumberOfPureSuccessZones, v => v.NumPureSuccessZones.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.NumberOfDiceyZones, v => v.NumDiceyZones.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.NumberOfSuccessCaseZoneCombinations, v => v.NumSuccessCaseZoneCombinations.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.NumberOfZoneCombinations, v => v.NumZoneCombinations.Text)
                    .DisposeWith(disposables);

                // ONLINE/COMMERCIAL AGGREGATE RESULTS
                
                this.OneWayBind(ViewModel, vm => vm.AggregatePg, v => v.ProspectPg.Text, "P2")
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.AggregatePthreshold, v => v.AggregatePthreshold.Text, "P2")
                    .DisposeWith(disposables); 
                this.OneWayBind(ViewModel, vm => vm.AggregatePc, v => v.AggregatePc.Text, "P2")
                    .DisposeWith(disposables);


                // ARITHMETIC AVERAGE RESULTS
                this.OneWayBind(ViewModel, vm => vm.SumOfChanceWeightedMeanEUR, v => v.SumOfChanceWeightedMeanEUR.Text, "N2")
                    .DisposeWith(disposables);
                // The unit suffix is read once per activation from the active prospect's config
                // and is not bound, so a unit change while the view is active leaves the old
                // suffix until it reactivates.
                SumOfChanceWeightedMeanUnit.Text = " " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;

                // WEIGHTED AVERAGE RESULTS
                this.OneWayBind(ViewModel, vm => vm.SumOfNormalizedChanceWeightedMeanEUR, v => v.SumOfNormalizedChanceWeightedMeanEUR.Text, "N2")
                    .DisposeWith(disposables);
                SumOfNormalizedChanceWeightedMeanUnit.Text = " " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;


                // "P2" is percent format with two decimals, so a view model value of 0.1234 shows
                // as about 12.34 % (exact spacing and symbol follow the current culture).
                this.OneWayBind(ViewModel, vm => vm.PercentSharedFailureLocalSuccess, v => v.GRSharedFailure.Text, "P2")
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PercentSharedSuccessLocalFailure, v => v.GRLocalFailure.Text, "P2")
                    .DisposeWith(disposables);
                // COMMERCIAL FAILURE RATE
                this.OneWayBind(ViewModel, vm => vm.CommercialFailuresPct, v => v.CommercialFailures.Text, "P2")
                    .DisposeWith(disposables);

                // VISIBILITY OF ONLINE/COMMERCIAL RESULTS
                this.OneWayBind(ViewModel,
                                vm => vm.SelectedCommerciality,
                                v => v.AggregatePcPanel.Visibility,
                                a => (a.Selection == GeologicOrCommercial.Commercial) ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);
                // All three panels use the same converter: only the Commercial selection shows
                // them, and any other selection collapses them so they take no layout space.
                this.OneWayBind(ViewModel,
                                vm => vm.SelectedCommerciality,
                                v => v.AggregatePthresholdPanel.Visibility,
                                a => (a.Selection == GeologicOrCommercial.Commercial) ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel,
                                vm => vm.SelectedCommerciality,
                                v => v.CommercialFailuresPanel.Visibility,
                                a => (a.Selection == GeologicOrCommercial.Commercial) ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                // SET GRID STYLE
                ZoneCombinationDataGrid.View.Theme = new Windows10Theme();
            });
        }


        /// <summary>
        /// A new MergedHeader is returned on each call, but the parent merged column objects are
        /// reused and changed in place, so their child lists carry over between rebuilds. For
        /// example, columns A and B under parent P plus column C with no parent give a header
        /// holding P with children A and B, and C sits in no merged column.
        /// </summary>
        MergedHeader GetMergedHeader(List<Column> columns)
        {
            var _mergedheader = new MergedHeader();

            // gather list of merged column headers
            var _mergedcolumns = columns.Select(x => x.ParentMergedColumn)
                                        .Where(x => x != null)
                                        .Distinct()
                                        .ToList();

            foreach (var _mergedcolumn in _mergedcolumns)
            {
                var _childcolumns = new List<Column>();

                foreach (var _c in columns)
                {
                    // Children are matched to a parent by FieldName, whereas Distinct above
                    // compares the parent objects themselves.
                    if (_c.ParentMergedColumn != null && _c.ParentMergedColumn.FieldName == _mergedcolumn.FieldName)
                    {
                        _childcolumns.Add(_c);
                    }
                }

                // This appends to the parent's existing ChildColumnNames and ChildColumns, skipping
                // children the parent already holds from an earlier build.
                foreach (var _childcolumn in _childcolumns)
                {
                    if (_mergedcolumn.ChildColumns.Contains(_childcolumn))
                    {
                        continue;
                    }
                    // Names build up with a trailing comma: after A and B the string is "A,B,".
                    _mergedcolumn.ChildColumnNames += _childcolumn.FieldName + ",";
                    _mergedcolumn.ChildColumns.Add(_childcolumn);
                }

                _mergedheader.MergedColumns.Add(_mergedcolumn);
            }

            return _mergedheader;
        }

        /// <summary>
        /// When the grid returns no DataRow for the item, for example when it has no container for
        /// that row, nothing is painted.
        /// </summary>
        private void SetCellBackground(object item)
        {
            if (ZoneCombinationDataGrid.GetContainerFromItem(item) is DataRow _row)
            {
                foreach (DataCell _cell in _row.Cells)
                {
                    // The Pg case is the text after the last '|' in the column description, or the
                    // whole description if it has no '|'. With "[Pg Column]|Z1" and Successful
                    // Zones "Z1,Z3" the cell turns green, because the test is a substring match on
                    // the text. When the Successful Zones content is null, the cell turns red.
                    if (_cell.ParentColumn.Description?.Contains("[Pg Column]") ?? false)
                    {
                        var _pgcase = _cell.ParentColumn.Description.Split('|').Last();
                        var _results = _row.Cells["Successful Zones"].Content?.ToString();

                        if (_results?.Contains(_pgcase) ?? false)
                        {
                            _cell.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            _cell.Background = Brushes.IndianRed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each callback runs only once the dispatcher reaches ApplicationIdle priority, so it
        /// comes after higher-priority work such as layout and rendering.
        /// </summary>
        public void ColorCells()
        {
            foreach (var _rvi in ZoneCombinationDataGrid.Items)
            {
                Dispatcher.BeginInvoke(
                        DispatcherPriority.ApplicationIdle,
                        (Action<object>)SetCellBackground,
                        _rvi);
            }
        }
    }
}
