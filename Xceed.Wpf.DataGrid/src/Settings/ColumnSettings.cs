/*
 * Keeps a column's layout and formatting state as nullable values, so it can be saved and later
 * restored onto a ColumnBase. PersistFrom reads the values off a column and ApplyTo writes them
 * back. In both directions a value is handled only when IsPersistedSettingEnabled accepts its
 * UserSettings flag, and several values are skipped for columns in a flattened detail. A null
 * value means nothing was captured, and the matching Apply step then does nothing. Cleanup clears
 * some of the values whose flags are absent from a given UserSettings mask.
 */
using System;
using Xceed.Wpf.DataGrid;

namespace Xceed.Wpf.DataGrid.Settings
{
  public class ColumnSettings : SettingsBase
  {
    /// <summary>
    /// Persisted as an XmlColumnWidth built from the column's width, and turned back into a column
    /// width with ConvertToColumnWidth on apply.
    /// </summary>
    public Nullable<XmlColumnWidth> Width
    {
      get
      {
        return m_width;
      }
      set
      {
        m_width = value;
      }
    }

    public Nullable<int> VisiblePosition
    {
      get
      {
        return m_visiblePosition;
      }
      set
      {
        m_visiblePosition = value;
      }
    }

    public Nullable<bool> Visible
    {
      get
      {
        return m_visible;
      }
      set
      {
        m_visible = value;
      }
    }

    /// <summary>
    /// True when the column had no ParentMergedColumn at persist time.
    /// </summary>
    public Nullable<bool> IsOrphan
    {
      get
      {
        return m_isOrphan;
      }
      set
      {
        m_isOrphan = value;
      }
    }

    public Nullable<ColumnDraggableStatus> DraggableStatus
    {
      get
      {
        return m_dragStatus;
      }
      set
      {
        m_dragStatus = value;
      }
    }

    public Nullable<CellSpanningDirection> CellSpanningDirection
    {
      get
      {
        return m_cellSpanningDirection;
      }
      set
      {
        m_cellSpanningDirection = value;
      }
    }

    public string StringFormat
    {
      get
      {
        return m_stringFormat;
      }
      set
      {
        m_stringFormat = value;
      }
    }

    public Object Title
    {
      get
      {
        return m_title;
      }
      set
      {
        m_title = value;
      }
    }

    public string GroupStringFormat
    {
      get
      {
        return m_groupStringFormat;
      }
      set
      {
        m_groupStringFormat = value;
      }
    }

    /// <summary>
    /// These properties map each value to the UserSettings flag that gates it; because they are
    /// virtual, a derived type can return other flags. IsOrphan, VisiblePosition and
    /// DraggableStatus all share ColumnPositions, so one flag turns all three on or off.
    /// </summary>
    internal virtual UserSettings WidthSetting
    {
      get
      {
        return UserSettings.ColumnWidths;
      }
    }

    internal virtual UserSettings VisibleSetting
    {
      get
      {
        return UserSettings.ColumnVisibilities;
      }
    }

    internal virtual UserSettings IsOrphanSetting
    {
      get
      {
        return UserSettings.ColumnPositions;
      }
    }

    internal virtual UserSettings VisiblePositionSetting
    {
      get
      {
        return UserSettings.ColumnPositions;
      }
    }

    internal virtual UserSettings DraggableStatusSetting
    {
      get
      {
        return UserSettings.ColumnPositions;
      }
    }

    internal virtual UserSettings CellSpanningDirectionSetting
    {
      get
      {
        return UserSettings.CellSpanningDirection;
      }
    }

    internal virtual UserSettings StringFormatSetting
    {
      get
      {
        return UserSettings.ColumnStringFormat;
      }
    }

    internal virtual UserSettings TitleSetting
    {
      get
      {
        return UserSettings.ColumnTitle;
      }
    }

