/*
 * Code-behind for a WPF view where area/depth pairs for the top reservoir are entered in a grid
 * and plotted against a base-reservoir curve, with horizontal lines at the gas-oil, gas-water and
 * oil-water contacts. On activation it binds the grid to TopReservoirInputs and subscribes to
 * contact, unit, maximum-value and input changes. Most of these changes end in Chartload, which
 * rebuilds both series, the axes and the contact lines from the model's TopReservoir and
 * BaseReservoir lists. The paste button is disabled after a paste, or when rows already exist at
 * activation, and RemoveEntries enables it again. Depths are plotted as negative numbers so that
 * deeper values sit lower on the chart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using OxyPlot;
using OxyPlot.Wpf;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
	/// <summary>
	///     Interaction logic for MethodTopView.xaml
	/// </summary>
	public partial class MethodTop
	{
		public MethodTop()
		{
			this.InitializeComponent();

			// Every binding and subscription below is created on activation and added to
			// disposables, so all of them are released together when the view deactivates.
			this.WhenActivated(
				              disposables =>
				              {
					              // DataContext follows ViewModel so that the XAML bindings
					              // resolve against whichever view model is current.
					              this.WhenAnyValue(v => v.ViewModel)
					                  .BindTo(this, v => v.DataContext)
					                  .DisposeWith(disposables);

					              // Headers carry the current unit string on a second line.
					              // Refresh rewrites them when units change.
					              AreaColumn.Header = "Area"
					                                  + Environment.NewLine
					                                  + "(" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnitsString + ")";
					              DepthColumn.Header = "Depth"
					                                   + Environment.NewLine
					                                   + "(" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString + ")";

					              this.Bind(ViewModel,
					                        x => x.Zone.Volume.AvDRockVolume.TopReservoirInputs,
					                        x => x.TopReservoirInputsDataGrid.ItemsSource)
					                  .DisposeWith(disposables);

					              // Each contact change redraws the chart so its horizontal
					              // contact line moves to the new depth.
					              this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GasOilContact)
					                  .Subscribe(_ =>
					                             {
						                             Chartload();
						                             return;
					                             })
					                  .DisposeWith(disposables);

					              this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GasWaterContact)
					                  .Subscribe(_ =>
					                             {
						                             Chartload();
						                             return;
					                             })
					                  .DisposeWith(disposables);

					              this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.OilWaterContact)
					                  .Subscribe(_ =>
					                             {
						                             Chartload();
						                             return;
					                             })
					                  .DisposeWith(disposables);

					              // The trigger watches the units on
					              // Zone.Volume.AvDRockVolume.GlobalOptions, while the label text
					              // is read from RockVolumeModel.GlobalOptions.
					              this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnits,
					                                x => x.ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnits)
					                  .Subscribe(_ =>
					                             {
						                             MaxAreaUnit.Text = this.ViewModel.RockVolumeModel.GlobalOptions.AreaUnitsString;
						                             MaxSpillPointUnit.Text = this.ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString;
						                             CrestalDepthUnit.Text = this.ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString;
						                             MaxColumnHeightUnit.Text = this.ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString;
						                             return;
					                             })
					                  .DisposeWith(disposables);

					              // ObserveOnDispatcher runs the handler on the dispatcher, so the
					              // TextBlocks below are written from the UI thread.
					              this.WhenAnyValue(vm => vm.ViewModel.MaxValues.MaxArea,
					                                vm => vm.ViewModel.RockVolumeModel.MaxSpillPointDepth,
					                                vm => vm.ViewModel.RockVolumeModel.ExtrapolatedTopDepth,
					                                vm => vm.ViewModel.MaxValues.MaxColumnHeight)
					                  .ObserveOnDispatcher()
					                  .Subscribe(_ =>
					                             {
						                             MaxArea.Text = this.ViewModel.MaxValues.MaxArea.ToString("N0");
						                             MaxSpillPoint.Text = this.ViewModel.RockVolumeModel.MaxSpillPointDepth.ToString("N0");
						                             CrestalDepth.Text = this.ViewModel.RockVolumeModel.ExtrapolatedTopDepth.ToString("N0");
						                             // The shown height is read from
						                             // RockVolumeModel.MaxSpillPointColumnHeight, made
						                             // positive and truncated to an int: -123.7 is shown
						                             // as 123.
						                             MaxColumnHeight.Text = ((int)Math.Abs(this.ViewModel.RockVolumeModel.MaxSpillPointColumnHeight)).ToString("N0");
						                             return;
					                             })
					                  .DisposeWith(disposables);

					              this.WhenAnyValue(x => x.ViewModel.Zone.Volume.EstimatingMethods.Products)
					                  .Subscribe(_ =>
					                             {
						                             Refresh();
						                             return;
					                             })
					                  .DisposeWith(disposables);

					              // BindCommand ties the button to the command. The
					              // WhenAnyObservable subscription that follows runs the view-side
					              // action after each execution.
					              this.BindCommand(ViewModel,
					                               vm => vm.PasteFromClipboard,
					                               v => v.PasteFromClipboard)
					                  .DisposeWith(disposables);

					              this.WhenAnyObservable(x => x.ViewModel.PasteFromClipboard)
					                  .Subscribe(_ => { PasteFromClipboardAction(); })
					                  .DisposeWith(disposables);

					              this.BindCommand(ViewModel,
					                               vm => vm.RemoveAll,
					                               v => v.RemoveAll)
					                  .DisposeWith(disposables);

					              this.WhenAnyObservable(x => x.ViewModel.RemoveAll)
					                  .Subscribe(_ => { RemoveEntries(); })
					                  .DisposeWith(disposables);

					              // If the grid already has rows when the view activates, paste
					              // stays disabled until RemoveEntries clears the list.
					              if (TopReservoirInputsDataGrid.Items.Count > 0)
					              {
						              PasteFromClipboard.IsEnabled = false;
					              }

					              this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GlobalOptions.AreaUnits)
					                  .Subscribe(_ => { Refresh(); })
					                  .DisposeWith(disposables);

					              this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnits)
					                  .Subscribe(_ => { Refresh(); })
					                  .DisposeWith(disposables);

					              // The chart is drawn once and the max spill values are set up
					              // front, so existing data shows before any change notification
					              // arrives.
					              Chartload();
					              ViewModel.SetMaxSpill();

					              // On any item change, every input depth is forced positive
					              // before redrawing. Chartload negates the depths itself.
					              this.WhenAnyObservable(x => x.ViewModel.Zone.Volume.AvDRockVolume.TopReservoirInputs.ItemChanged)
					                  .Subscribe(_ =>
					                             {
						                             ViewModel.Zone.Volume.AvDRockVolume.TopReservoirInputs.ForEach(x => x.Depth = Math.Abs(x.Depth));
						                             Chartload();
						                             return;
					                             })
					                  .DisposeWith(disposables);

					              // The wording depends on whether any input row has a zero depth:
					              // "extrapolated" when none does, "shown as" otherwise. The value
					              // shown is read from Zone.Volume.AvDRockVolume, while the
					              // trigger watches RockVolumeModel.
					              this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.ExtrapolatedTopDepth)
					                  .Subscribe(_ =>
					                             {
						                             if (!ViewModel.Zone.Volume.AvDRockVolume.TopReservoirInputs.Any(x => x.Depth == 0))
						                             {
							                             CrestalDepthMessage.Text = "The Crestal Depth based on your depth inputs is extrapolated to: " + ViewModel.Zone.Volume.AvDRockVolume.ExtrapolatedTopDepth
							                                                                    .ToString() + " " + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString + "."
							                                                        + Environment.NewLine
							                                                        + " Any sampled values shallower than the Crestal Depth will be set equal to the Crestal Depth.";
						                             }
						                             else
						                             {
							                             CrestalDepthMessage.Text = "The Crestal Depth based on your depth inputs is shown as: " + ViewModel.Zone.Volume.AvDRockVolume.ExtrapolatedTopDepth
							                                                                    .ToString() + " " + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString + "."
							                                                        + Environment.NewLine
							                                                        + " Any sampled values shallower than the Crestal Depth will be set equal to the Crestal Depth.";
						                             }

						                             return;
					                             })
					                  .DisposeWith(disposables);
				              });
		}

		/// <summary>
		/// Sends the standard Paste command to the grid, so RadGridView parses the clipboard text
		/// into rows. Max spill is then recomputed, paste is disabled, the model is recalculated
		/// and the chart is redrawn. Any exception is swallowed, so a failure part-way leaves
		/// whichever steps already ran in effect.
		/// </summary>
		public void PasteFromClipboardAction()
		{
			try
			{
				var clipboardData = Clipboard.GetData(DataFormats.Text);
				ApplicationCommands.Paste.Execute(null, TopReservoirInputsDataGrid);

				ViewModel.SetMaxSpill();
				PasteFromClipboard.IsEnabled = false;
				ViewModel.Zone.Volume.AvDRockVolume.Calculate();

				Chartload();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Clears the inputs and enables paste again, which is the only place in this view where
		/// paste is re-enabled.
		/// </summary>
		public void RemoveEntries()
		{
			ViewModel.RockVolumeModel.TopReservoirInputs.Clear();
			PasteFromClipboard.IsEnabled = true;
		}

		/// <summary>
		/// Does nothing while VolumetricsUiHelpers.Is_MC_Running is set. Otherwise it rewrites the
		/// unit headers, recalculates the model and redraws.
		/// </summary>
		public void Refresh()
		{
			if (VolumetricsUiHelpers.Is_MC_Running)
			{
				return;
			}

			AreaColumn.Header = "Area"
			                    + Environment.NewLine
			                    + "(" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnitsString + ")";
			DepthColumn.Header = "Depth"
			                     + Environment.NewLine
			                     + "(" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString + ")";

			ViewModel.RockVolumeModel.Calculate();
			Chartload();
		}

		/// <summary>
		/// Rebuilds the top and base series, the axis ranges and steps, and the three contact
		/// lines. Exceptions are swallowed, so a failure leaves the chart partly updated.
		/// </summary>
		private void Chartload()
		{
			try
			{
				// When called from a thread other than the UI thread, it returns without drawing
				// anything.
				if (!Dispatcher.CheckAccess())
				{
					return;
				}

				// Contact sources are cleared first, so a contact that is now zero, or a failed
				// redraw, leaves no stale line behind.
				lnsrcGOcontact.ItemsSource = null;
				lnsrcGWcontact.ItemsSource = null;
				lnsrcOWcontact.ItemsSource = null;

				AreaAxis.Title = "Closure Area (Top Reservoir) (" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnitsString + ")";
				DepthAxis.Title = "Depth (" + ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsString + ")";

				var series1Points = new List<DataPoint>();
				var series2Points = new List<DataPoint>();

				if (ViewModel.Zone.Volume.AvDRockVolume.TopReservoirInputs.Count > 0)
				{
					// The top series is built from the computed TopReservoir list, and only when
					// the input list is non-empty. Points with depth 0 are skipped, and depth 2500
					// is plotted at y = -2500.
					var datapoints = ViewModel.Zone.Volume.AvDRockVolume.TopReservoir.ToList();

					for (int i = 0; i < datapoints.Count; i++)
					{
						if (datapoints[i].Depth != 0)
						{
							series1Points.Add(new DataPoint(datapoints[i].Area, -Math.Abs(datapoints[i].Depth)));
						}
					}
				}

				if (ViewModel.Zone.Volume.AvDRockVolume.BaseReservoir.Count > 0)
				{
					for (int i = 0; i < ViewModel.Zone.Volume.AvDRockVolume.BaseReservoir.Count; i++)
					{
						if (ViewModel.Zone.Volume.AvDRockVolume.BaseReservoir[i].Depth != 0)
						{
							series2Points.Add(new DataPoint(ViewModel.Zone.Volume.AvDRockVolume.BaseReservoir[i].Area, -Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.BaseReservoir[i].Depth)));
						}
					}
				}

				// With no top points the method stops here, before the axes are set, and lnsrcTop
				// keeps its previous points.
				if (series1Points.Count == 0)
				{
					return;
				}

				// X
				double minX1 = series1Points.Min(a => a.X);
				// DefaultIfEmpty turns an empty base series into one default DataPoint at (0,0).
				// With no base points, minX2 and maxX2 are therefore 0, and the area axis always
				// includes 0.
				double minX2 = series2Points.DefaultIfEmpty().Min(a => a.X);
				double maxX1 = series1Points.Max(a => a.X);
				double maxX2 = series2Points.DefaultIfEmpty().Max(a => a.X);

				// Y
				double minY1 = series1Points.Min(a => a.Y);
				double minY2 = series2Points.DefaultIfEmpty().Min(a => a.Y);
				double maxY1 = series1Points.Max(a => a.Y);
				double maxY2 = series2Points.DefaultIfEmpty().Max(a => a.Y);

				AreaAxis.Minimum = minX1 < minX2 ? minX1 : minX2;
				AreaAxis.Maximum = maxX1 > maxX2 ? maxX1 : maxX2;
				AreaAxis.MajorStep = GetMajorStep(AreaAxis.Maximum);

				// Plotted depths are strictly negative, so minY2 or maxY2 can be 0 only when the
				// base series is empty. In that case the depth axis spans the top series alone.
				if (minY2 == 0)
				{
					DepthAxis.Minimum = minY1;
				}
				else
				{
					DepthAxis.Minimum = minY1 < minY2 ? minY1 : minY2;
				}

				if (maxY2 == 0)
				{
					DepthAxis.Maximum = maxY1;
				}
				else
				{
					DepthAxis.Maximum = maxY1 > maxY2 ? maxY1 : maxY2;
				}

				// Both limits are truncated to ints before the span is taken. The minor step is
				// half the major step, so a major step of 400 gives a minor step of 200.
				DepthAxis.MajorStep = GetMajorStep(Math.Abs((int)DepthAxis.Maximum - (int)DepthAxis.Minimum));
				DepthAxis.MinorStep = DepthAxis.MajorStep / 2.0;

				// GOC
				double goc = Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.GasOilContact) * -1;
				lnsrcGOcontact.Title = ("Gas Oil Contact  " + (int)goc);

				// OWC
				double owc = Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.OilWaterContact) * -1;
				lnsrcOWcontact.Title = ("Oil Water Contact  " + (int)owc);

				// GWC
				double gwc = Math.Abs(ViewModel.Zone.Volume.AvDRockVolume.GasWaterContact) * -1;
				lnsrcGWcontact.Title = ("Gas Water Contact  " + (int)gwc);

				double gocx = 0;
				double owcx = 0;
				double gwcx = 0;
				double gocx2 = 0;
				double owcx2 = 0;
				double gwcx2 = 0;

				// A zero contact draws no line. The loop finds the first point at or below the
				// contact and interpolates the area between that point and the one before it. If
				// no point is found, the x value stays 0.
				if (goc != 0)
				{
					for (int i = 1; i < series1Points.Count; i++)
					{
						if (goc < series1Points[i].Y)
						{
							continue;
						}

						gocx = GetArea(series1Points[i - 1], series1Points[i], goc);
						break;
					}

					for (int i = 1; i < series2Points.Count; i++)
					{
						if (goc < series2Points[i].Y)
						{
							continue;
						}

						gocx2 = GetArea(series2Points[i - 1], series2Points[i], goc);
						break;
					}

					// The line runs at the contact depth from the base-curve area to the top-curve
					// area.
					lnsrcGOcontact.ItemsSource = new List<DataPoint>
					                             {
						                             new DataPoint(gocx2, goc),
						                             new DataPoint(gocx, goc)
					                             };
				}

				if (owc != 0)
				{
					for (int i = 1; i < series1Points.Count; i++)
					{
						if (owc < series1Points[i].Y)
						{
							continue;
						}

						owcx = GetArea(series1Points[i - 1], series1Points[i], owc);
						break;
					}

					for (int i = 1; i < series2Points.Count; i++)
					{
						if (owc < series2Points[i].Y)
						{
							continue;
						}

						owcx2 = GetArea(series2Points[i - 1], series2Points[i], owc);
						break;
					}

					lnsrcOWcontact.ItemsSource = new List<DataPoint>
					                             {
						                             new DataPoint(owcx2, owc),
						                             new DataPoint(owcx, owc),
					                             };
				}

				if (gwc != 0)
				{
					for (int i = 1; i < series1Points.Count; i++)
					{
						if (gwc < series1Points[i].Y)
						{
							continue;
						}

						gwcx = GetArea(series1Points[i - 1], series1Points[i], gwc);
						break;
					}

					for (int i = 1; i < series2Points.Count; i++)
					{
						if (gwc < series2Points[i].Y)
						{
							continue;
						}

						gwcx2 = GetArea(series2Points[i - 1], series2Points[i], gwc);
						break;
					}

					lnsrcGWcontact.ItemsSource = new List<DataPoint>
					                             {
						                             new DataPoint(gwcx2, gwc),
						                             new DataPoint(gwcx, gwc),
					                             };
				}

				// Series sources are assigned last, after all range and contact work has
				// succeeded.
				lnsrcTop.ItemsSource = series1Points;
				lnsrcBase.ItemsSource = series2Points;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Linear interpolation of x at a given y on the line through two points. For example,
		/// (100,-2000) and (50,-2100) at y = -2050 give slope 2 and x = (-2100 + 2050 - 100) / -2 =
		/// 75. A zero slope gives a non-finite result, and only NaN is replaced by 0.
		/// </summary>
		public double GetArea(DataPoint point1, DataPoint point2, double y)
		{
			double slope = (point2.Y - point1.Y) / (point2.X - point1.X);
			double x = (point2.Y - y - slope * point2.X) / -slope;

			if (double.IsNaN(x))
			{
				x = 0;
			}

			return x;
		}

		/// <summary>
		/// The span is truncated to an int, divided by 5, and reduced to its leading digit times a
		/// power of ten. For example, 2340 gives 468, then 4 × 10² = 400. A span below 5 gives 0,
		/// so 1000 is returned instead.
		/// </summary>
		public int GetMajorStep(double span)
		{
			int majorout = (int)span / 5;
			int major1 = ZenmeTixConvert.ToInt(majorout.ToString().Substring(0, 1));
			int major2 = majorout.ToString().Length - 1;
			int major3 = major1 * ZenmeTixConvert.ToInt(Math.Pow(10, major2));

			if (major3 <= 0)
			{
				return 1000;
			}

			return major3;
		}

		/// <summary>
		/// Redraws only, with no recalculation, unlike Refresh.
		/// </summary>
		private void RefreshButton_Click(object sender, RoutedEventArgs e)
		{
			Chartload();
		}

		/// <summary>
		/// Runs the model calculation without redrawing the chart here.
		/// </summary>
		private void RunButton_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.Zone.Volume.AvDRockVolume.Calculate();
		}

		/// <summary>
		/// The grid is found through the context menu's PlacementTarget. The row of the first
		/// selected cell is removed only if it is still in the input list.
		/// </summary>
		private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
		{
			if (ViewModel.Zone.Volume.AvDRockVolume.TopReservoirInputs.Count == 0)
			{
				return;
			}

			var item = (MenuItem)sender;
			var contextMenu = (ContextMenu)item.Parent;
			var target = (RadGridView)contextMenu.PlacementTarget;

			if (target == null)
			{
				return;
			}

			if (target.SelectedCells.Count == 0)
			{
				return;
			}

			var datarow = (AvDAreaDepthPair)target.SelectedCells[0].Item;

			if (ViewModel.Zone.Volume.AvDRockVolume.TopReservoirInputs.Contains(datarow))
			{
				ViewModel.Zone.Volume.AvDRockVolume.TopReservoirInputs.Remove(datarow);
			}
		}

		/// <summary>
		/// Inserts a blank pair at the selected row's index, which places it above that row. It
		/// goes at the top when nothing is selected or the list is empty; an IndexOf of -1 is
		/// clamped to 0. The new row is then selected.
		/// </summary>
		private void MenuItemAdd_Click(object sender, RoutedEventArgs e)
		{
			var item = (MenuItem)sender;
			var contextMenu = (ContextMenu)item.Parent;
			var target = (RadGridView)contextMenu.PlacementTarget;
			AvDAreaDepthPair datarow = new AvDAreaDepthPair();

			int index = 0;

			if (ViewModel.Zone.Volume.AvDRockVolume.TopReservoirInputs.Count > 0 && target.SelectedCells.Count > 0)
			{
				index = Math.Max(0, ViewModel.Zone.Volume.AvDRockVolume.TopReservoirInputs.IndexOf((AvDAreaDepthPair)target.SelectedCells[0].Item));
			}
			else
			{
				index = 0;
			}

			ViewModel.Zone.Volume.AvDRockVolume.TopReservoirInputs.Insert(index, datarow);
			target.SelectedItem = datarow;
		}

		/// <summary>
		/// Right-clicking selects the row under the pointer, so the context menu's add and delete
		/// items act on that row.
		/// </summary>
		private void TopReservoirInputsDataGrid_PreviewMouseRightButtonDown(object sender,
		                                                                    MouseButtonEventArgs e)
		{
			var originalSource = e.OriginalSource as FrameworkElement;
			var row = originalSource.ParentOfType<GridViewRow>();

			if (row != null)
			{
				row.IsSelected = true;
			}
		}

		/// <summary>
		/// Opens the integrated GRVs view in a new window, passing the same rock volume model and
		/// zone.
		/// </summary>
		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			DialogHelpers.ShowViewInNewWindow(this, new IntegratedGRVsView(ViewModel.RockVolumeModel, ViewModel.Zone), "Integrated GRVs");
		}

		/// <summary>
		/// Each finished row edit increments InputListUpdated by one.
		/// </summary>
		private void TopReservoirInputsDataGrid_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
		{
			ViewModel.RockVolumeModel.InputListUpdated += 1;
		}
	}
}
