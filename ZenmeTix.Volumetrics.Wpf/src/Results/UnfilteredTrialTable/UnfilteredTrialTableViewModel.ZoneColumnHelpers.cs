/*
 * Builds the per-zone columns of the unfiltered trial table for the zone keyed by
 * SelectedResult.Guid, appending each Column to TableColumns. Scalar zone properties go through
 * AddZoneTableColumn, which asks the zone's IsPropertyUsed for a status and takes its binding path
 * from BuildZoneBindingString. AddSampleArrays adds one column per array slot for each
 * per-pay-zone array that is in use, but only when the zone's rock volume uses AreaXNet with
 * UseNumOfPayZones on. It sizes the slot count from the largest NumberOfPayZones across the trial
 * records. Every column pairs a text binding path under ZoneResults[guid] with a getter delegate
 * over IProspectResult, so SelectedResult must be set before any of these methods runs.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using ReactiveUI;
using Serilog;
using Xceed.Wpf.DataGrid;
using static ZenmeTix.Volumetrics.Helpers;
using ZenmeTix.Volumetrics.Models;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable
{
    public partial class UnfilteredTrialTableViewModel : ReactiveObject
    {
		/// <summary>
		/// Returns the text path a column binds to: "ZoneResults[" plus the selected result's Guid
		/// plus "].", followed by the name NameOf&lt;T&gt;.Full gives for the expression. A Guid G
		/// and a name N therefore make "ZoneResults[G].N". The Guid is read when this is called,
		/// not when the column is later displayed.
		/// </summary>
		private string BuildZoneBindingString<T>(Expression<Func<T, object>> expression)
		{
			string zoneResultBinding = "ZoneResults[" + SelectedResult.Guid.ToString() + "].";
			string zoneResultPropertyBinding = NameOf<T>.Full(expression);

			return zoneResultBinding + zoneResultPropertyBinding;
		}
		/// <summary>
		/// Adds one column for a scalar ZoneResult property of the selected zone. expression both
		/// names the property for the status check and forms the binding path, while
		/// propertyExpression is the getter handed to GetBindedColumn. Because the two are supplied
		/// separately, a caller keeps them pointing at the same value. format, mergedColumn and
		/// colorHex pass through unchanged, with colorHex empty by default.
		/// </summary>
		private void AddZoneTableColumn(
			string header,
			Expression<Func<ZoneResult, object>> expression,
			Func<IProspectResult, object> propertyExpression,
			string format,
			MergedColumn mergedColumn = null,
			string colorHex = "")
		{
			// The zone is cast to Zone to reach IsPropertyUsed, so a zone object of any other type
			// makes this line throw InvalidCastException.
			var isProperyUsed = ((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(expression);

			// A property marked unused gets no column at all.
			if (isProperyUsed != Zone.PropertyStatus.unused)
			{
				// The column is built here, its description is set next, and it reaches
				// TableColumns only at the end, so the table never holds it without its Input
				// label.
				Column column = this.GetBindedColumn(header, BuildZoneBindingString(expression), propertyExpression, format, mergedColumn, colorHex);

				// Input-status properties are still shown, but their column is labelled "Input"
				// through its description.
				if (isProperyUsed == Zone.PropertyStatus.input)
				{
					column.Description = "Input";
				}

				this.TableColumns.Add(column);
			}
		}
		/// <summary>
		/// Adds numbered columns for each per-pay-zone sample array of the selected zone, one
		/// column per array slot. The count per array is the largest NumberOfPayZones over the
		/// trial records, rounded up, and every array in use gets that same count. Arrays are added
		/// in the fixed order of the blocks below. Nothing is added unless both guards pass.
		/// </summary>
		public void AddSampleArrays(MergedColumn mergedColumn)
        {

            // First guard: with any rock volume method other than AreaXNet, the method adds no
            // columns.
            if (!ResultsVM.Prospect.Data.Zones[SelectedResult.Guid].Volume.RockVolumeEvaluationMethod.Equals(Models.Volume.VolumeEvaluationMethod.AreaXNet))
            {
                return;
            }

            // Second guard: UseNumOfPayZones must be true as well; only then does the per-pay-zone
            // sizing below run.
            if (ResultsVM.Prospect.Data.Zones[SelectedResult.Guid].Volume.AreaXNetPayRockVolume.UseNumOfPayZones == false)
            {
                return;
            }

            List<IProspectResult> prospectResults = ResultsVM.UnfilteredTrialDataStorage.GetTrialData(ResultsVM.Prospect, p => p.Results).ToList();

            // Collects the selected zone's result from every trial record except the first one
            // returned, which Skip(1) leaves out of the maximum below. The cast in the next step
            // assumes each of these is a ZoneResult.
            List<IZoneResult> zoneResults = ResultsVM.UnfilteredTrialDataStorage.GetTrialData(ResultsVM.Prospect, x => x.Results)
                .Skip(1)
                .Select(x => x.ZoneResults[SelectedResult.Guid])
                .ToList();

            // maxValue sets how many slots each array gets. Max over an empty list throws
            // InvalidOperationException, so at least two trial records must exist for this line to
            // succeed.
            double maxValue = zoneResults.Select(x => ((ZoneResult)x).NumberOfPayZones).Max();

            Zone zone = (Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid];

            // Each block below checks one array's status on the zone and skips the array only when
            // it is unused. Unlike AddZoneTableColumn, input-status arrays get no "Input"
            // description here.
            if (zone.IsPropertyUsed(x => x.GeometricCorrectionFactorArray) != Zone.PropertyStatus.unused)
            {
                // The bound is the maximum rounded up: Ceiling turns 2.3 into 3, so i runs 0, 1,
                // 2, while a whole 2 gives only 0 and 1.
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    // The binding path indexes the array from zero, while the header shows i + 1,
                    // so slot 0 is headed "Geom Corr Factor [1]".
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].GeometricCorrectionFactorArray[" + i + "]";
                    // A fresh copy per pass is required because the for-loop variable i is a
                    // single variable shared by all passes. A lambda capturing i would read its
                    // final value, one past the last slot, whenever a column's getter ran later.
                    int index = i;
                    // The getter casts the row object to IHasZoneResultsCollection and reads
                    // SelectedResult.Guid each time it runs, whereas the binding path fixed the
                    // Guid as text when it was built. All columns in this method share the format
                    // "N4" and the same colour string.
                    Column column = this.GetBindedColumn($"Geom Corr Factor [" + (i+1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GeometricCorrectionFactorArray[index], "N4", mergedColumn, "#a6a6a6");
                    // Each column is appended as soon as it is built, so TableColumns ends up
                    // grouped by array, with slots in ascending order within each group.
                    this.TableColumns.Add(column);
                }
            }

            // Same pattern as the block above, for NetToGrossArray. This block and the ones after
            // it look the zone up again by the same Guid rather than reusing the local zone.
            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.NetToGrossArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].NetToGrossArray[" + i + "]";
                    int index = i;
                    Column column = this.GetBindedColumn($"Net to Gross [" + (i + 1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NetToGrossArray[index], "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.GrossIntervalArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].GrossIntervalArray[" + i + "]";
                    int index = i;
                    Column column = this.GetBindedColumn($"Gross Interval [" + (i + 1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossIntervalArray[index], "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            // Gross reservoir thickness slots follow the gross interval columns, because column
            // order in the table follows the order of these blocks.
            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.GrossReservoirArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].GrossReservoirArray[" + i + "]";
                    int index = i;
                    Column column = this.GetBindedColumn($"Gross Reservoir Thickness [" + (i + 1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossReservoirArray[index], "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.NetPayArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].NetPayArray[" + i + "]";
                    int index = i;
                    Column column = this.GetBindedColumn($"Avg Net Pay [" + (i + 1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NetPayArray[index], "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.GrossPayArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].GrossPayArray[" + i + "]";
                    int index = i;
                    Column column = this.GetBindedColumn($"Gross Pay [" + (i + 1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossPayArray[index], "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.ProductiveAreaArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].ProductiveAreaArray[" + i + "]";
                    int index = i;
                    Column column = this.GetBindedColumn($"Productive Area [" + (i + 1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ProductiveAreaArray[index], "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            // The closed area slots use the same maxValue as every other array, so the header
            // numbering stays aligned across groups.
            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.ClosedAreaArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].ClosedAreaArray[" + i + "]";
                    int index = i;
                    Column column = this.GetBindedColumn($"Closed Area [" + (i + 1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ClosedAreaArray[index], "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.PercentFillArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].PercentFillArray[" + i + "]";
                    int index = i;
                    Column column = this.GetBindedColumn($"Percent Fill [" + (i + 1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].PercentFillArray[index], "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.ColumnHeightArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].ColumnHeightArray[" + i + "]";
                    int index = i;
                    Column column = this.GetBindedColumn($"Column Height [" + (i + 1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ColumnHeightArray[index], "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.AverageNetThicknessArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].AverageNetThicknessArray[" + i + "]";
                    int index = i;
                    Column column = this.GetBindedColumn($"Avg Net Thickness [" + (i + 1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].AverageNetThicknessArray[index], "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            // The crestal depth getter returns the raw element, without the Math.Abs applied to
            // the contact arrays below.
            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.CrestalDepthArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].CrestalDepthArray[" + i + "]";
                    int index = i;
                    Column column = this.GetBindedColumn($"Crestal Depth [" + (i + 1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CrestalDepthArray[index], "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.MaximumSpillPointArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].MaximumSpillPointArray[" + i + "]";
                    int index = i;
                    Column column = this.GetBindedColumn($"Max Spill Point [" + (i + 1) + "]", bindingPath, d => ((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].MaximumSpillPointArray[index], "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.OilWaterContactArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].OilWaterContactArray[" + i + "]";
                    int index = i;
                    // For the three contact arrays the getter returns Math.Abs of the element, so
                    // a stored -2150.5 yields 2150.5, whereas the binding path still points at the
                    // raw signed element.
                    Column column = this.GetBindedColumn($"Oil/Water Contact [" + (i + 1) + "]", bindingPath, d => Math.Abs(((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilWaterContactArray[index]), "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.GasOilContactArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].GasOilContactArray[" + i + "]";
                    int index = i;
                    // Same magnitude conversion as the oil/water contact getter above.
                    Column column = this.GetBindedColumn($"Gas/Oil Contact [" + (i + 1) + "]", bindingPath, d => Math.Abs(((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasOilContactArray[index]), "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }

            if (((Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid]).IsPropertyUsed(x => x.GasWaterContactArray) != Zone.PropertyStatus.unused)
            {
                for (int i = 0; i < Math.Ceiling(maxValue).ToInt(); i++)
                {
                    string bindingPath = $"ZoneResults[" + SelectedResult.Guid.ToString() + "].GasWaterContactArray[" + i + "]";
                    int index = i;
                    // The gas/water contact group is the last one added, so its columns come after
                    // every other sample-array group in TableColumns.
                    Column column = this.GetBindedColumn($"Gas/Water Contact [" + (i + 1) + "]", bindingPath, d => Math.Abs(((IHasZoneResultsCollection)d).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasWaterContactArray[index]), "N4", mergedColumn, "#a6a6a6");
                    this.TableColumns.Add(column);
                }
            }
        }
    }
}