    /// <summary>
    /// Rejects anything that is not a ColumnBase with an ArgumentException. It then applies every
    /// value in turn; each Apply step swallows its own exceptions, so one failing value does not
    /// stop the ones after it.
    /// </summary>
    protected override void ApplyTo( object obj )
    {
      ColumnBase column = obj as ColumnBase;

      if( column == null )
        throw new ArgumentException( "A Column must be specified.", "obj" );

      this.ApplyWidth( column );
      this.ApplyVisibility( column );
      this.ApplyVisiblePosition( column );
      this.ApplyIsOrphan( column );
      this.ApplyDraggableStatus( column );
      this.ApplyCellSpanningDirection( column );
      this.ApplyStringFormat( column );
      this.ApplyTitle( column );
    }

    /// <summary>
    /// Same type check as ApplyTo, then captures every value from the column in the same order the
    /// values are applied.
    /// </summary>
    protected override void PersistFrom( object obj )
    {
      ColumnBase column = obj as ColumnBase;

      if( column == null )
        throw new ArgumentException( "A Column must be specified.", "obj" );
      
      this.PersistWidth( column );
      this.PersistVisibility( column );
      this.PersistVisiblePosition( column );
      this.PersistIsOrphan( column );
      this.PersistDraggableStatus( column );
      this.PersistCellSpanningDirection( column );      
      this.PersistStringFormat( column );
      this.PersistTitle( column );
    }

    /// <summary>
    /// UserSettings is used as a bit mask: a value is cleared when the AND with its flag is None.
    /// For example, a mask without the ColumnPositions bits nulls both VisiblePosition and
    /// IsOrphan, while a mask holding ColumnTitle keeps Title. DraggableStatus,
    /// CellSpanningDirection and GroupStringFormat are not touched here.
    /// </summary>
    protected override void Cleanup( UserSettings userSettings )
    {
      if( ( userSettings & this.WidthSetting ) == UserSettings.None )
      {
        this.Width = null;
      }

      if( ( userSettings & this.VisibleSetting ) == UserSettings.None )
      {
        this.Visible = null;
      }

      if( ( userSettings & this.VisiblePositionSetting ) == UserSettings.None )
      {
        this.VisiblePosition = null;
      }

      if( ( userSettings & this.IsOrphanSetting ) == UserSettings.None )
      {
        this.IsOrphan = null;
      }

      if( ( userSettings & this.StringFormatSetting ) == UserSettings.None )
      {
        this.StringFormat = null;
      }

      if( ( userSettings & this.TitleSetting ) == UserSettings.None )
      {
        this.Title = null;
      }
    }

    #region private methods

    internal bool IsInAFlattenDetail( ColumnBase column )
    {
      return this.IsInAFlattenDetail( column.ParentDetailConfiguration );
    }

    /// <summary>
    /// True only when IsFlatten is set and the column belongs to a detail configuration. A column
    /// with no ParentDetailConfiguration is never treated as flattened.
    /// </summary>
    internal bool IsInAFlattenDetail( DetailConfiguration detailConfiguration )
    {
      return ( this.IsFlatten
        && ( detailConfiguration != null ) );
    }

    /// <summary>
    /// Skipped when no width was captured, when the column is in a flattened detail, or when the
    /// width flag is disabled.
    /// </summary>
    private void ApplyWidth( ColumnBase column )
    {
      if( ( !this.Width.HasValue )
        || this.IsInAFlattenDetail( column )
        || ( !this.IsPersistedSettingEnabled( this.WidthSetting ) ) )
      {
        return;
      }

      try
      {
        column.Width = this.Width.Value.ConvertToColumnWidth();
      }
      catch
      {
      }
    }

    private void ApplyVisibility( ColumnBase column )
    {
      if( ( !this.Visible.HasValue )
        || this.IsInAFlattenDetail( column )
        || ( !this.IsPersistedSettingEnabled( this.VisibleSetting ) ) )
      {
        return;
      }

      try
      {
        column.Visible = this.Visible.Value;
      }
      catch
      {
      }
    }

