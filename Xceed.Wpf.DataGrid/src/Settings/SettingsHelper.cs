/*
 * Maps settings keys to the grid objects they describe and applies settings snapshots to those
 * objects. Keys are slash-separated paths built by GenerateSettingsKey. Each detail configuration
 * adds its relation name and a slash, a column adds its field name, and a merged header adds a
 * reversed level number and a slash. The Apply methods parse a key back into a chain of Location
 * nodes (grid, detail configuration, merged header, column) and pass the object found to the
 * snapshot's ApplyTo. They return without applying anything when the target is not found. Flag
 * testing and invariant-culture string conversions are provided as well.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Xceed.Wpf.DataGrid.Settings
{
  internal static class SettingsHelper
  {
    /// <summary>
    /// Separator in settings keys; on its own it is the prefix of any key rooted at the grid
    /// itself.
    /// </summary>
    internal static readonly char ObjectPathSeperatorChar = '/';
    #region Static Internal Methods

    /// <summary>
    /// Resolves the key as a plain column path. A column that no longer exists is skipped, not
    /// recreated. Example: "/Orders/Name" looks up Name in the Columns of the Orders detail
    /// configuration.
    /// </summary>
    internal static void ApplyColumnSettings(DataGridControl dataGridControl, ColumnSettings columnSettings)
    {
      if (dataGridControl == null)
        throw new ArgumentNullException("dataGridControl");

      if (columnSettings == null)
        throw new ArgumentNullException("columnSettings");
      
      ColumnLocation columnLocation = GetColumnLocation(dataGridControl, columnSettings.SettingsKey, false);
      if(columnLocation == null)
        return;

      ColumnBase column = columnLocation.Column;
      if(column == null)
        return;

      columnSettings.ApplyTo(dataGridControl, column);
    }

    /// <summary>
    /// Unlike ApplyColumnSettings, a column missing from an existing merged header is created: a
    /// new MergedColumn with the key's field name is added to that header before the settings are
    /// applied. Nothing happens when the header level itself cannot be resolved.
    /// </summary>
    internal static void ApplyMergedColumnSettings(DataGridControl dataGridControl, MergedColumnSettings columnSettings)
    {
      if (dataGridControl == null)
        throw new ArgumentNullException("dataGridControl");

      if (columnSettings == null)
        throw new ArgumentNullException("columnSettings");

      ColumnLocation columnLocation = GetColumnLocation(dataGridControl, columnSettings.SettingsKey, true);
      if (columnLocation == null)
        return;

      ColumnBase column = columnLocation.Column;
      if(column == null)
      {
        MergedHeaderLocation mergedHeaderLocation = columnLocation.ParentLocation as MergedHeaderLocation;
        if(mergedHeaderLocation == null)
          return;

        MergedHeader parentMergedHeader = mergedHeaderLocation.MergedHeader;
        if(parentMergedHeader == null)
          return;

        MergedColumn mergedColumn = new MergedColumn();
        mergedColumn.FieldName = columnLocation.FieldName;
        
        parentMergedHeader.MergedColumns.Add(mergedColumn);
        column = mergedColumn;
      }

      columnSettings.ApplyTo(dataGridControl, column);
    }

    /// <summary>
    /// The grid is both the context and the target of the settings.
    /// </summary>
    internal static void ApplyDataGridControlSettings(DataGridControl dataGridControl, DataGridControlSettings dataGridControlSettings)
    {
      if (dataGridControl == null)
        throw new ArgumentNullException("dataGridControl");

      if (dataGridControlSettings == null)
        throw new ArgumentNullException("dataGridControlSettings");

      dataGridControlSettings.ApplyTo(dataGridControl, dataGridControl);
    }

    /// <summary>
    /// A key that resolves only to the grid itself, such as "/", gives no
    /// DetailConfigurationLocation, so nothing is applied.
    /// </summary>
    internal static void ApplyDetailConfigurationSettings(DataGridControl dataGridControl, DetailConfigurationSettings detailConfigurationSettings)
    {
      if (dataGridControl == null)
        throw new ArgumentNullException("dataGridControl");

      if (detailConfigurationSettings == null)
        throw new ArgumentNullException("detailConfigurationSettings");

      DetailConfigurationLocation detailConfigurationLocation = GetDetailConfigurationLocation(dataGridControl, detailConfigurationSettings.SettingsKey);
      if(detailConfigurationLocation == null)
        return;

      DetailConfiguration detailConfiguration = detailConfigurationLocation.DetailConfiguration;
      if(detailConfiguration == null)
        return;

      detailConfigurationSettings.ApplyTo(dataGridControl, detailConfiguration);
    }

    /// <summary>
    /// Prefixes the field name with the key of the parent detail configuration. Example: Name with
    /// no parent configuration gives "/Name", and under a configuration keyed "/Orders/" it gives
    /// "/Orders/Name".
    /// </summary>
    internal static string GenerateSettingsKey(ColumnBase column)
    {
      if (column == null)
        throw new ArgumentNullException("column");

      // This only happens for the root DetailConfiguration which has a null RelationName and a root ObjectPath.
      string parentDetailConfigurationPath = ObjectPathSeperatorChar.ToString();

      if (column.ParentDetailConfiguration != null)
        parentDetailConfigurationPath = GenerateSettingsKey(column.ParentDetailConfiguration);

      return parentDetailConfigurationPath + column.FieldName;
    }

    /// <summary>
    /// The prefix is the merged header's key when there is one, otherwise the detail
    /// configuration's key, otherwise the root separator. Example: Name under a header keyed "/2/"
    /// gives "/2/Name".
    /// </summary>
    internal static string GenerateSettingsKey(MergedColumn column)
    {
      if (column == null)
        throw new ArgumentNullException("column");

      string parentPath;
      if (column.ParentMergedHeader != null)
      {
        parentPath = GenerateSettingsKey(column.ParentMergedHeader);
      }
      else if (column.ParentDetailConfiguration != null)
      {
        parentPath = GenerateSettingsKey(column.ParentDetailConfiguration);
      }
      else
      {
        parentPath = ObjectPathSeperatorChar.ToString();
      }

      return parentPath + column.FieldName;
    }

    /// <summary>
    /// The header's Level is stored reversed against the size of its containing collection.
    /// Example: Level 0 in a collection of 3 gives 3 - 0 - 1 = 2, so a root header's key is "/2/".
    /// GetMergedHeaderLevelFromPersistSettingLevel applies the same formula to turn 2 back into
    /// index 0.
    /// </summary>
    internal static string GenerateSettingsKey(MergedHeader mergedHeader)
    {
      if (mergedHeader == null)
        throw new ArgumentNullException("mergedHeader");

      string separatorChar = ObjectPathSeperatorChar.ToString();

      // This only happens for the root DetailConfiguration which has a null RelationName and a root ObjectPath.
      string parentDetailConfigurationPath = separatorChar;

      if (mergedHeader.ParentDetailConfiguration != null)
        parentDetailConfigurationPath = GenerateSettingsKey(mergedHeader.ParentDetailConfiguration);

      int level = mergedHeader.Level;
      int count = mergedHeader.ContainingCollection.Count;

      int newLevel = count - level - 1;
      return (parentDetailConfigurationPath + newLevel.ToString() + separatorChar);
    }

    /// <summary>
    /// Each detail configuration appends its relation name and a trailing slash to its parent's
    /// key. Example: Items nested under Orders gives "/Orders/Items/".
    /// </summary>
    internal static string GenerateSettingsKey(DetailConfiguration detailConfiguration)
    {
      if (detailConfiguration == null)
        throw new ArgumentNullException("detailConfiguration");

      string separatorChar = SettingsHelper.ObjectPathSeperatorChar.ToString();

      // This only happens for the root DetailConfiguration which has a null RelationName and a root ObjectPath.
      string parentDetailConfigurationPath = separatorChar;

      if (detailConfiguration.ParentDetailConfiguration != null)
        parentDetailConfigurationPath = GenerateSettingsKey(detailConfiguration.ParentDetailConfiguration);

      return (parentDetailConfigurationPath + detailConfiguration.RelationName + separatorChar);
    }

    /// <summary>
    /// True only when every bit of userSetting is set in userSettings; an empty flag is never
    /// enabled. Example: with Sorting | Grouping enabled, Sorting gives true but Sorting |
    /// FilterCriteria gives false.
    /// </summary>
    internal static bool IsPersistedSettingEnabled( UserSettings userSettings, UserSettings userSetting )
    {
      if( userSetting == 0 )
        return false;

      return ( ( userSettings & userSetting ) == userSetting );
    }
    
    /// <summary>
    /// Uses the type's TypeDescriptor converter with the invariant culture, so stored text does not
    /// depend on the current culture. Returns false with a null result for null input, for a
    /// converter that cannot read strings, or for a conversion that throws.
    /// </summary>
    internal static bool TryConvertValueFromString( string value, Type dataType, out object result )
    {
      result = null;

      if( ( value == null ) || ( dataType == null ) )
        return false;

      TypeConverter typeConverter = TypeDescriptor.GetConverter( dataType );
      if( ( typeConverter == null ) || ( !typeConverter.CanConvertFrom( typeof( string ) ) ) )
        return false;

      try
      {
        result = typeConverter.ConvertFrom( null, CultureInfo.InvariantCulture, value );
      }
      catch
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Counterpart of TryConvertValueFromString: ConvertToInvariantString writes the value in the
    /// invariant culture, and the same cases return false.
    /// </summary>
    internal static bool TryConvertValueToString( object value, Type dataType, out string result )
    {
      result = null;

      if( ( value == null ) || ( dataType == null ) )
        return false;

      TypeConverter typeConverter = TypeDescriptor.GetConverter( dataType );
      if( ( typeConverter == null ) || ( !typeConverter.CanConvertTo( typeof( string ) ) ) )
        return false;

      try
      {
        result = typeConverter.ConvertToInvariantString( value );
      }
      catch
      {
        return false;
      }

      return true;
    }

    #endregion
    
    #region GetColumnLocation Private Static Methods

    /// <summary>
    /// Every lookup starts from a new DataGridControlLocation, the root of the Location chain.
    /// </summary>
    private static ColumnLocation GetColumnLocation(DataGridControl dataGridControl, string path, bool hasMergedHeaders)
    {
      if ((dataGridControl == null) || string.IsNullOrEmpty(path))
        return null;

      DataGridControlLocation dataGridControlLocation = new DataGridControlLocation( dataGridControl );
      return GetColumnLocation(dataGridControlLocation, path, hasMergedHeaders);
    }
    
    /// <summary>
    /// The text after the last slash is the field name. For merged columns, the segment before it
    /// is the reversed header level and only the text before that is the detail path. Example:
    /// "/2/Name" gives level 2 and an empty detail path, so the grid's own merged headers are
    /// searched. A ColumnLocation is still returned with a null column when the header,
    /// configuration or column is missing.
    /// </summary>
    private static ColumnLocation GetColumnLocation(Location root, string path, bool hasMergedHeaders)
    {
      // Get the ColumnName from the path
      int lastSeparator = path.LastIndexOf(SettingsHelper.ObjectPathSeperatorChar);
      if (lastSeparator < 0)
        return null;

      Location parentLocation;
      ColumnCollection columns;

      if( hasMergedHeaders )
      {
        // Get the MergeLevel from the path
        int mergedLevel = path.LastIndexOf(SettingsHelper.ObjectPathSeperatorChar, lastSeparator - 1);
        if (mergedLevel < 0)
          return null;

        int level = 0;
        if (!int.TryParse(path.Substring(mergedLevel + 1, lastSeparator - mergedLevel - 1), out level))
          return null;

        parentLocation = GetDetailConfigurationLocation(root, path, mergedLevel);
        MergedHeaderCollection containingMergedHeaders;

        DetailConfigurationLocation detailConfigurationLocation = parentLocation as DetailConfigurationLocation;
        if( detailConfigurationLocation != null )
        {
          DetailConfiguration detailConfiguration = detailConfigurationLocation.DetailConfiguration;
          containingMergedHeaders = (detailConfiguration != null) ? detailConfiguration.MergedHeaders : null;
        }
        else
        {
          DataGridControlLocation dataGridControlLocation = parentLocation as DataGridControlLocation;
          if( dataGridControlLocation != null )
          {
            // This will be valid for a root DetailConfiguration only
            containingMergedHeaders = dataGridControlLocation.DataGridControl.MergedHeaders;
          }
          else
          {
            return null;
          }
        }

        // Turns the stored reversed level back into an index. An out-of-range level or a missing
        // collection gives -1, which leaves a MergedHeaderLocation holding a null header.
        int mergedHeaderIndex = GetMergedHeaderLevelFromPersistSettingLevel(containingMergedHeaders, level);

        MergedHeader mergedHeader = (mergedHeaderIndex >= 0) ? containingMergedHeaders[mergedHeaderIndex] : null;
        parentLocation = new MergedHeaderLocation(mergedHeader, parentLocation);
        columns = (mergedHeader != null) ? mergedHeader.MergedColumns : null;
      }
      else
      {
        // Everything before the last slash is the detail path. An index of 0, as in "/Name",
        // resolves straight to the grid and its Columns.
        parentLocation = GetDetailConfigurationLocation(root, path, lastSeparator);

        DetailConfigurationLocation detailConfigurationLocation = parentLocation as DetailConfigurationLocation;
        if( detailConfigurationLocation != null )
        {
          DetailConfiguration detailConfiguration = detailConfigurationLocation.DetailConfiguration;
          columns = (detailConfiguration != null) ? detailConfiguration.Columns : null;
        }
        else
        {
          DataGridControlLocation dataGridControlLocation = parentLocation as DataGridControlLocation;
          if( dataGridControlLocation != null )
          {
            // This will be valid for a DetailConfiguration is flatten (Columns are defined at the DataGridControl level only)
            columns = dataGridControlLocation.DataGridControl.Columns;
          }
          else
          {
            return null;
          }
        }
      }

      string fieldName = path.Substring(lastSeparator + 1, path.Length - lastSeparator - 1);
      ColumnBase column = (columns != null) ? columns[fieldName] : null;

      return new ColumnLocation(fieldName, column, parentLocation);
    }
    
    #endregion

    #region GetDetailConfigurationLocation Private Static Methods

    /// <summary>
    /// A trailing slash, which every key from GenerateSettingsKey(DetailConfiguration) has, is
    /// dropped before parsing, so "/Orders/" is read as "/Orders". The cast gives null when the
    /// path resolves only to the grid.
    /// </summary>
    private static DetailConfigurationLocation GetDetailConfigurationLocation(DataGridControl dataGridControl, string path)
    {
      if ((dataGridControl == null) || string.IsNullOrEmpty(path))
        return null;

      DataGridControlLocation dataGridControlLocation = new DataGridControlLocation( dataGridControl );

      // If the path ends with a '/', the last separator should just be ignored.
      if (path[path.Length - 1] == SettingsHelper.ObjectPathSeperatorChar)
      {
        return GetDetailConfigurationLocation(dataGridControlLocation, path, path.Length - 1) as DetailConfigurationLocation;
      }

      return GetDetailConfigurationLocation(dataGridControlLocation, path, path.Length) as DetailConfigurationLocation;
    }


    /// <summary>
    /// Resolves the path up to lastSeparatorIndex from right to left. The segment after the
    /// previous slash is the relation name; the part before it is resolved recursively, and the
    /// name is then looked up in that parent's DetailConfigurations. Example: "/Orders/Items/Name"
    /// with index 13 takes Items, recurses with index 7 to take Orders from the grid, then finds
    /// Items in Orders. An index of 0 or less returns the root.
    /// </summary>
    private static Location GetDetailConfigurationLocation(Location root, string path, int lastSeparatorIndex)
    {
      if (string.IsNullOrEmpty(path) || (lastSeparatorIndex - 1 < 0))
        return root;

      Location parentLocation;
      DetailConfigurationCollection parentDetailConfigurations;

      int secondLastSeparatorIndex = path.LastIndexOf(SettingsHelper.ObjectPathSeperatorChar, lastSeparatorIndex - 1);

      // There might not be a second separator for detailconfigurations with no relation name.
      string relationName = (secondLastSeparatorIndex >= 0) 
        ? path.Substring(secondLastSeparatorIndex + 1, lastSeparatorIndex - secondLastSeparatorIndex - 1)
        : path.Substring(0, lastSeparatorIndex - 1);

      // An empty segment, such as one between two adjacent slashes, makes the whole path
      // unresolvable; the null result also fails every caller up the recursion.
      if (string.IsNullOrEmpty(relationName))
        return null;

      // A previous slash at index 0 is the leading root slash, so the parent is the grid itself.
      if (secondLastSeparatorIndex > 0)
      {
        parentLocation = GetDetailConfigurationLocation(root, path, secondLastSeparatorIndex);
      }
      else
      {
        parentLocation = root;
      }

      DetailConfigurationLocation parentDetailConfigurationLocation = parentLocation as DetailConfigurationLocation;
      if( parentDetailConfigurationLocation != null )
      {
        DetailConfiguration parentDetailConfiguration = parentDetailConfigurationLocation.DetailConfiguration;
        parentDetailConfigurations = ( parentDetailConfiguration != null ) ? parentDetailConfiguration.DetailConfigurations : null;
      }
      else
      {
        DataGridControlLocation rootDataGridControlLocation = parentLocation as DataGridControlLocation;
        if( rootDataGridControlLocation != null )
        {
          // This will be valid for a root DetailConfiguration only
          parentDetailConfigurations = rootDataGridControlLocation.DataGridControl.DetailConfigurations;
        }
        else
        {
          return null;
        }
      }

      // An unknown relation name still gives a DetailConfigurationLocation, with a null
      // configuration; lookups beneath it then find nothing.
      DetailConfiguration detailConfiguration = ( parentDetailConfigurations != null ) ? parentDetailConfigurations[relationName] : null;

      return new DetailConfigurationLocation(relationName, detailConfiguration, parentLocation);
    }

    #endregion

    #region Mergedheader Helper private Static Methods

    /// <summary>
    /// Inverse of the reversal in GenerateSettingsKey(MergedHeader). Stored 2 with 3 headers gives
    /// index 0, while stored 3 or more, or a negative value, gives -1.
    /// </summary>
    private static int GetMergedHeaderLevelFromPersistSettingLevel(MergedHeaderCollection collection, int level)
    {
      if(collection != null)
      {
        int count = collection.Count;
        int newLevel = count - level - 1;
        if( ( newLevel >= 0 ) && ( newLevel < count ) )
          return newLevel;
      }

      return -1;
    }

    #endregion

    #region Private Class: Location

    /// <summary>
    /// Node of a resolved key path. Each node points back to the node for its enclosing object, and
    /// the chain ends at the grid.
    /// </summary>
    private abstract class Location
    {
      #region ParentLocation Internal Property

      internal Location ParentLocation
      {
        get
        {
          return m_parentLocation;
        }
      }

      #endregion

      #region Protected Constructors

      /// <summary>
      /// Only the root node, the grid, is built without a parent.
      /// </summary>
      protected Location()
      {
        m_parentLocation = null;
      }
      
      /// <summary>
      /// Every non-root node must have a parent.
      /// </summary>
      protected Location(Location parentLocation)
      {
        if (parentLocation == null)
          throw new ArgumentNullException("parentLocation");

        m_parentLocation = parentLocation;
      }

      #endregion
      
      private readonly Location m_parentLocation;
    }

    #endregion

    #region Private Class: DataGridControlLocation

    private sealed class DataGridControlLocation : Location
    {
      #region DataGridControl Internal Property

      internal DataGridControl DataGridControl
      {
        get
        {
          return m_dataGridControl;
        }
      }

      #endregion

      #region Internal Constructors

      internal DataGridControlLocation(DataGridControl dataGridControl)
      {
        if (dataGridControl == null)
          throw new ArgumentNullException("dataGridControl");

        m_dataGridControl = dataGridControl;
      }

      #endregion

      private readonly DataGridControl m_dataGridControl;
    }

    #endregion

    #region Private Class: DetailConfigurationLocation

    /// <summary>
    /// Keeps the relation name even when no configuration matched; in that case DetailConfiguration
    /// is null.
    /// </summary>
    private sealed class DetailConfigurationLocation : Location
    {
      #region RelationName Internal Property

      internal string RelationName
      {
        get
        {
          return m_relationName;
        }
      }

      #endregion
      
      #region DetailConfiguration Internal Property

      internal DetailConfiguration DetailConfiguration
      {
        get
        {
          return m_detailConfiguration;
        }
      }

      #endregion
      
      #region Internal Constructors

      internal DetailConfigurationLocation(string relationName, DetailConfiguration detailConfiguration, Location parentLocation)
        : base( parentLocation )
      {
        if (relationName == null)
          throw new ArgumentNullException("relationName");

        m_relationName = relationName;
        m_detailConfiguration = detailConfiguration;
      }

      #endregion

      private readonly string m_relationName;
      private readonly DetailConfiguration m_detailConfiguration;
    }
    
    #endregion

    #region Private Class: MergedHeaderLocation

    /// <summary>
    /// The header is null when the stored level matched no header; ApplyMergedColumnSettings then
    /// does nothing.
    /// </summary>
    private sealed class MergedHeaderLocation : Location
    {
      #region MergedHeader Internal Property

      internal MergedHeader MergedHeader
      {
        get
        {
          return m_mergedHeader;
        }
      }

      #endregion
      
      #region Internal Constructors

      internal MergedHeaderLocation(MergedHeader mergedHeader, Location parentLocation)
        : base( parentLocation )
      {
        m_mergedHeader = mergedHeader;
      }

      #endregion

      private readonly MergedHeader m_mergedHeader;
    }

    #endregion

    #region Private classs: ColumnLocation

    /// <summary>
    /// FieldName is always set. Column is null when the name matched nothing, and
    /// ApplyMergedColumnSettings then creates a merged column under that name.
    /// </summary>
    private sealed class ColumnLocation : Location
    {
      #region FieldName Internal Property

      internal string FieldName
      {
        get
        {
          return m_fieldName;
        }
      }

      #endregion
      
      #region Column Internal Property

      internal ColumnBase Column
      {
        get
        {
          return m_column;
        }
      }

      #endregion
      
      #region Internal Constructors

      internal ColumnLocation(string fieldName, ColumnBase column, Location parentLocation)
        : base( parentLocation )
      {
        if (fieldName == null)
          throw new ArgumentNullException("fieldName");

        m_fieldName = fieldName;
        m_column = column;
      }

      #endregion

      private readonly string m_fieldName;
      private readonly ColumnBase m_column;
    }

    #endregion

  }
}
