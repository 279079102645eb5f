using System;
using System.Windows;
using Xceed.Wpf.DataGrid.Stats;

namespace Xceed.Wpf.DataGrid.Settings
{
  /// <summary>
  /// Column settings for a merged header column, adding the comma-separated list of child column
  /// names it contains.
  /// </summary>
  public class MergedColumnSettings : ColumnSettings
  {
    public String ChildColumnNames
    {
      get;
      set;
    }

    internal virtual UserSettings ChildColumnNamesSetting
    {
      get
      {
        return UserSettings.MergedColumns;
      }
    }

    /// <summary>
    /// Sealed so no subclass can turn on saving widths for merged columns.
    /// </summary>
    internal sealed override UserSettings WidthSetting
    {
      get
      {
        // Currently the Width setting only exist on Column and MergedColumnPositions
        // affect the position of the column and the width of the merged columns.
        // Therefore, we prevent persisting any width setting for the merged columns,
        // because the high level concept of this setting are not to persist the 
        // widths.
        return UserSettings.None;
      }
    }

    internal override UserSettings VisiblePositionSetting
    {
      get
      {
        return UserSettings.MergedColumnPositions;
      }
    }

    internal override UserSettings VisibleSetting
    {
      get
      {
        return UserSettings.MergedColumnVisibilities;
      }
    }

    /// <summary>
    /// Orphan state, draggability and position are all saved under the same MergedColumnPositions
    /// flag.
    /// </summary>
    internal override UserSettings IsOrphanSetting
    {
      get
      {
        return UserSettings.MergedColumnPositions;
      }
    }

    internal override UserSettings DraggableStatusSetting
    {
      get
      {
        return UserSettings.MergedColumnPositions;
      }
    }

    internal override UserSettings CellSpanningDirectionSetting
    {
      get
      {
        // CellSpanningDirection should never be persisted. Else, it prevents the
        // developer from turning off cell spanning, because he does not control by himself
        // the time where the setting is loaded.
        return UserSettings.None;
      }
    }

    internal sealed override UserSettings StringFormatSetting
    {
      get
      {
        // Currently we do not support the StringFormat settings for the merged columns
        return UserSettings.None;
      }
    }

    internal sealed override UserSettings TitleSetting
    {
      get
      {
        // Currently we do not support the Title settings for the merged columns
        return UserSettings.None;
      }
    }

    protected override void ApplyTo( object obj )
    {
      MergedColumn column = obj as MergedColumn;
      if( column == null )
        throw new ArgumentException( "A MergedColumn must be specified.", "obj" );

      // Child names are applied before the base settings, so position and visibility are applied
      // to a column whose children are already set.
      this.ApplyChildColumnNames( column );

      base.ApplyTo( obj );
    }

    protected override void PersistFrom( object obj )
    {
      MergedColumn column = obj as MergedColumn;
      if( column == null )
        throw new ArgumentException( "A MergedColumn must be specified.", "obj" );

      this.PersistChildColumnNames( column );

      base.PersistFrom( obj );
    }

    protected override void Cleanup( UserSettings userSettings )
    {
      // Removes the child names when that setting is not part of what is kept, so they are not
      // written out.
      if( ( userSettings & this.ChildColumnNamesSetting ) == 0 )
        this.ChildColumnNames = null;

      base.Cleanup( userSettings );
    }

    private void ApplyChildColumnNames( MergedColumn column )
    {
      // Nothing is applied when no names were saved, when the column sits in a flattened detail,
      // or when the setting is turned off.
      if( ( this.ChildColumnNames == null )
        || ( this.IsInAFlattenDetail( column ) )
        || ( !this.IsPersistedSettingEnabled( this.ChildColumnNamesSetting ) ) )
        return;

      // A failure to assign the saved names is swallowed, so the column keeps its current children
      // and the rest of the settings still load.
      try
      {
        column.ChildColumnNames = this.ChildColumnNames;
      }
      catch
      {}
    }

    private void PersistChildColumnNames( MergedColumn column )
    {
      // Columns in a flattened detail keep whatever names were held before, instead of being reset
      // to null.
      if( this.IsInAFlattenDetail( column ) )
        return;

      // Stays null when the setting is off, which clears any value held from before.
      String columnNames = null;
      if( this.IsPersistedSettingEnabled( this.ChildColumnNamesSetting ) )
      {
        columnNames = column.ChildColumnNames;
      }

      this.ChildColumnNames = columnNames;
    }
  }
}
