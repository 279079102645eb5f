/*
 * Holds one editable statistic-row setting: the display and source columns, the statistic type,
 * the result property, the converter parameter, and the label with its placement, plus a visible
 * position and state flags. Each setter returns early on an unchanged value and otherwise raises
 * PropertyChanged with a name from the cached static fields. Changing the statistic type also
 * announces CanEdit. Validate sets HasError and ErrorMsg according to which required values are
 * missing. Equality compares the stored settings but not the error or IsNew state, while the hash
 * code uses only the visible position.
 */
using System;
using System.Windows;
using Xceed.Utils;
using Xceed.Wpf.DataGrid.Stats;

namespace Xceed.Wpf.DataGrid
{
  internal sealed class StatRowConfigItem : IEquatable<StatRowConfigItem>, System.ComponentModel.INotifyPropertyChanged
  {
    private int m_visiblePosition;

    private bool m_isNew;
    private bool m_isAutoCreated;

    private string m_displayFieldName;
    private string m_displayColumnTitle;

    private string m_sourceFieldName;
    private string m_sourceColumnTitle;

    private StatFunctionType m_statFunctionType;

    private string m_resultPropertyName;
    private string m_resultConverterParameter;

    private Xceed.Wpf.DataGrid.CellLabelPlacement m_labelPlacement;
    private string m_label;

    private bool m_hasError;
    /// <summary>
    /// Starts as an empty string, the same value Validate assigns when nothing is missing.
    /// </summary>
    private string m_errorMsg = "";

    internal StatRowConfigItem()
    {
    }

    /// <summary>
    /// Takes the statistic type from the settings helper and the source field from the function's
    /// SourcePropertyName, which stays null when there is no function. A label object is stored as
    /// its ToString text. Column titles, position and IsNew keep their defaults.
    /// </summary>
    internal StatRowConfigItem( string fieldName, string resultPropertyName, object label, Xceed.Wpf.DataGrid.CellLabelPlacement labelPlacement, string resultConverterParameter, Xceed.Wpf.DataGrid.Stats.StatFunction statFunction, bool isAutoCreated )
    {
      var statFuncType = Xceed.Wpf.DataGrid.Settings.StatisticsSettingsHelper.GetStatFunctionType( statFunction );

      m_displayFieldName = fieldName;
      m_sourceFieldName = statFunction == null ? null : statFunction.SourcePropertyName;

      m_statFunctionType = statFuncType;

      m_resultPropertyName = resultPropertyName;

      m_labelPlacement = labelPlacement;
      m_label = label == null ? null : label.ToString();
      m_resultConverterParameter = resultConverterParameter;

      m_isAutoCreated = isAutoCreated;
    }

    public int VisiblePosition
    {
      get
      {
        return m_visiblePosition;
      }
      set
      {
        if( value == m_visiblePosition )
          return;

        m_visiblePosition = value;
        OnPropertyChanged( VisiblePositionPropertyName );
      }
    }

    public bool IsNew
    {
      get
      {
        return m_isNew;
      }
      set
      {
        if( value == m_isNew )
          return;

        m_isNew = value;
        OnPropertyChanged( IsNewPropertyName );
      }
    }

    public bool IsAutoCreated
    {
      get
      {
        return m_isAutoCreated;
      }
      set
      {
        if( value == m_isAutoCreated )
          return;

        m_isAutoCreated = value;
        OnPropertyChanged( IsAutoCreatedPropertyName );
      }
    }

    public bool HasError
    {
      get
      {
        return m_hasError;
      }
      // Only Validate changes this, together with ErrorMsg.
      private set
      {
        if( value == m_hasError )
          return;

        m_hasError = value;
        OnPropertyChanged( HasErrorPropertyName );
      }
    }

    public string ErrorMsg
    {
      get
      {
        return m_errorMsg;
      }
      private set
      {
        if( value == m_errorMsg )
          return;

        m_errorMsg = value;
        OnPropertyChanged( ErrorMsgPropertyName );
      }
    }

