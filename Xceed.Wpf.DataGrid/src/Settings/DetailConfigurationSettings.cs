/*
 * Holds a snapshot of one detail configuration's view state and copies it to or from a
 * DetailConfiguration. The state covers fixed column count, sorting, grouping, filter modes and
 * criteria, statistic cell formats, statistic functions, headers, footers and spanned-cell
 * conflict resolution. PersistFrom reads each category from the live configuration into the
 * properties, and ApplyTo writes them back in a fixed order. Both run through the SettingsBase
 * wrappers, which attach the grid whose UserSettings flags decide which categories are touched.
 * Cleanup drops categories whose flags have been switched off, so they are not reapplied later.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid.Settings
{
  /// <summary>
  /// A null category property means nothing was captured for it: the fixed column count, sorting,
  /// grouping, statistic cell and mode setters skip a null value instead of clearing the target.
  /// </summary>
  public class DetailConfigurationSettings : SettingsBase
  {
    public DetailConfigurationSettings() : base()
    {
    }
    
    /// <summary>
    /// Null when the FixedColumnCounts flag was off at persist time or when Cleanup removed it.
    /// </summary>
    public int? FixedColumnCount
    {
      get;
      set;
    }
    
    /// <summary>
    /// Kept in the order of the configuration's SortDescriptions, and ApplySorting re-adds them in
    /// that order, so the first entry stays the primary sort.
    /// </summary>
    public SortDescription[] SortDescriptions
    {
      get;
      set;
    }
    
    /// <summary>
    /// One field name per group level, in level order; ApplyGrouping resolves each name back to a
    /// column.
    /// </summary>
    public string[] GroupPropertyNames
    {
      get;
      set;
    }
    
    public StatCellConfiguration[] StatCellConfigurations
    {
      get;
      set;
    }
    
    /// <summary>
    /// StatFunctions, Headers and Footers are captured, applied and cleared together under the
    /// single HeadersFooters flag.
    /// </summary>
    public XmlStatFunction[] StatFunctions
    {
      get;
      set;
    }
    
    public XmlHeaderFooter[] Headers
    {
      get;
      set;
    }
    
    public XmlHeaderFooter[] Footers
    {
      get;
      set;
    }

    public FilterCriteriaMode? FilterCriteriaMode
    {
      get;
      set;
    }
    
    public XmlFilterCriterion[] FilterCriteria
    {
      get;
      set;
    }
    
    /// <summary>
    /// Governed by the FilterCriteriaMode flag together with FilterCriteriaMode, not by a flag of
    /// its own.
    /// </summary>
    public AutoFilterMode? AutoFilterMode
    {
      get;
      set;
    }
    
    /// <summary>
    /// Captured and loaded alongside FilterCriteria under the FilterCriteria flag.
    /// </summary>
    public XmlAutoFilterValues[] AutoFilterValues
    {
      get;
      set;
    }
    
    /// <summary>
    /// Governed by the CellSpanningConflictResolutionMode flag.
    /// </summary>
    public SpannedCellConflictResolutionMode? SpannedCellConflictResolutionMode
    {
      get;
      set;
    }
    
    /// <summary>
    /// Anything other than a DetailConfiguration is rejected with ArgumentException. Each category
    /// is restored by its own method, which checks its flag and catches its own exceptions, so one
    /// failing category does not stop the ones after it.
    /// </summary>
    protected override void ApplyTo(object obj)
    {
      DetailConfiguration detailConfiguration = obj as DetailConfiguration;
      if (detailConfiguration == null)
        throw new ArgumentException( "A DetailConfiguration must be specified.", "obj" );
      
      this.ApplyFixedColumnCount(detailConfiguration);
      this.ApplySorting(detailConfiguration);
      this.ApplyGrouping(detailConfiguration);

      // The filter modes are set on the detail description before ApplyFiltering loads the
      // criteria.
      this.ApplyFilterMode(detailConfiguration);
      this.ApplyFiltering(detailConfiguration);
      this.ApplyStatCellFormat(detailConfiguration);
      this.ApplyHeadersFooters(detailConfiguration);
      this.ApplySpannedCellConflictResolutionMode(detailConfiguration);
    }
    
    /// <summary>
    /// Each Persist method overwrites its properties and stores null for a category whose flag is
    /// off, so a persist replaces the previous snapshot. The exceptions are the fixed column count
    /// and sorting, which keep their earlier values when details are flattened.
    /// </summary>
    protected override void PersistFrom(object obj)
    {
      DetailConfiguration detailConfiguration = obj as DetailConfiguration;
      if (detailConfiguration == null)
        throw new ArgumentException("A DetailConfiguration must be specified.", "obj");
      
      this.PersistFixedColumnCount(detailConfiguration);
      this.PersistSorting(detailConfiguration);
      this.PersistGrouping(detailConfiguration);

      this.PersistFilterMode(detailConfiguration);
      this.PersistFiltering(detailConfiguration);
      this.PersistStatCellFormat(detailConfiguration);
      this.PersistHeadersFooters(detailConfiguration);
      this.PersistSpannedCellConflictResolutionMode(detailConfiguration);
    }
    
    /// <summary>
    /// A category whose flag is missing from userSettings is set to null. Example: with
    /// userSettings = Sorting | Grouping, SortDescriptions and GroupPropertyNames are kept, while
    /// the fixed column count, filter criteria mode, filter criteria, statistic cell
    /// configurations, statistic functions, headers and footers become null.
    /// </summary>
    protected override void Cleanup(UserSettings userSettings)
    {
      // Flags unchanged since the last persist or cleanup leave nothing to drop.
      if(userSettings == this.UserSettings)
        return;

      if((userSettings & Settings.UserSettings.FixedColumnCounts) == 0)
        this.FixedColumnCount = null;

      if((userSettings & Settings.UserSettings.Sorting) == 0)
        this.SortDescriptions = null;

      if((userSettings & Settings.UserSettings.Grouping) == 0)
        this.GroupPropertyNames = null;

      if((userSettings & Settings.UserSettings.FilterCriteriaMode) == 0)
        this.FilterCriteriaMode = null;

      if((userSettings & Settings.UserSettings.FilterCriteria) == 0)
        this.FilterCriteria = null;

      if((userSettings & Settings.UserSettings.StatCellFormat) == 0)
        this.StatCellConfigurations = null;

      // One flag covers the statistic functions as well as the header and footer rows, so all
      // three are dropped together.
      if((userSettings & Settings.UserSettings.HeadersFooters) == 0)
      {
        this.StatFunctions = null;
        this.Headers = null;
        this.Footers = null;
      }
    }
    
    /// <summary>
    /// Skipped for flattened details, matching PersistFixedColumnCount, which captures nothing in
    /// that case. The count is written as the TableView.FixedColumnCountProperty value on the
    /// detail configuration, and any exception from SetValue is ignored.
    /// </summary>
    private void ApplyFixedColumnCount(DetailConfiguration detailConfiguration)
    {
      if (!this.FixedColumnCount.HasValue)
        return;

      if (this.IsFlatten)
        return;

      if (!this.IsPersistedSettingEnabled(Settings.UserSettings.FixedColumnCounts))
        return;

      try
      {
        detailConfiguration.SetValue(TableView.FixedColumnCountProperty, this.FixedColumnCount.Value);
      }
      catch
      {
      }
    }
    
    /// <summary>
    /// The live collection is replaced, not merged: it is cleared and the stored descriptions are
    /// added in stored order. An empty stored array therefore removes all sorting, while a null one
    /// leaves the current sorting alone. If an Add throws partway through, the descriptions already
    /// added stay.
    /// </summary>
    private void ApplySorting(DetailConfiguration detailConfiguration)
    {
      if (this.SortDescriptions == null)
        return;

      if (this.IsFlatten)
        return;

      if (!this.IsPersistedSettingEnabled(Settings.UserSettings.Sorting))
        return;

      try
      {
        SortDescriptionCollection detailSortDescriptions = detailConfiguration.SortDescriptions;
        detailSortDescriptions.Clear();

        foreach (SortDescription sortDescription in this.SortDescriptions)
        {
          detailSortDescriptions.Add(sortDescription);
        }
      }
      catch
      {
      }
    }
    
    /// <summary>
    /// Unlike fixed columns and sorting, this runs for flattened details too. Existing groups are
    /// cleared, then each stored name is looked up in Columns and grouped through AddGroupCommand,
    /// so its CanExecute rules apply. A name with no column, or one the command rejects, is skipped
    /// and later levels still apply. Example: stored ["Country", "City"] with no City column leaves
    /// one level grouped on Country.
    /// </summary>
    private void ApplyGrouping(DetailConfiguration detailConfiguration)
    {
      if (this.GroupPropertyNames == null)
        return;

      if (!this.IsPersistedSettingEnabled(Settings.UserSettings.Grouping))
        return;

      try
      {
        if (detailConfiguration.GroupDescriptions != null)
          detailConfiguration.GroupDescriptions.Clear();

        ColumnAddGroupCommand addGroupCommand = detailConfiguration.AddGroupCommand;

        foreach (string fieldName in this.GroupPropertyNames)
        {
          ColumnBase column = detailConfiguration.Columns[ fieldName ];

          if (column != null && addGroupCommand.CanExecute(column))
            addGroupCommand.Execute(column);
        }
      }
      catch
      {
      }
    }
        
    /// <summary>
    /// Both modes live on the DetailDescription, so nothing is applied when the configuration has
    /// none. Each mode is written only when it holds a value.
    /// </summary>
    private void ApplyFilterMode(DetailConfiguration detailConfiguration)
    {
      if (!this.IsPersistedSettingEnabled(Settings.UserSettings.FilterCriteriaMode))
        return;

      DataGridDetailDescription detailDescription = detailConfiguration.DetailDescription;
      if (detailDescription == null)
        return;

      try
      {
        if ( this.FilterCriteriaMode.HasValue )
          detailDescription.FilterCriteriaMode = this.FilterCriteriaMode.Value;

        if ( this.AutoFilterMode.HasValue )
          detailDescription.AutoFilterMode = this.AutoFilterMode.Value;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Criteria and auto-filter values are both passed to FilteringSettingsHelper even when a
    /// stored array is null. An exception from the first load skips the second.
    /// </summary>
    private void ApplyFiltering(DetailConfiguration detailConfiguration)
    {
      if (!this.IsPersistedSettingEnabled(Settings.UserSettings.FilterCriteria))
        return;

      DataGridDetailDescription detailDescription = detailConfiguration.DetailDescription;
      if (detailDescription == null)
        return;

      try
      {
        FilteringSettingsHelper.LoadFilterCriteria(detailDescription, this.FilterCriteria);
        FilteringSettingsHelper.LoadAutoFilterValues(detailDescription, this.AutoFilterValues);
      }
      catch
      {
      }
    }
    
    /// <summary>
    /// The same clear-then-add replacement as ApplySorting, applied to the configuration's
    /// statistic cell configurations; the stored instances are added as they are.
    /// </summary>
    private void ApplyStatCellFormat(DetailConfiguration detailConfiguration)
    {
      if (this.StatCellConfigurations == null)
        return;

      if (!this.IsPersistedSettingEnabled(Settings.UserSettings.StatCellFormat))
        return;

      try
      {
        StatCellConfigurationCollection detailStatCellConfigurations = detailConfiguration.StatCellConfigurations;
        detailStatCellConfigurations.Clear();

        foreach (StatCellConfiguration statCellConfiguration in this.StatCellConfigurations)
        {
          detailStatCellConfigurations.Add(statCellConfiguration);
        }
      }
      catch
      {
      }
    }
    
    /// <summary>
    /// When the configuration uses default headers and footers and is attached to a grid, the
    /// defaults are added first, passing whether the grid flattens details. Only after that are the
    /// statistic functions, headers and footers loaded. PersistHeadersFooters runs the same step
    /// before it saves.
    /// </summary>
    private void ApplyHeadersFooters(DetailConfiguration detailConfiguration)
    {
      if (!this.IsPersistedSettingEnabled(Settings.UserSettings.HeadersFooters))
        return;

      DataGridDetailDescription detailDescription = detailConfiguration.DetailDescription;
      if (detailDescription == null)
        return;

      try
      {
        DataGridControl dataGridControl = detailConfiguration.DataGridControl;

        if(dataGridControl != null)
        {
          // Ensure that the DetailConfiguration uses default Headers/Footers
          if(detailConfiguration.UseDefaultHeadersFooters)
            detailConfiguration.AddDefaultHeadersFooters(dataGridControl.AreDetailsFlatten);
        }

        StatisticsSettingsHelper.LoadStatFunctions(detailDescription, this.StatFunctions);
        HeadersFootersSettingsHelper.LoadHeaders(detailConfiguration, this.Headers);
        HeadersFootersSettingsHelper.LoadFooters(detailConfiguration, this.Footers);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Written only when a value was captured. This mode is set on the DetailConfiguration itself,
    /// not on its description.
    /// </summary>
    private void ApplySpannedCellConflictResolutionMode(DetailConfiguration detailConfiguration)
    {
      if (!this.IsPersistedSettingEnabled(Settings.UserSettings.CellSpanningConflictResolutionMode))
        return;

      try
      {
        if (this.SpannedCellConflictResolutionMode.HasValue)
          detailConfiguration.SpannedCellConflictResolutionMode = this.SpannedCellConflictResolutionMode.Value;
      }
      catch
      {
      }
    }
                     
    /// <summary>
    /// With flattened details this returns without touching FixedColumnCount, so the previous value
    /// survives. Otherwise the count is read through TableView.GetFixedColumnCount when the flag is
    /// on, and stored as null when it is off.
    /// </summary>
    private void PersistFixedColumnCount(DetailConfiguration detailConfiguration)
    {
      if (this.IsFlatten)
        return;

      int? fixedColumnCount = null;
      if ( this.IsPersistedSettingEnabled(Settings.UserSettings.FixedColumnCounts) )
        fixedColumnCount = TableView.GetFixedColumnCount(detailConfiguration);

      this.FixedColumnCount = fixedColumnCount;
    }
    
    /// <summary>
    /// ToArray copies the current descriptions into a new array, so later sorting changes on the
    /// grid do not alter the snapshot. Like fixed columns, this is left untouched for flattened
    /// details.
    /// </summary>
    private void PersistSorting(DetailConfiguration detailConfiguration)
    {
      if (this.IsFlatten)
        return;

      SortDescription[] sortDescriptions = null;
      if ( this.IsPersistedSettingEnabled( Settings.UserSettings.Sorting )
        && ( detailConfiguration.SortDescriptions != null ) )
      {
        sortDescriptions = detailConfiguration.SortDescriptions.ToArray();
      }

      this.SortDescriptions = sortDescriptions;
    }
    
    /// <summary>
    /// Group levels are reduced to their field names, in level order, for ApplyGrouping to
    /// re-create through AddGroupCommand. Nothing else about the group descriptions is captured.
    /// </summary>
    private void PersistGrouping(DetailConfiguration detailConfiguration)
    {
      string[] groupPropertyNames = null;
      if ( this.IsPersistedSettingEnabled( Settings.UserSettings.Grouping )
        && ( detailConfiguration.GroupLevelDescriptions != null ) )
      {
        groupPropertyNames = detailConfiguration.GroupLevelDescriptions.Select( item => item.FieldName ).ToArray();
      }

      this.GroupPropertyNames = groupPropertyNames;
    }

    /// <summary>
    /// Both modes are read from the detail description under one flag. Without a description, or
    /// with the flag off, both are stored as null.
    /// </summary>
    private void PersistFilterMode(DetailConfiguration detailConfiguration)
    {
      FilterCriteriaMode? filterCriteriaMode = null;
      AutoFilterMode? autoFilterMode = null;

      DataGridDetailDescription detailDescription = detailConfiguration.DetailDescription;
      if ( ( detailDescription != null ) && this.IsPersistedSettingEnabled( Settings.UserSettings.FilterCriteriaMode ) )
      {
        filterCriteriaMode = detailDescription.FilterCriteriaMode;
        autoFilterMode = detailDescription.AutoFilterMode;
      }

      this.FilterCriteriaMode = filterCriteriaMode;
      this.AutoFilterMode = autoFilterMode;
    }

    /// <summary>
    /// Both arrays are produced by FilteringSettingsHelper, and both become null when there is no
    /// description or the flag is off.
    /// </summary>
    private void PersistFiltering(DetailConfiguration detailConfiguration)
    {
      XmlFilterCriterion[] filterCriteria = null;
      XmlAutoFilterValues[] autoFilterValues = null;

      DataGridDetailDescription detailDescription = detailConfiguration.DetailDescription;
      if ((detailDescription != null) && this.IsPersistedSettingEnabled(Settings.UserSettings.FilterCriteria))
      {
        filterCriteria = FilteringSettingsHelper.SaveFilterCriteria(detailDescription);
        autoFilterValues = FilteringSettingsHelper.SaveAutoFilterValues(detailDescription);
      }

      this.FilterCriteria = filterCriteria;
      this.AutoFilterValues = autoFilterValues;
    }

    /// <summary>
    /// Null when the flag is off or the configuration has no collection; otherwise the current
    /// entries are copied into a new array.
    /// </summary>
    private void PersistStatCellFormat(DetailConfiguration detailConfiguration)
    {
      StatCellConfiguration[] statCellConfigurations = null;
      if ( this.IsPersistedSettingEnabled(Settings.UserSettings.StatCellFormat)
        && ( detailConfiguration.StatCellConfigurations != null))
      {
        statCellConfigurations = detailConfiguration.StatCellConfigurations.ToArray();
      }

      this.StatCellConfigurations = statCellConfigurations;
    }

    /// <summary>
    /// Default headers and footers are added first, as in ApplyHeadersFooters, so the saved headers
    /// and footers reflect the configuration after that step. All three arrays are null without a
    /// description or with the flag off.
    /// </summary>
    private void PersistHeadersFooters(DetailConfiguration detailConfiguration)
    {
      XmlStatFunction[] statFunctions = null;
      XmlHeaderFooter[] headers = null;
      XmlHeaderFooter[] footers = null;

      DataGridDetailDescription detailDescription = detailConfiguration.DetailDescription;
      if ( ( detailDescription != null ) && this.IsPersistedSettingEnabled(Settings.UserSettings.HeadersFooters))
      {
        DataGridControl dataGridControl = detailConfiguration.DataGridControl;

        if(dataGridControl != null)
        {
          // Ensure that the DetailConfiguration uses default Headers/Footers
          if(detailConfiguration.UseDefaultHeadersFooters)
            detailConfiguration.AddDefaultHeadersFooters(dataGridControl.AreDetailsFlatten);
        }
    
        statFunctions = StatisticsSettingsHelper.SaveStatFunctions(detailDescription);
        headers = HeadersFootersSettingsHelper.SaveHeadersFooters(detailConfiguration, detailConfiguration.Headers);
        footers = HeadersFootersSettingsHelper.SaveHeadersFooters(detailConfiguration, detailConfiguration.Footers);
      }

      this.StatFunctions = statFunctions;
      this.Headers = headers;
      this.Footers = footers;
    }

    /// <summary>
    /// Read straight from the DetailConfiguration when its flag is on; null otherwise.
    /// </summary>
    private void PersistSpannedCellConflictResolutionMode(DetailConfiguration detailConfiguration)
    {
      SpannedCellConflictResolutionMode? spannedCellConflictResolutionMode = null;
      if (this.IsPersistedSettingEnabled(Settings.UserSettings.CellSpanningConflictResolutionMode))
        spannedCellConflictResolutionMode = detailConfiguration.SpannedCellConflictResolutionMode;

      this.SpannedCellConflictResolutionMode = spannedCellConflictResolutionMode;
    }
  }
}
