/*
 * Edits one column's filter from a filter row: the cell's Content is bound either to the column's
 * item property FilterCriterion or to an internal FilterExpression string that is parsed into a
 * criterion and written back to that item property. PrepareContainer records the source collection
 * view and calls SetupContentBinding, which finds the item property for the column's field name
 * and lets UpdateContentBinding pick an editor template and binding. User edits mark the content
 * dirty and are pushed by UpdateSource, which runs from the ApplyFilter command, a delay timer, or
 * focus loss. Criterion changes made elsewhere arrive through FilterCriterionChanged and rewrite
 * FilterExpression, while the IsUpdatingFromExpression and IsUpdatingFromCriterion flags keep the
 * two directions from feeding each other. When the column has a DisplayedValueConverter, typed
 * text is matched against converted distinct values and turned into a criterion on the raw values.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Xceed.Utils.Wpf;
using Xceed.Wpf.DataGrid.Converters;
using Xceed.Wpf.DataGrid.FilterCriteria;
using Xceed.Wpf.DataGrid.ValidationRules;
using Xceed.Wpf.DataGrid.Views;
using Xceed.Utils.Collections;
using System.Text;
using System.Collections.Generic;

namespace Xceed.Wpf.DataGrid
{
  /// <summary>
  /// Declares, for template authors, a panel part for the apply-filter button and two visual states
  /// in the ApplyButtonStates group.
  /// </summary>
  [TemplatePart( Name = "PART_ApplyFilterButtonPanel", Type = typeof( Panel ) )]
  [TemplateVisualState( Name = "ApplyButtonVisible", GroupName = "ApplyButtonStates" )]
  [TemplateVisualState( Name = "ApplyButtonHidden", GroupName = "ApplyButtonStates" )]
  public class FilterCell : Cell
  {
    /// <summary>
    /// Reuses FilterRow's property through AddOwner, so one identifier serves both types;
    /// ClearContainer clears any local value so a recycled cell does not keep it.
    /// </summary>
    public static readonly DependencyProperty ClearFilterButtonVisibilityProperty = FilterRow.ClearFilterButtonVisibilityProperty.AddOwner( typeof( FilterCell ) );

    /// <summary>
    /// A null template makes UpdateContentBinding choose a default editor from the item property's
    /// data type; any change rebuilds the content binding.
    /// </summary>
    public static readonly DependencyProperty FilterEditorTemplateProperty =
      DependencyProperty.Register( "FilterEditorTemplate", typeof( DataTemplate ), typeof( FilterCell ), new FrameworkPropertyMetadata( null, OnFilterEditorTemplateChanged ) );

    /// <summary>
    /// Holds the text that text-box editors bind to; its change handler parses it into a criterion,
    /// and the criterion handlers write it back, guarded by the updating flags.
    /// </summary>
    internal static readonly DependencyProperty FilterExpressionProperty = DependencyProperty.Register( "FilterExpression", typeof( string ), typeof( FilterCell ), new FrameworkPropertyMetadata( string.Empty, OnFilterExpressionChanged ) );

    /// <summary>
    /// Read-only to callers; only SetHasFilter and ClearHasFilter change it, following whether the
    /// item property has a non-null FilterCriterion.
    /// </summary>
    private static readonly DependencyPropertyKey HasFilterPropertyKey = DependencyProperty.RegisterReadOnly( "HasFilter", typeof( bool ), typeof( FilterCell ), new FrameworkPropertyMetadata( false ) );
    public static readonly DependencyProperty HasFilterProperty = FilterCell.HasFilterPropertyKey.DependencyProperty;

    /// <summary>
    /// Set only through SourceCollectionView, which moves the weak listener on its ItemProperties
    /// collection so OnReceiveWeakEvent can rebind when item properties change.
    /// </summary>
    private DataGridCollectionViewBase m_sourceCollectionView;
    private DataGridItemPropertyBase m_itemProperty;
    /// <summary>
    /// The item property's data type with Nullable unwrapped, or typeof(object) when there is no
    /// type; it drives parsing, editor choice and ConvertBack targets.
    /// </summary>
    private Type m_itemPropertyDataType;
    /// <summary>
    /// Packs the FilterCellFlags booleans read and written through the private flag properties
    /// below.
    /// </summary>
    private BitVector32 m_flags = new BitVector32();

    /// <summary>
    /// Exists only while the row's ApplyFilterDelay is zero or more; when it is null, losing focus
    /// triggers UpdateSource instead.
    /// </summary>
    private WeakTimer m_updateSourceTimer;
    /// <summary>
    /// One-shot switch: set when a leading '=' is stripped on focus loss, then consumed by the next
    /// UpdateSource call, which returns without pushing anything.
    /// </summary>
    private Boolean m_preventSourceUpdate;
    /// <summary>
    /// Caches the criterion built while the validation rule checked the text, so the next call not
    /// coming from the rule gets it back once instead of rebuilding it; that call clears the cache.
    /// </summary>
    private FilterCriterion m_validationRuleFilterCriterion;
    /// <summary>
    /// The column's FilteringDistinctValues when a DisplayedValueConverter is in use; when set, it
    /// is used instead of the collection view's distinct values for the field.
    /// </summary>
    private IEnumerable m_displayedValueConverterDistinctValues = null;

    #region CTOR

    /// <summary>
    /// Sets up a cell that never edits an item value and that handles only the two filter commands.
    /// </summary>
    public FilterCell()
    {
      // The cell edits a filter, not a data value, so the regular editing path stays off;
      // GetCellEditor also returns null.
      this.ReadOnly = true;

      // Drops the bindings inherited from Cell so only ApplyFilter and ClearFilter are handled
      // here.
      this.CommandBindings.Clear();
      this.CommandBindings.Add( new CommandBinding( DataGridCommands.ApplyFilter, OnApplyFilterExecuted, OnApplyFilterCanExecute ) );
      this.CommandBindings.Add( new CommandBinding( DataGridCommands.ClearFilter, OnClearFilterExecuted, OnClearFilterCanExecute ) );
    }

    #endregion

    #region ClearFilterButtonVisibility Attached Property

    public ClearFilterButtonVisibility ClearFilterButtonVisibility
    {
      get
      {
        return ( ClearFilterButtonVisibility )this.GetValue( FilterCell.ClearFilterButtonVisibilityProperty );
      }
      set
      {
        this.SetValue( FilterCell.ClearFilterButtonVisibilityProperty, value );
      }
    }

    #endregion

    #region FilterEditorTemplate DependencyProperty Property

    public DataTemplate FilterEditorTemplate
    {
      get
      {
        return ( DataTemplate )this.GetValue( FilterCell.FilterEditorTemplateProperty );
      }
      set
      {
        this.SetValue( FilterCell.FilterEditorTemplateProperty, value );
      }
    }

    /// <summary>
    /// Rebuilds the content binding so the new template takes effect; SetupContentBinding returns
    /// early if the container is not prepared yet.
    /// </summary>
    private static void OnFilterEditorTemplateChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      FilterCell filterCell = sender as FilterCell;
      if( filterCell == null )
        return;

      filterCell.SetupContentBinding();
    }

    #endregion

    #region FilterExpression DependencyProperty Property

    internal string FilterExpression
    {
      get
      {
        return ( string )this.GetValue( FilterCell.FilterExpressionProperty );
      }
      set
      {
        this.SetValue( FilterCell.FilterExpressionProperty, value );
      }
    }

    /// <summary>
    /// Turns typed text into a criterion and assigns it to the item property, either by parsing
    /// against the item type or through the displayed-value converter path.
    /// </summary>
    private static void OnFilterExpressionChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      FilterCell filterCell = sender as FilterCell;

      if( filterCell == null )
        return;

      // Skips text written by UpdateFilterExpressionFromCriterion or
      // UpdateFilterExpressionFromConverter, otherwise the criterion's own text would be parsed
      // and assigned straight back.
      if( filterCell.IsUpdatingFromCriterion )
        return;

      string expression = e.NewValue as string;

      // Null, empty or whitespace text leaves criterion null, which clears the filter; for example
      // "  " trims to length 0.
      FilterCriterion criterion = null;
      if( !String.IsNullOrEmpty( expression ) )
      {
        expression = expression.Trim();
        if( expression.Length > 0 )
        {
          // Direct parsing uses the unwrapped item type, so "5" on an int? column is parsed as
          // Int32.
          if( filterCell.IsUsingFilterExpression )
          {
            if( !FilterCriterion.TryParse( expression, filterCell.m_itemPropertyDataType, CultureInfo.CurrentCulture, out criterion ) )
            {
            }
          }
          else
          {
            criterion = filterCell.BuildCriterionWithConverter( expression );
          }
        }
      }

      DataGridItemPropertyBase itemProperty = filterCell.ItemProperty;
      // Assigning only when the criterion differs avoids refiltering the view for an unchanged
      // filter.
      if( ( itemProperty != null ) && !object.Equals( itemProperty.FilterCriterion, criterion ) )
      {
        // While this flag is set, the FilterCriterionChanged handler raised by the assignment only
        // updates HasFilter and keeps the user's text instead of replacing it with the criterion's
        // normalized form.
        filterCell.IsUpdatingFromExpression = true;
        DataGridContext dataGridContext = DataGridControl.GetDataGridContext( filterCell );
        DataGridControl dataGridControl = ( dataGridContext != null ) ? dataGridContext.DataGridControl : null;
        if( dataGridControl != null )
        {
          // Assigning the criterion can refilter the whole view, so a wait cursor is shown around
          // it and always hidden in the finally block.
          dataGridControl.ShowWaitCursor();
        }
        try
        {
          itemProperty.FilterCriterion = criterion;
        }
        finally
        {
          if( dataGridControl != null )
          {
            dataGridControl.HideWaitCursor();
          }

          filterCell.IsUpdatingFromExpression = false;
        }
      }
    }

    /// <summary>
    /// Reacts to the item property's criterion changing, regenerating the shown text in the
    /// expression modes and otherwise only updating HasFilter.
    /// </summary>
    private void DataGridItemProperty_FilterCriterionChanged( object sender, EventArgs e )
    {
      DataGridContext dataGridContext = DataGridControl.GetDataGridContext( this );
      if( dataGridContext.DataGridControl.ItemsHost.IsAncestorOf( this ) )
      {
        // Any change from a FilterCriterion came from the editors within the item containers.
        // We only treat changes coming from the filter controls themselves.
        return;
      }

      // A content binding exists only once SetupContentBinding has run; the expression modes then
      // need their text rebuilt from the new criterion.
      BindingExpression bindingExpression = this.GetBindingExpression( FilterCell.ContentProperty );
      if( bindingExpression != null )
      {
        if( this.IsUsingFilterExpression )
        {
          this.UpdateFilterExpressionFromCriterion();
          return;
        }

        if ( this.IsUsingFilterExpressionWithConverter )
        {
          this.UpdateFilterExpressionFromConverter();
          return;
        }

        DataGridItemPropertyBase property = sender as DataGridItemPropertyBase;

        if ( ( property != null ) && ( property.FilterCriterion != null ) )
        {
          this.SetHasFilter( true );
        }
        else
        {
          this.ClearHasFilter();
        }
      }
      else
      {
        DataGridItemPropertyBase property = sender as DataGridItemPropertyBase;
        if ( ( property != null ) && ( property.FilterCriterion != null ) )
        {
          this.SetHasFilter( true );
        }
        else
        {
          this.ClearHasFilter();
        }
      }
    }

    /// <summary>
    /// Writes the criterion's text into FilterExpression with IsUpdatingFromCriterion set, so
    /// OnFilterExpressionChanged ignores the write.
    /// </summary>
    private void UpdateFilterExpressionFromCriterion()
    {
      this.IsUpdatingFromCriterion = true;
      FilterCriterion criterion = this.ItemProperty.FilterCriterion;
      if( criterion == null )
      {
        // When the criterion was cleared by the cell's own text, that text is left as typed rather
        // than blanked.
        if( !this.IsUpdatingFromExpression )
        {
          this.FilterExpression = string.Empty;
        }
        this.ClearHasFilter();
        this.IsUpdatingFromCriterion = false;
        return;
      }

      // When the criterion came from the user's text, that text stays as typed and only HasFilter
      // is updated.
      if( this.IsUpdatingFromExpression )
      {
        this.SetHasFilter( true );
        this.IsUpdatingFromCriterion = false;
        return;
      }

      this.FilterExpression = criterion.ToExpression( CultureInfo.CurrentCulture );
      this.SetHasFilter( true );
      this.IsUpdatingFromCriterion = false;
    }

    /// <summary>
    /// Builds displayed text for the current criterion by filtering the raw distinct values with it
    /// and converting the matches through the column's DisplayedValueConverter.
    /// </summary>
    private void UpdateFilterExpressionFromConverter()
    {
      this.IsUpdatingFromCriterion = true;
      FilterCriterion criterion = this.ItemProperty.FilterCriterion;
      if( criterion == null )
      {
        if( !this.IsUpdatingFromExpression )
        {
          this.FilterExpression = string.Empty;
        }
        this.ClearHasFilter();
        this.IsUpdatingFromCriterion = false;
        return;
      }

      if( this.IsUpdatingFromExpression )
      {
        this.SetHasFilter( true );
        this.IsUpdatingFromCriterion = false;
        return;
      }

      ObservableHashList filteringsDistinctValues = null;
      DataGridCollectionViewBase sourceCollectionView = this.SourceCollectionView;

      // this Concerns the displayedValueConverter using a field that does not come from the itemSource.
      if ( this.m_displayedValueConverterDistinctValues != null )
      {
        // Copies the column-provided values into a sorted hash list so they are handled like the
        // view's distinct values.
        filteringsDistinctValues = new ObservableHashList();
        foreach ( object value in this.m_displayedValueConverterDistinctValues )
        {
          filteringsDistinctValues.Add( value );
        }
        filteringsDistinctValues.Sort();
      }
      else if ( sourceCollectionView != null )
      {
        // Starts from the view's cached distinct values for the field, recomputing them when the
        // list is missing, empty or AutoFilterMode is None.
        filteringsDistinctValues = sourceCollectionView.DistinctValues[ this.FieldName ].InnerObservableHashList;

        if( ( filteringsDistinctValues == null ) || ( filteringsDistinctValues.Count == 0 ) || ( sourceCollectionView.AutoFilterMode == AutoFilterMode.None ) )
        {
          sourceCollectionView.RefreshDistinctValuesForField( this.ItemProperty );
          filteringsDistinctValues = sourceCollectionView.DistinctValues[ this.FieldName ].InnerObservableHashList;
        }
      }

      // With no values at all, an empty list makes GetExpression return an empty string, so the
      // criterion's own text is used below.
      if ( filteringsDistinctValues == null )
      {
        filteringsDistinctValues = new ObservableHashList();
      }

      // For example, raw values 1, 2, 3 shown as "Low", "Mid", "High" with a criterion matching 1
      // and 3 give "Low OR High".
      var strategy = this.GetExpression( criterion, filteringsDistinctValues );
      // When no distinct value matches, the criterion's own expression is shown instead of an
      // empty string.
      if ( !String.IsNullOrWhiteSpace( strategy ) )
      {
          this.FilterExpression = strategy;
      }
      else
      {
          string expression = criterion.ToExpression( CultureInfo.CurrentCulture );
          // Update the expression!
          this.FilterExpression = expression;
      }

      this.SetHasFilter( true );
      this.IsUpdatingFromCriterion = false;
    }

    /// <summary>
    /// Wraps the values in a throwaway view whose "." item property stands for each item itself, so
    /// the criterion is tested against each raw value.
    /// </summary>
    private string GetExpression( FilterCriterion filterCriterion, IEnumerable distinctValues )
    {
      DataGridCollectionView view = new DataGridCollectionView( distinctValues );
      view.ItemProperties[ "." ].FilterCriterion = filterCriterion;

      return BuildDisplayedValueFilterExpression( view );
    }

    /// <summary>
    /// Joins the converted text of every value passing the view's filter with " OR ", in the view's
    /// sorted order.
    /// </summary>
    private string BuildDisplayedValueFilterExpression( DataGridCollectionView distinctValuesCollectionView )
    {
      ColumnBase column = this.ParentColumn;
      IValueConverter displayedValueConverter = column.DisplayedValueConverter;
      Object displayedValueConverterParameter = column.DisplayedValueConverterParameter;
      CultureInfo displayedValueConverterCulture = column.GetCulture( column.DisplayedValueConverterCulture );

      string filterExpression = string.Empty;

      foreach ( object obj in distinctValuesCollectionView.GetSortedFilteredDataItems() )
      {
        string value = displayedValueConverter.Convert( obj, typeof( string ), displayedValueConverterParameter, displayedValueConverterCulture ).ToString();

        filterExpression += value + " OR ";
      }

      // Cuts from the last " OR" to the end, removing the trailing separator: "A OR B OR " becomes
      // "A OR B".
      if ( !string.IsNullOrWhiteSpace( filterExpression ) )
      {
        filterExpression = filterExpression.Remove( filterExpression.LastIndexOf( " OR" ) );
      }

      return filterExpression;
    }

    #endregion

    #region HasFilterProperty

    /// <summary>
    /// True while the bound item property has a filter criterion; ClearFilter is enabled from it.
    /// </summary>
    public Boolean HasFilter
    {
      get
      {
        return ( Boolean )this.GetValue( FilterCell.HasFilterProperty );
      }
    }

    private void SetHasFilter( Boolean value )
    {
      this.SetValue( FilterCell.HasFilterPropertyKey, value );
    }

    private void ClearHasFilter()
    {
      this.ClearValue( FilterCell.HasFilterPropertyKey );
    }

    #endregion HasFilterProperty

    #region CanBeRecycled Internal Property

    /// <summary>
    /// A cell with unapplied edits, or whose template or clear-button visibility comes from a value
    /// source that IsValueSourceHazardingCellRecycling rejects, is not reused.
    /// </summary>
    protected internal override bool CanBeRecycled
    {
      get
      {
        return ( !this.IsContentDirty
                 && !IsValueSourceHazardingCellRecycling( DependencyPropertyHelper.GetValueSource( this, FilterCell.FilterEditorTemplateProperty ) )
                 && !IsValueSourceHazardingCellRecycling( DependencyPropertyHelper.GetValueSource( this, FilterCell.ClearFilterButtonVisibilityProperty ) )
                 && base.CanBeRecycled );
      }
    }

    #endregion CanBeRecycled Internal Property

    #region Flags Private Properties

    /// <summary>
    /// Bit masks for m_flags; each private flag property reads or writes one of them.
    /// </summary>
    [Flags]
    private enum FilterCellFlags
    {
      IsContentDirty = 0x00000001,
      /// <summary>
      /// Content changes made while rebinding are not user edits and must not mark the content
      /// dirty.
      /// </summary>
      IsSettingUpContentBindingOrCellEditorContext = 0x00000002,
      /// <summary>
      /// Content changes caused by clearing the editor context are ignored entirely by
      /// OnContentChanged.
      /// </summary>
      IsClearingCellEditorContext = 0x00000004,
      /// <summary>
      /// Both mode flags are reset in UpdateContentBinding before at most one of them is set.
      /// </summary>
      IsUsingFilterExpression = 0x00000008,
      IsUsingFilterExpressionWithConverter = 0x00000010,
      /// <summary>
      /// Set while the cell's own text is being applied as a criterion.
      /// </summary>
      IsUpdatingFromExpression = 0x00000020,
      /// <summary>
      /// Set while FilterExpression is being rewritten from the criterion.
      /// </summary>
      IsUpdatingFromCriterion = 0x00000040,
    }

    private bool IsContentDirty
    {
      get
      {
        return this.m_flags[ ( int )FilterCellFlags.IsContentDirty ];
      }
      set
      {
        this.m_flags[ ( int )FilterCellFlags.IsContentDirty ] = value;
      }
    }

    private bool IsSettingUpContentBindingOrCellEditorContext
    {
      get
      {
        return this.m_flags[ ( int )FilterCellFlags.IsSettingUpContentBindingOrCellEditorContext ];
      }
      set
      {
        this.m_flags[ ( int )FilterCellFlags.IsSettingUpContentBindingOrCellEditorContext ] = value;
      }
    }

    private bool IsClearingCellEditorContext
    {
      get
      {
        return this.m_flags[ ( int )FilterCellFlags.IsClearingCellEditorContext ];
      }
      set
      {
        this.m_flags[ ( int )FilterCellFlags.IsClearingCellEditorContext ] = value;
      }
    }

    /// <summary>
    /// True when Content is bound to FilterExpression and the text is parsed directly against the
    /// item type, without a displayed-value converter.
    /// </summary>
    internal bool IsUsingFilterExpression
    {
      get
      {
        return this.m_flags[ ( int )FilterCellFlags.IsUsingFilterExpression ];
      }
      set
      {
        this.m_flags[ ( int )FilterCellFlags.IsUsingFilterExpression ] = value;
      }
    }

    /// <summary>
    /// True when FilterExpression text is matched against converted distinct values instead of
    /// being parsed directly.
    /// </summary>
    private bool IsUsingFilterExpressionWithConverter
    {
      get
      {
        return this.m_flags[ ( int )FilterCellFlags.IsUsingFilterExpressionWithConverter ];
      }
      set
      {
        this.m_flags[ ( int )FilterCellFlags.IsUsingFilterExpressionWithConverter ] = value;
      }
    }

    private bool IsUpdatingFromExpression
    {
      get
      {
        return this.m_flags[ ( int )FilterCellFlags.IsUpdatingFromExpression ];
      }
      set
      {
        this.m_flags[ ( int )FilterCellFlags.IsUpdatingFromExpression ] = value;
      }
    }

    private bool IsUpdatingFromCriterion
    {
      get
      {
        return this.m_flags[ ( int )FilterCellFlags.IsUpdatingFromCriterion ];
      }
      set
      {
        this.m_flags[ ( int )FilterCellFlags.IsUpdatingFromCriterion ] = value;
      }
    }

    #endregion Flags Private Properties

    #region SourceCollectionView Private Property

    /// <summary>
    /// Changing the view moves the weak ItemProperties listener; assigning the same view is a no-op
    /// so the listener is never added twice.
    /// </summary>
    private DataGridCollectionViewBase SourceCollectionView
    {
      get
      {
        return m_sourceCollectionView;
      }
      set
      {
        if( value == m_sourceCollectionView )
          return;

        if( m_sourceCollectionView != null )
        {
          CollectionChangedEventManager.RemoveListener( m_sourceCollectionView.ItemProperties, this );
        }

        m_sourceCollectionView = value;

        if( m_sourceCollectionView != null )
        {
          CollectionChangedEventManager.AddListener( m_sourceCollectionView.ItemProperties, this );
        }
      }
    }

    #endregion SourceCollectionView Private Property

    #region ItemProperty Private Property

    /// <summary>
    /// Moves the FilterCriterionChanged subscription to the new property and recomputes the data
    /// type used for parsing.
    /// </summary>
    private DataGridItemPropertyBase ItemProperty
    {
      get
      {
        return m_itemProperty;
      }
      set
      {
        if( value == m_itemProperty )
          return;

        if( m_itemProperty != null )
        {
          m_itemProperty.FilterCriterionChanged -= DataGridItemProperty_FilterCriterionChanged;
        }

        m_itemProperty = value;

        if( m_itemProperty != null )
        {
          m_itemProperty.FilterCriterionChanged += DataGridItemProperty_FilterCriterionChanged;

          // A null DataType becomes object; int? becomes Int32, so parsing and editor choice see
          // the underlying type.
          m_itemPropertyDataType = m_itemProperty.DataType ?? typeof( object );
          if( m_itemPropertyDataType.IsGenericType )
          {
            if( m_itemPropertyDataType.GetGenericTypeDefinition() == typeof( Nullable<> ) )
            {
              m_itemPropertyDataType = Nullable.GetUnderlyingType( m_itemPropertyDataType );
            }
          }
        }
        else
        {
          m_itemPropertyDataType = typeof( object );
        }
      }
    }

    #endregion ItemProperty Private Property

    /// <summary>
    /// Looks up the default style for FilterCell under the given view.
    /// </summary>
    protected internal override void PrepareDefaultStyleKey( ViewBase view )
    {
      ViewBase.SetDefaultStyleKey( this, view, typeof( FilterCell ), FilterCell.DefaultStyleKeyProperty );
    }

    /// <summary>
    /// No cell editor is used; the editing element comes from the ContentTemplate chosen in
    /// UpdateContentBinding.
    /// </summary>
    protected override CellEditor GetCellEditor()
    {
      return null;
    }

    #region Protected/Internal Methods

    /// <summary>
    /// Prepares once unless the container was virtualized or partially cleared, then rebinds to the
    /// grid's current source.
    /// </summary>
    protected internal override void PrepareContainer( DataGridContext dataGridContext, object item )
    {
      if( this.IsContainerPrepared && !this.IsContainerVirtualized && !this.IsContainerPartiallyCleared )
        return;

      base.PrepareContainer( dataGridContext, item );

      // The source view must be assigned before SetupContentBinding, which returns early without
      // one.
      this.EnsureCellEditorContext();

      this.SourceCollectionView = dataGridContext.ItemsSourceCollection as DataGridCollectionViewBase;

      this.SetupContentBinding();
    }

    protected internal override void ClearContainer()
    {
      base.ClearContainer();

      // Detaching first unsubscribes from the item property and the view's ItemProperties before
      // the rest of the cleanup runs.
      this.ItemProperty = null;
      this.SourceCollectionView = null;

      this.ClearValue( FilterCell.ClearFilterButtonVisibilityProperty );

      // The flag makes OnContentChanged ignore content changes caused by clearing the editor
      // context.
      this.IsClearingCellEditorContext = true;
      try
      {
        Cell.ClearCellEditorContext( this );
      }
      finally
      {
        this.IsClearingCellEditorContext = false;
      }

      // A negative delay stops and drops the timer; SetupContentBinding recreates it from the
      // row's delay.
      this.UpdateApplyFilterDelay( -1 );
    }

    /// <summary>
    /// Unsubscribes from the item property so a removed cell no longer receives
    /// FilterCriterionChanged.
    /// </summary>
    protected internal override void CleanUpOnRemove()
    {
      this.ItemProperty = null;

      base.CleanUpOnRemove();
    }

    #endregion Protected/Internal Methods

    #region Protected Methods

    /// <summary>
    /// Marks the content dirty only for user edits, then restarts the apply delay and lets the
    /// ApplyFilter command re-evaluate.
    /// </summary>
    protected override void OnContentChanged( object oldContent, object newContent )
    {
      if( this.IsClearingCellEditorContext )
        return;

      // null and "" count as equal here, so replacing one with the other does not mark the cell
      // dirty.
      if( !this.IsSettingUpContentBindingOrCellEditorContext && !AreContentsEquivalent( oldContent, newContent ) )
      {
        // Only make the IsContentDirty flag true when the content was changed manually (that we 
        // exclude the other changes when this will be updated by the data grid.
        this.IsContentDirty = true;
        this.RestartUpdateSourceTimer();

        // Update the CommandManager so that the ApplyFilter command can be fired if needed.
        CommandManager.InvalidateRequerySuggested();
      }

      base.OnContentChanged( oldContent, newContent );
    }

    /// <summary>
    /// Each keystroke postpones the delayed apply, so the filter runs only after typing pauses for
    /// the interval.
    /// </summary>
    protected override void OnPreviewKeyDown( System.Windows.Input.KeyEventArgs e )
    {
      this.RestartUpdateSourceTimer();
      base.OnPreviewKeyDown( e );
    }

    /// <summary>
    /// Forwards focus to the editor, moves back on Shift+Tab from a child, and makes the cell
    /// current when focus arrives from inside.
    /// </summary>
    protected override void OnGotKeyboardFocus( System.Windows.Input.KeyboardFocusChangedEventArgs e )
    {
      base.OnGotKeyboardFocus( e );

      if( e.OriginalSource == this )
      {
        // Navigate to the previous cell when the focus comes back from a child with Shift pressed
        if( TreeHelper.IsDescendantOf( e.OldFocus as DependencyObject, this ) && ( ( e.KeyboardDevice.Modifiers & ModifierKeys.Shift ) == ModifierKeys.Shift ) )
        {
          // Without moving to the previous element, focus returning to the cell would be pushed
          // back into its editor and Shift+Tab could not leave it.
          this.MoveFocus( new TraversalRequest( FocusNavigationDirection.Previous ) );
          return;
        }

        // Make sure the keyboard focus is shifted to the editing element
        FilterRow filterRow = this.ParentRow as FilterRow;
        if( filterRow != null )
        {
          filterRow.DispatchFocusToCellEditor( this );
        }
      }
      else
      {
        // We are getting focus while the FilterCell is not the current cell.  So we need
        // to make it so.
        DataGridContext dataGridContext = DataGridControl.GetDataGridContext( this );
        if( ( dataGridContext != null ) && ( dataGridContext.CurrentCell != this ) )
        {
          this.RefreshCurrent( dataGridContext );
        }
      }
    }

    protected override void OnLostKeyboardFocus( System.Windows.Input.KeyboardFocusChangedEventArgs e )
    {
      // For non-string types a leading '=' is dropped, so "=5" becomes "5"; the flag makes the
      // next UpdateSource call return without pushing.
      if ( this.Content != null && this.m_itemPropertyDataType != typeof ( string ) )
      {
        string content = this.Content.ToString();
        if ( !string.IsNullOrWhiteSpace( content ) )
        {
          if ( content[ 0 ] == '=' )
          {
            this.m_preventSourceUpdate = true;
            this.Content = content.Remove( 0, 1 );
          }
        }
      }

      // With no delay timer, leaving the cell applies the filter; the dispatcher defers the call
      // until the focus change has finished.
      if( this.m_updateSourceTimer == null )
      {
        this.Dispatcher.BeginInvoke( new Action( this.UpdateSource ) );
      }

      base.OnLostKeyboardFocus( e );

      // Nothing more to do when there are no unapplied edits.
      if( !this.IsContentDirty )
        return;

      // If the editing isn't within our row then we know the user is
      // navigating to another part of the grid, so we need to keep the
      // current item in synch.
      if( this.ParentRow.IsKeyboardFocusWithin == false )
      {
        // Use BeginInvoke because we're in the LostKeyboardFocus and we
        // need to let it run its course.
        this.Dispatcher.BeginInvoke( new Action( this.PreventLostFocus ) );
      }

      // Cleared here so ApplyFilter is disabled after leaving the cell.
      this.IsContentDirty = false;
    }

    /// <summary>
    /// A filter cell may always become the current cell, whatever the base rules say.
    /// </summary>
    internal override bool GetCalculatedCanBeCurrent()
    {
      return true;
    }

    /// <summary>
    /// Moves the weak listeners for distinct-value and foreign-key changes from the old column to
    /// the new one; only Column instances carry them.
    /// </summary>
    internal override void OnParentColumnChanged( ColumnBase oldColumn, ColumnBase newColumn )
    {
      base.OnParentColumnChanged( oldColumn, newColumn );

      Column oldColumnAsRealColumn = oldColumn as Column;
      if ( oldColumnAsRealColumn != null )
      {
        FilteringDistinctValuesNotifyCollectionChangedEventManager.RemoveListener( oldColumnAsRealColumn, this );

        if ( oldColumnAsRealColumn.ForeignKeyConfiguration != null )
        {
          ForeignKeyConfigNotifyCollectionChangedEventManager.RemoveListener( oldColumnAsRealColumn.ForeignKeyConfiguration, this );
        }
      }

      Column newCoumnAsRealColumn = newColumn as Column;
      if ( newCoumnAsRealColumn != null )
      {
        FilteringDistinctValuesNotifyCollectionChangedEventManager.AddListener( newCoumnAsRealColumn, this );

        if ( newCoumnAsRealColumn.ForeignKeyConfiguration != null )
        {
          ForeignKeyConfigNotifyCollectionChangedEventManager.AddListener( newCoumnAsRealColumn.ForeignKeyConfiguration, this );
        }
      }
    }

    #endregion Protected Methods

    #region Internal Methods

    /// <summary>
    /// Creates, retunes or removes the delay timer; it does not start it, RestartUpdateSourceTimer
    /// does.
    /// </summary>
    internal void UpdateApplyFilterDelay( int newDelay )
    {
      if( newDelay >= 0 )
      {
        if( m_updateSourceTimer == null )
        {
          m_updateSourceTimer = new WeakTimer();

          m_updateSourceTimer.Tick += this.OnUpdateSourceTimerElapsed;
        }

        // A delay of 0 becomes 1 ms; 500 stays 500 ms.
        m_updateSourceTimer.Interval = TimeSpan.FromMilliseconds( ( newDelay == 0 ) ? 1 : newDelay );
      }
      else
      {
        if( m_updateSourceTimer != null )
        {
          m_updateSourceTimer.Stop();

          m_updateSourceTimer.Tick -= this.OnUpdateSourceTimerElapsed;

          m_updateSourceTimer = null;
        }
      }
    }

    /// <summary>
    /// Turns displayed-value text into a criterion on raw values, using the same distinct-value
    /// source as UpdateFilterExpressionFromConverter.
    /// </summary>
    internal FilterCriterion BuildCriterionWithConverter( string expression, bool isFromValidationRule = false )
    {
      // Returns and clears the criterion the validation rule built, so the same text is not
      // matched twice; the expression passed in is not used then.
      if( !isFromValidationRule && m_validationRuleFilterCriterion != null )
      {
        FilterCriterion temp = m_validationRuleFilterCriterion;
        m_validationRuleFilterCriterion = null;
        return temp;
      }

      ObservableHashList filteringsDistinctValues = null;
      DataGridCollectionViewBase sourceCollectionView = this.SourceCollectionView;

      // this Concerns the displayedValueConverter using a field that does not come from the itemSource.
      if ( this.m_displayedValueConverterDistinctValues != null )
      {
        filteringsDistinctValues = new ObservableHashList();
        foreach ( object value in this.m_displayedValueConverterDistinctValues )
        {
          filteringsDistinctValues.Add( value );
        }
        filteringsDistinctValues.Sort();
      }
      else if ( sourceCollectionView != null )
      {
        // Cached distinct values are recomputed when missing, empty or when AutoFilterMode is
        // None.
        filteringsDistinctValues = sourceCollectionView.DistinctValues[ this.FieldName ].InnerObservableHashList;

        if( ( filteringsDistinctValues == null ) || ( filteringsDistinctValues.Count == 0 ) || ( sourceCollectionView.AutoFilterMode == AutoFilterMode.None ) )
        {
          sourceCollectionView.RefreshDistinctValuesForField( this.ItemProperty );
          filteringsDistinctValues = sourceCollectionView.DistinctValues[ this.FieldName ].InnerObservableHashList;
        }
      }

      if( filteringsDistinctValues == null )
      {
        filteringsDistinctValues = new ObservableHashList();
      }

      // A null result means the text did not parse or matched no displayed value.
      FilterCriterion criterion = this.ParseExpression( expression, filteringsDistinctValues );
      if ( criterion == null )
      {
          // No matching values found. We must return something that won't have any match.
          criterion = new ContainsFilterCriterion( new EmptyCriterionObject() );
      }
      
      // Only results built for the validation rule are cached; any other call leaves the cache
      // empty.
      if ( isFromValidationRule )
      {
        m_validationRuleFilterCriterion = criterion;
      }
      else
      {
        m_validationRuleFilterCriterion = null;
      }
      return criterion;
    }

    /// <summary>
    /// Parses the text as a string filter, applies it to the displayed values, maps matches back to
    /// raw values with ConvertBack, and parses the resulting raw expression against the item type.
    /// </summary>
    private FilterCriterion ParseExpression( string expression, IEnumerable distinctValues )
    {
      FilterCriterion criterion = FilterParser.TryParse( expression, typeof( string ), CultureInfo.CurrentCulture );

      if( criterion != null )
      {
        IEnumerable displayedDistinctValues = this.BuildDistinctDisplayedValues( distinctValues );
        DataGridCollectionView view = new DataGridCollectionView( displayedDistinctValues );
        view.ItemProperties[ "." ].FilterCriterion = criterion;

        expression = this.BuildActualValueFilterExpression( view );

        // No displayed value matched, so no raw expression can be built.
        if ( string.IsNullOrWhiteSpace( expression ) )
        {
          return null;
        }

        return FilterParser.TryParse( expression, this.m_itemPropertyDataType, CultureInfo.CurrentCulture );
      }

      return null;
    }

    /// <summary>
    /// Converts each distinct value to its displayed string; values the converter turns into null
    /// are dropped.
    /// </summary>
    private IEnumerable BuildDistinctDisplayedValues( IEnumerable distinctValues )
    {
      ColumnBase column = this.ParentColumn;
      IValueConverter displayedValueConverter = column.DisplayedValueConverter;
      Object displayedValueConverterParameter = column.DisplayedValueConverterParameter;
      CultureInfo displayedValueConverterCulture = column.GetCulture( column.DisplayedValueConverterCulture );

      List<string> displayedDistinctValues = new List<string>();
      foreach ( object obj in distinctValues )
      {
        object values = displayedValueConverter.Convert( obj, typeof(string), displayedValueConverterParameter, displayedValueConverterCulture );

        if( values != null )
        {
          displayedDistinctValues.Add( values.ToString() );
        }
      }

      return displayedDistinctValues;
    }

    /// <summary>
    /// Rebuilds a raw-value filter expression from the displayed values that passed the view's
    /// filter, using ConvertBack on each.
    /// </summary>
    private string BuildActualValueFilterExpression( DataGridCollectionView distinctValuesCollectionView )
    {
      ColumnBase column = this.ParentColumn;
      IValueConverter displayedValueConverter = column.DisplayedValueConverter;
      Object displayedValueConverterParameter = column.DisplayedValueConverterParameter;
      CultureInfo displayedValueConverterCulture = column.GetCulture( column.DisplayedValueConverterCulture );
      
      string filterExpression = string.Empty;


      // The helper keeps static state that persists between calls, so it is reset before each
      // build.
      FilterExpressionHelper.LastValue = long.MaxValue;
      FilterExpressionHelper.IsConsecutive = false;
      FilterExpressionHelper.GreaterThanAdded = false;

      // Integer-like item types are built by the helper, which can merge consecutive values into a
      // range.
      bool isIntValuePath = FilterExpressionHelper.GetIsIntValuePathType( this.m_itemPropertyDataType );

      if ( isIntValuePath )
      {
        foreach ( object obj in distinctValuesCollectionView.GetSortedFilteredDataItems() )
        {
          long value = System.Convert.ToInt64( displayedValueConverter.ConvertBack( obj, this.m_itemPropertyDataType, displayedValueConverterParameter, displayedValueConverterCulture ) );

          filterExpression = FilterExpressionHelper.BuildExpressionFromIntValue( filterExpression, value );
        }

        // A consecutive run is closed with an upper bound one past the last value: last value 7
        // appends " AND <8".
        if ( FilterExpressionHelper.IsConsecutive )
        {
          filterExpression += " AND <" + ( FilterExpressionHelper.LastValue + 1 ).ToString();
        }
      }
      else
      {
        // Other types join each non-null converted-back value with " OR ".
        foreach ( object obj in distinctValuesCollectionView.GetSortedFilteredDataItems() )
        {
          object value = displayedValueConverter.ConvertBack( obj, this.m_itemPropertyDataType, displayedValueConverterParameter, displayedValueConverterCulture );

          filterExpression += ( value != null ) ? value.ToString() + " OR " : "";
        }

        // Removes the trailing separator, so "a OR b OR " becomes "a OR b".
        if ( !string.IsNullOrWhiteSpace( filterExpression ) )
        {
          filterExpression = filterExpression.Remove( filterExpression.LastIndexOf( " OR" ) );
        }
      }

      return filterExpression;
    }

    #endregion Internal Methods

    #region Private Methods

    /// <summary>
    /// Makes this cell current in the grid, falling back to the context found from the element tree
    /// when none is given.
    /// </summary>
    private void RefreshCurrent( DataGridContext dataGridContext )
    {
      if( dataGridContext == null )
      {
        dataGridContext = DataGridControl.GetDataGridContext( this );
      }

      if( dataGridContext == null )
        return;

      Row row = this.ParentRow;
      object item = dataGridContext.GetItemFromContainer( row );

      // Rows in headers or footers have no data item, so the HeaderFooterItem's ContentTemplate
      // identifies the row instead.
      if( ( item == null ) && ( row.TemplatedParent is HeaderFooterItem ) )
      {
        item = ( ( HeaderFooterItem )ParentRow.TemplatedParent ).ContentTemplate;
      }

      if( item != null )
      {
        dataGridContext.SetCurrent( item, row, -1, this.ParentColumn, true, false, false, AutoScrollCurrentItemSourceTriggers.FocusChanged );
      }
    }

    /// <summary>
    /// Runs after focus has left the row, making this cell current again.
    /// </summary>
    private void PreventLostFocus()
    {
      this.RefreshCurrent( null );
    }

    private void OnApplyFilterExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      this.UpdateSource();
    }

    /// <summary>
    /// ApplyFilter is enabled only while there are unapplied edits.
    /// </summary>
    private void OnApplyFilterCanExecute( object sender, CanExecuteRoutedEventArgs e )
    {
      e.CanExecute = this.IsContentDirty;
    }

    /// <summary>
    /// Clears the text or criterion shown, then pushes that empty value so the filter is removed at
    /// once.
    /// </summary>
    private void OnClearFilterExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      this.Content = null;

      this.UpdateSource();
    }

    /// <summary>
    /// Handled stops the query from routing further once this cell has answered it.
    /// </summary>
    private void OnClearFilterCanExecute( object sender, CanExecuteRoutedEventArgs e )
    {
      e.CanExecute = this.HasFilter;
      e.Handled = true;
    }

    /// <summary>
    /// Treats null and the empty string as the same content; for example (null, "") is true, (null,
    /// "a") is false, and other pairs fall back to object.Equals.
    /// </summary>
    private static bool AreContentsEquivalent( object content1, object content2 )
    {
      // This is to take into account that there are many values that are 
      // considered equivalent empty strings
      string stringContent1 = content1 as string;
      string stringContent2 = content2 as string;

      if( stringContent1 == null )
      {
        if( stringContent2 != null )
          return String.IsNullOrEmpty( stringContent2 );
      }
      else if( stringContent2 == null )
        return String.IsNullOrEmpty( stringContent1 );

      return object.Equals( content1, content2 );
    }

    /// <summary>
    /// Pushes the cell's content through its binding to FilterExpression or FilterCriterion and
    /// reports any binding error as a cell validation error.
    /// </summary>
    private void UpdateSource()
    {
      // Consumes the one-shot skip set when a leading '=' was stripped.
      if( m_preventSourceUpdate )
      {
        m_preventSourceUpdate = false;
        return;
      }

      BindingExpression bindingExpression = this.GetBindingExpression( FilterCell.ContentProperty );
      // Dirty is cleared even when there is no binding, so ApplyFilter turns off.
      this.IsContentDirty = false;

      if( bindingExpression == null )
        return;

      bindingExpression.UpdateSource();

      FilterRow filterRow = this.ParentRow as FilterRow;
      if( filterRow != null )
      {
        // Lets the row re-evaluate its command states after the filter changed.
        filterRow.InvalidateRequerySuggested();
      }

      // If the content isn't valid, we need to create a CellValidationError that will wrap
      // the real error so it can be displayed.
      if( bindingExpression.HasError )
      {
        // The binding's error is wrapped so the cell can show it like other cell validation
        // errors.
        ValidationError bindingValidationError = bindingExpression.ValidationError;
        this.SetValidationError( new CellValidationError( null, this, bindingValidationError.ErrorContent, bindingValidationError.Exception ) );
      }
      else
      {
        this.SetValidationError( null );
      }
    }

    /// <summary>
    /// Stops the timer and restarts it only while edits are pending, so the interval is counted
    /// from the latest change.
    /// </summary>
    private void RestartUpdateSourceTimer()
    {
      if( m_updateSourceTimer == null )
        return;

      m_updateSourceTimer.Stop();

      if( this.IsContentDirty )
      {
        m_updateSourceTimer.Start();
      }
    }

    /// <summary>
    /// Stopping the timer gives one apply per pause in typing rather than repeated ticks.
    /// </summary>
    private void OnUpdateSourceTimerElapsed( object sender, EventArgs e )
    {
      WeakTimer timer = ( WeakTimer )sender;
      timer.Stop();

      this.UpdateSource();
    }

    /// <summary>
    /// Resolves the item property for the column and rebinds Content; it needs a prepared,
    /// non-virtualized container and a source view.
    /// </summary>
    private void SetupContentBinding()
    {
      if( !this.IsContainerPrepared || this.IsContainerVirtualized || this.IsContainerPartiallyCleared )
        return;

      DataGridCollectionViewBase sourceCollectionView = this.SourceCollectionView;
      if( sourceCollectionView == null )
        return;

      // Content changes made by rebinding must not be taken as user edits, so the flag is held
      // until the finally block.
      this.IsSettingUpContentBindingOrCellEditorContext = true;

      try
      {
        ColumnBase parentColumn = this.ParentColumn;

        // A column whose field name matches no item property gives null, which makes
        // UpdateContentBinding clear the binding and template.
        this.ItemProperty = ( parentColumn != null ) ? ItemsSourceHelper.GetItemPropertyFromProperty( sourceCollectionView.ItemProperties,
                                                                                                       parentColumn.FieldName )
                                                     : null;
        this.UpdateContentBinding();

        FilterRow filterRow = this.ParentRow as FilterRow;
        if( filterRow != null )
        {
          // The timer follows the row's ApplyFilterDelay; a negative delay leaves no timer.
          this.UpdateApplyFilterDelay( filterRow.ApplyFilterDelay );
        }
      }
      finally
      {
        this.IsSettingUpContentBindingOrCellEditorContext = false;
      }
    }

    /// <summary>
    /// Resets both expression modes and the converter values, then binds for a custom or default
    /// editor, or removes the binding when there is no item property.
    /// </summary>
    private void UpdateContentBinding()
    {
      this.m_displayedValueConverterDistinctValues = null;
      this.IsUsingFilterExpression = false;
      this.IsUsingFilterExpressionWithConverter = false;
      if( this.ItemProperty != null )
      {
        DataTemplate targetEditorTemplate = this.FilterEditorTemplate;

        if( targetEditorTemplate != null )
        {
          this.UpdateContentBindingWithTargetEditorTemplate( targetEditorTemplate );
        }
        else
        {
          this.UpdateContentBindingWithDefaultEditorTemplate();
        }
      }
      else
      {
        this.ClearHasFilter();
        if( BindingOperations.IsDataBound( this, FilterCell.ContentProperty ) )
        {
          BindingOperations.ClearBinding( this, FilterCell.ContentProperty );
        }

        this.ClearValue( FilterCell.ContentTemplateProperty );
      }
    }

    /// <summary>
    /// Uses the given template and binds to FilterCriterion two-way on focus loss, adding a
    /// converter for foreign keys or switching to FilterExpression when the column has a
    /// DisplayedValueConverter.
    /// </summary>
    private void UpdateContentBindingWithTargetEditorTemplate( DataTemplate editorTemplate )
    {
      DataGridItemPropertyBase itemProperty = this.ItemProperty;
      this.ContentTemplate = editorTemplate;

      if ( itemProperty.FilterCriterion == null )
      {
        this.ClearHasFilter();
      }
      else
      {
        this.SetHasFilter( true );
      }

      var binding = new Binding();
      binding.Source = itemProperty;
      binding.Path = new PropertyPath( DataGridItemPropertyBase.FilterCriterionPropertyName );
      binding.Mode = BindingMode.TwoWay;
      binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;

      Column parentColumn = this.ParentColumn as Column;

      if ( parentColumn != null )
      {
        ForeignKeyConfiguration foreignKeyConfiguration = parentColumn.ForeignKeyConfiguration;

        if( foreignKeyConfiguration != null )
        {

          // The default foreign-key criterion takes precedence, then a user converter, then a
          // text-box converter that needs the item data type.
          if( foreignKeyConfiguration.UseDefaultFilterCriterion )
          {
            binding.Converter = new FilterCriterionComboBoxToForeignKeyConverter();
          }
          else if( foreignKeyConfiguration.ForeignKeyValueConverter != null )
          {
            binding.Converter = foreignKeyConfiguration.ForeignKeyValueConverter;
            binding.ConverterParameter = foreignKeyConfiguration.ForeignKeyValueConverterParameter;
            binding.ConverterCulture = foreignKeyConfiguration.ForeignKeyValueConverterCulture;
          }
          else
          {
            // The configuration is shared with the column; the converter receives it as its
            // parameter and reads this type from it.
            foreignKeyConfiguration.ValuePathDataType = this.m_itemPropertyDataType;
            binding.Converter = new FilterCriterionTextBoxToForeignKeyConverter();
            binding.ConverterParameter = foreignKeyConfiguration;
          }
        }
        else if( parentColumn.DisplayedValueConverter != null )
        {
          //setup for parse and running converter again
          binding.Source = this;
          binding.Path = new PropertyPath( FilterCell.FilterExpressionProperty );
          binding.ValidationRules.Add( new FilterExpressionValidationRule( this.m_itemPropertyDataType, this ) );

          this.m_displayedValueConverterDistinctValues = parentColumn.FilteringDistinctValues;

          this.IsUsingFilterExpressionWithConverter = true;
          this.UpdateFilterExpressionFromConverter();
        }
      }


      BindingOperations.SetBinding( this, FilterCell.ContentProperty, binding );
    }

    /// <summary>
    /// Picks an editor by data type: a foreign-key combo or text box, a check box for Boolean, a
    /// text box for parseable types, otherwise a one-way display of the criterion.
    /// </summary>
    private void UpdateContentBindingWithDefaultEditorTemplate()
    {
      DataGridItemPropertyBase itemProperty = this.ItemProperty;
      Column parentColumn = this.ParentColumn as Column;
      ForeignKeyConfiguration foreignKeyConfiguration = parentColumn != null ? parentColumn.ForeignKeyConfiguration : null;

      if( itemProperty.FilterCriterion == null )
      {
        this.ClearHasFilter();
      }
      else
      {
        this.SetHasFilter( true );
      }

      Binding binding;

      if ( foreignKeyConfiguration != null )
      {
        binding = new Binding( DataGridItemPropertyBase.FilterCriterionPropertyName );
        binding.Source = itemProperty;
        binding.Mode = BindingMode.TwoWay;
        // Explicit means the criterion changes only when UpdateSource runs.
        binding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;

        if( foreignKeyConfiguration.UseDefaultFilterCriterion )
        {
          this.ContentTemplate = DefaultCellEditorSelector.FilterCriterionForeignKeyComboBoxTemplate;
          binding.Converter = new FilterCriterionComboBoxToForeignKeyConverter();
        }
        else
        {
          this.ContentTemplate = DefaultCellEditorSelector.FilterCriterionForeignKeyTextBoxTemplate;

          if( foreignKeyConfiguration.ForeignKeyValueConverter != null )
          {
            binding.Converter = foreignKeyConfiguration.ForeignKeyValueConverter;
            binding.ConverterParameter = foreignKeyConfiguration.ForeignKeyValueConverterParameter;
            binding.ConverterCulture = foreignKeyConfiguration.ForeignKeyValueConverterCulture;
          }
          else
          {
            foreignKeyConfiguration.ValuePathDataType = this.m_itemPropertyDataType;
            binding.Converter = new FilterCriterionTextBoxToForeignKeyConverter();
            binding.ConverterParameter = foreignKeyConfiguration;
          }
        }
      }
      else if ( this.m_itemPropertyDataType == typeof( Boolean ) )
      {
        // The converter maps the criterion to a nullable bool for the check box's three states.
        this.ContentTemplate = DefaultCellEditorSelector.FilterCriterionCheckBoxTemplate;
        binding = new Binding( DataGridItemPropertyBase.FilterCriterionPropertyName );
        binding.Source = itemProperty;
        binding.Mode = BindingMode.TwoWay;
        binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
        binding.Converter = new FilterCriterionToNullableBoolConverter();
      }
      else if( FilterCell.CanBeParsed( this.m_itemPropertyDataType ) )
      {
        // Parseable types edit FilterExpression as text; the text is then filled from the current
        // criterion by one of the two update methods below.
        this.ContentTemplate = DefaultCellEditorSelector.FilterCriterionTextBoxTemplate;
        binding = new Binding();
        binding.Path = new PropertyPath( FilterCell.FilterExpressionProperty );
        binding.Source = this;
        binding.Mode = BindingMode.TwoWay;
        binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
        binding.ValidationRules.Add( new FilterExpressionValidationRule( this.m_itemPropertyDataType, this ) );

        if( ( parentColumn != null ) && ( parentColumn.DisplayedValueConverter != null ) )
        {
          //setup for parse and running converter again
          this.m_displayedValueConverterDistinctValues = parentColumn.FilteringDistinctValues;
          this.IsUsingFilterExpressionWithConverter = true;
          this.UpdateFilterExpressionFromConverter();
        }
        else
        {
          this.IsUsingFilterExpression = true;
          this.UpdateFilterExpressionFromCriterion();
        }
      }
      else
      {
        // Types that cannot be parsed get no editor template and only show the criterion, one way.
        this.ClearValue( FilterCell.ContentTemplateProperty );
        binding = new Binding( DataGridItemPropertyBase.FilterCriterionPropertyName );
        binding.Source = itemProperty;
        binding.Mode = BindingMode.OneWay;
      }

      BindingOperations.SetBinding( this, FilterCell.ContentProperty, binding );
    }

    /// <summary>
    /// Accepts the listed primitives, string, or any type whose TypeConverter converts from string,
    /// such as an enum through its EnumConverter.
    /// </summary>
    private static Boolean CanBeParsed( Type dataType )
    {
      return typeof( string ).IsAssignableFrom( dataType )
             || ( dataType == typeof( Char ) )
             || ( dataType == typeof( DateTime ) )
             || ( dataType == typeof( Byte ) )
             || ( dataType == typeof( Int16 ) )
             || ( dataType == typeof( Int32 ) )
             || ( dataType == typeof( Int64 ) )
             || ( dataType == typeof( Single ) )
             || ( dataType == typeof( Double ) )
             || ( dataType == typeof( Decimal ) )
             || ( dataType == typeof( SByte ) )
             || ( dataType == typeof( UInt16 ) )
             || ( dataType == typeof( UInt32 ) )
             || ( dataType == typeof( UInt64 ) )
             || TypeDescriptor.GetConverter( dataType ).CanConvertFrom( typeof( string ) );
    }
    #endregion Private Methods

    /// <summary>
    /// Handles the three weak events this cell listens to and passes every event to the base class
    /// as well.
    /// </summary>
    protected override bool OnReceiveWeakEvent( Type managerType, object sender, EventArgs e )
    {
      bool handled = true;

      if( managerType == typeof( ForeignKeyConfigNotifyCollectionChangedEventManager ) )
      {
        // A changed foreign-key configuration re-pushes the current content through the binding.
        this.UpdateSource();
      }
      else if( managerType == typeof( FilteringDistinctValuesNotifyCollectionChangedEventManager ) )
      {
        // There is no change notification for the DistinctValues of the collection view,
        // so resetting the FilterExpression forces it to be evaluated again.
        string tempExpression = this.FilterExpression;

        // Setting empty first guarantees the restore is a real change, so the text is parsed again
        // against the new values; the empty value also goes through the handler and may clear the
        // criterion first.
        this.FilterExpression = String.Empty;
        this.FilterExpression = tempExpression;
      }
      else if( managerType == typeof( CollectionChangedEventManager ) )
      {
        DataGridItemPropertyCollection itemProperties = sender as DataGridItemPropertyCollection;

        if( itemProperties != null )
        {
          ColumnBase parentColumn = this.ParentColumn;

          DataGridItemPropertyBase oldProperties = this.ItemProperty;
          DataGridItemPropertyBase newProperties = ( parentColumn != null ) ? ItemsSourceHelper.GetItemPropertyFromProperty( itemProperties,
                                                                                                                        parentColumn.FieldName )
                                                      : null;

          // Rebinds only when the column's field now resolves to a different item property.
          if( oldProperties != newProperties )
          {
            this.SetupContentBinding();
          }
        }
      }
      else
      {
        handled = false;
      }

      // Reports the event as handled when either this class or the base class handled it.
      bool baseResult = base.OnReceiveWeakEvent( managerType, sender, e );

      return ( baseResult || handled );
    }
  }
}