    /// <summary>
    /// Derived rather than stored: false for the four listed statistic types and true for every
    /// other type, None included.
    /// </summary>
    public bool CanEdit
    {
      get
      {
        switch( this.StatFunctionType )
        {
        case StatFunctionType.CorrelationCoefficientFunction:
        case StatFunctionType.CovarianceFunction:
        case StatFunctionType.StandardDeviationFunction:
        case StatFunctionType.VarianceFunction:
          return false;
        }
        return true;
      }
    }

    public string DisplayFieldName
    {
      get
      {
        return m_displayFieldName;
      }
      set
      {
        if( value == m_displayFieldName )
          return;

        m_displayFieldName = value;
        this.OnPropertyChanged( DisplayFieldNamePropertyName );
      }
    }

    public string DisplayColumnTitle
    {
      get
      {
        return m_displayColumnTitle;
      }
      set
      {
        if( value == m_displayColumnTitle )
          return;

        m_displayColumnTitle = value;
        OnPropertyChanged( DisplayColumnTitlePropertyName );
      }
    }

    public string SourceFieldName
    {
      get
      {
        return m_sourceFieldName;
      }
      set
      {
        if( value == m_sourceFieldName )
          return;

        m_sourceFieldName = value;
        OnPropertyChanged( SourceFieldNamePropertyName );
      }
    }

    public string SourceColumnTitle
    {
      get
      {
        return m_sourceColumnTitle;
      }
      set
      {
        if( value == m_sourceColumnTitle )
          return;

        m_sourceColumnTitle = value;
        OnPropertyChanged( SourceColumnTitlePropertyName );
      }
    }

    public StatFunctionType StatFunctionType
    {
      get
      {
        return m_statFunctionType;
      }
      set
      {
        if( value == m_statFunctionType )
          return;

        m_statFunctionType = value;

        OnPropertyChanged( StatFunctionTypePropertyName );
        // CanEdit depends on the statistic type, so bindings to it are told to re-read it as well.
        OnPropertyChanged( CanEditPropertyName );
      }
    }

    public Xceed.Wpf.DataGrid.CellLabelPlacement LabelPlacement
    {
      get
      {
        return m_labelPlacement;
      }
      set
      {
        if( value == m_labelPlacement )
          return;

        m_labelPlacement = value;
        OnPropertyChanged( LabelPlacementPropertyName );
      }
    }

    public string Label
    {
      get
      {
        return m_label;
      }
      set
      {
        // String == compares contents, so assigning an equal string raises no notification.
        if( value == m_label )
          return;

        m_label = value;
        OnPropertyChanged( LabelPropertyName );
      }
    }

    public string ResultPropertyName
    {
      get
      {
        return m_resultPropertyName;
      }
      set
      {
        if( m_resultPropertyName != value )
        {
          m_resultPropertyName = value;
          OnPropertyChanged( ResultPropertyNamePropertyName );
        }
      }
    }

    public string ResultConverterParameter
    {
      get
      {
        return m_resultConverterParameter;
      }
      set
      {
        if( m_resultConverterParameter == value )
          return;

        m_resultConverterParameter = value;
        OnPropertyChanged( ResultConverterParameterPropertyName );
      }
    }

    public override int GetHashCode()
    {
      // Uses only the visible position, which Equals also compares, so equal items always hash
      // alike; an item used as a hash key must not have its position changed while it is stored.
      return m_visiblePosition.GetHashCode();
    }

    public override bool Equals( object obj )
    {
      var normalItem = obj as StatRowConfigItem;
      // Null or any object of another type is never equal.
      if( normalItem == null )
        return false;

      return this.Equals( normalItem );
    }

    public override string ToString()
    {
      // For example, a title of "Price" with the variance type gives "Price - VarianceFunction".
      return string.Format( "{0} - {1}", DisplayColumnTitle, StatFunctionType );
    }

    internal StatRowConfigItem ShallowCopy()
    {
      // MemberwiseClone also copies the PropertyChanged delegate, so the copy notifies the
      // original's subscribers.
      return ( StatRowConfigItem )this.MemberwiseClone();
    }

