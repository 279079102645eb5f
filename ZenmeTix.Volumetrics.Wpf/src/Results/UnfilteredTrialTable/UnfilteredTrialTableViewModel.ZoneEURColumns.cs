/*
 * Builds the read-only grid columns that show each zone's geologic and commercial equivalent EUR
 * for the currently selected result. Both builder methods choose zones the same way from
 * SelectedResult.Type and put their columns under one grey merged header. Each zone then goes to
 * GetBindedColumn, which sets the binding path, keeps a value-reading delegate in Tag, and applies
 * the number format and colour templates. Commercial columns are built only when every chosen zone
 * and the prospect have an active threshold.
 */
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Modernizer;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using Xceed.Wpf.DataGrid;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable
{
	public partial class UnfilteredTrialTableViewModel : ReactiveObject
	{
		#region Column Builder Methods
		private List<Column> GetZoneGeologicEURColumns()
		{
			var columns = new List<Column>();

			List<IZone> zones;
			// The aggregate view takes every active zone, and the other views keep active zones
			// whose group membership matches the selected GUID. Any other type gives no zones, so
			// an empty column list is returned.
			if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
			{
				zones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive).ToList();
			}
			else if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
			{
				zones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive).Where(y => y.GroupMemberships.StratigraphicLevelGuid == SelectedResult.Guid)
					.ToList();
			}
			else if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
			{
				zones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive)
					.Where(y => y.GroupMemberships.ProspectSegmentGuid == SelectedResult.Guid)
					.ToList();
			}
			else if (SelectedResult.Type == ResultsSelectionType.Well)
			{
				zones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive)
					.Where(y => y.GroupMemberships.WellGuids.Contains(SelectedResult.Guid))
					.ToList();
			}
			else
			{
				zones = new List<IZone>();
			}

			// The zone columns
			var mergedColumn = new MergedColumn()
			{
				FieldName = "ZoneEURs",
				Description = "Zone Geologic Equivalent EUR",
				Title = "Zone Geologic Equivalent EUR"
			};
			// This is set before the loop because GetBindedColumn copies it into each child and
			// rebuilds the merged header's title template from it.
			mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";
			foreach (var zone in zones)
			{
				var name = zone.Name;
				var guid = zone.Guid;
				var parentColorHex = zone.ColorHex;
				// For a zone named "Upper Sand", the FieldName becomes "UpperSandZoneEURs" and the
				// path becomes "ZoneResults[<guid>].ChanceWeightedResources.HCEquivalentEUR". The
				// Tag delegate reads the same value by indexing with the zone GUID and the
				// ZoneResult type.
				columns.Add(GetBindedColumn(
					$"{name}", string.Format("{0}[{1}].{2}.{3}", "ZoneResults", guid, "ChanceWeightedResources", "HCEquivalentEUR"),
					c => ((IHasZoneResultsCollection) c).ZoneResults[guid, typeof(ZoneResult)].ChanceWeightedResources.HCEquivalentEUR,
					"N1",
					mergedColumn,
					parentColorHex
				));
			}

			return columns;
		}
		private List<Column> GetZoneCommercialEURColumns()
		{
			var columns = new List<Column>();

			List<IZone> zones;
			if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
			{
				zones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive).ToList();
			}
			else if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
			{
				zones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive).Where(y => y.GroupMemberships.StratigraphicLevelGuid == SelectedResult.Guid)
					.ToList();
			}
			else if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
			{
				zones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive)
					.Where(y => y.GroupMemberships.ProspectSegmentGuid == SelectedResult.Guid)
					.ToList();
			}
			else if (SelectedResult.Type == ResultsSelectionType.Well)
			{
				zones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive)
					.Where(y => y.GroupMemberships.WellGuids.Contains(SelectedResult.Guid))
					.ToList();
			}
			else
			{
				zones = new List<IZone>();
			}

			#region Zone Commercial Columns
			// Any is false for an empty list, so having no zones passes this check and leads to an
			// empty result through the loop.
			if (zones.Any(x => !x.ZoneThreshold.IsActive))
			{
				return new List<Column>();
			}

			if (!ResultsVM.Prospect.Config.ProspectThreshold.IsActive)
			{
				return new List<Column>();
			}

			var mergedColumn = new MergedColumn
			{
				FieldName = "ZoneCommercialEURs",
				Description = "Zone Commercial Equivalent EUR",
				Title = "Zone Commercial Equivalent EUR"
			};
			mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";
			foreach (var zone in zones)
			{
				var name = zone.Name;
				var guid = zone.Guid;
				var parentColorHex = zone.ColorHex;
				columns.Add(GetBindedColumn(
					$"{name}", string.Format("{0}[{1}].{2}.{3}", "ZoneResults", guid, "CommercialResources", "HCEquivalentEUR"),
					c => ((IHasZoneResultsCollection) c).ZoneResults[guid, typeof(ZoneResult)].CommercialResources.HCEquivalentEUR,
					"N1",
					mergedColumn,
					parentColorHex
				));
			}
			#endregion

			return columns;
		}
		#endregion

		private Column GetBindedColumn(string header, string property,
			Func<IProspectResult, object> propertyExpression, string format,
			MergedColumn mergedColumn = null, string colorHex = "")
		{
			var column = new Column();
			// The merged column's FieldName keeps same-named zones apart across the two groups:
			// "UpperSandZoneEURs" versus "UpperSandZoneCommercialEURs". With no merged column,
			// only the spaceless header is used.
			column.FieldName = (header + mergedColumn?.FieldName).Replace(" ", "");
			column.Description = header;
			column.Title = header;
			column.TextWrapping = TextWrapping.WrapWithOverflow;
			column.ReadOnly = true;

			column.DisplayMemberBindingInfo = new DataGridBindingInfo()
			{
				Path = new System.Windows.PropertyPath(property),
				ReadOnly = true
			};
			// Tag holds a delegate that returns the same value as the binding path, read directly
			// from an IProspectResult.
			column.Tag = propertyExpression;

			if (format == "")
			{
				column.CellContentStringFormat = null;
			}
			else
			{
				// "N1" becomes "{0:N1}", so 1234.56 shows as "1,234.6" in an English culture. An
				// empty format leaves the value unformatted.
				column.CellContentStringFormat = string.Format("{{0:{0}}}", format);
			}

			column.AllowSort = true;

			if (mergedColumn != null)
			{
				column.ParentMergedColumn = mergedColumn;
			}

			// An empty colour falls back to the default light grey.
			if ( "" == colorHex )
			{
				colorHex = "#F5F6F7";
			}

			column.CellContentTemplate = VolumetricsUiHelpers.CreateCellContentTemplate(colorHex, 0.2);
			column.TitleTemplate = VolumetricsUiHelpers.CreateTitleContentTemplate( colorHex );

			if( null != mergedColumn )
			{
				// A missing parent colour becomes white. The parent's title template is rebuilt on
				// every child call, so the merged header always follows ParentColorHex.
				column.Resources["ParentColorHex"] = column.ParentMergedColumn.Resources["ParentColorHex"]?.ToString() ?? "#FFFFFF";
				column.ParentMergedColumn.TitleTemplate = VolumetricsUiHelpers.CreateTitleContentTemplate( column.Resources["ParentColorHex"].ToString() );
			}
			column.Resources["HeaderColorHex"] = colorHex;
			// The raw format such as "N1" is stored here, not the wrapped "{0:N1}" string.
			column.Resources["ColumnNumberFormat"] = format;

			return column;
		}
	}
}
