/*
 * Defines a column that stands for a set of child columns instead of a data field. The static
 * constructor gives many inherited dependency properties coerce callbacks that throw, so setting
 * them on a MergedColumn fails. Width is the exception: it goes through only while the internal
 * setter raises a flag. The child names live in two forms: the ChildColumns collection and the
 * ChildColumnNames string. A delegate remembers which form changed last, and
 * GetMostRecentChildColumnNames and UpdateChildColumnNames read through it. Visible-neighbour
 * lookups walk the parent MergedHeader's ordered list, and drag state set on this column is pushed
 * down to each child.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Utils;
using Xceed.Wpf.DataGrid.ValidationRules;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid
{
  public class MergedColumn : ColumnBase
  {
    /// <summary>
    /// Built from the ParentMergedHeader property expression and passed to OnPropertyChanged, so
    /// the change notification carries the property's actual name.
    /// </summary>
    internal static readonly string ParentMergedHeaderPropertyName = PropertyHelper.GetPropertyName<MergedColumn, MergedHeader>( c => c.ParentMergedHeader );

    static MergedColumn()
    {
      // Whenever FieldName changes, OnFieldNameChanged copies the new value into Title, so the
      // field name also serves as this column's title.
      ColumnBase.FieldNameProperty.OverrideMetadata( typeof( MergedColumn ), new UIPropertyMetadata( new PropertyChangedCallback( OnFieldNameChanged ) ) );
      // Each coerce callback registered below throws InvalidOperationException. Any SetValue on
      // these properties for a MergedColumn fails, and reads return the defaults given here.
      ColumnBase.CellContentStringFormatProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceCellContentStringFormat ) ) );
      ColumnBase.CellContentTemplateProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceCellContentTemplate ) ) );
      ColumnBase.CellContentTemplateSelectorProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceCellContentTemplateSelector ) ) );
     
      ColumnBase.SortDirectionCycleProperty.OverrideMetadata( typeof( MergedColumn ), new PropertyMetadata( null, null, OnCoerceSortDirectionCycle ) );
      
      // Width defaults to a zero ColumnWidth. OnCoerceWidth accepts a value only while
      // m_isInternalySettingWidth is true, and the internal Width setter is what raises it.
      ColumnBase.WidthProperty.OverrideMetadata( typeof( MergedColumn ), new PropertyMetadata( new ColumnWidth( 0 ), null, OnCoerceWidth ) );
      // MinWidth and MaxWidth are added with defaults of 0 and positive infinity. Their coerce
      // callbacks throw, so neither can be set on this type.
      FrameworkElement.MinWidthProperty.AddOwner( typeof( MergedColumn ), new PropertyMetadata( 0.0d, null, OnCoerceMinWidth ) );
      FrameworkElement.MaxWidthProperty.AddOwner( typeof( MergedColumn ), new PropertyMetadata( double.PositiveInfinity, null, OnCoerceMaxWidth ) );

      ColumnBase.GroupValueStringFormatProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceGroupValueStringFormat ) ) );
      ColumnBase.GroupValueTemplateProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceGroupValueTemplate ) ) );
      ColumnBase.GroupValueTemplateSelectorProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceGroupValueTemplateSelector ) ) );

      ColumnBase.CellEditorProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceCellEditor ) ) );
      ColumnBase.CellEditorSelectorProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceCellEditorSelector ) ) );

      DataGridControl.CellEditorDisplayConditionsProperty.AddOwner( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceCellEditorDisplayConditions ) ) );
      DataGridControl.CellErrorStyleProperty.AddOwner( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceCellErrorStyle ) ) );

      ColumnBase.AutoFilterControlStyleProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceAutoFilterControlStyle ) ) );

      ColumnBase.CanBeCurrentWhenReadOnlyProperty.OverrideMetadata( typeof( MergedColumn ), new PropertyMetadata( false, null, OnCoerceCanBeCurrentWhenReadOnly ) );

      ColumnBase.GroupDescriptionProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceGroupDescription ) ) );
      ColumnBase.GroupConfigurationProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceGroupConfiguration ) ) );
      // ReadOnly is added with a default of true. Because its coerce callback throws on any set, a
      // MergedColumn reports read-only.
      ColumnBase.ReadOnlyProperty.AddOwner( typeof( MergedColumn ), new PropertyMetadata( true, null, OnCoerceReadOnly ) );
      ColumnBase.OverrideReadOnlyForInsertionProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceOverrideReadOnlyForInsertion ) ) );

      ColumnBase.DefaultCultureProperty.OverrideMetadata( typeof( MergedColumn ), new PropertyMetadata( null, null, OnCoerceDefaultCulture ) );

      ColumnBase.FilteringDistinctValuesProperty.OverrideMetadata( typeof( MergedColumn ), new FrameworkPropertyMetadata( null, new CoerceValueCallback( OnCoerceFilteringDistinctValues ) ) );

      // CellSpanningDirection defaults to None here, and any attempt to set it throws.
      ColumnBase.CellSpanningDirectionProperty.OverrideMetadata( typeof( MergedColumn ), new PropertyMetadata( CellSpanningDirection.None, null, OnCoerceCellSpanningDirection ) );
    }
    
    /// <summary>
    /// Creates the child collection and an empty visible-child collection. It starts name lookups
    /// on the ChildColumnNames string, then subscribes weakly to child collection changes. Those
    /// changes arrive through OnReceiveWeakEvent, which switches lookups over to the collection.
    /// </summary>
    public MergedColumn()
    {
      m_childColumns = new ObservableColumnCollection();
      // Wraps a separate empty collection of its own, so VisibleChildColumns never exposes
      // m_childColumns directly.
      m_visibleChildColumns = new ReadOnlyColumnCollection( new ObservableColumnCollection() );
      m_getChildColumnNames = this.GetChildColumnNames;

      CollectionChangedEventManager.AddListener( m_childColumns, this );
    }

    public MergedHeader ParentMergedHeader
    {
      get
      {
        return m_parentMergedHeader;
      }
      internal set
      {
        // Skips the assignment and the notification when the same header instance is set again.
        if( ReferenceEquals( value, m_parentMergedHeader ) )
          return;

        m_parentMergedHeader = value;

        this.OnPropertyChanged( ParentMergedHeaderPropertyName );
      }
    }

    #region Properties

    /// <summary>
    /// This override and the three after it only delegate to the base. The attributes hide them
    /// from designers and IntelliSense without changing their behaviour.
    /// </summary>
    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    public override bool AllowSort
    {
      get
      {
        return base.AllowSort;
      }
      set
      {
        base.AllowSort = value;
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    public override bool AllowGroup
    {
      get
      {
        return base.AllowGroup;
      }
      set
      {
        base.AllowGroup = value;
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    public override bool AllowAutoFilter
    {
      get
      {
        return base.AllowAutoFilter;
      }
      set
      {
        base.AllowAutoFilter = value;
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    public override bool AllowAdvancedFilter
    {
      get
      {
        return base.AllowAdvancedFilter;
      }
      set
      {
        base.AllowAdvancedFilter = value;
      }
    }


    /// <summary>
    /// This and the following getter-only members hide the ColumnBase properties of the same name,
    /// so code typed as MergedColumn sees no setter. Setting through a ColumnBase reference still
    /// reaches the throwing coerce callback.
    /// </summary>
    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public string CellContentStringFormat
    {
      get
      {
        return base.CellContentStringFormat;
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public DataTemplate CellContentTemplate
    {
      get
      {
        return base.CellContentTemplate;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public DataTemplateSelector CellContentTemplateSelector
    {
      get
      {
        return base.CellContentTemplateSelector;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public SortDirection SortDirection
    {
      get
      {
        return base.SortDirection;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public SortDirectionCycleCollection SortDirectionCycle
    {
      get
      {
        return base.SortDirectionCycle;
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    public int SortIndex
    {
      get
      {
        return base.SortIndex;
      }
    }

    /// <summary>
    /// Get is public, but set is internal to the assembly. It is the only path that can change
    /// Width without an exception.
    /// </summary>
    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public new ColumnWidth Width
    {
      get
      {
        return base.Width;
      }
      internal set
      {
        // The flag must be raised before base.Width is assigned, because OnCoerceWidth checks it
        // during that assignment. It is lowered right after, so outside sets still throw.
        m_isInternalySettingWidth = true;
        base.Width = value;
        m_isInternalySettingWidth = false;
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public new double MinWidth
    {
      get
      {
        return base.MinWidth;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public new double MaxWidth
    {
      get
      {
        return base.MaxWidth;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public string GroupValueStringFormat
    {
      get
      {
        return base.GroupValueStringFormat;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public DataTemplate GroupValueTemplate
    {
      get
      {
        return base.GroupValueTemplate;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public DataTemplateSelector GroupValueTemplateSelector
    {
      get
      {
        return base.GroupValueTemplateSelector;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public CellEditor CellEditor
    {
      get
      {
        return base.CellEditor;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public CellEditorSelector CellEditorSelector
    {
      get
      {
        return base.CellEditorSelector;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public CellEditorDisplayConditions CellEditorDisplayConditions
    {
      get
      {
        return base.CellEditorDisplayConditions;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public Collection<CellValidationRule> CellValidationRules
    {
      get
      {
        return base.CellValidationRules;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public new Style CellErrorStyle
    {
      get
      {
        return base.CellErrorStyle;
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    [Browsable( false )]
    public bool HasValidationError
    {
      get
      {
        return base.HasValidationError;
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public Style AutoFilterControlStyle
    {
      get
      {
        return base.AutoFilterControlStyle;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public Style FilterExpressionEditorStyle
    {
      get
      {
        return base.FilterExpressionEditorStyle;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool CanBeCurrentWhenReadOnly
    {
      get
      {
        return base.CanBeCurrentWhenReadOnly;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public GroupDescription GroupDescription
    {
      get
      {
        return base.GroupDescription;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public new GroupConfiguration GroupConfiguration
    {
      get
      {
        return base.GroupConfiguration;
      }
    }

    /// <summary>
    /// The setter has an empty body, so assignments are silently ignored and reads return whatever
    /// the base reports.
    /// </summary>
    public override bool IsMainColumn
    {
      get
      {
        return base.IsMainColumn;
      }
      set
      {
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public override bool ReadOnly
    {
      get
      {
        return base.ReadOnly;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public bool OverrideReadOnlyForInsertion
    {
      get
      {
        return base.OverrideReadOnlyForInsertion;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public IValueConverter DisplayedValueConverter
    {
      get
      {
        return base.DisplayedValueConverter;
      }
    }


    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public object DisplayedValueConverterParameter
    {
      get
      {
        return base.DisplayedValueConverterParameter;
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public CultureInfo DisplayedValueConverterCulture
    {
      get
      {
        return base.DisplayedValueConverterCulture;
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public new CultureInfo DefaultCulture
    {
      get
      {
        return base.DefaultCulture;
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public System.Collections.IEnumerable FilteringDistinctValues
    {
      get
      {
        return base.FilteringDistinctValues;
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public new CellSpanningDirection CellSpanningDirection
    {
      get
      {
        return base.CellSpanningDirection;
      }
    }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public override ColumnBase PreviousVisibleColumn
    {
      get
      {
        // A column with no parent header has no siblings to step back to.
        if( this.ParentMergedHeader == null )
          return null;

        // Merged columns are kept in a linked list ordered by visible position. The walk below
        // goes backward from this column's node and skips hidden ones. For example, with the list
        // A, B (hidden), C, asking from C returns A, and asking from A returns null.
        var mergedColumns = this.ParentMergedHeader.MergedColumnsByVisiblePosition;
        if( mergedColumns.Count == 0 )
          return null;

        var node = mergedColumns.Find( this ).Previous;
        while( node != null )
        {
          var column = node.Value;

          if( column.Visible )
            return column;

          node = node.Previous;
        }

        return null;
      }
    }

    internal override ColumnBase NextVisibleColumn
    {
      get
      {
        // Mirrors PreviousVisibleColumn, but walks forward through the header's list.
        if( this.ParentMergedHeader == null )
          return null;

        var mergedColumns = this.ParentMergedHeader.MergedColumnsByVisiblePosition;
        var node = mergedColumns.Find( this );

        // Find returns null when this column is not in the list. In that case the loop is skipped
        // and the result is null.
        if( node != null )
          node = node.Next;

        while( node != null )
        {
          var column = node.Value;

          if( column.Visible )
            return column;

          node = node.Next;
        }

        return null;
      }
    }

    #endregion
       
    /// <summary>
    /// A space-separated list of child field names. Setting it raises OnChildColumnNamesChanged,
    /// which makes this string the source for later name lookups.
    /// </summary>
    public string ChildColumnNames
    {
      get
      {
        return (string)this.GetValue( ChildColumnNamesProperty );
      }
      set
      {
        this.SetValue( ChildColumnNamesProperty, value );
      }
    }

    /// <summary>
    /// Null or empty text gives an empty sequence, so callers never see null. Any other text is
    /// handed to ChildColumnNamesParser.
    /// </summary>
    internal static IEnumerable<string> GetChildColumnNames( string value )
    {
      return string.IsNullOrEmpty( value ) ? Enumerable.Empty<string>() : ChildColumnNamesParser.Parse( value );
    }

    /// <summary>
    /// Builds the text form of a name list. Null and empty names are skipped, and the rest are
    /// joined with single spaces. For example, ["Name", "Unit Price", "", "ID"] becomes Name "Unit
    /// Price" ID. The result is null when names is null or when no name was appended.
    /// </summary>
    internal static string CreateChildColumnNames( IEnumerable<string> names )
    {
      if( names == null )
        return null;

      var sb = new StringBuilder();

      foreach( var name in names )
      {
        if( string.IsNullOrEmpty( name ) )
          continue;

        if( sb.Length > 0 )
          sb.Append( " " );

        // [\W] matches any character that is not a letter, digit or underscore, such as a space or
        // hyphen. Such names are wrapped in double quotes so that a name containing the space
        // separator stays one quoted token.
        if( Regex.Match( name, @"[\W]" ).Success )
        {
          sb.Append( "\"" ).Append( name ).Append( "\"" );
        }
        else
        {
          sb.Append( name );
        }
      }

      return sb.Length > 0 ? sb.ToString() : null;
    }

    /// <summary>
    /// Any change to ChildColumnNames points name lookups back at the string. This applies whether
    /// the change comes from user code or from SetChildColumnNames.
    /// </summary>
    private static void OnChildColumnNamesChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var column = sender as MergedColumn;

      if( column == null )
        return;

      // The delegate is recreated on each change. It reads the property when invoked, so it always
      // sees the current text.
      column.m_getChildColumnNames = column.GetChildColumnNames;
    }

    private IEnumerable<string> GetChildColumnNames()
    {
      return GetChildColumnNames( this.ChildColumnNames );
    }

    /// <summary>
    /// Normalises the names to text before writing. An empty result clears the property to null.
    /// Matching text is not rewritten, so no change callback is raised when nothing differs.
    /// </summary>
    private void SetChildColumnNames( IEnumerable<string> names )
    {
      string text = CreateChildColumnNames( names );

      if( string.IsNullOrEmpty( text ) )
      {
        this.ChildColumnNames = null;
      }
      else if( !string.Equals( text, this.ChildColumnNames ) )
      {
        this.ChildColumnNames = text;
      }
    }

    /// <summary>
    /// Registered without a default value, so ChildColumnNames starts as null and
    /// GetChildColumnNames initially yields nothing.
    /// </summary>
    public static readonly DependencyProperty ChildColumnNamesProperty = DependencyProperty.Register(
      "ChildColumnNames",
      typeof( string ),
      typeof( MergedColumn ),
      new PropertyMetadata( new PropertyChangedCallback( OnChildColumnNamesChanged ) )
    );


    public ObservableColumnCollection ChildColumns
    {
      get
      {
        return m_childColumns;
      }
    }

    /// <summary>
    /// Any add, remove, move, replace or reset in ChildColumns makes the collection the source for
    /// later name lookups.
    /// </summary>
    private void OnChildColumnsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      m_getChildColumnNames = this.GetChildColumnNamesFromCollection;
    }

    /// <summary>
    /// An iterator, so FieldName values are read when the sequence is enumerated, not when this
    /// method is called. Names come out in collection order and may include null or empty ones,
    /// which CreateChildColumnNames later skips.
    /// </summary>
    private IEnumerable<string> GetChildColumnNamesFromCollection()
    {
      if( m_childColumns == null )
        yield break;

      foreach( var column in m_childColumns )
      {
        yield return column.FieldName;
      }
    }

    public ReadOnlyColumnCollection VisibleChildColumns
    {
      get
      {
        return m_visibleChildColumns;
      }
    }

    internal ColumnBase FirstVisibleChildColumn { get; set; }
    internal ColumnBase LastVisibleChildColumn { get; set; }

    /// <summary>
    /// Asks each child whose width is not fixed for its fitted width and applies it when the result
    /// is above -1. For example, a child fitting to 120 gets Width 120, while a child returning -1
    /// keeps its width. Children with fixed widths are left untouched.
    /// </summary>
    public override double GetFittedWidth()
    {
      foreach( ColumnBase column in m_childColumns )
      {
        if( !column.HasFixedWidth )
        {
          double newWidth = column.GetFittedWidth();

          if( newWidth > -1 )
            column.Width = newWidth;
        }
      }

      //Returning -1 to tell the caller: "Do not set the width of the MergedColumn because it is calculated by the child columns.
      return -1;
    }

    /// <summary>
    /// Handles collection changes coming from m_childColumns and lets the base see every event. The
    /// result is true if either this class or the base handled it.
    /// </summary>
    protected override bool OnReceiveWeakEvent( Type managerType, Object sender, EventArgs e )
    {
      bool handled = true;

      if( managerType == typeof( CollectionChangedEventManager ) )
      {
        if( sender == m_childColumns )
        {
          // The cast through object converts the general EventArgs to the collection-change
          // arguments that CollectionChangedEventManager delivers.
          this.OnChildColumnsCollectionChanged( sender, (NotifyCollectionChangedEventArgs)(object)e );
        }
      }
      else
      {
        // Only events from other managers are reported as unhandled here, leaving the decision to
        // the base result.
        handled = false;
      }

      return base.OnReceiveWeakEvent( managerType, sender, e ) || handled;
    }
    
    /// <summary>
    /// Returns names from whichever form changed most recently. Example: if ChildColumnNames is set
    /// to "A B" and a column is then added to ChildColumns, this returns the collection's field
    /// names, not A and B.
    /// </summary>
    internal IEnumerable<string> GetMostRecentChildColumnNames()
    {
      return m_getChildColumnNames();
    }

    /// <summary>
    /// Rewrites ChildColumnNames from the collection and keeps the collection as the lookup source
    /// afterwards.
    /// </summary>
    internal void SetChildColumnNamesFromChildColumns()
    {
      this.UpdateChildColumnNames( this.GetChildColumnNamesFromCollection );
    }

    /// <summary>
    /// Re-syncs the string from the current source. The ?? fallback covers a null delegate by
    /// reading the string. When the string is the source, this rewrites it in the normalised form
    /// CreateChildColumnNames produces.
    /// </summary>
    internal void UpdateChildColumnNames()
    {
      this.UpdateChildColumnNames( m_getChildColumnNames ?? this.GetChildColumnNames );
    }

    /// <summary>
    /// Passes the drag-animation state to every child so the children move with the merged column.
    /// </summary>
    internal override void SetIsBeingDraggedAnimated( bool value )
    {
      base.SetIsBeingDraggedAnimated( value );

      foreach( ColumnBase column in this.ChildColumns )
      {
        column.SetIsBeingDraggedAnimated( value );
      }
    }

    /// <summary>
    /// Stores the manager on this column through TableflowView's attached property instead of
    /// calling the base. Each child then receives the same manager through its own override.
    /// </summary>
    internal override void SetColumnReorderingDragSourceManager( ColumnReorderingDragSourceManager value )
    {
      TableflowView.SetColumnReorderingDragSourceManager( this, value );

      foreach( var column in this.ChildColumns )
      {
        column.SetColumnReorderingDragSourceManager( value );
      }
    }

    /// <summary>
    /// Undoes SetColumnReorderingDragSourceManager in the same shape: it clears this column first,
    /// then each child.
    /// </summary>
    internal override void ClearColumnReorderingDragSourceManager()
    {
      TableflowView.ClearColumnReorderingDragSourceManager( this );

      foreach( var column in this.ChildColumns )
      {
        column.ClearColumnReorderingDragSourceManager();
      }
    }

    private static void OnFieldNameChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      MergedColumn column = ( sender as MergedColumn );
      column.Title = ( string )e.NewValue;
    }

    /// <summary>
    /// This and the similar callbacks below ignore the requested value and throw, which is how the
    /// static constructor blocks these properties.
    /// </summary>
    private static object OnCoerceCellContentStringFormat( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The CellContentStringFormat property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceCellContentTemplate( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The CellContentTemplate property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceCellContentTemplateSelector( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The CellContentTemplateSelector property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceSortDirectionCycle( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The SortDirectionCycle property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceWidth( DependencyObject sender, object requestedValue )
    {
      //Allowing the setting of the Width property internally.
      MergedColumn mergedColumn = ( sender as MergedColumn );

      // Only the internal Width setter raises this flag. Setting Width through a ColumnBase
      // reference, for example to 100, reaches the throw below.
      if( mergedColumn.m_isInternalySettingWidth )
        return requestedValue;
      else
        throw new InvalidOperationException( "The Width of a MergedColumn cannot be set. It is automatically calculated based on its ChildColumns." );
    }

    private static object OnCoerceMinWidth( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The MinWidth of a MergedColumn cannot be set. It is automatically calculated based on its ChildColumns." );
    }

    private static object OnCoerceMaxWidth( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The MaxWidth of a MergedColumn cannot be set. It is automatically calculated based on its ChildColumns." );
    }

    private static object OnCoerceGroupValueStringFormat( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The GroupValueStringFormat property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceGroupValueTemplate( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The GroupValueTemplate property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceGroupValueTemplateSelector( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The GroupValueTemplateSelector property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceCellEditor( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The CellEditor property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceCellEditorSelector( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The CellEditorSelector property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceCellEditorDisplayConditions( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The CellEditorDisplayConditions property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceCellErrorStyle( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The CellErrorStyle property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceAutoFilterControlStyle( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The AutoFilterControlStyle property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceCanBeCurrentWhenReadOnly( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The CanBeCurrentWhenReadOnly property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceGroupDescription( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The GroupDescription property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceGroupConfiguration( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The GroupConfiguration property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceReadOnly( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The ReadOnly property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceOverrideReadOnlyForInsertion( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The OverrideReadOnlyForInsertion property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceDefaultCulture( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The DefaultCulture property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceFilteringDistinctValues( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The FilteringDistinctValues property cannot be used on a MergedColumn." );
    }

    private static object OnCoerceCellSpanningDirection( DependencyObject sender, object requestedValue )
    {
      throw new InvalidOperationException( "The CellSpanningDirection property cannot be used on a MergedColumn." );
    }

    /// <summary>
    /// Writes ChildColumnNames from the names the given source yields; the source also decides
    /// where later calls to GetMostRecentChildColumnNames read
    /// from. Writing the text first raises OnChildColumnNamesChanged, which points
    /// m_getChildColumnNames at the text; the assignment after it must come last so the caller's
    /// choice is what remains.
    /// </summary>
    private void UpdateChildColumnNames( Func<IEnumerable<string>> source )
    {
      // source is invoked here to produce the text. The same delegate is invoked again on every
      // later GetMostRecentChildColumnNames call, so those calls get fresh results.
      this.SetChildColumnNames( source() );

      m_getChildColumnNames = source;
    }
    private MergedHeader m_parentMergedHeader;
    /// <summary>
    /// True only while the internal Width setter runs, and read only by OnCoerceWidth.
    /// </summary>
    private bool m_isInternalySettingWidth;
    private readonly ObservableColumnCollection m_childColumns = null;
    private readonly ReadOnlyColumnCollection m_visibleChildColumns = null;
    /// <summary>
    /// Points at either the string-based or the collection-based reader. The two change handlers
    /// and UpdateChildColumnNames switch it, and GetMostRecentChildColumnNames invokes it.
    /// </summary>
    private Func<IEnumerable<string>> m_getChildColumnNames;
  }
}