    private void ApplyVisiblePosition( ColumnBase column )
    {
      if( ( !this.VisiblePosition.HasValue )
        || this.IsInAFlattenDetail( column )
        || ( !this.IsPersistedSettingEnabled( this.VisiblePositionSetting ) ) )
      {
        return;
      }

      try
      {
        column.VisiblePosition = this.VisiblePosition.Value;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Only a stored true acts, by detaching the column from its merged parent. A stored false or
    /// null leaves the column's merge state as it is.
    /// </summary>
    private void ApplyIsOrphan( ColumnBase column )
    {
      if( ( this.IsOrphan != true )
        || this.IsInAFlattenDetail( column )
        || ( !this.IsPersistedSettingEnabled( this.IsOrphanSetting ) ) )
      {
        return;
      }

      try
      {
        column.ParentMergedColumn = null;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Unlike width or visibility, this value is applied even to columns in a flattened detail.
    /// </summary>
    private void ApplyDraggableStatus( ColumnBase column )
    {
      if( ( !this.DraggableStatus.HasValue )
        || ( !this.IsPersistedSettingEnabled( this.DraggableStatusSetting ) ) )
      {
        return;
      }

      try
      {
        column.DraggableStatus = this.DraggableStatus.Value;
      }
      catch
      {
      }
    }

    private void ApplyCellSpanningDirection( ColumnBase column )
    {
      if( ( !this.CellSpanningDirection.HasValue )
        || ( !this.IsPersistedSettingEnabled( this.CellSpanningDirectionSetting ) ) )
      {
        return;
      }

      try
      {
        column.CellSpanningDirection = this.CellSpanningDirection.Value;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Gated by a single flag for both formats. An empty or null string is skipped, so it never
    /// overwrites a format the column already has.
    /// </summary>
    private void ApplyStringFormat( ColumnBase column )
    {
      if( this.IsInAFlattenDetail( column )
        || ( !this.IsPersistedSettingEnabled( this.StringFormatSetting ) ) )
      {
        return;
      }

      bool hasStringFormat = ( !string.IsNullOrEmpty( this.StringFormat ) );
      bool hasGroupStringFormat = ( !string.IsNullOrEmpty( this.GroupStringFormat ) );

      try
      {
        if( hasStringFormat )
        {
          column.CellContentStringFormat = this.StringFormat;
        }

        if( hasGroupStringFormat )
        {
          column.GroupValueStringFormat = this.GroupStringFormat;
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// The title was stored as a string by PersistTitle. It is converted back through
    /// SettingsHelper, and when that conversion fails the column keeps its current title.
    /// </summary>
    private void ApplyTitle( ColumnBase column )
    {
      if( ( this.Title == null )
        || ( !this.IsPersistedSettingEnabled( this.TitleSetting ) ) )
      {
        return;
      }

      try
      {
        object convertedValue = null;
        if( !SettingsHelper.TryConvertValueFromString( this.Title as string, typeof( string ), out convertedValue ) )
          return;
        column.Title = convertedValue;
      }
      catch
      {
      }
    }

    /// <summary>
    /// For a flattened-detail column this returns before assigning, so any Width captured earlier
    /// stays as it was instead of being nulled. When the flag is disabled, null is stored, which
    /// makes ApplyWidth skip it later.
    /// </summary>
    private void PersistWidth( ColumnBase column )
    {
      if( this.IsInAFlattenDetail( column ) )
        return;

      Nullable<XmlColumnWidth> width = null;

      if( this.IsPersistedSettingEnabled( this.WidthSetting ) )
      {
        width = new XmlColumnWidth( column.Width );
      }

      this.Width = width;
    }

    private void PersistVisibility( ColumnBase column )
    {
      if( this.IsInAFlattenDetail( column ) )
        return;

      Nullable<bool> visible = null;

      if( this.IsPersistedSettingEnabled( this.VisibleSetting ) )
      {
        visible = column.Visible;
      }

      this.Visible = visible;
    }

    private void PersistVisiblePosition( ColumnBase column )
    {
      if( this.IsInAFlattenDetail( column ) )
        return;

      Nullable<int> visiblePosition = null;

      if( this.IsPersistedSettingEnabled( this.VisiblePositionSetting ) )
      {
        visiblePosition = column.VisiblePosition;
      }

      this.VisiblePosition = visiblePosition;
    }

    /// <summary>
    /// Records true when the column has no ParentMergedColumn and false when it is merged.
    /// ApplyIsOrphan acts only on true.
    /// </summary>
    private void PersistIsOrphan( ColumnBase column )
    {
      if( this.IsInAFlattenDetail( column ) )
        return;

      Nullable<bool> isOrphan = null;

      if( this.IsPersistedSettingEnabled( this.IsOrphanSetting ) )
      {
        isOrphan = ( column.ParentMergedColumn == null );
      }

      this.IsOrphan = isOrphan;
    }

    /// <summary>
    /// There is no flattened-detail check here, so this value is captured for every column.
    /// </summary>
    private void PersistDraggableStatus( ColumnBase column )
    {
      Nullable<ColumnDraggableStatus> dragStatus = null;

      if( this.IsPersistedSettingEnabled( this.DraggableStatusSetting ) )
      {
        dragStatus = column.DraggableStatus;
      }

      this.DraggableStatus = dragStatus;
    }

    private void PersistCellSpanningDirection( ColumnBase column )
    {
      Nullable<CellSpanningDirection> cellSpanningDirection = null;

      if( this.IsPersistedSettingEnabled( this.CellSpanningDirectionSetting ) )
      {
        cellSpanningDirection = column.CellSpanningDirection;
      }

      this.CellSpanningDirection = cellSpanningDirection;
    }
    
    /// <summary>
    /// Both formats are captured together under StringFormatSetting. A disabled flag stores null
    /// for both.
    /// </summary>
    private void PersistStringFormat( ColumnBase column )
    {
      if( this.IsInAFlattenDetail( column ) )
        return;

      string stringFormat = null;
      string groupStringFormat = null;

      if( this.IsPersistedSettingEnabled( this.StringFormatSetting ) )
      {
        stringFormat = column.CellContentStringFormat;
        groupStringFormat = column.GroupValueStringFormat;
      }

      this.StringFormat = stringFormat;
      this.GroupStringFormat = groupStringFormat;
    }

    /// <summary>
    /// The title is converted to a string using its runtime type. A null title, or one
    /// SettingsHelper cannot convert, is stored as null, and ApplyTitle will then skip it.
    /// </summary>
    private void PersistTitle( ColumnBase column )
    {
      Object title = null;

      if( this.IsPersistedSettingEnabled( this.TitleSetting ) )
      {
        title = column.Title;

        string convertedTitle = null;
        var titleType = ( title == null ) ? null : title.GetType();
        if( ( titleType != null ) && SettingsHelper.TryConvertValueToString( title, titleType, out convertedTitle ) )
          title = convertedTitle;
        else
          title = null;
      }

      this.Title = title;
    }

    #endregion // private methods

    #region private fields

    /// <summary>
    /// Backing fields for the public properties. Null in any of them means no value was captured
    /// for that setting.
    /// </summary>
    private Nullable<int> m_visiblePosition;
    private Nullable<bool> m_visible;
    private Nullable<bool> m_isOrphan;
    private Nullable<XmlColumnWidth> m_width;
    private Nullable<ColumnDraggableStatus> m_dragStatus;
    private string m_stringFormat;
    private Object m_title;
    private Nullable<CellSpanningDirection> m_cellSpanningDirection;
    private string m_groupStringFormat;

    #endregion
  }
}
