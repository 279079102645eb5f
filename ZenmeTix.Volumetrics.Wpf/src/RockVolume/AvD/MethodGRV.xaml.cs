/*
 * Edits and charts the GRV-versus-depth inputs of an area-versus-depth rock volume method: a grid
 * of depth/GRV pairs is bound to the view model, unit labels and column headers follow the unit
 * options, and a chart plots GRV against depth with horizontal lines for the gas-oil, oil-water
 * and gas-water contacts. Subscriptions made on activation call Chartload whenever contacts, input
 * items, products or units change; Refresh recalculates the model before redrawing. Depths are
 * plotted as negative values so deeper points sit lower. Each contact line runs from zero GRV to
 * the GRV interpolated where the contact depth meets the curve. Paste and remove-all toggle the
 * paste button so pasting is offered while the grid is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models.Volume;
using MaterialDesignThemes.Wpf;
using OxyPlot;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    /// <summary>
    /// Interaction logic for MethodGRVView.xaml
    /// </summary>
    public partial class MethodGRV
    {
        public MethodGRV()
        {
            InitializeComponent();

            // Everything below runs on each activation; only the subscriptions chained to
            // DisposeWith are torn down when the view deactivates.
            this.WhenActivated(disposables =>
            {

                // Keeps DataContext equal to ViewModel so plain XAML bindings see the same object
                // as the typed bindings below.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                GRVColumn.Header = "GRV" + Environment.NewLine + "(" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString + ")";
                DepthColumn.Header = "Depth" + Environment.NewLine + "(" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString + ")";

                // Two-way bind between the model's input list and the grid, so rows added by paste
                // or the context menu land in the model list.
                this.Bind(ViewModel, x => x.RockVolumeModel.GrvListInputs, x => x.GRVInputsDataGrid.ItemsSource);

                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GasOilContact, x => x.ViewModel.Zone.Volume.AvDRockVolume.GasWaterContact, x => x.ViewModel.Zone.Volume.AvDRockVolume.OilWaterContact)
                        .Subscribe(_ => { Chartload(); });
                this.WhenAnyObservable(x => x.ViewModel.Zone.Volume.AvDRockVolume.GrvListInputs.ItemChanged).Subscribe(_ =>
                {
                    // Any item edit makes every stored depth positive before redrawing, so a depth
                    // typed as -2100 is kept as 2100.
                    ViewModel.Zone.Volume.AvDRockVolume.GrvListInputs.ForEach(x => x.Depth = Math.Abs(x.Depth));
                    Chartload();
                }).DisposeWith(disposables);

                this.BindCommand(ViewModel, x => x.PasteFromClipboard, x => x.PasteFromClipboard).DisposeWith(disposables);
                // The command only signals; the paste itself needs the grid control, so the view
                // performs it.
                this.WhenAnyObservable(x => x.ViewModel.PasteFromClipboard).Subscribe(_ => PasteFromClipboardAction()).DisposeWith(disposables);
                this.BindCommand(ViewModel, x => x.RemoveAll, x => x.RemoveAll).DisposeWith(disposables);
                this.WhenAnyObservable(x => x.ViewModel.RemoveAll).Subscribe(_ => RemoveEntries()).DisposeWith(disposables);

                // Checked once at activation: a grid that already holds rows starts with paste
                // disabled, the same state a successful paste leaves.
                if (GRVInputsDataGrid.Items.Count > 0)
                {
                    PasteFromClipboard.IsEnabled = false;
                }

                // Products and unit changes go through Refresh, which recalculates before
                // redrawing and is skipped while Is_MC_Running is set.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.EstimatingMethods.Products).Subscribe(_ => { Refresh(); });
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GlobalOptions.AreaUnits).Subscribe(_ => { Refresh(); });
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnits).Subscribe(_ => { Refresh(); });

                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnits,
                        x => x.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnits,
                        x => x.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnits)
                    .Subscribe(_ =>
                    {
                        MaxGRVUnit.Text = ViewModel.RockVolumeModel.GlobalOptions.RockVolumeUnitsString;
                        MaxSpillPointUnit.Text = ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString;
                        CrestalDepthUnit.Text = ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString;
                        MaxColumnHeightUnit.Text = ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString;
                        // Thousands of cubic metres get a two-line header; other units use the
                        // DoubleHeight unit string after "GRV (" on the same line.
                        GRVColumn.Header = ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnits == ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres
                            ? "GRV" + Environment.NewLine + "(" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString + ")"
                            : "GRV (" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsStringDoubleHeight + ")";
                        DepthColumn.Header = "Depth" + Environment.NewLine + "(" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString + ")";
                    });

                // ObserveOnDispatcher moves the handler to the UI thread, since it writes straight
                // into text boxes.
                this.WhenAnyValue(vm => vm.ViewModel.MaxValues.MaxArea, vm => vm.ViewModel.RockVolumeModel.MaxGRVDepth, vm => vm.ViewModel.RockVolumeModel.ExtrapolatedTopDepth,
                        vm => vm.ViewModel.RockVolumeModel.MaxSpillPointDepth, x => x.ViewModel.MaxValues.MaxColumnHeight)
                        .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        // The spill point depth is forced to MaxGRVDepth each time, which is why
                        // MaxSpillPoint displays MaxGRVDepth.
                        ViewModel.RockVolumeModel.MaxSpillPointDepth = ViewModel.RockVolumeModel.MaxGRVDepth;
                        MaxGRV.Text = ViewModel.RockVolumeModel.MaxGRV.ToString("N0");
                        MaxSpillPoint.Text = this.ViewModel.RockVolumeModel.MaxGRVDepth.ToString("N0");
                        CrestalDepth.Text = ViewModel.RockVolumeModel.ExtrapolatedTopDepth.ToString("N0");
                        // Truncated to an int after taking the absolute value, then grouped:
                        // -1234.7 becomes 1234 and shows as "1,234".
                        MaxColumnHeight.Text = ((int)Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointColumnHeight)).ToString("N0");

                        // The wording says "extrapolated" only when no top-reservoir input sits at
                        // depth zero; otherwise it says "shown as".
                        if (!ViewModel.Zone.Volume.AvDRockVolume.TopReservoirInputs.Any(x => x.Depth == 0))
                        {

                            this.CrestalDepthMessage.Text = "The Crestal Depth based on your depth inputs is extrapolated to: " +
                                                          this.ViewModel.Zone.Volume.AvDRockVolume.ExtrapolatedTopDepth + " " +
                                                          ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString + "." + Environment.NewLine +
                                                          " Any sampled values shallower than the Crestal Depth will be set equal to the Crestal Depth.";
                        }
                        else
                        {
                            this.CrestalDepthMessage.Text = "The Crestal Depth based on your depth inputs is shown as: " +
                                                          this.ViewModel.Zone.Volume.AvDRockVolume.ExtrapolatedTopDepth + " " +
                                                          ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString + "." + Environment.NewLine +
                                                          " Any sampled values shallower than the Crestal Depth will be set equal to the Crestal Depth.";
                        }



                    });

                Chartload();
            });
        }
        /// <summary>
        /// Pastes through the grid's own Paste command, so the rows come from the grid's clipboard
        /// handling, then disables paste, recalculates and redraws.
        /// </summary>
        public void PasteFromClipboardAction()
        {
            // Any exception is swallowed; if the paste throws, the later steps are skipped and the
            // button stays enabled.
            try
            {
                ApplicationCommands.Paste.Execute(null, GRVInputsDataGrid);
                PasteFromClipboard.IsEnabled = false;
                this.ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                Chartload();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears the rows and re-enables paste; no recalculation or redraw is started here.
        /// </summary>
        public void RemoveEntries()
        {
            this.ViewModel.RockVolumeModel.GrvListInputs.Clear();
            this.PasteFromClipboard.IsEnabled = true;
        }

        public void Refresh()
        {
            // While Is_MC_Running is set, nothing is recalculated or redrawn and the headers are
            // left as they are.
            if (VolumetricsUiHelpers.Is_MC_Running)
            {
                return;
            }
            GRVColumn.Header = "GRV" + Environment.NewLine + "(" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString + ")";
            DepthColumn.Header = "Depth" + Environment.NewLine + "(" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString + ")";

            ViewModel.RockVolumeModel.Calculate();
            Chartload();
        }
        private void Chartload()
        {
            try
            {
                // Called off the dispatcher thread, it returns without drawing rather than
                // touching controls from the wrong thread.
                if (!Dispatcher.CheckAccess())
                {
                    return;
                }
                // Contact lines are cleared first, so a contact now zero, or an early return
                // below, leaves no stale line; the main curve, however, keeps its previous points
                // on those returns.
                lnsrcGOcontact.ItemsSource = null;
                lnsrcGWcontact.ItemsSource = null;
                lnsrcOWcontact.ItemsSource = null;
                AreaAxis.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                AreaAxis.Title = "GRV (" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString + ")";
                DepthAxis.Title = "Depth (" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString + ")";


                if (ViewModel.Zone.Volume.AvDRockVolume.GrvListInputs.Count == 0)
                {
                    return;
                }

                // Each point is X = GRV, Y = -|Depth|; rows at depth 0 are skipped, so a row at
                // depth 2100 with GRV 500 becomes (500, -2100).
                var data = new List<DataPoint>();
                if (ViewModel.Zone.Volume.AvDRockVolume.GRVList.Count > 0)
                {
                    for (var i = 0; i < ViewModel.Zone.Volume.AvDRockVolume.GRVList.Count; i++)
                    {
                        if (ViewModel.Zone.Volume.AvDRockVolume.GRVList[i].Depth != 0)
                        {
                            data.Add(new DataPoint(ViewModel.Zone.Volume.AvDRockVolume.GRVList[i].GRV,
                                -Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.GRVList[i].Depth)));
                        }
                    }
                }

                if (data.Count == 0)
                {
                    return;
                }

                // Axis ranges come from the data extremes; the GRV step is sized from the maximum
                // GRV alone.
                AreaAxis.Minimum = data.Min(a => a.X);
                AreaAxis.Maximum = data.Max(a => a.X);
                AreaAxis.MajorStep = GetMajorStep(AreaAxis.Maximum);
                AreaAxis.MinorGridlineThickness = 0;
                AreaAxis.LabelFormatter = _formatter;

                DepthAxis.Minimum = data.Min(a => a.Y);
                DepthAxis.Maximum = data.Max(a => a.Y);
                // The depth step comes from the plotted span: a range from -2400 to -2000 gives a
                // span of 400 and a step of 80.
                DepthAxis.MajorStep = GetMajorStep(Math.Abs((int)DepthAxis.Maximum - (int)DepthAxis.Minimum));
                DepthAxis.MinorStep = DepthAxis.MajorStep / 2;

                // Contacts are negated to match the plotted depths; a contact of zero is treated
                // as absent and gets no line.
                double goc = -Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.GasOilContact);
                lnsrcGOcontact.Title = "Gas Oil Contact  " + ((int)goc);

                double owc = -Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.OilWaterContact);
                lnsrcOWcontact.Title = "Oil Water Contact  " + ((int)owc);

                double gwc = -Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.GasWaterContact);
                lnsrcGWcontact.Title = "Gas Water Contact  " + ((int)gwc);


                var goya = 0.0;
                var owya = 0.0;
                var gwya = 0.0;

                var goyb = 0.0;
                var owyb = 0.0;
                var gwyb = 0.0;

                // Finds the first point at or below the contact and interpolates between it and
                // the point before it. With (100,-2000), (300,-2100) and a contact at -2050, this
                // returns 200. If no point is deep enough, goya stays 0.
                if (goc != 0)
                {
                    for (var i = 1; i < data.Count; i++)
                    {
                        if (goc >= data[i].Y)
                        {
                            goya = GetArea(data[i - 1], data[i], goc);

                            break;
                        }
                    }
                    // The line runs from GRV zero (goyb is never changed) to the interpolated GRV
                    // at the contact depth.
                    lnsrcGOcontact.ItemsSource = new List<DataPoint>() { new DataPoint(goyb, goc), new DataPoint(goya, goc) };
                }

                if (owc != 0)
                {
                    for (var i = 1; i < data.Count; i++)
                    {
                        if (owc >= data[i].Y)
                        {
                            owya = GetArea(data[i - 1], data[i], owc);

                            break;
                        }
                    }
                    lnsrcOWcontact.ItemsSource = new List<DataPoint>() { new DataPoint(owyb, owc), new DataPoint(owya, owc) };
                }


                if (gwc != 0)
                {
                    for (var i = 1; i < data.Count; i++)
                    {
                        if (gwc >= data[i].Y)
                        {
                            gwya = GetArea(data[i - 1], data[i], gwc);

                            break;
                        }
                    }
                    lnsrcGWcontact.ItemsSource = new List<DataPoint>() { new DataPoint(gwyb, gwc), new DataPoint(gwya, gwc) };

                }

                // The curve is assigned last, after the axes and contact lines have been set.
                lnsrcTop.ItemsSource = data;
            }
            catch (Exception)
            {
                //ignored
            }
        }

        /// <summary>
        /// Axis labels scale by thousands: 750 shows as "750", 2500 as "2.5K", 2500000 as "2.5M".
        /// Negative values fall into the first branch unchanged.
        /// </summary>
        private string _formatter(double d)
        {
            if (d < 1000) { return string.Format("{0}", d); }
            if (d >= 1000 && d < 1000000) { return string.Format("{0}K", d / 1000); }
            if (d >= 1000000 && d < 1000000000) { return string.Format("{0}M", d / 1000000); }
            if (d >= 1000000000) { return string.Format("{0}B", d / 1000000000); }
            return string.Format("{0}", d);
        }

        /// <summary>
        /// Returns the X at which the straight line through the two points reaches the given y.
        /// Points with equal Y give a zero slope and a non-finite double rather than an exception.
        /// </summary>
        public double GetArea(DataPoint point1, DataPoint point2, double y)
        {
            var slope = (point2.Y - point1.Y) / (point2.X - point1.X);
            var value = (point2.Y - y - slope * point2.X) / -slope;
            return value;
        }
        /// <summary>
        /// Keeps only the leading digit of span/5 and scales it by that number's power of ten: a
        /// span of 2350 gives 470, which gives 4 × 100 = 400. A span under 5 gives 0, which falls
        /// back to 1000.
        /// </summary>
        public int GetMajorStep(double span)
        {
            int magnitude = (int)span / 5;
            var x = ZenmeTixConvert.ToInt(magnitude.ToString().Substring(0, 1), int.MinValue);
            var y = magnitude.ToString().Length - 1;
            var result = x * ZenmeTixConvert.ToInt(Math.Pow(10, y), int.MinValue);

            return result <= 0 ? 1000 : result;
        }

        /// <summary>
        /// Redraws from the current model without recalculating.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            Chartload();
        }

        /// <summary>
        /// Recalculates only; any redraw comes from the subscriptions reacting to the changed
        /// model.
        /// </summary>
        private void RunButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
        }

        /// <summary>
        /// Deletes the row of the first selected cell. The grid is found through the context menu's
        /// PlacementTarget, and nothing happens when the list or selection is empty.
        /// </summary>
        private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.Zone.Volume.AvDRockVolume.GrvListInputs.Count == 0) { return; }
            var contextMenuItem = (MenuItem)sender;
            var contextMenu = (ContextMenu)contextMenuItem.Parent;
            var radGridView = (RadGridView)contextMenu.PlacementTarget;
            if (radGridView == null) { return; }

            if (radGridView.SelectedCells.Count == 0) { return; }
            var selectedItem = (AvDGRVDepthPair)radGridView.SelectedCells[0].Item;

            if (ViewModel.Zone.Volume.AvDRockVolume.GrvListInputs.Contains(selectedItem))
            {
                ViewModel.Zone.Volume.AvDRockVolume.GrvListInputs.Remove(selectedItem);
            }
        }

        /// <summary>
        /// Inserts a blank pair at the selected row's index, pushing that row down, or at the top
        /// when nothing is selected; the new row is then selected.
        /// </summary>
        private void MenuItemAdd_Click(object sender, RoutedEventArgs e)
        {
            var contextMenuItem = (MenuItem)sender;
            var contextMenu = (ContextMenu)contextMenuItem.Parent;
            var radGridView = (RadGridView)contextMenu.PlacementTarget;

            var item = new AvDGRVDepthPair();

            int newIndex;
            if (ViewModel.Zone.Volume.AvDRockVolume.GrvListInputs.Count > 0 && radGridView.SelectedCells.Count > 0)
            {
                newIndex = ViewModel.Zone.Volume.AvDRockVolume.GrvListInputs.IndexOf((AvDGRVDepthPair)radGridView.SelectedCells[0].Item);
            }
            else
            {
                newIndex = 0;
            }

            ViewModel.Zone.Volume.AvDRockVolume.GrvListInputs.Insert(newIndex, item);
            radGridView.SelectedItem = item;
        }

        /// <summary>
        /// Right-click selects the row under the pointer, so the context menu's add and delete act
        /// on that row rather than on an earlier selection.
        /// </summary>
        private void GRVInputsDataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var src = e.OriginalSource as FrameworkElement;
            var row = src.ParentOfType<GridViewRow>();

            if (row != null)
            {
                row.IsSelected = true;
            }
        }
    }
}
