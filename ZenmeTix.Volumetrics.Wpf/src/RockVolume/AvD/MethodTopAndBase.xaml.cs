/*
 * Edits paired top and base area/depth inputs in a grid and plots them as two depth curves, with
 * horizontal lines for the gas-oil, oil-water and gas-water contacts. On activation it binds the
 * view model, fills unit labels and column headers, and subscribes to changes in units, contacts,
 * inputs and products. Some of these go through Refresh, which recalculates the rock volume model
 * and then redraws; others call Chartload directly, which only redraws. Chartload builds point
 * lists from the model's TopReservoir and BaseReservoir, sizes the axes from them, and uses
 * GetArea and GetMajorStep to place the contact lines and tick spacing. Both Refresh and Chartload
 * do nothing while VolumetricsUiHelpers.Is_MC_Running is set.
 */
#pragma warning disable 434, 472, 612, 618, 168, 169, 649, 693

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Windows;
    using ZenmeTix.Extensions;
    using ZenmeTix.Volumetrics.Models.Volume;
    using ReactiveUI;
    using ZenmeTix.Wpf;
    using System.Diagnostics.CodeAnalysis;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;

	public partial class MethodTopAndBase : MethodTopAndBaseViewBase
	{
		public MethodTopAndBase()
		{
			this.InitializeComponent();

            // Everything is wired inside WhenActivated, so subscriptions that use DisposeWith end
            // when the view deactivates. The block reads ViewModel.Zone and RockVolumeModel
            // directly, so ViewModel must already be set when activation happens.
            this.WhenActivated(disposables =>
            {
                // Data Context
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Top & Base Reservoir
                TopAreaColumn.Header = " Top Area" + Environment.NewLine + "(" + this.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnitsString + ")";
                TopDepthColumn.Header = "Top Depth" + Environment.NewLine + "(" + this.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString + ")";

                BaseAreaColumn.Header = "Base Area" + Environment.NewLine + "(" + this.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnitsString + ")";
                BaseDepthColumn.Header = "Base Depth" + Environment.NewLine + "(" + this.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString + ")";

                // This binds the grid rows to the model's input collection, so grid edits and the
                // paste, add, delete and clear handlers all work on that same collection.
                this.Bind(ViewModel, x => x.RockVolumeModel.TopAndBaseReservoirInputs, x => x.TopBaseReservoirInputsDataGrid.ItemsSource);
                
                this.BindCommand(ViewModel, vm => vm.PasteFromClipboard, v => v.PasteFromClipboard);
                
                // Any value the PasteFromClipboard command emits runs the paste routine in this
                // view, because that routine needs the clipboard and the view's button.
                this.WhenAnyObservable(x => x.ViewModel.PasteFromClipboard)
                        .Subscribe(_ => PasteFromClipboardAction())
                        .DisposeWith(disposables);

                // Either unit setting changing relabels the units beside the four summary values.
                // ObserveOn moves the work to the UI thread, because these TextBlocks can only be
                // touched there.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnits, 
                                  x => x.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnits)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ =>
                        {
                            MaxAreaUnit.Text = ViewModel.RockVolumeModel.GlobalOptions.AreaUnitsString;
                            MaxSpillPointUnit.Text = ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString;
                            CrestalDepthUnit.Text= ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString;
                            MaxColumnHeightUnit.Text = ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString;
                        });

                // "N0" gives thousand separators and no decimals, e.g. 12345.6 shows as "12,346".
                // The column height is made positive, then truncated by the int cast, e.g. -152.9
                // becomes 152.
                this.WhenAnyValue(vm => vm.ViewModel.MaxValues.MaxArea, 
                                  vm => vm.ViewModel.RockVolumeModel.MaxSpillPointDepth,
                                  vm => vm.ViewModel.RockVolumeModel.ExtrapolatedTopDepth,
                                  vm => vm.ViewModel.Zone.Volume.AvDRockVolume.MaxSpillPointColumnHeight)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ => 
                        {
                            MaxArea.Text = ViewModel.MaxValues.MaxArea.ToString("N0");
                            MaxSpillPoint.Text = ViewModel.RockVolumeModel.MaxSpillPointDepth.ToString("N0");
                            CrestalDepth.Text = ViewModel.RockVolumeModel.ExtrapolatedTopDepth.ToString("N0");
                            MaxColumnHeight.Text = ((int)Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointColumnHeight)).ToString("N0");
                        });

                this.BindCommand(ViewModel, vm => vm.RemoveAll, v => v.RemoveAll);
                
                this.WhenAnyObservable(x => x.ViewModel.RemoveAll)
                        .Subscribe(_ => RemoveEntries())
                        .DisposeWith(disposables);


                // The paste button starts disabled if the grid already has rows.
                // PasteFromClipboardAction disables it again after pasting, and RemoveEntries
                // turns it back on.
                if (TopBaseReservoirInputsDataGrid.Items.Count > 0)
                {
                    this.PasteFromClipboard.IsEnabled = false;
                }

                // A unit change triggers a full recalculation through Refresh. A contact change,
                // handled below, only redraws the chart.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GlobalOptions.AreaUnits)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => Refresh());

                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnits)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => Refresh());


                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GasOilContact)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => Chartload());

                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GasWaterContact)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => Chartload());

                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.OilWaterContact)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => Chartload());


                // After any input item changes, both depths of every pair are forced positive
                // before redrawing. Chartload later negates them so that greater depth plots
                // lower.
                this.WhenAnyObservable(x => x.ViewModel.Zone.Volume.AvDRockVolume.TopAndBaseReservoirInputs.ItemChanged)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        foreach (AvDAreaDepthPairSet item in ViewModel.Zone.Volume.AvDRockVolume.TopAndBaseReservoirInputs)
                        {
                            item.Depth1 = Math.Abs(item.Depth1);
                            item.Depth2 = Math.Abs(item.Depth2);
                        }

                        Chartload();
                    })
                .DisposeWith(disposables);


                // Run Calculation when Products list changes (after Run Monte Carlo)
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.EstimatingMethods.Products)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => Refresh());



                // The wording depends on the top inputs. It says "extrapolated to" when no top
                // input has zero depth, and "shown as" when at least one does.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.ExtrapolatedTopDepth)
                    .Subscribe(_ =>
                    {
                        if (!ViewModel.Zone.Volume.AvDRockVolume.TopReservoirInputs.Any(x => x.Depth == 0))
                        {
                            this.CrestalDepthMessage.Text = "The Crestal Depth based on your depth inputs is extrapolated to: " +
                                ViewModel.Zone.Volume.AvDRockVolume.ExtrapolatedTopDepth.ToString() + " " + this.ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString + "." + Environment.NewLine +
                                " Any sampled values shallower than the Crestal Depth will be set equal to the Crestal Depth.";
                        }
                        else
                        {
                            this.CrestalDepthMessage.Text = "The Crestal Depth based on your depth inputs is shown as: " +
                                ViewModel.Zone.Volume.AvDRockVolume.ExtrapolatedTopDepth.ToString() + " " + this.ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString + "." + Environment.NewLine +
                                " Any sampled values shallower than the Crestal Depth will be set equal to the Crestal Depth.";
                        }
                    }).DisposeWith(disposables);


                // An initial draw and max-spill setup run after all subscriptions exist, so the
                // first view already shows the current inputs.
                this.Chartload();

                this.ViewModel.SetMaxSpill();
            });

		}

 

        /// <summary>
        /// This only redraws from the current model values and does not recalculate.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            Chartload();
        }

        /// <summary>
        /// This recalculates the model without calling Chartload itself.
        /// </summary>
        private void RunButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
        }

        /// <summary>
        /// Removes the pair behind the first selected cell. It does nothing when the input list is
        /// empty or no cell is selected.
        /// </summary>
        private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.Zone.Volume.AvDRockVolume.TopAndBaseReservoirInputs.Count == 0)
            {
                return;
            }

            var menuItem = (System.Windows.Controls.MenuItem)sender;
            // The grid is found through the context menu's PlacementTarget, so this handler only
            // works from a menu opened on the RadGridView.
            var contextMenu = (System.Windows.Controls.ContextMenu)menuItem.Parent;
            var grid = (Telerik.Windows.Controls.RadGridView)contextMenu.PlacementTarget;

            if (grid.SelectedCells.Count == 0)
            {
                return;
            }

            if (grid == null)
            {
                return;
            }

            if (grid.SelectedCells.Count == 0)
            {
                return;
            }

            var selectedItem = (AvDAreaDepthPairSet)grid.SelectedCells[0].Item;

            if (ViewModel.Zone.Volume.AvDRockVolume.TopAndBaseReservoirInputs.Contains(selectedItem))
            {
                ViewModel.Zone.Volume.AvDRockVolume.TopAndBaseReservoirInputs.Remove(selectedItem);
            }
        }


        /// <summary>
        /// Inserts a blank pair at the selected row's index, so it lands above the selected row.
        /// When the list is empty or nothing is selected, it goes at the top (index 0).
        /// </summary>
        private void MenuItemAdd_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = (System.Windows.Controls.MenuItem)sender;
            var contextMenu = (System.Windows.Controls.ContextMenu)menuItem.Parent;
            var grid = (Telerik.Windows.Controls.RadGridView)contextMenu.PlacementTarget;

            var newItem = new AvDAreaDepthPairSet();

            var index = 0;
            if (ViewModel.Zone.Volume.AvDRockVolume.TopAndBaseReservoirInputs.Count > 0 && grid.SelectedCells.Count > 0)
            {
                index = ViewModel.Zone.Volume.AvDRockVolume.TopAndBaseReservoirInputs.IndexOf((AvDAreaDepthPairSet)grid.SelectedCells[0].Item);
            }
            else
            {
                index = 0;
            }
            ViewModel.Zone.Volume.AvDRockVolume.TopAndBaseReservoirInputs.Insert(index, newItem);

            // Selecting the new row lets a second Add or a Delete act on it straight away.
            grid.SelectedItem = newItem;
        }


        /// <summary>
        /// A right click selects the row under the pointer first, so the context menu's Add and
        /// Delete act on that row and not on an earlier selection.
        /// </summary>
        private void TopBaseReservoirInputsDataGrid_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var original = e.OriginalSource as FrameworkElement;
            var row = original.ParentOfType<GridViewRow>();

            if(row != null)
                row.IsSelected = true;
        }
        
        /// <summary>
        /// Opens the integrated GRV view for the same model and zone in a separate window.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            DialogHelpers.ShowViewInNewWindow(this, new IntegratedGRVsView(ViewModel.RockVolumeModel, ViewModel.Zone), "Integrated GRVs", null);
        }


        /// <summary>
        /// Reads clipboard text as CRLF-separated lines of tab-separated fields. The first four
        /// fields of each line go, in order, to the AvDAreaDepthPairSet constructor as area1,
        /// depth1, area2, depth2, and each pair is appended. Reading stops at the first line with
        /// fewer than four fields, such as the empty line a trailing CRLF leaves, or at any
        /// exception while building a pair. The outer catch swallows every other failure, including
        /// clipboard errors, leaving the button and model as they were.
        /// </summary>
        public void PasteFromClipboardAction()
        {
            try
            {
                string pastetext = System.Windows.Clipboard.GetText();

                var lines = pastetext.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();

                foreach (string line in lines)
                {
                    var tabsplit = line.Split('\t').ToList();
                    if (tabsplit.Count < 4)
                        break;
                    try
                    {
                        var area1 = tabsplit[0].ToDouble(double.NaN);
                        var depth1 = tabsplit[1].ToDouble(double.NaN);
                        var area2 = tabsplit[2].ToDouble(double.NaN);
                        var depth2 = tabsplit[3].ToDouble(double.NaN);

                        ViewModel.RockVolumeModel.TopAndBaseReservoirInputs.Add(new AvDAreaDepthPairSet(area1, depth1, area2, depth2));
                    }
                    catch
                    {
                        break;
                    }
                }
                // After a paste, the button is disabled, the model recalculates and the chart
                // redraws, in that order.
                this.PasteFromClipboard.IsEnabled = false;
                ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                this.Chartload();
            }
            catch
            {
                //Forget it
            }
        }

        /// <summary>
        /// Empties the input collection and re-enables pasting, since paste is meant for an empty
        /// grid.
        /// </summary>
        public void RemoveEntries()
        {

            this.ViewModel.RockVolumeModel.TopAndBaseReservoirInputs.Clear();
            this.PasteFromClipboard.IsEnabled = true;
        }

        /// <summary>
        /// Skipped entirely while a Monte Carlo run is active. Otherwise it recalculates the model
        /// first, so Chartload draws the updated TopReservoir and BaseReservoir, then rebuilds the
        /// column headers for the current units.
        /// </summary>
        public void Refresh()
        {

            if (VolumetricsUiHelpers.Is_MC_Running)
            {
                return;
            }

            this.ViewModel.RockVolumeModel.Calculate();
            this.Chartload();

            // Area and Depth Unit Labels
            TopAreaColumn.Header = " Top Area" + Environment.NewLine + "(" + this.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnitsString + ")";
            TopDepthColumn.Header = "Top Depth" + Environment.NewLine + "(" + this.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString + ")";

            BaseAreaColumn.Header = "Base Area" + Environment.NewLine + "(" + this.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnitsString + ")";
            BaseDepthColumn.Header = "Base Depth" + Environment.NewLine + "(" + this.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString + ")";

        }

        /// <summary>
        /// Redraws the top and base curves and the three contact lines. It returns silently when a
        /// Monte Carlo run is active, when called off the UI thread, or when either reservoir list
        /// is empty, and any exception just ends the redraw.
        /// </summary>
        private void Chartload()
        {
            try
            {
                if (VolumetricsUiHelpers.Is_MC_Running)
                {
                    return;
                }

                if (!this.Dispatcher.CheckAccess())
                {
                    return;
                }

                // The contact series are cleared before any early return, so stale contact lines
                // never stay next to new data.
                this.lnsrcGOcontact.ItemsSource = null;
                this.lnsrcGWcontact.ItemsSource = null;
                this.lnsrcOWcontact.ItemsSource = null;

                this.AreaAxis.Title = "Closure Area (Top Reservoir) (" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnitsString + ")";
                this.DepthAxis.Title = "Depth(" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString + ")";

                if (ViewModel.Zone.Volume.AvDRockVolume.TopReservoir.Count == 0 || ViewModel.Zone.Volume.AvDRockVolume.BaseReservoir.Count == 0)
                {
                    return;
                }

                // Create bindable lists
                var toplst = new List<OxyPlot.DataPoint>();
                var baselist = new List<OxyPlot.DataPoint>();

                try
                {
                    // Add values from Top Reservoir to Chart Series
                    if (ViewModel.Zone.Volume.AvDRockVolume.TopReservoir.Count > 0)
                    {
                        for (int index = 0; index < ViewModel.Zone.Volume.AvDRockVolume.TopReservoir.Count; index++)
                        {
                            // Points with zero depth are skipped. The rest plot with Y = -|depth|,
                            // so depth 2500 becomes Y = -2500 and deeper points sit lower.
                            if (ViewModel.Zone.Volume.AvDRockVolume.TopReservoir[index].Depth != 0)
                            {
                                toplst.Add(new OxyPlot.DataPoint(ViewModel.Zone.Volume.AvDRockVolume.TopReservoir[index].Area, -1 * Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.TopReservoir[index].Depth)));
                            }
                        }
                    }

                    // Add values from Base Reservoir to chart series
                    if (ViewModel.Zone.Volume.AvDRockVolume.BaseReservoir.Count > 0)
                    {
                        for (int index = 0; index < ViewModel.Zone.Volume.AvDRockVolume.BaseReservoir.Count; index++)
                        {
                            if (ViewModel.Zone.Volume.AvDRockVolume.BaseReservoir[index].Depth != 0)
                            {
                                baselist.Add(new OxyPlot.DataPoint(ViewModel.Zone.Volume.AvDRockVolume.BaseReservoir[index].Area, -1 * Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.BaseReservoir[index].Depth)));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    return;
                }

                if (toplst.Count == 0)
                {
                    return;
                }

                // Set Chart Axis' Minimum and Maximum per Data
                var minarea1 = toplst.Min(a => a.X);
                // DefaultIfEmpty gives a single (0,0) point when the base list is empty, so Min
                // and Max do not throw. The area range then also reaches 0.
                var minarea2 = baselist.DefaultIfEmpty().Min(a => a.X);
                var maxarea1 = toplst.Max(a => a.X);
                var maxarea2 = baselist.DefaultIfEmpty().Max(a => a.X);

                var mindepth1 = toplst.Min(a => a.Y);
                var mindepth2 = baselist.DefaultIfEmpty().Min(a => a.Y);
                var maxdepth1 = toplst.Max(a => a.Y);
                var maxdepth2 = baselist.DefaultIfEmpty().Max(a => a.Y);

                this.AreaAxis.Minimum = minarea1 < minarea2 ? minarea1 : minarea2;
                this.AreaAxis.Maximum = maxarea1 > maxarea2 ? maxarea1 : maxarea2;
                this.AreaAxis.MajorStep = GetMajorStep(this.AreaAxis.Maximum);

                // Base Y values from real points are negative, so a base minimum or maximum of 0
                // comes only from the empty-list default. In that case the depth range uses the
                // top curve alone.
                if (mindepth2 == 0)
                {
                    this.DepthAxis.Minimum = mindepth1;
                }
                else
                {
                    this.DepthAxis.Minimum = mindepth1 < mindepth2 ? mindepth1 : mindepth2;
                }

                if (maxdepth2 == 0)
                {
                    this.DepthAxis.Maximum = maxdepth1;
                }
                else
                {
                    this.DepthAxis.Maximum = maxdepth1 > maxdepth2 ? maxdepth1 : maxdepth2;
                }

                // The tick step comes from the depth span. For example, Maximum -1000 and Minimum
                // -3500 give span 2500, GetMajorStep gives 500, and the minor step is 250.
                this.DepthAxis.MajorStep = GetMajorStep(Math.Abs((int)this.DepthAxis.Maximum - (int)this.DepthAxis.Minimum));
                this.DepthAxis.MinorStep = this.DepthAxis.MajorStep / 2;


                // Find Intersection points for GO, OW and GW contacts
                var gocontactpoint = Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.GasOilContact) * -1;
                lnsrcGOcontact.Title = "Gas Oil Contact  " + (int)gocontactpoint;
				
                var owcontactpoint = Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.OilWaterContact) * -1;
                lnsrcOWcontact.Title = "Oil Water Contact  " + (int)owcontactpoint;
				
                var gwcontactpoint = Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.GasWaterContact) * -1;
                lnsrcGWcontact.Title = "Gas Water Contact  " + (int)gwcontactpoint;
				
                // Initialize for areas
                var GOgrv = 0.0;
                var OWgrv = 0.0;
                var GWgrv = 0.0;
                var GOgrv2 = 0.0;
                var OWgrv2 = 0.0;
                var GWgrv2 = 0.0;

                // GO
                if (gocontactpoint != 0)
                {
                    // Scans for the first point from the second onward whose Y is at or below the
                    // contact, then interpolates the area on the segment ending there. This gives
                    // the crossing only when the points run from shallow to deep. If no point
                    // qualifies, the area stays 0.
                    for (int i = 1; i < toplst.Count; i++)
                    {
                        if (gocontactpoint >= toplst[i].Y)
                        {
                            GOgrv = GetArea(toplst[i - 1], toplst[i], gocontactpoint);
                            break;
                        }
                    }

                    for (int i = 1; i < baselist.Count; i++)
                    {
                        if (gocontactpoint >= baselist[i].Y)
                        {
                            GOgrv2 = GetArea(baselist[i - 1], baselist[i], gocontactpoint);
                            break;
                        }

                    }
                    // The contact line is drawn horizontally at the contact depth, from the base
                    // curve's area to the top curve's area.
                    lnsrcGOcontact.ItemsSource = new List<OxyPlot.DataPoint>() { new OxyPlot.DataPoint(GOgrv2, gocontactpoint), new OxyPlot.DataPoint(GOgrv, gocontactpoint) };
                }

                // OW
                if (owcontactpoint != 0)
                {

                    for (int i = 1; i < toplst.Count; i++)
                    {
                        if (owcontactpoint >= toplst[i].Y)
                        {
                            OWgrv = GetArea(toplst[i - 1], toplst[i], owcontactpoint);
                            break;
                        }

                    }
                    for (int i = 1; i < baselist.Count; i++)
                    {
                        if (owcontactpoint >= baselist[i].Y)
                        {
                            OWgrv2 = GetArea(baselist[i - 1], baselist[i], owcontactpoint);
                            break;
                        }

                    }

                    lnsrcOWcontact.ItemsSource = new List<OxyPlot.DataPoint>() { new OxyPlot.DataPoint(OWgrv2, owcontactpoint), new OxyPlot.DataPoint(OWgrv, owcontactpoint) };
                }

                // GW
                if (gwcontactpoint != 0)
                {
                    for (int i = 1; i < toplst.Count; i++)
                    {
                        if (gwcontactpoint >= toplst[i].Y)
                        {
                            GWgrv = GetArea(toplst[i - 1], toplst[i], gwcontactpoint);
                            break;
                        }

                    }
                    for (int i = 1; i < baselist.Count; i++)
                    {
                        if (gwcontactpoint >= baselist[i].Y)
                        {
                            GWgrv2 = GetArea(baselist[i - 1], baselist[i], gwcontactpoint);
                            break;
                        }

                    }

                    lnsrcGWcontact.ItemsSource = new List<OxyPlot.DataPoint>() { new OxyPlot.DataPoint(GWgrv2, gwcontactpoint), new OxyPlot.DataPoint(GWgrv, gwcontactpoint) };
                }

                // Curve sources are set only after the axes and contact lines are ready, so all
                // parts appear in one redraw.
                lnsrcTop.ItemsSource = toplst;
                lnsrcBase.ItemsSource = baselist;

                // Invalidate to get everything to show regardless of visibility
                Plot1.InvalidateFlag += 1;
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Finds the X (area) where the straight line through two points reaches depth y. For
        /// example, (100,-1000) and (300,-1200) with y = -1100 give slope -1 and val =
        /// ((-1200+1100) + 300) / 1 = 200. A NaN result is turned into 0, e.g. on a flat segment
        /// lying exactly at y, where slope 0 gives 0/0.
        /// </summary>
        public double GetArea(OxyPlot.DataPoint point1, OxyPlot.DataPoint point2, double y)
        {
            var slope = (point2.Y - point1.Y) / (point2.X - point1.X); // (y2-y1) / (x2-x1)
            var val = ((point2.Y - y) - slope * point2.X) / (-slope); // (rise - (slope*x2)) / - (slope)

            if (double.IsNaN(val))
            {
                val = 0;
            }

            return val;
        }

        /// <summary>
        /// Takes a fifth of the span, truncated to an int, and keeps only its leading digit. For
        /// example, 2500 gives 500 and then 500, while 3700 gives 740 and then 7 × 100 = 700. A
        /// span under 5 makes the step 0, and any result of zero or less falls back to 1000.
        /// </summary>
        public int GetMajorStep(double span)
        {
            var step = (int)span / 5;
            var step1 = step.ToString().Substring(0, 1).ToInt(int.MinValue);
            var step2 = step.ToString().Length - 1;
            var step3 = step1 * Math.Pow(10, step2).ToInt(int.MinValue);
            if (step3 <= 0)
            {
                return 1000;
            }

            return step3;
        }


        /// <summary>
        /// Each finished row edit increments the model's InputListUpdated counter, so every edit is
        /// a new value for anything observing it.
        /// </summary>
        private void TopBaseReservoirInputsDataGrid_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            ViewModel.RockVolumeModel.InputListUpdated++;
        }
	}
}
