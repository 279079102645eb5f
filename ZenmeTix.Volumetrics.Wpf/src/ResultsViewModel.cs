/*
 * Builds the metadata tables for a simulation's results report: one summarizing the whole prospect
 * (active item counts, products present, dates and version), one of prospect-level text inputs and
 * notes, and one each for a chosen stratigraphic level, prospect segment or well. Every table uses
 * the same four columns (Long Descriptor, Description, Text, Value) and the same grey title and
 * header color in ExtendedProperties. Each row fills either the Text column or the numeric Value
 * column, never both. Long Descriptor is always the table's prefix, ending in " | ", followed by
 * the row's description, so rows stay distinguishable when tables are merged. The data comes from
 * the Prospect, TrialData and CreationTime members, and text inputs pass through the Sanitize
 * helper.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views
{
  using System;
  using System.Data;
  using System.Linq;
  using System.Reactive;
  using System.Reactive.Disposables;
  using System.Reactive.Linq;
  using System.Reactive.Subjects;
  using System.Windows;

  using ZenmeTix.MonteCarlo;
  using ZenmeTix.Volumetrics.Models;
  using ZenmeTix.Volumetrics.Modernizer;

  using ReactiveUI;

  using Serilog;

  using WpfMath;

  using ZenmeTix.Wpf;

  public partial class ResultsViewModel : ReactiveObject
  {
    private bool _IsZoneComboDataLoaded = false;
    private long _ZonesCombosCompleted = 0;
    /// <summary>
    /// Being an IConnectableObservable, this sequence emits nothing to its subscribers until
    /// Connect is called on it.
    /// </summary>
    private IConnectableObservable<Int64> _ZoneComboDataLoadingState;
    private double _Zoom = 1;

    /// <summary>
    /// Returns a <see cref="DataTable"/> containing Aggregate Descriptive Information results for the Active Zones in this <see cref="IProspect"/>.
    /// </summary>
    /// <returns>A <see cref="DataTable"/> containing Aggregate Descriptive Information results for the Active Zones in this <see cref="IProspect"/>.</returns>
    public DataTable GetAggregateDescriptiveInformationDataTable()
    {
      // Title color and the ShowTitle flag are kept in ExtendedProperties, not in rows, so
      // whatever renders the table has to read them from there.
      var dt = new DataTable();

      dt.ExtendedProperties["TitleColorHex"] = "#a6a6a6";
      dt.ExtendedProperties["ShowTitle"] = true;
      dt.TableName = "Prospect Aggregate Descriptive Information";

      var dc = new DataColumn("Long Descriptor", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Description", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Text", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      // Value is typed double, so integer counts stored here are converted on insert, and rows
      // added with only three values leave this column empty (DBNull).
      dc = new DataColumn("Value", typeof(double));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      // Only items flagged IsActive are counted; inactive zones, levels, segments and wells are
      // not reported here or in the product scan below.
      var numTrials = TrialData.TrialCount;
      var numActiveZones = Prospect.Data.Zones.Count(x => x.IsActive);
      var numActiveStratLevels = Prospect.Data.StratigraphicLevels.Count(x => x.IsActive);
      var numActiveProspectSegments = Prospect.Data.ProspectSegments.Count(x => x.IsActive);
      var numActiveWells = Prospect.Data.Wells.Count(x => x.IsActive);
      // Starts empty and is built from the flags set in the loop, so if there are no active zones
      // the Products row carries an empty string.
      var runProducts = ""; // We'll figure out the products after stepping through the zones, below...
      // Whether there exists some Active zone (in the Results) that has Oil (or Oil and Gas) or Gas (or Oil and Gas) as the Primary Products.
      var primaryOilInPortfolioTemp = false;
      var primaryGasInPortfolioTemp = false;
      var primaryCondensateFreeGasInPortfolioTemp = false;
      var primaryCondensateSolutionGasInPortfolioTemp = false;
      var primarySolutionGasInPortfolioTemp = false;

      // Figure out if there's any products to be reported (so we don't print ",Gas,Condensate" or ",Oil,Solution Gas", etc)...
      foreach (var zone in Prospect.Data.Zones.Where(x => x.IsActive))
      {
        if (Products.IsPrimaryOilOnly(zone.ProductIdentification.Products))
        {
          primaryOilInPortfolioTemp = true;
        }

        if (Products.IsPrimaryGasOnly(zone.ProductIdentification.Products))
        {
          primaryGasInPortfolioTemp = true;
        }

        // A zone whose primary products are oil and gas sets both flags, so it reports the same as
        // one oil-only zone plus one gas-only zone.
        if (Products.IsPrimaryOilAndGas(zone.ProductIdentification.Products))
        {
          primaryGasInPortfolioTemp = true;
          primaryOilInPortfolioTemp = true;
        }

        // Condensate from free gas and condensate from solution gas are tracked separately but are
        // merged into a single "Condensate" entry below.
        if (zone.ProductIdentification.Products.Contains(Products.CondensateFromFreeGas))
        {
          primaryCondensateFreeGasInPortfolioTemp = true;
        }

        if (zone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas))
        {
          primaryCondensateSolutionGasInPortfolioTemp = true;
        }

        if (zone.ProductIdentification.Products.Contains(Products.SolutionGas))
        {
          primarySolutionGasInPortfolioTemp = true;
        }
      }

      // Each product after Oil is appended with a leading comma in a fixed order: Oil, Gas,
      // Condensate, Solution Gas.
      if (primaryOilInPortfolioTemp)
      {
        runProducts+="Oil";
      }

      if (primaryGasInPortfolioTemp)
      {
        runProducts+=",Gas";
      }

      if (primaryCondensateFreeGasInPortfolioTemp || primaryCondensateSolutionGasInPortfolioTemp)
      {
        runProducts+=",Condensate";
      }

      if(primarySolutionGasInPortfolioTemp)
      {
        runProducts += ",Solution Gas";
      }

      // Removes the leading comma left when Oil is absent; for example, with one gas-only zone and
      // one zone containing solution gas the string is ",Gas,Solution Gas" before the trim and
      // "Gas,Solution Gas" after it.
      runProducts = runProducts.TrimStart(',');

      // Dates and the app version are stored as strings in the Text column, not in Value.
      var prospectCreationDate = Prospect.Data.Metadata.CreationDate.ToString();
      var appVersion = Prospect.Data.Metadata.AppVersion.ToString();
      var simulationRunDate = CreationTime.ToString();

      var description = $"Prospect Aggregate Descriptive Information | ";
      // Counts go into the Value column and the Text column is left as an empty string.
      dt.Rows.Add(description + $"Number of Simulation Trials", $"Number of Simulation Trials", "", numTrials);
      dt.Rows.Add(description + $"Number of Active Zones", $"Number of Active Zones", "", numActiveZones);
      dt.Rows.Add(description + $"Number of Active Stratigraphic Levels", $"Number of Active Stratigraphic Levels", "", numActiveStratLevels);
      dt.Rows.Add(description + $"Number of Active Prospect Segments", $"Number of Active Prospect Segments", "", numActiveProspectSegments);
      dt.Rows.Add(description + $"Number of Active Wells", $"Number of Active Wells", "", numActiveWells);
      // Rows from here on give three values, so their text is in the Text column and Value stays
      // empty.
      dt.Rows.Add(description + $"Products", $"Products", runProducts);
      dt.Rows.Add(description + $"Creation Date", $"Creation Date", prospectCreationDate);
      dt.Rows.Add(description + $"CyleDex Version Number", $"CyleDex Version Number", appVersion);
      dt.Rows.Add(description + $"Simulation Run Date", $"Simulation Run Date", simulationRunDate);

      return dt;
    }

    /// <summary>
    /// Returns a <see cref="DataTable"/> containing aggregate Prospect Metadata.
    /// </summary>
    /// <returns>A <see cref="DataTable"/> containing aggregate Prospect Metadata.</returns>
    public DataTable GetProspectMetadataDataTable()
    {
      var dt = new DataTable();
      dt.ExtendedProperties["TitleColorHex"] = "#a6a6a6";
      dt.ExtendedProperties["ShowTitle"] = true;
      dt.TableName = "Prospect Aggregate Metadata";

      // The column layout matches the other tables, so rows from every table line up when they are
      // exported together.
      var dc = new DataColumn("Long Descriptor", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Description", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Text", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Value", typeof(double));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      var description = $"Prospect Aggregate Metadata | ";
      // The prospect name always comes first, ahead of the text inputs in the order GetExportList
      // returns them.
      dt.Rows.Add(description + $"Prospect Name", $"Prospect Name", Prospect.Data.Metadata.Name);

      foreach ((string key, string descriptor, string units, string value) textInput in Prospect.Data.ProspectTextInputs.GetExportList())
      {
        var text = Sanitize(textInput.units, textInput.value);
        if (textInput.units != "")
        {
          dt.Rows.Add(description + $"{textInput.descriptor}", $"{textInput.descriptor}", textInput.units, text.ToDouble(Double.NaN));
        }
        else
        {
          dt.Rows.Add(description + $"{textInput.descriptor}", $"{textInput.descriptor}", text);
        }
      }
      
      // Notes are looked up under fixed keys, and a null entry produces an empty comment instead
      // of a null.
      dt.Rows.Add(description + $"Comments Prospect Details", $"Comments Prospect Details", Prospect.Data.Notes["Metadata"]?.Text ?? "");
      dt.Rows.Add(description + $"Comments Define Zones", $"Comments Define Zones", Prospect.Data.Notes["ZoneList"]?.Text ?? "");
      dt.Rows.Add(description + $"Comments Prospect Text Input", $"Comments Prospect Text Input", Prospect.Data.Notes["ProspectTextInputs"]?.Text ?? "");

      return dt;
    }

    /// <summary>
    /// Returns a <see cref="DataTable"/> containing Stratigraphic Level Metadata for the <see cref="IStrat"/> with <see cref="Guid"/> <paramref name="slGuid"/>.
    /// </summary>
    /// <param name="slGuid">The <see cref="IStrat.Guid"/> of the <see cref="IStrat"/> for which we want Stratigraphic Level Metadata.</param>
    /// <returns>A <see cref="DataTable"/> containing Stratigraphic Level Metadata for the <see cref="IStrat"/> with <see cref="Guid"/> <paramref name="slGuid"/>.</returns>
    public DataTable GetStratLevelMetadataDataTable(Guid slGuid)
    {
      // First throws InvalidOperationException if no stratigraphic level has this Guid, so callers
      // must pass the Guid of an existing level; active status is not checked.
      var lstModel = Prospect.Data.StratigraphicLevels.First(x => x.Guid == slGuid);

      var dt = new DataTable();
      dt.ExtendedProperties["TitleColorHex"] = "#a6a6a6";
      dt.ExtendedProperties["ShowTitle"] = true;
      dt.TableName = "Stratigraphic Level Metadata";

      var dc = new DataColumn("Long Descriptor", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Description", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Text", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Value", typeof(double));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      var description = $"Stratigraphic Level Metadata | ";

      // Figure out the Zone Names
      var zoneMembers = "";
      // Each zone Guid is resolved to its name through the Zones indexer, and every name is
      // followed by a comma.
      foreach (var zoneMember in lstModel.ZoneMembers)
      {
        zoneMembers += $"{Prospect.Data.Zones[zoneMember].Name},";
      }
      // Drops the trailing comma; for example, member zones named A and B give "A,B," and then
      // "A,B", and a level with no members gives an empty string.
      zoneMembers = zoneMembers.TrimEnd(',');

      dt.Rows.Add(description + $"Zones Included in Stratigraphic Level", $"Zones Included in Stratigraphic Level", zoneMembers);
      // The level's own name comes after the zone list and before the level's text inputs.
      dt.Rows.Add(description + $"Stratigraphic Level Name/ID", $"Stratigraphic Level Name/ID", lstModel.Name);

      // Same handling as for the prospect text inputs: entries with units go to Value as numbers,
      // others to Text.
      foreach ((string key, string descriptor, string units, string value) textInput in lstModel.TextInputs.GetExportList())
      {
        var text = Sanitize(textInput.units, textInput.value);
        if (textInput.units != "")
        {
          dt.Rows.Add(description + $"{textInput.descriptor}", $"{textInput.descriptor}", textInput.units, text.ToDouble(Double.NaN));
        }
        else
        {
          dt.Rows.Add(description + $"{textInput.descriptor}", $"{textInput.descriptor}", text);
        }
      }

      // Notes for a single level are stored under the string form of its Guid, and a null entry
      // produces an empty comment.
      dt.Rows.Add(description + $"Comments", $"Comments", Prospect.Data.Notes[lstModel.Guid.ToString()]?.Text ?? "");

      // The simulation run date is repeated in each per-item table so each one can stand on its
      // own.
      var simulationRunDate = CreationTime.ToString();
      dt.Rows.Add(description + $"Simulation Run Date", $"Simulation Run Date", simulationRunDate);

      return dt;
    }

    /// <summary>
    /// Returns a <see cref="DataTable"/> containing Prospect Segment Metadata for the <see cref="IProspectSegment"/> with <see cref="Guid"/> <paramref name="psGuid"/>.
    /// </summary>
    /// <param name="psGuid">The <see cref="IProspectSegment.Guid"/> of the <see cref="IProspectSegment"/> for which we want Prospect Segment Metadata.</param>
    /// <returns>A <see cref="DataTable"/> containing Prospect Segment Metadata for the <see cref="IProspectSegment"/> with <see cref="Guid"/> <paramref name="psGuid"/>.</returns>
    public DataTable GetProspectSegmentMetadataDataTable(Guid psGuid)
    {
      // Same lookup rule as for stratigraphic levels: an unknown Guid makes First throw, and
      // inactive segments are still found.
      var lstModel = Prospect.Data.ProspectSegments.First(x => x.Guid == psGuid);

      var dt = new DataTable();
      dt.ExtendedProperties["TitleColorHex"] = "#a6a6a6";
      dt.ExtendedProperties["ShowTitle"] = true;
      dt.TableName = "Prospect Segment Metadata";

      var dc = new DataColumn("Long Descriptor", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Description", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Text", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Value", typeof(double));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      var description = $"Prospect Segment Metadata | ";

      // Figure out the Zone Names
      var zoneMembers = "";
      // Builds the comma-separated list of member zone names, then trims the last comma, as for
      // stratigraphic levels.
      foreach (var zoneMember in lstModel.ZoneMembers)
      {
        zoneMembers += $"{Prospect.Data.Zones[zoneMember].Name},";
      }
      zoneMembers = zoneMembers.TrimEnd(',');

      dt.Rows.Add(description + $"Zones Included in Prospect Segment", $"Zones Included in Prospect Segment", zoneMembers);
      dt.Rows.Add(description + $"Prospect Segment Name/ID", $"Prospect Segment Name/ID", lstModel.Name);

      // Text inputs for the segment follow the same split between Text and Value as the other
      // tables.
      foreach ((string key, string descriptor, string units, string value) textInput in lstModel.TextInputs.GetExportList())
      {
        var text = Sanitize(textInput.units, textInput.value);
        if (textInput.units != "")
        {
          dt.Rows.Add(description + $"{textInput.descriptor}", $"{textInput.descriptor}", textInput.units, text.ToDouble(Double.NaN));
        }
        else
        {
          dt.Rows.Add(description + $"{textInput.descriptor}", $"{textInput.descriptor}", text);
        }
      }

      // Segment notes are keyed by the segment's Guid string, with an empty string when no note
      // text is found.
      dt.Rows.Add(description + $"Comments", $"Comments", Prospect.Data.Notes[lstModel.Guid.ToString()]?.Text ?? "");

      var simulationRunDate = CreationTime.ToString();
      dt.Rows.Add(description + $"Simulation Run Date", $"Simulation Run Date", simulationRunDate);

      return dt;
    }

    /// <summary>
    /// Returns a <see cref="DataTable"/> containing Well Metadata for the <see cref="IWell"/> with <see cref="Guid"/> <paramref name="wGuid"/>.
    /// </summary>
    /// <param name="wGuid">The <see cref="IWell.Guid"/> of the <see cref="IWell"/> for which we want Well Metadata.</param>
    /// <returns>A <see cref="DataTable"/> containing Well Metadata for the <see cref="IWell"/> with <see cref="Guid"/> <paramref name="wGuid"/>.</returns>
    public DataTable GetWellMetadataDataTable(Guid wGuid)
    {
      // Finding the well throws if no well has this Guid, so the well must exist; the IsActive
      // flag is not checked.
      var lstModel = Prospect.Data.Wells.First(x => x.Guid == wGuid);

      var dt = new DataTable();
      dt.ExtendedProperties["TitleColorHex"] = "#a6a6a6";
      dt.ExtendedProperties["ShowTitle"] = true;
      dt.TableName = "Well Metadata";

      var dc = new DataColumn("Long Descriptor", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Description", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Text", typeof(string));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      dc = new DataColumn("Value", typeof(double));
      dc.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
      dt.Columns.Add(dc);

      var description = $"Well Metadata | ";

      // Figure out the Zone Names
      var zoneMembers = "";
      // Member zone Guids become a comma-separated list of names, with the trailing comma removed
      // after the loop.
      foreach (var zoneMember in lstModel.ZoneMembers)
      {
        zoneMembers += $"{Prospect.Data.Zones[zoneMember].Name},";
      }
      zoneMembers = zoneMembers.TrimEnd(',');

      dt.Rows.Add(description + $"Zones Included in Well", $"Zones Included in Well", zoneMembers);
      dt.Rows.Add(description + $"Well Name/ID", $"Well Name/ID", lstModel.Name);

      // Well text inputs use the same handling: the Value column when units are present, the Text
      // column otherwise.
      foreach ((string key, string descriptor, string units, string value) textInput in lstModel.TextInputs.GetExportList())
      {
        var text = Sanitize(textInput.units, textInput.value);
        if (textInput.units != "")
        {
          dt.Rows.Add(description + $"{textInput.descriptor}", $"{textInput.descriptor}", textInput.units, text.ToDouble(Double.NaN));
        }
        else
        {
          dt.Rows.Add(description + $"{textInput.descriptor}", $"{textInput.descriptor}", text);
        }
      }

      // The well's comments come from the note stored under its Guid string, with an empty string
      // when no note text is found.
      dt.Rows.Add(description + $"Comments", $"Comments", Prospect.Data.Notes[lstModel.Guid.ToString()]?.Text ?? "");

      var simulationRunDate = CreationTime.ToString();
      dt.Rows.Add(description + $"Simulation Run Date", $"Simulation Run Date", simulationRunDate);

      return dt;
    }
  }
}