    /// <summary>
    /// Collects each missing required value as ", Name" and counts them. Example: a display field
    /// but no source field and type None gives a count of 2 and ", Source Column, Statistic".
    /// Substring(2) strips the leading ", ", giving "Missing required fields: Source Column,
    /// Statistic".
    /// </summary>
    internal void Validate()
    {
      int cnt = 0;
      string fields = "";

      if( string.IsNullOrEmpty( this.DisplayFieldName ) )
      {
        cnt++;
        fields += ", Display Column";
      }

      if( string.IsNullOrEmpty( this.SourceFieldName ) )
      {
        cnt++;
        fields += ", Source Column";
      }

      if( this.StatFunctionType == StatFunctionType.None )
      {
        cnt++;
        fields += ", Statistic";
      }

      switch( cnt )
      {
      case 0:
        // Nothing is missing, so any earlier error is cleared.
        this.HasError = false;
        this.ErrorMsg = "";
        return;
      // The singular wording applies to exactly one missing value.
      case 1:
        this.HasError = true;
        this.ErrorMsg = "Missing required field: " + fields.Substring( 2 );
        return;
      default:
        this.HasError = true;
        this.ErrorMsg = "Missing required fields: " + fields.Substring( 2 );
        return;
      }

    }

    public bool Equals( StatRowConfigItem obj )
    {
      // With no == operator defined, this is a reference check that short-circuits comparing an
      // item with itself.
      if( obj == this )
        return true;

      if( obj == null )
        return false;

      // Compares the eleven stored settings and ignores IsNew, HasError and ErrorMsg, so an item's
      // validation or new state does not affect equality.
      return obj.m_isAutoCreated == m_isAutoCreated
          && obj.m_visiblePosition == m_visiblePosition
          && obj.m_displayFieldName == m_displayFieldName
          && obj.m_displayColumnTitle == m_displayColumnTitle
          && obj.m_sourceFieldName == m_sourceFieldName
          && obj.m_sourceColumnTitle == m_sourceColumnTitle
          && obj.m_statFunctionType == m_statFunctionType
          && obj.m_resultPropertyName == m_resultPropertyName
          && obj.m_resultConverterParameter == m_resultConverterParameter
          && obj.m_labelPlacement == m_labelPlacement
          && obj.m_label == m_label;
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged( string name )
    {
      // Copies the handler to a local first, so an unsubscribe between the null check and the call
      // cannot cause a null invocation.
      var handler = PropertyChanged;
      if( handler == null )
        return;

      handler( this, new System.ComponentModel.PropertyChangedEventArgs( name ) );
    }

    /// <summary>
    /// Names passed to OnPropertyChanged, computed once from property lambdas when the type
    /// initializes.
    /// </summary>
    internal static readonly string CanEditPropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, bool>( s => s.CanEdit );
    internal static readonly string DisplayColumnTitlePropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, string>( s => s.DisplayColumnTitle );
    internal static readonly string DisplayFieldNamePropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, string>( s => s.DisplayFieldName );
    internal static readonly string ErrorMsgPropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, string>( s => s.ErrorMsg );
    internal static readonly string HasErrorPropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, bool>( s => s.HasError );
    internal static readonly string IsAutoCreatedPropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, bool>( s => s.IsAutoCreated );
    internal static readonly string IsNewPropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, bool>( s => s.IsNew );
    internal static readonly string LabelPropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, string>( s => s.Label );
    internal static readonly string LabelPlacementPropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, CellLabelPlacement>( s => s.LabelPlacement );
    internal static readonly string ResultPropertyNamePropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, string>( s => s.ResultPropertyName );
    internal static readonly string ResultConverterParameterPropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, string>( s => s.ResultConverterParameter );
    internal static readonly string SourceColumnTitlePropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, string>( s => s.SourceColumnTitle );
    internal static readonly string SourceFieldNamePropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, string>( s => s.SourceFieldName );
    internal static readonly string StatFunctionTypePropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, StatFunctionType>( s => s.StatFunctionType );
    internal static readonly string VisiblePositionPropertyName = PropertyHelper.GetPropertyName<StatRowConfigItem, int>( s => s.VisiblePosition );
  }
}
