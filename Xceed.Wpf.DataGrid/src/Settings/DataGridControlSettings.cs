/*
 * Copies a DataGridControl's user-adjustable state into nullable properties and pushes that state
 * back onto a grid. The covered state is fixed column count, card width, sorting, grouping, filter
 * modes and criteria, stat cell formats, spanned-cell conflict mode, and headers/footers.
 * PersistFrom reads the grid through one Persist helper per setting, and ApplyTo writes it back
 * through matching Apply helpers in the same order. Both paths check each setting's UserSettings
 * flag through IsPersistedSettingEnabled. Cleanup nulls properties whose flag is absent from a
 * given mask, so disabled settings are not carried along. A null property means "nothing stored"
 * and makes the matching Apply helper leave the grid unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Xceed.Wpf.DataGrid.Views;
using Xceed.Wpf.DataGrid.Xml;
using System.ComponentModel;

namespace Xceed.Wpf.DataGrid.Settings
{
  /// <summary>
  /// Holds one snapshot of grid settings. A null property is skipped when the snapshot is applied.
  /// </summary>
  public class DataGridControlSettings : SettingsBase
  {
    public DataGridControlSettings()
    {
    }

    public int? FixedColumnCount { get; set; }
    public double? CardWidth { get; set; }
    public SortDescription[] SortDescriptions { get; set; }
    public string[] GroupPropertyNames { get; set; }
    public StatCellConfiguration[] StatCellConfigurations { get; set; }
    public XmlStatFunction[] StatFunctions { get; set; }
    public XmlHeaderFooter[] FixedHeaders { get; set; }
    public XmlHeaderFooter[] FixedFooters { get; set; }
    public XmlHeaderFooter[] Headers { get; set; }
    public XmlHeaderFooter[] Footers { get; set; }
    public FilterCriteriaMode? FilterCriteriaMode { get; set; }
    public XmlFilterCriterion[] FilterCriteria { get; set; }
    public AutoFilterMode? AutoFilterMode { get; set; }
    public XmlAutoFilterValues[] AutoFilterValues { get; set; }
    public AdvancedFilterMode? AdvancedFilterMode { get; set; }
    public SpannedCellConflictResolutionMode? SpannedCellConflictResolutionMode { get; set; }

    /// <summary>
    /// Each helper catches its own exceptions, so a setting that cannot be applied does not stop
    /// the ones after it. Filter modes are set before filter criteria and auto-filter values are
    /// loaded.
    /// </summary>
    protected override void ApplyTo( object obj )
    {
      DataGridControl dataGridControl = obj as DataGridControl;
      if( dataGridControl == null )
        throw new ArgumentException( "A DataGridControl must be specified.", "obj" );

      this.ApplyFixedColumnCount( dataGridControl );
      this.ApplySorting( dataGridControl );
      this.ApplyGrouping( dataGridControl );
      this.ApplyFilterMode( dataGridControl );
      this.ApplyFiltering( dataGridControl );
      this.ApplyStatCellFormat( dataGridControl );
      this.ApplySpannedCellConflictResolutionMode( dataGridControl );
      this.ApplyCardWidth( dataGridControl );
      this.ApplyHeadersFooters( dataGridControl );
    }

    /// <summary>
    /// Each helper overwrites its properties, with null when its flag is disabled. The
    /// view-specific helpers are the exception, since they return early for a view of the wrong
    /// type and keep the earlier value.
    /// </summary>
    protected override void PersistFrom( object obj )
    {
      DataGridControl dataGridControl = obj as DataGridControl;
      if( dataGridControl == null )
        throw new ArgumentException( "A DataGridControl must be specified.", "obj" );

      this.PersistFixedColumnCount( dataGridControl );
      this.PersistSorting( dataGridControl );
      this.PersistGrouping( dataGridControl );
      this.PersistFilterMode( dataGridControl );
      this.PersistFiltering( dataGridControl );
      this.PersistStatCellFormat( dataGridControl );
      this.PersistSpannedCellConflictResolutionMode( dataGridControl );
      this.PersistCardWidth( dataGridControl );
      this.PersistHeadersFooters( dataGridControl );
    }

    /// <summary>
    /// Tests each flag with a bitwise AND. For example, userSettings = Sorting | Grouping keeps
    /// SortDescriptions and GroupPropertyNames but nulls FixedColumnCount, FilterCriteriaMode,
    /// FilterCriteria, StatCellConfigurations, CardWidth and the header/footer arrays.
    /// </summary>
    protected override void Cleanup( UserSettings userSettings )
    {
      if( ( userSettings & UserSettings.FixedColumnCounts ) == 0 )
      {
        this.FixedColumnCount = null;
      }

      if( ( userSettings & UserSettings.Sorting ) == 0 )
      {
        this.SortDescriptions = null;
      }

      if( ( userSettings & UserSettings.Grouping ) == 0 )
      {
        this.GroupPropertyNames = null;
      }

      if( ( userSettings & UserSettings.FilterCriteriaMode ) == 0 )
      {
        this.FilterCriteriaMode = null;
      }

      if( ( userSettings & UserSettings.FilterCriteria ) == 0 )
      {
        this.FilterCriteria = null;
      }

      if( ( userSettings & UserSettings.StatCellFormat ) == 0 )
      {
        this.StatCellConfigurations = null;
      }

      if( ( userSettings & UserSettings.CardWidths ) == 0 )
      {
        this.CardWidth = null;
      }

      // A single flag governs the stat functions and all four header/footer arrays, so they are
      // cleared together.
      if( ( userSettings & UserSettings.HeadersFooters ) == 0 )
      {
        this.StatFunctions = null;
        this.FixedHeaders = null;
        this.FixedFooters = null;
        this.Headers = null;
        this.Footers = null;
      }
    }

    /// <summary>
    /// Acts only when a count is stored, the flag is on, and the current view is a TableView. Any
    /// other view leaves the grid untouched.
    /// </summary>
    private void ApplyFixedColumnCount( DataGridControl dataGridControl )
    {
      if( !this.FixedColumnCount.HasValue || !this.IsPersistedSettingEnabled( UserSettings.FixedColumnCounts ) )
        return;

      var view = dataGridControl.GetView() as TableView;
      if( view == null )
        return;

      try
      {
        view.SetValue( TableView.FixedColumnCountProperty, this.FixedColumnCount.Value );
      }
      catch
      {
      }
    }

    /// <summary>
    /// Needs a stored width, the enabled flag and a CompactCardView. The value is written through
    /// the CardWidthProperty declared on CardView.
    /// </summary>
    private void ApplyCardWidth( DataGridControl dataGridControl )
    {
      if( !this.CardWidth.HasValue || !this.IsPersistedSettingEnabled( UserSettings.CardWidths ) )
        return;

      var view = dataGridControl.GetView() as CompactCardView;
      if( view == null )
        return;

      try
      {
        view.SetValue( CardView.CardWidthProperty, this.CardWidth.Value );
      }
      catch
      {
      }
    }

    /// <summary>
    /// Replaces the grid's sort order wholesale: existing sort descriptions are cleared, then the
    /// stored ones are added in array order, so the first entry stays the primary sort. An empty
    /// stored array leaves the grid unsorted.
    /// </summary>
    private void ApplySorting( DataGridControl dataGridControl )
    {
      var dataView = dataGridControl.Items;
      if( ( dataView == null ) || ( this.SortDescriptions == null ) || !this.IsPersistedSettingEnabled( UserSettings.Sorting ) )
        return;

      try
      {
        var sortDescriptions = dataView.SortDescriptions;
        sortDescriptions.Clear();

        foreach( SortDescription sortDescription in this.SortDescriptions )
        {
          sortDescriptions.Add( sortDescription );
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Rebuilds grouping from stored field names. Group descriptions are cleared first, then each
    /// name is looked up in Columns and grouped through the context's AddGroupCommand.
    /// </summary>
    private void ApplyGrouping( DataGridControl dataGridControl )
    {
      var dataView = dataGridControl.Items;
      if( ( dataView == null ) || ( this.GroupPropertyNames == null ) || !this.IsPersistedSettingEnabled( UserSettings.Grouping ) )
        return;

      try
      {
        var groupDescriptions = dataView.GroupDescriptions;
        groupDescriptions.Clear();

        ColumnAddGroupCommand addGroupCommand = dataGridControl.DataGridContext.AddGroupCommand;
        foreach( string groupPropertyName in this.GroupPropertyNames )
        {
          // A name with no matching column, or one the command refuses, is skipped silently.
          // Storing ["Country", "Missing", "City"] therefore yields two group levels if only
          // Country and City exist.
          ColumnBase column = dataGridControl.Columns[ groupPropertyName ];
          if( ( column != null ) && addGroupCommand.CanExecute( column ) )
            addGroupCommand.Execute( column );
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Both the view-level mode and the collection-view modes are governed by the
    /// FilterCriteriaMode flag.
    /// </summary>
    private void ApplyFilterMode( DataGridControl dataGridControl )
    {
      if( !this.IsPersistedSettingEnabled( UserSettings.FilterCriteriaMode ) )
        return;

      try
      {
        // Kept in its own try block so a failure on the view does not prevent the collection-view
        // modes below from being set.
        UIViewBase view = dataGridControl.View;

        if( view != null )
        {
          if( this.AdvancedFilterMode.HasValue )
            view.AdvancedFilterMode = this.AdvancedFilterMode.Value;
        }
      }
      catch
      {
      }

      // FilterCriteriaMode and AutoFilterMode live on the collection view, so they are only set
      // when ItemsSource is a DataGridCollectionViewBase.
      var dataView = dataGridControl.ItemsSource as DataGridCollectionViewBase;
      if( dataView == null )
        return;

      try
      {
        if( this.FilterCriteriaMode.HasValue )
          dataView.FilterCriteriaMode = this.FilterCriteriaMode.Value;

        if( this.AutoFilterMode.HasValue )
          dataView.AutoFilterMode = this.AutoFilterMode.Value;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Loads both criteria and auto-filter values under the FilterCriteria flag, passing the stored
    /// arrays to FilteringSettingsHelper even when they are null.
    /// </summary>
    private void ApplyFiltering( DataGridControl dataGridControl )
    {
      if( !this.IsPersistedSettingEnabled( UserSettings.FilterCriteria ) )
        return;

      var dataView = dataGridControl.ItemsSource as DataGridCollectionViewBase;
      if( dataView == null )
        return;

      try
      {
        FilteringSettingsHelper.LoadFilterCriteria( dataView, this.FilterCriteria );
        FilteringSettingsHelper.LoadAutoFilterValues( dataView, this.AutoFilterValues );
      }
      catch
      {
      }
    }

    /// <summary>
    /// Replaces the grid's stat cell configurations with the stored ones. A null array leaves the
    /// current ones in place, while an empty array clears them.
    /// </summary>
    private void ApplyStatCellFormat( DataGridControl dataGridControl )
    {
      if( ( this.StatCellConfigurations == null ) || !this.IsPersistedSettingEnabled( UserSettings.StatCellFormat ) )
        return;

      try
      {
        var statCellConfigurations = dataGridControl.StatCellConfigurations;
        statCellConfigurations.Clear();

        foreach( StatCellConfiguration statCellConfig in this.StatCellConfigurations )
        {
          statCellConfigurations.Add( statCellConfig );
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// The flag gates the step, and only a stored value is written, so a null property keeps the
    /// grid's current mode.
    /// </summary>
    private void ApplySpannedCellConflictResolutionMode( DataGridControl dataGridControl )
    {
      if( !this.IsPersistedSettingEnabled( UserSettings.CellSpanningConflictResolutionMode ) )
        return;

      try
      {
        if( this.SpannedCellConflictResolutionMode.HasValue )
          dataGridControl.SpannedCellConflictResolutionMode = this.SpannedCellConflictResolutionMode.Value;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Stat functions are loaded into the collection view, while the four header/footer arrays go
    /// to the grid itself. All require ItemsSource to be a DataGridCollectionViewBase.
    /// </summary>
    private void ApplyHeadersFooters( DataGridControl dataGridControl )
    {
      if( !this.IsPersistedSettingEnabled( UserSettings.HeadersFooters ) )
        return;

      var dataView = dataGridControl.ItemsSource as DataGridCollectionViewBase;
      if( dataView == null )
        return;

      try
      {
        StatisticsSettingsHelper.LoadStatFunctions( dataView, this.StatFunctions );
        HeadersFootersSettingsHelper.LoadFixedHeaders( dataGridControl, this.FixedHeaders );
        HeadersFootersSettingsHelper.LoadFixedFooters( dataGridControl, this.FixedFooters );
        HeadersFootersSettingsHelper.LoadHeaders( dataGridControl, this.Headers );
        HeadersFootersSettingsHelper.LoadFooters( dataGridControl, this.Footers );
      }
      catch
      {
      }
    }

    /// <summary>
    /// With a TableView and the flag on, stores the view's current count. With the flag off it
    /// stores null. With another view type it returns before assigning, keeping any earlier value.
    /// </summary>
    private void PersistFixedColumnCount( DataGridControl dataGridControl )
    {
      var view = dataGridControl.GetView() as TableView;
      if( view == null )
        return;

      int? fixedColumnCount = null;

      if( this.IsPersistedSettingEnabled( UserSettings.FixedColumnCounts ) )
      {
        // The dependency property value comes back as object and is unboxed to int.
        fixedColumnCount = ( int )view.GetValue( TableView.FixedColumnCountProperty );
      }

      this.FixedColumnCount = fixedColumnCount;
    }

    /// <summary>
    /// Mirrors PersistFixedColumnCount for a CompactCardView and its CardWidthProperty.
    /// </summary>
    private void PersistCardWidth( DataGridControl dataGridControl )
    {
      var view = dataGridControl.GetView() as CompactCardView;
      if( view == null )
        return;

      double? cardWidth = null;

      if( this.IsPersistedSettingEnabled( UserSettings.CardWidths ) )
      {
        cardWidth = ( double )view.GetValue( CardView.CardWidthProperty );
      }

      this.CardWidth = cardWidth;
    }

    /// <summary>
    /// Stores null unless the flag is on and the Items view and its SortDescriptions exist.
    /// </summary>
    private void PersistSorting( DataGridControl dataGridControl )
    {
      SortDescription[] sortDescriptions = null;

      if( this.IsPersistedSettingEnabled( UserSettings.Sorting ) && ( dataGridControl.Items != null ) && ( dataGridControl.Items.SortDescriptions != null ) )
      {
        // ToArray takes a copy, so later changes to the grid's sort order do not alter the stored
        // array.
        sortDescriptions = dataGridControl.Items.SortDescriptions.ToArray();
      }

      this.SortDescriptions = sortDescriptions;
    }

    /// <summary>
    /// Records grouping as the FieldName of each group level in order. ApplyGrouping turns these
    /// names back into columns.
    /// </summary>
    private void PersistGrouping( DataGridControl dataGridControl )
    {
      string[] groupPropertyNames = null;

      if( this.IsPersistedSettingEnabled( UserSettings.Grouping ) && ( dataGridControl.GroupLevelDescriptions != null ) )
      {
        groupPropertyNames = dataGridControl.GroupLevelDescriptions.Select( item => item.FieldName ).ToArray();
      }

      this.GroupPropertyNames = groupPropertyNames;
    }

    /// <summary>
    /// Reads three modes under one flag. FilterCriteriaMode and AutoFilterMode come from the
    /// collection view and AdvancedFilterMode from the view, and each stays null when its source is
    /// missing.
    /// </summary>
    private void PersistFilterMode( DataGridControl dataGridControl )
    {
      FilterCriteriaMode? filterCriteriaMode = null;
      AutoFilterMode? autoFilterMode = null;
      AdvancedFilterMode? advancedFilterMode = null;

      if( this.IsPersistedSettingEnabled( UserSettings.FilterCriteriaMode ) )
      {
        var dataView = dataGridControl.ItemsSource as DataGridCollectionViewBase;
        if( dataView != null )
        {
          filterCriteriaMode = dataView.FilterCriteriaMode;
          autoFilterMode = dataView.AutoFilterMode;
        }

        UIViewBase view = dataGridControl.View;
        if( view != null )
        {
          advancedFilterMode = view.AdvancedFilterMode;
        }
      }

      this.FilterCriteriaMode = filterCriteriaMode;
      this.AutoFilterMode = autoFilterMode;
      this.AdvancedFilterMode = advancedFilterMode;
    }

    /// <summary>
    /// Requires both a DataGridCollectionViewBase source and the FilterCriteria flag. Otherwise
    /// both arrays are reset to null.
    /// </summary>
    private void PersistFiltering( DataGridControl dataGridControl )
    {
      XmlFilterCriterion[] filterCriteria = null;
      XmlAutoFilterValues[] autoFilterValues = null;

      var dataView = dataGridControl.ItemsSource as DataGridCollectionViewBase;
      if( ( dataView != null ) && this.IsPersistedSettingEnabled( UserSettings.FilterCriteria ) )
      {
        filterCriteria = FilteringSettingsHelper.SaveFilterCriteria( dataView );
        autoFilterValues = FilteringSettingsHelper.SaveAutoFilterValues( dataView );
      }

      this.FilterCriteria = filterCriteria;
      this.AutoFilterValues = autoFilterValues;
    }

    /// <summary>
    /// Copies the grid's stat cell configurations into a new array when the flag is on. Otherwise
    /// it stores null.
    /// </summary>
    private void PersistStatCellFormat( DataGridControl dataGridControl )
    {
      StatCellConfiguration[] statCellConfigurations = null;

      if( this.IsPersistedSettingEnabled( UserSettings.StatCellFormat ) && ( dataGridControl.StatCellConfigurations != null ) )
      {
        statCellConfigurations = dataGridControl.StatCellConfigurations.ToArray();
      }

      this.StatCellConfigurations = statCellConfigurations;
    }

    /// <summary>
    /// The enum value is always available from the grid, so only the flag decides whether it is
    /// stored or nulled.
    /// </summary>
    private void PersistSpannedCellConflictResolutionMode( DataGridControl dataGridControl )
    {
      SpannedCellConflictResolutionMode? spannedCellConflictResolutionMode = null;

      if( this.IsPersistedSettingEnabled( UserSettings.CellSpanningConflictResolutionMode ) )
      {
        spannedCellConflictResolutionMode = dataGridControl.SpannedCellConflictResolutionMode;
      }

      this.SpannedCellConflictResolutionMode = spannedCellConflictResolutionMode;
    }

    /// <summary>
    /// Serializes stat functions from the collection view and the View's four header/footer
    /// collections through the grid's DataGridContext. All five stay null unless the source is a
    /// DataGridCollectionViewBase and the flag is on.
    /// </summary>
    private void PersistHeadersFooters( DataGridControl dataGridControl )
    {
      XmlStatFunction[] statFunctions = null;
      XmlHeaderFooter[] fixedHeaders = null;
      XmlHeaderFooter[] fixedFooters = null;
      XmlHeaderFooter[] headers = null;
      XmlHeaderFooter[] footers = null;

      var dataView = dataGridControl.ItemsSource as DataGridCollectionViewBase;
      if( ( dataView != null ) && this.IsPersistedSettingEnabled( UserSettings.HeadersFooters ) )
      {
        DataGridContext dataGridContext = dataGridControl.DataGridContext;
        statFunctions = StatisticsSettingsHelper.SaveStatFunctions( dataView );
        fixedHeaders = HeadersFootersSettingsHelper.SaveHeadersFooters( dataGridContext, dataGridControl.View.FixedHeaders );
        fixedFooters = HeadersFootersSettingsHelper.SaveHeadersFooters( dataGridContext, dataGridControl.View.FixedFooters );
        headers = HeadersFootersSettingsHelper.SaveHeadersFooters( dataGridContext, dataGridControl.View.Headers );
        footers = HeadersFootersSettingsHelper.SaveHeadersFooters( dataGridContext, dataGridControl.View.Footers );
      }

      this.StatFunctions = statFunctions;
      this.FixedHeaders = fixedHeaders;
      this.FixedFooters = fixedFooters;
      this.Headers = headers;
      this.Footers = footers;
    }

    /// <summary>
    /// Lazily converts values into dataType through its TypeConverter with invariant culture. The
    /// null checks run only when enumeration starts.
    /// </summary>
    static IEnumerable<object> ConvertAutoFilterValuesFromString( Type dataType, IEnumerable<object> values )
    {
      if( ( dataType == null ) || ( values == null ) )
        yield break;

      // An empty sequence results when the type has no converter that accepts strings.
      TypeConverter typeConverter = TypeDescriptor.GetConverter( dataType );
      if( ( typeConverter == null ) || !typeConverter.CanConvertFrom( typeof( string ) ) )
        yield break;

      foreach( object value in values )
      {
        object convertedValue = null;
        bool success = true;

        try
        {
          // A value the converter rejects raises an exception, which is caught and that value is
          // dropped. For int, the inputs "1", "x", "3" yield 1 and 3, so the output can be shorter
          // than the input.
          convertedValue = typeConverter.ConvertFrom( null, CultureInfo.InvariantCulture, value );
        }
        catch
        {
          success = false;
        }

        if( !success )
          continue;

        yield return convertedValue;
      }
    }

    /// <summary>
    /// Lazily turns values into invariant-culture strings using dataType's TypeConverter, yielding
    /// nothing when the type cannot convert to string.
    /// </summary>
    static IEnumerable<object> ConvertAutoFilterValuesToString( Type dataType, IEnumerable<object> values )
    {
      if( ( dataType == null ) || ( values == null ) )
        yield break;

      TypeConverter typeConverter = TypeDescriptor.GetConverter( dataType );
      if( ( typeConverter == null ) || !typeConverter.CanConvertTo( typeof( string ) ) )
        yield break;

      foreach( object value in values )
      {
        object convertedValue = null;
        bool success = true;

        try
        {
          // Values that fail to convert are skipped rather than stopping the sequence, matching
          // the behaviour of the reverse conversion above.
          convertedValue = typeConverter.ConvertToInvariantString( value );
        }
        catch
        {
          success = false;
        }

        if( !success )
          continue;

        yield return convertedValue;
      }
    }
  }
}
