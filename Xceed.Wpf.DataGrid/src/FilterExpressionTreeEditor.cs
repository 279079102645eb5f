/*
 * Edits one column's filter criterion as a vertical stack of elements: either one relational
 * condition, or two relational conditions joined by And or Or. Up to four children (first operand,
 * logical operator, second operand and a notification control) are loaded from DataTemplates into
 * fixed slots during measuring. The loaded elements bind to private context objects rather than to
 * the criterion itself. Changes flow both ways: a new FilterCriterion value is taken apart into
 * the contexts, and any context change rebuilds a criterion and writes it back. Two guard objects
 * stop each direction from echoing into the other. A criterion that nests And or Or below its top
 * level can't be shown, so the operand elements are dropped and the notification template is shown
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Xceed.Utils.Collections;
using Xceed.Wpf.DataGrid.FilterCriteria;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid
{
  /// <summary>
  /// Children live in the four m_children slots rather than in a panel, so the element measures,
  /// arranges and enumerates its own visual and logical children; it also raises PropertyChanged
  /// for every dependency property change.
  /// </summary>
  public class FilterExpressionTreeEditor : FrameworkElement, INotifyPropertyChanged, IWeakEventListener
  {
    #region Static Members

    /// <summary>
    /// Built-in display texts keyed by criterion type; operator descriptions fall back to these
    /// when FilterOperatorsText has no entry for a type.
    /// </summary>
    private static readonly Dictionary<Type, string> FilterOperatorDescriptions;
    /// <summary>
    /// One description shared by all editors and placed first in every non-empty operator list; it
    /// is created without an OperatorType, so picking it makes CreateFilterCriterionFromOperand
    /// return null for that operand.
    /// </summary>
    private static readonly FilterExpressionOperatorDescription NullOperator;

    /// <summary>
    /// Slot indexes into m_children; visual and logical children are enumerated in this order,
    /// skipping empty slots, so these numbers are not the visual child indexes once a slot is
    /// empty.
    /// </summary>
    const int FirstOperandIndex = 0;
    const int LogicalOperatorIndex = 1;
    const int SecondOperandIndex = 2;
    const int NotificationControlIndex = 3;

    /// <summary>
    /// Most of these are added owners of FilterExpressionEditor's properties, so both classes share
    /// the same property identities; the four template properties belong to this class alone.
    /// </summary>
    public static readonly DependencyProperty DataTypeProperty;
    public static readonly DependencyProperty ColumnProperty;
    public static readonly DependencyProperty FilterCriterionProperty;
    public static readonly DependencyProperty LogicalOperatorTemplateProperty;
    public static readonly DependencyProperty OperandTemplateProperty;
    public static readonly DependencyProperty ValueTemplateProperty;
    public static readonly DependencyProperty NotDisplayableTemplateProperty;
    public static readonly DependencyProperty AndTextProperty;
    public static readonly DependencyProperty OrTextProperty;
    public static readonly DependencyProperty FilterCriterionNotDisplayableTextProperty;
    public static readonly DependencyProperty FilterOperatorsTextProperty;

    static FilterExpressionTreeEditor()
    {
      // Each of the nine criterion types offered by GetAvailableFilterOperators needs an entry
      // here, or CreateFilterOperator gives it an empty description.
      var filterOperatorDescriptions = new Dictionary<Type, string>();
      filterOperatorDescriptions.Add( typeof( GreaterThanFilterCriterion ), "Greater than" );
      filterOperatorDescriptions.Add( typeof( GreaterThanOrEqualToFilterCriterion ), "Greater than or equal to" );
      filterOperatorDescriptions.Add( typeof( LessThanFilterCriterion ), "Less than" );
      filterOperatorDescriptions.Add( typeof( LessThanOrEqualToFilterCriterion ), "Less than or equal to" );
      filterOperatorDescriptions.Add( typeof( StartsWithFilterCriterion ), "Starts with" );
      filterOperatorDescriptions.Add( typeof( EndsWithFilterCriterion ), "Ends with" );
      filterOperatorDescriptions.Add( typeof( ContainsFilterCriterion ), "Contains" );
      filterOperatorDescriptions.Add( typeof( EqualToFilterCriterion ), "Equals" );
      filterOperatorDescriptions.Add( typeof( DifferentThanFilterCriterion ), "Not equals" );

      FilterOperatorDescriptions = filterOperatorDescriptions;
      NullOperator = new FilterExpressionOperatorDescription();

      // AddOwner with new metadata attaches change callbacks for this type only, so the shared
      // property keeps its own behaviour on FilterExpressionEditor.
      DataTypeProperty = FilterExpressionEditor.DataTypeProperty.AddOwner( typeof( FilterExpressionTreeEditor ),
        new PropertyMetadata( OnDataTypeChanged ) );

      ColumnProperty = FilterExpressionEditor.ColumnProperty.AddOwner( typeof( FilterExpressionTreeEditor ),
        new PropertyMetadata( OnColumnChanged ) );

      FilterCriterionProperty = FilterExpressionEditor.FilterCriterionProperty.AddOwner(
        typeof( FilterExpressionTreeEditor ),
        new FrameworkPropertyMetadata( OnFilterCriterionChanged ) );

      LogicalOperatorTemplateProperty = DependencyProperty.Register( "LogicalOperatorTemplate", typeof( DataTemplate ),
        typeof( FilterExpressionTreeEditor ), new UIPropertyMetadata( OnLogicalOperatorTemplateChanged ) );

      OperandTemplateProperty = DependencyProperty.Register( "OperandTemplate", typeof( DataTemplate ),
        typeof( FilterExpressionTreeEditor ), new UIPropertyMetadata( OnOperandTemplateChanged ) );

      ValueTemplateProperty = DependencyProperty.Register( "ValueTemplate", typeof( DataTemplate ),
        typeof( FilterExpressionTreeEditor ), new UIPropertyMetadata( OnValueTemplateChanged ) );

      // Unlike the other templates this one states an explicit null default; with no template,
      // CreateNotificationControl loads nothing and a non-displayable criterion shows no children
      // at all.
      NotDisplayableTemplateProperty = DependencyProperty.Register( "NotDisplayableTemplate", typeof( DataTemplate ),
        typeof( FilterExpressionTreeEditor ), new UIPropertyMetadata( null, OnNotDisplayableTemplateChanged ) );

      AndTextProperty = FilterExpressionEditor.AndTextProperty.AddOwner( typeof( FilterExpressionTreeEditor ) );

      OrTextProperty = FilterExpressionEditor.OrTextProperty.AddOwner( typeof( FilterExpressionTreeEditor ) );

      FilterCriterionNotDisplayableTextProperty =
        FilterExpressionEditor.FilterCriterionNotDisplayableTextProperty.AddOwner(
          typeof( FilterExpressionTreeEditor ) );

      FilterOperatorsTextProperty = FilterExpressionEditor.FilterOperatorsTextProperty.AddOwner(
        typeof( FilterExpressionTreeEditor ), new UIPropertyMetadata( OnFilterOperatorsTextChanged ) );

      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( FilterExpressionTreeEditor ),
        new FrameworkPropertyMetadata( typeof( FilterExpressionTreeEditor ) ) );

      // Re-registers the parent grid property for this type so that entering or leaving a
      // DataGridControl re-selects the default style key for the grid's current view.
      DataGridControl.ParentDataGridControlPropertyKey.OverrideMetadata( typeof( FilterExpressionTreeEditor ),
        new FrameworkPropertyMetadata( OnParentDataGridControlChanged ) );
    }

    #endregion Static Members

    #region Private Members

    /// <summary>
    /// Starts true so that an editor with no FilterCriterion yet shows the editable form;
    /// UpdateContextFromFilterCriterion sets it on every criterion change.
    /// </summary>
    private bool m_isFilterCriterionDisplayable = true;
    /// <summary>
    /// EditTemplate of the cell editor chosen for the column or data type; an explicit
    /// ValueTemplate overrides it.
    /// </summary>
    private DataTemplate m_defaultValueTemplate;
    /// <summary>
    /// True when the chosen cell editor is the column's foreign key editor; it narrows the operator
    /// list to equality tests.
    /// </summary>
    private bool m_isForeignKey;
    /// <summary>
    /// Fixed four slots indexed by the constants above; a null slot means that child is not loaded.
    /// </summary>
    private readonly FrameworkElement[] m_children = new FrameworkElement[ 4 ];
    /// <summary>
    /// These context objects outlive every loaded element: templates are reloaded into them, so
    /// their values survive a template swap.
    /// </summary>
    private readonly LogicalOperatorContext m_logicalOperatorContext = new LogicalOperatorContext();
    private readonly OperandContext m_firstOperandContext = new OperandContext();
    private readonly OperandContext m_secondOperandContext = new OperandContext();
    /// <summary>
    /// Editor contexts given to operand elements through Cell.SetCellEditorContext; their column
    /// and content are bound in the constructor.
    /// </summary>
    private readonly OperandEditorContext m_firstOperandEditorContext = new OperandEditorContext();
    private readonly OperandEditorContext m_secondOperandEditorContext = new OperandEditorContext();
    /// <summary>
    /// One description per criterion type, owned by this instance, so descriptions changed by
    /// FilterOperatorsText affect only this editor.
    /// </summary>
    private readonly Dictionary<Type, FilterExpressionOperatorDescription> m_operators =
      new Dictionary<Type, FilterExpressionOperatorDescription>();
    /// <summary>
    /// The operator list for the current data type; it is edited in place so the read-only wrapper
    /// handed to both operand contexts stays the same object and raises change notifications.
    /// </summary>
    private readonly ObservableCollection<FilterExpressionOperatorDescription> m_operandOperators =
      new ObservableCollection<FilterExpressionOperatorDescription>();
    private readonly Binding m_filterColumnBinding;
    private readonly Binding m_andTextBinding;
    private readonly Binding m_orTextBinding;
    private readonly Binding m_notDisplayableTextBinding;
    /// <summary>
    /// Cleared by InvalidateTree; EnsureTree rebuilds the children on the next measure while it is
    /// false.
    /// </summary>
    private bool m_treeCreated;
    /// <summary>
    /// Holds the criterion this editor is itself assigning, and is non-null only during that
    /// assignment, so OnFilterCriterionChanged can recognise its own write and leave the contexts
    /// alone.
    /// </summary>
    private FilterCriterion m_preventUpdateContextFromFilterCriterion;
    /// <summary>
    /// True while the contexts are being filled from FilterCriterion, so the context change events
    /// raised meanwhile don't rebuild and reassign a criterion.
    /// </summary>
    private bool m_preventUpdateFilterCriterionFromContext;

    #endregion

    #region Constructors

    public FilterExpressionTreeEditor()
    {
      // Adding by OperatorType would throw on a repeated type; the nine yielded types are
      // distinct.
      foreach( FilterExpressionOperatorDescription description in GetAvailableFilterOperators() )
      {
        m_operators.Add( description.OperatorType, description );
      }

      // Each binding reads a dependency property of this editor, so the contexts follow later
      // changes of Column and the texts without extra code.
      m_filterColumnBinding = new Binding { Path = new PropertyPath( ColumnProperty ), Source = this };
      m_andTextBinding = new Binding { Path = new PropertyPath( AndTextProperty ), Source = this };
      m_orTextBinding = new Binding { Path = new PropertyPath( OrTextProperty ), Source = this };
      m_notDisplayableTextBinding = new Binding { Path = new PropertyPath( FilterCriterionNotDisplayableTextProperty ), Source = this };

      BindingOperations.SetBinding( m_firstOperandEditorContext, OperandEditorContext.ColumnProperty,
        m_filterColumnBinding );

      BindingOperations.SetBinding( m_secondOperandEditorContext, OperandEditorContext.ColumnProperty,
        m_filterColumnBinding );

      // The cell editor content follows each operand's Value, so the loaded value editor shows the
      // operand's current value.
      m_firstOperandEditorContext.ContentBinding = new Binding { Path = new PropertyPath( OperandContext.ValueProperty ), Source = m_firstOperandContext };
      m_secondOperandEditorContext.ContentBinding = new Binding { Path = new PropertyPath( OperandContext.ValueProperty ), Source = m_secondOperandContext };

      // Both operand contexts receive the same wrapper, so one update in UpdateOperandOperators
      // refreshes both operator pickers.
      ReadOnlyObservableCollection<FilterExpressionOperatorDescription> filterOperators =
        new ReadOnlyObservableCollection<FilterExpressionOperatorDescription>( m_operandOperators );

      m_firstOperandContext.FilterOperators = filterOperators;
      m_secondOperandContext.FilterOperators = filterOperators;

      BindingOperations.SetBinding( m_logicalOperatorContext, LogicalOperatorContext.AndTextProperty,
        m_andTextBinding );

      BindingOperations.SetBinding( m_logicalOperatorContext, LogicalOperatorContext.OrTextProperty,
        m_orTextBinding );

      // The empty property name subscribes to every property; the events come back through
      // OnReceiveWeakEvent, which dispatches by sender.
      PropertyChangedEventManager.AddListener( m_logicalOperatorContext, this, string.Empty );
      PropertyChangedEventManager.AddListener( m_firstOperandContext, this, string.Empty );
      PropertyChangedEventManager.AddListener( m_secondOperandContext, this, string.Empty );
    }

    #endregion

    #region Properties
    #region DataType

    public Type DataType
    {
      get
      {
        return ( Type )GetValue( DataTypeProperty );
      }
      set
      {
        SetValue( DataTypeProperty, value );
      }
    }

    /// <summary>
    /// DataType decides both the fallback cell editor and the operator list. The cell editor update
    /// may also change IsForeignKey, which rebuilds operators itself; the explicit call covers the
    /// case where IsForeignKey stays the same.
    /// </summary>
    protected virtual void OnDataTypeChanged( Type oldValue, Type newValue )
    {
      UpdateDefaultValueTemplate();
      UpdateOperandOperators();
    }

    private static void OnDataTypeChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var editor = sender as FilterExpressionTreeEditor;

      if( editor == null )
        return;

      editor.OnDataTypeChanged( ( Type )e.OldValue, ( Type )e.NewValue );
    }

    #endregion DataType

    #region Column

    public ColumnBase Column
    {
      get
      {
        return ( ColumnBase )GetValue( ColumnProperty );
      }
      set
      {
        SetValue( ColumnProperty, value );
      }
    }

    /// <summary>
    /// Moves the property change listener to the new column so later edits of its cell editor
    /// settings reach OnColumnPropertyChanged. The operator list only changes here if the foreign
    /// key state changes.
    /// </summary>
    protected virtual void OnColumnChanged( ColumnBase oldValue, ColumnBase newValue )
    {
      if( oldValue != null )
      {
        PropertyChangedEventManager.RemoveListener( oldValue, this, string.Empty );
      }

      if( newValue != null )
      {
        PropertyChangedEventManager.AddListener( newValue, this, string.Empty );
      }

      UpdateDefaultValueTemplate();
    }

    private static void OnColumnChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var editor = sender as FilterExpressionTreeEditor;

      if( editor == null )
        return;

      editor.OnColumnChanged( ( ColumnBase )e.OldValue, ( ColumnBase )e.NewValue );
    }

    #endregion Column

    #region FilterCriterion

    public FilterCriterion FilterCriterion
    {
      get
      {
        return ( FilterCriterion )GetValue( FilterCriterionProperty );
      }
      set
      {
        SetValue( FilterCriterionProperty, value );
      }
    }

    protected virtual void OnFilterCriterionChanged( FilterCriterion oldValue, FilterCriterion newValue )
    {
      // Skips the echo of this editor's own write: when newValue equals the criterion stored by
      // PreventUpdateContextFromFilterCriterion, the contexts already hold what the user entered
      // and must not be rewritten.
      if( m_preventUpdateContextFromFilterCriterion == null
        || !object.Equals( m_preventUpdateContextFromFilterCriterion, newValue ) )
      {
        // Filling the contexts raises their change events; the guard makes
        // UpdateFilterCriterionFromContext return at once instead of building a criterion from
        // half-updated contexts.
        using( PreventUpdateFilterCriterionFromContext() )
        {
          UpdateContextFromFilterCriterion();
        }

        // The displayable state or content may have changed, so children are rebuilt on the next
        // measure.
        InvalidateTree();
      }
    }

    private static void OnFilterCriterionChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var editor = sender as FilterExpressionTreeEditor;

      if( editor == null )
        return;

      editor.OnFilterCriterionChanged( ( FilterCriterion )e.OldValue, ( FilterCriterion )e.NewValue );
    }

    #endregion FilterCriterion

    #region LogicalOperatorTemplate

    public DataTemplate LogicalOperatorTemplate
    {
      get
      {
        return ( DataTemplate )GetValue( LogicalOperatorTemplateProperty );
      }
      set
      {
        SetValue( LogicalOperatorTemplateProperty, value );
      }
    }

    protected virtual void OnLogicalOperatorTemplateChanged( DataTemplate oldValue, DataTemplate newValue )
    {
      // The old element is dropped first because the Create methods return without loading while a
      // slot is filled.
      RefreshLogicalOperator();
    }

    private static void OnLogicalOperatorTemplateChanged( DependencyObject sender,
      DependencyPropertyChangedEventArgs e )
    {
      var editor = sender as FilterExpressionTreeEditor;

      if( editor == null )
        return;

      editor.OnLogicalOperatorTemplateChanged( ( DataTemplate )e.OldValue, ( DataTemplate )e.NewValue );
    }

    #endregion LogicalOperatorTemplate

    #region OperandTemplate

    public DataTemplate OperandTemplate
    {
      get
      {
        return ( DataTemplate )GetValue( OperandTemplateProperty );
      }
      set
      {
        SetValue( OperandTemplateProperty, value );
      }
    }

    protected virtual void OnOperandTemplateChanged( DataTemplate oldValue, DataTemplate newValue )
    {
      // Both operand slots share one template, so both are cleared and reloaded together.
      RefreshOperands();
    }

    private static void OnOperandTemplateChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var editor = sender as FilterExpressionTreeEditor;

      if( editor == null )
        return;

      editor.OnOperandTemplateChanged( ( DataTemplate )e.OldValue, ( DataTemplate )e.NewValue );
    }

    #endregion OperandTemplate

    #region ValueTemplate

    public DataTemplate ValueTemplate
    {
      get
      {
        return ( DataTemplate )GetValue( ValueTemplateProperty );
      }
      set
      {
        SetValue( ValueTemplateProperty, value );
      }
    }

    protected virtual void OnValueTemplateChanged( DataTemplate oldValue, DataTemplate newValue )
    {
      // Only takes effect while ValueTemplate is non-null or was just cleared; a null
      // ValueTemplate falls back to the cell editor's template.
      UpdateEffectiveValueTemplate();
    }

    private static void OnValueTemplateChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var editor = sender as FilterExpressionTreeEditor;

      if( editor == null )
        return;

      editor.OnValueTemplateChanged( ( DataTemplate )e.OldValue, ( DataTemplate )e.NewValue );
    }

    #endregion ValueTemplate

    #region NotDisplayableTemplate

    public DataTemplate NotDisplayableTemplate
    {
      get
      {
        return ( DataTemplate )GetValue( NotDisplayableTemplateProperty );
      }
      set
      {
        SetValue( NotDisplayableTemplateProperty, value );
      }
    }

    protected virtual void OnNotDisplayableTemplateChanged( DataTemplate oldValue, DataTemplate newValue )
    {
      RefreshNotificationControl();
    }

    private static void OnNotDisplayableTemplateChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var editor = sender as FilterExpressionTreeEditor;

      if( editor == null )
        return;

      editor.OnNotDisplayableTemplateChanged( ( DataTemplate )e.OldValue, ( DataTemplate )e.NewValue );
    }

    #endregion NotDisplayableTemplate

    #region AndText

    public object AndText
    {
      get
      {
        return GetValue( AndTextProperty );
      }
      set
      {
        SetValue( AndTextProperty, value );
      }
    }

    #endregion AndText

    #region OrText

    public object OrText
    {
      get
      {
        return GetValue( OrTextProperty );
      }
      set
      {
        SetValue( OrTextProperty, value );
      }
    }

    #endregion OrText

    #region FilterCriterionNotDisplayableText

    public object FilterCriterionNotDisplayableText
    {
      get
      {
        return GetValue( FilterCriterionNotDisplayableTextProperty );
      }
      set
      {
        SetValue( FilterCriterionNotDisplayableTextProperty, value );
      }
    }

    #endregion FilterCriterionNotDisplayableText

    #region FilterOperatorsText

    public IDictionary FilterOperatorsText
    {
      get
      {
        return ( IDictionary )GetValue( FilterOperatorsTextProperty );
      }
      set
      {
        SetValue( FilterOperatorsTextProperty, value );
      }
    }

    private void OnFilterOperatorsTextChanged( IDictionary oldValue, IDictionary newValue )
    {
      // Rewrites the Description of every operator of this editor in place; the shared
      // NullOperator is not in m_operators and is left untouched.
      UpdateFilterOperatorDescriptions();
    }

    private static void OnFilterOperatorsTextChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var editor = sender as FilterExpressionTreeEditor;

      if( editor == null )
        return;

      editor.OnFilterOperatorsTextChanged( ( IDictionary )e.OldValue, ( IDictionary )e.NewValue );
    }

    #endregion FilterOperatorsText

    /// <summary>
    /// Counts only filled slots, so it matches the enumeration used by GetVisualChild.
    /// </summary>
    protected override int VisualChildrenCount
    {
      get
      {
        return this.GetChildren().Count();
      }
    }

    protected override IEnumerator LogicalChildren
    {
      get
      {
        // A fresh enumerator over the live slot array, skipping empty slots.
        return new LogicalChildrenEnumerator( m_children );
      }
    }

    private DataTemplate DefaultValueTemplate
    {
      get
      {
        return m_defaultValueTemplate;
      }
      set
      {
        // Reference comparison avoids pushing the same template into the operand contexts again.
        if( ReferenceEquals( value, m_defaultValueTemplate ) )
          return;

        m_defaultValueTemplate = value;
        UpdateEffectiveValueTemplate();
      }
    }

    private DataTemplate EffectiveValueTemplate
    {
      get
      {
        // An explicit ValueTemplate wins; otherwise the cell editor's EditTemplate, which may also
        // be null.
        return ValueTemplate ?? DefaultValueTemplate;
      }
    }

    private void UpdateEffectiveValueTemplate()
    {
      DataTemplate template = EffectiveValueTemplate;
      m_firstOperandContext.ValueTemplate = template;
      m_secondOperandContext.ValueTemplate = template;
    }

    private bool IsForeignKey
    {
      get
      {
        return m_isForeignKey;
      }
      set
      {
        // Only a real change rebuilds the operator list, since foreign key columns offer a
        // narrower set.
        if( value == m_isForeignKey )
          return;

        m_isForeignKey = value;
        UpdateOperandOperators();
      }
    }

    private bool IsFilterCriterionDisplayable
    {
      get
      {
        return m_isFilterCriterionDisplayable;
      }
      set
      {
        // A change swaps between the operand form and the notification control, so the tree must
        // be rebuilt.
        if( value == m_isFilterCriterionDisplayable )
          return;

        m_isFilterCriterionDisplayable = value;
        InvalidateTree();
      }
    }

    private FrameworkElement LogicalOperator
    {
      get
      {
        return m_children[ LogicalOperatorIndex ];
      }
    }

    private FrameworkElement FirstOperand
    {
      get
      {
        return m_children[ FirstOperandIndex ];
      }
    }

    private FrameworkElement SecondOperand
    {
      get
      {
        return m_children[ SecondOperandIndex ];
      }
    }

    private FrameworkElement NotificationControl
    {
      get
      {
        return m_children[ NotificationControlIndex ];
      }
    }

    #endregion

    #region Overrides

    protected override Visual GetVisualChild( int index )
    {
      // Maps index n to the n-th filled slot. For example, with only the notification control
      // loaded, index 0 returns it and index 1 throws; negative indexes also throw.
      if( index >= 0 )
      {
        int remainingIndex = index;

        foreach( FrameworkElement element in this.GetChildren() )
        {
          if( remainingIndex == 0 )
            return element;

          remainingIndex--;
        }
      }

      throw new ArgumentOutOfRangeException( "index" );
    }

    protected override Size MeasureOverride( Size constraint )
    {
      // Children are created lazily here, so template or criterion changes take effect on the next
      // layout pass after InvalidateTree.
      this.EnsureTree();

      Size budget = new Size();
      Size notDisplayableSize = new Size();
      // Width is bounded by the constraint but height is unbounded because the children are
      // stacked and their heights summed.
      Size availableSize = new Size( constraint.Width, double.PositiveInfinity );

      // The hidden group is still measured, but against a zero size, so its desired size
      // contributes little or nothing to the total.
      if( this.IsFilterCriterionDisplayable )
      {
        // Width is the widest child and height the sum; operands of 24 and 24 around an operator
        // of 20 give a height of 68.
        budget = this.AggregateSize( budget, this.MeasureElement( this.FirstOperand, availableSize ) );
        budget = this.AggregateSize( budget, this.MeasureElement( this.LogicalOperator, availableSize ) );
        budget = this.AggregateSize( budget, this.MeasureElement( this.SecondOperand, availableSize ) );
        budget = this.AggregateSize( budget, this.MeasureElement( this.NotificationControl, notDisplayableSize ) );
      }
      else
      {
        budget = this.AggregateSize( budget, this.MeasureElement( this.FirstOperand, notDisplayableSize ) );
        budget = this.AggregateSize( budget, this.MeasureElement( this.LogicalOperator, notDisplayableSize ) );
        budget = this.AggregateSize( budget, this.MeasureElement( this.SecondOperand, notDisplayableSize ) );
        budget = this.AggregateSize( budget, this.MeasureElement( this.NotificationControl, availableSize ) );
      }

      return budget;
    }

    /// <summary>
    /// Arranges the children at their own desired sizes, not stretched to finalSize, and returns
    /// finalSize unchanged.
    /// </summary>
    protected override Size ArrangeOverride( Size finalSize )
    {
      Rect finalRect = new Rect();

      if( this.IsFilterCriterionDisplayable )
      {
        Point offset = new Point();
        // Each child is placed below the previous one: heights 24, 20 and 24 put them at Y 0, 24
        // and 44.
        offset.Y += this.ArrangeElement( this.FirstOperand, offset ).Height;
        offset.Y += this.ArrangeElement( this.LogicalOperator, offset ).Height;
        offset.Y += this.ArrangeElement( this.SecondOperand, offset ).Height;

        // An empty rectangle keeps the hidden control at zero size at the origin.
        this.ArrangeElement( this.NotificationControl, finalRect );
      }
      else
      {
        this.ArrangeElement( this.FirstOperand, finalRect );
        this.ArrangeElement( this.LogicalOperator, finalRect );
        this.ArrangeElement( this.SecondOperand, finalRect );

        // In the non-displayable case the notification control fills the whole area given to this
        // element.
        this.ArrangeElement( this.NotificationControl, new Rect( finalSize ) );
      }

      return finalSize;
    }

    protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      base.OnPropertyChanged( e );

      // Forwards every dependency property change as a PropertyChanged event named after the
      // property.
      this.OnPropertyChanged( e.Property.Name );
    }

    protected virtual void PrepareDefaultStyleKey( ViewBase view )
    {
      // Chooses the style key for the given view; view is null when the editor leaves a grid.
      ViewBase.SetDefaultStyleKey( this, view, typeof( FilterExpressionTreeEditor ),
        FrameworkElement.DefaultStyleKeyProperty );
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The fixed set of nine operators every editor starts with; the order here has no effect on
    /// what is offered, since GetUsableFilterCriterion picks from m_operators by type.
    /// </summary>
    private static IEnumerable<FilterExpressionOperatorDescription> GetAvailableFilterOperators()
    {
      yield return CreateFilterOperator( typeof( GreaterThanFilterCriterion ) );
      yield return CreateFilterOperator( typeof( GreaterThanOrEqualToFilterCriterion ) );
      yield return CreateFilterOperator( typeof( LessThanFilterCriterion ) );
      yield return CreateFilterOperator( typeof( LessThanOrEqualToFilterCriterion ) );
      yield return CreateFilterOperator( typeof( StartsWithFilterCriterion ) );
      yield return CreateFilterOperator( typeof( EndsWithFilterCriterion ) );
      yield return CreateFilterOperator( typeof( ContainsFilterCriterion ) );
      yield return CreateFilterOperator( typeof( EqualToFilterCriterion ) );
      yield return CreateFilterOperator( typeof( DifferentThanFilterCriterion ) );
    }

    private static FilterExpressionOperatorDescription CreateFilterOperator( Type operatorType )
    {
      FilterExpressionOperatorDescription description = new FilterExpressionOperatorDescription();
      description.OperatorType = operatorType;

      string text;

      // A type without a built-in text gets an empty description rather than null.
      if( !FilterOperatorDescriptions.TryGetValue( operatorType, out text ) )
      {
        text = null;
      }

      description.Description = text ?? string.Empty;

      return description;
    }

    /// <summary>
    /// Only the And and Or criteria count as logical; null counts as not logical, so an And with a
    /// missing side is still displayable.
    /// </summary>
    private static bool IsLogicalFilterCriterion( FilterCriterion filterCriterion )
    {
      return ( filterCriterion != null )
        && ( ( filterCriterion is AndFilterCriterion )
          || ( filterCriterion is OrFilterCriterion ) );
    }

    /// <summary>
    /// Reference types count as nullable along with Nullable&lt;T&gt;; the argument must not be
    /// null, and every caller checks that first.
    /// </summary>
    private static bool IsNullableType( Type type )
    {
      return ( type.IsValueType == false )
        || ( ( type.IsGenericType )
          && ( type.GetGenericTypeDefinition() == typeof( Nullable<> ) ) );
    }

    private static void OnParentDataGridControlChanged( DependencyObject sender,
      DependencyPropertyChangedEventArgs e )
    {
      FilterExpressionTreeEditor editor = sender as FilterExpressionTreeEditor;

      if( editor == null )
        return;

      // A null parent means the editor has left the grid, and PrepareDefaultStyleKey then receives
      // a null view.
      DataGridControl parentDataGridControl = ( DataGridControl )e.NewValue;
      ViewBase view = parentDataGridControl != null ? parentDataGridControl.GetView() : null;

      editor.PrepareDefaultStyleKey( view );
    }

    /// <summary>
    /// Empty slots report a zero size, so MeasureOverride can pass every slot without checking.
    /// </summary>
    private Size MeasureElement( UIElement element, Size constraint )
    {
      if( element == null )
        return new Size();

      element.Measure( constraint );

      return element.DesiredSize;
    }

    /// <summary>
    /// Places the child at offset with its own desired size and returns that size, which
    /// ArrangeOverride uses to step the next offset down.
    /// </summary>
    private Size ArrangeElement( UIElement element, Point offset )
    {
      if( element == null )
        return new Size();

      Size size = element.DesiredSize;
      element.Arrange( new Rect( offset, size ) );

      return size;
    }

    /// <summary>
    /// Unlike the point overload, this returns the area's size rather than the child's desired
    /// size.
    /// </summary>
    private Size ArrangeElement( UIElement element, Rect area )
    {
      if( element == null )
        return new Size();

      element.Arrange( area );

      return area.Size;
    }

    /// <summary>
    /// Stacking rule: for sizes (100, 24) and (80, 20) the result is (100, 44).
    /// </summary>
    private Size AggregateSize( Size finalSize, Size desiredSize )
    {
      return new Size( Math.Max( finalSize.Width, desiredSize.Width ),
        finalSize.Height + desiredSize.Height );
    }

    private void AddChild( FrameworkElement element, int index )
    {
      // The slot is filled before AddVisualChild so VisualChildrenCount and GetVisualChild already
      // see the new child.
      m_children[ index ] = element;
      this.AddLogicalChild( element );
      this.AddVisualChild( element );
    }

    private void RemoveChild( int index )
    {
      FrameworkElement element = m_children[ index ];

      if( element == null )
        return;

      // The slot is still filled while the child is detached, then cleared.
      this.RemoveVisualChild( element );
      this.RemoveLogicalChild( element );
      m_children[ index ] = null;
    }

    private IEnumerable<FrameworkElement> GetChildren()
    {
      return m_children.Where( item => item != null );
    }

    private void EnsureTree()
    {
      // Runs once per invalidation; InvalidateTree is the only place that clears the flag.
      if( m_treeCreated )
        return;

      m_treeCreated = true;

      DataTemplate logicalOperatorTemplate = LogicalOperatorTemplate;
      DataTemplate operandTemplate = OperandTemplate;
      // Despite its name, this flag is true when the operand form can't be shown: the criterion is
      // not displayable or a template is missing. The blocks below then set it to true if any
      // element fails to load.
      bool success =
        ( IsFilterCriterionDisplayable == false )
          || ( logicalOperatorTemplate == null )
          || ( operandTemplate == null );

      if( success == false )
      {
        // Only empty slots are loaded, so children that survived a partial refresh are kept; a
        // failed load stops the later loads.
        if( ( success == false ) && ( LogicalOperator == null ) )
        {
          success = ( CreateLogicalOperator( logicalOperatorTemplate, m_logicalOperatorContext ) == false );
        }

        if( ( success == false ) && ( FirstOperand == null ) )
        {
          success = ( CreateFirstOperand( operandTemplate, m_firstOperandContext, m_firstOperandEditorContext ) == false );
        }

        if( ( success == false ) && ( SecondOperand == null ) )
        {
          success = ( CreateSecondOperand( operandTemplate, m_secondOperandContext, m_secondOperandEditorContext ) == false );
        }
      }

      // Falling back removes every operand element, including any just loaded, and shows the
      // notification control, which may be absent if NotDisplayableTemplate is null.
      if( success )
      {
        this.ClearLogicalOperator();
        this.ClearFirstOperand();
        this.ClearSecondOperand();
        this.CreateNotificationControl( this.NotDisplayableTemplate );

        return;
      }

      this.ClearNotificationControl();
      // The contexts are refilled from the current criterion so newly loaded elements show its
      // values.
      this.UpdateContextFromFilterCriterion();
    }

    private bool CreateLogicalOperator( DataTemplate template, LogicalOperatorContext context )
    {
      // Returns false when there is no template, the slot is already filled, or the template's
      // root isn't a FrameworkElement; EnsureTree treats each of these as a load failure.
      if( template == null )
        return false;

      FrameworkElement element = m_children[ LogicalOperatorIndex ];

      if( element != null )
        return false;

      element = template.LoadContent() as FrameworkElement;

      if( element == null )
        return false;

      // The template binds against the logical operator context, whose mode binding writes back by
      // default.
      element.DataContext = context;

      this.AddChild( element, LogicalOperatorIndex );

      return true;
    }

    private bool CreateFirstOperand( DataTemplate template, OperandContext context,
      OperandEditorContext editorContext )
    {
      return this.CreateOperand( FirstOperandIndex, template, context, editorContext );
    }

    private bool CreateSecondOperand( DataTemplate template, OperandContext context,
      OperandEditorContext editorContext )
    {
      return this.CreateOperand( SecondOperandIndex, template, context, editorContext );
    }

    private bool CreateNotificationControl( DataTemplate template )
    {
      if( template == null )
        return false;

      FrameworkElement element = m_children[ NotificationControlIndex ];

      if( element != null )
        return false;

      element = template.LoadContent() as FrameworkElement;

      if( element == null )
        return false;

      // The notification element's DataContext is bound to FilterCriterionNotDisplayableText, so
      // the template shows that text and follows later changes of it.
      BindingOperations.SetBinding( element, FrameworkElement.DataContextProperty, m_notDisplayableTextBinding );

      this.AddChild( element, NotificationControlIndex );

      return true;
    }

    private bool CreateOperand( int index, DataTemplate template, OperandContext context,
      OperandEditorContext editorContext )
    {
      if( template == null )
        return false;

      FrameworkElement element = m_children[ index ];

      if( element != null )
        return false;

      element = template.LoadContent() as FrameworkElement;

      if( element == null )
        return false;

      // The element binds to the operand context for value and operator, and its cell editor
      // context lets the value editor find the column and content.
      element.DataContext = context;
      Cell.SetCellEditorContext( element, editorContext );

      this.AddChild( element, index );

      return true;
    }

    private void ClearLogicalOperator()
    {
      this.RemoveChild( LogicalOperatorIndex );
    }

    private void ClearFirstOperand()
    {
      this.ClearOperand( FirstOperandIndex );
    }

    private void ClearSecondOperand()
    {
      this.ClearOperand( SecondOperandIndex );
    }

    private void ClearNotificationControl()
    {
      this.RemoveChild( NotificationControlIndex );
    }

    private void ClearOperand( int index )
    {
      FrameworkElement element = m_children[ index ];

      if( element == null )
        return;

      // Detaching the contexts before removal stops the discarded element's bindings from reading
      // or writing the shared contexts.
      Cell.SetCellEditorContext( element, null );
      element.DataContext = null;
      this.RemoveChild( index );
    }

    private void RefreshLogicalOperator()
    {
      // Clearing before invalidating lets EnsureTree reload the slot from the current template.
      this.ClearLogicalOperator();
      this.InvalidateTree();
    }

    private void RefreshOperands()
    {
      this.ClearFirstOperand();
      this.ClearSecondOperand();
      this.InvalidateTree();
    }

    private void RefreshNotificationControl()
    {
      this.ClearNotificationControl();
      this.InvalidateTree();
    }

    /// <summary>
    /// Order of choice: the column's CellEditorSelector, then the column's CellEditor or its
    /// foreign key default, then a default editor for dataType. isForeignKey is true only when the
    /// foreign key default editor is the one returned.
    /// </summary>
    private CellEditor GetCellEditor( ColumnBase column, Type dataType, out bool isForeignKey )
    {
      isForeignKey = false;

      if( column != null )
      {
        CellEditorSelector selector = column.CellEditorSelector;

        // A selector takes over completely: its result, even null, is returned without trying the
        // data type fallback.
        if( selector != null )
        {
          return selector.SelectCellEditor( column, null );
        }

        CellEditor editor = column.CellEditor;

        Column castedColumn = column as Column;

        if( castedColumn != null )
        {
          ForeignKeyConfiguration foreignKeyConfiguration = castedColumn.ForeignKeyConfiguration;

          if( foreignKeyConfiguration != null )
          {
            CellEditor defaultEditor = foreignKeyConfiguration.DefaultCellEditor;

            // With an explicit column editor, foreign key mode applies only if that editor is the
            // very same default editor; with none, the default editor is used and foreign key mode
            // applies.
            if( defaultEditor != null )
            {
              if( editor != null )
              {
                isForeignKey = ( editor == defaultEditor );
              }
              else
              {
                editor = defaultEditor;
                isForeignKey = true;
              }
            }
          }
        }

        if( editor != null )
          return editor;
      }

      // Reached with no column, or a column that supplies no editor.
      if( dataType != null )
      {
        CellEditor editor = DefaultCellEditorSelector.SelectCellEditor( dataType );

        if( editor != null )
        {
          return editor;
        }
      }

      return null;
    }

    private IEnumerable<FilterExpressionOperatorDescription> GetUsableFilterCriterion( Type dataType,
      bool isForeignKey )
    {
      // No data type yields an empty list, and UpdateOperandOperators then removes every operator.
      if( dataType == null )
        yield break;

      yield return NullOperator;

      // Booleans offer only the null choice, Equals and Not equals.
      if( ( dataType != typeof( bool ) ) )
      {
        Type type = dataType;

        // Nullable value types are tested through their underlying type, so int? gets the
        // comparisons of int; for a reference type GetUnderlyingType returns null and the type
        // itself is kept.
        if( IsNullableType( dataType ) && ( isForeignKey == false ) )
        {
          type = Nullable.GetUnderlyingType( dataType ) ?? dataType;
        }

        // Enums are IComparable but excluded, so they get only equality tests; foreign keys also
        // skip ordering.
        if( ( typeof( IComparable ).IsAssignableFrom( type ) )
          && ( type.IsEnum == false )
          && ( isForeignKey == false ) )
        {
          yield return m_operators[ typeof( GreaterThanFilterCriterion ) ];
          yield return m_operators[ typeof( GreaterThanOrEqualToFilterCriterion ) ];
          yield return m_operators[ typeof( LessThanFilterCriterion ) ];
          yield return m_operators[ typeof( LessThanOrEqualToFilterCriterion ) ];
        }

        // String is also IComparable, so a plain string column gets ten entries: the null choice,
        // four comparisons, three text operators and two equality tests.
        if( typeof( string ).IsAssignableFrom( type ) && ( isForeignKey == false ) )
        {
          yield return m_operators[ typeof( StartsWithFilterCriterion ) ];
          yield return m_operators[ typeof( EndsWithFilterCriterion ) ];
          yield return m_operators[ typeof( ContainsFilterCriterion ) ];
        }
      }

      // Equality tests close every list for a non-null type; int yields seven entries in total.
      yield return m_operators[ typeof( EqualToFilterCriterion ) ];
      yield return m_operators[ typeof( DifferentThanFilterCriterion ) ];
    }

    /// <summary>
    /// Updates m_operandOperators in place to match the new list, removing and inserting entries
    /// instead of replacing the collection, so existing selections that stay valid keep their
    /// instance.
    /// </summary>
    private void UpdateOperandOperators()
    {
      var addedOperands = new HashSet<FilterExpressionOperatorDescription>();
      var removedOperands = new HashSet<FilterExpressionOperatorDescription>();
      List<FilterExpressionOperatorDescription> availableFilterOperators =
        this.GetUsableFilterCriterion( this.DataType, this.IsForeignKey ).ToList();

      // Diff fills the two sets by comparing the current list with the new one; any current entry
      // found in either set is removed below, going backwards so the indexes stay valid.
      m_operandOperators.Diff( availableFilterOperators, null, addedOperands, removedOperands );

      if( ( addedOperands.Count > 0 ) || ( removedOperands.Count > 0 ) )
      {
        for( int i = m_operandOperators.Count - 1; i >= 0; i-- )
        {
          FilterExpressionOperatorDescription current = m_operandOperators[ i ];

          if( ( addedOperands.Contains( current ) ) || ( removedOperands.Contains( current ) ) )
          {
            m_operandOperators.RemoveAt( i );
          }
        }
      }

      // Inserts missing entries at their target positions until the counts match; if the list
      // holds null choice, Equals and Not equals and int's seven entries are wanted, the four
      // comparisons are inserted at indexes 1 to 4.
      for( int i = 0; ( i < availableFilterOperators.Count ) && ( m_operandOperators.Count < availableFilterOperators.Count ); i++ )
      {
        FilterExpressionOperatorDescription current = availableFilterOperators[ i ];

        if( ( i >= m_operandOperators.Count ) || ( !ReferenceEquals( m_operandOperators[ i ], current ) ) )
        {
          m_operandOperators.Insert( i, current );
        }
      }
    }

    private void UpdateFilterOperatorDescriptions()
    {
      IDictionary localers = this.FilterOperatorsText;
      Dictionary<Type, string> applicationTexts = FilterOperatorDescriptions;

      foreach( FilterExpressionOperatorDescription description in m_operators.Values )
      {
        Type operatorType = description.OperatorType;
        string text = null;

        // A FilterOperatorsText entry keyed by the operator type wins, even if its value is not a
        // string, which then gives an empty description; otherwise the built-in text is used.
        if( ( localers != null ) && localers.Contains( operatorType ) )
        {
          text = localers[ operatorType ] as string;
        }
        else if( ( applicationTexts != null ) && applicationTexts.ContainsKey( operatorType ) )
        {
          text = applicationTexts[ operatorType ];
        }

        description.Description = text ?? string.Empty;
      }
    }

    private void UpdateDefaultValueTemplate()
    {
      ColumnBase column = this.Column;
      Type dataType = this.DataType;

      bool isForeignKey = false;
      CellEditor cellEditor = this.GetCellEditor( column, dataType, out isForeignKey );
      // The default template comes from the chosen cell editor's EditTemplate, and the foreign key
      // flag is set afterwards, which may rebuild the operator list.
      this.DefaultValueTemplate = cellEditor != null ? cellEditor.EditTemplate : null;
      this.IsForeignKey = isForeignKey;
    }

    private void UpdateContextFromFilterCriterion()
    {
      FilterCriterion filterCriterion = this.FilterCriterion;
      AndFilterCriterion andFilterCriterion = filterCriterion as AndFilterCriterion;
      OrFilterCriterion orFilterCriterion = filterCriterion as OrFilterCriterion;
      bool isFilterCriterionDisplayable = false;

      // An And or Or is displayable only when neither side is itself And or Or; a null side is
      // allowed and leaves that operand empty.
      if( andFilterCriterion != null )
      {
        isFilterCriterionDisplayable = ( IsLogicalFilterCriterion( andFilterCriterion.FirstFilterCriterion ) == false )
          && ( IsLogicalFilterCriterion( andFilterCriterion.SecondFilterCriterion ) == false );

        if( isFilterCriterionDisplayable )
        {
          this.UpdateContextFromFilterCriterion( m_logicalOperatorContext, andFilterCriterion );
          this.UpdateContextFromFilterCriterion( m_firstOperandContext, andFilterCriterion.FirstFilterCriterion );
          this.UpdateContextFromFilterCriterion( m_secondOperandContext, andFilterCriterion.SecondFilterCriterion );
        }
      }
      else if( orFilterCriterion != null )
      {
        isFilterCriterionDisplayable = ( IsLogicalFilterCriterion( orFilterCriterion.FirstFilterCriterion ) == false )
          && ( IsLogicalFilterCriterion( orFilterCriterion.SecondFilterCriterion ) == false );

        if( isFilterCriterionDisplayable )
        {
          this.UpdateContextFromFilterCriterion( m_logicalOperatorContext, orFilterCriterion );
          this.UpdateContextFromFilterCriterion( m_firstOperandContext, orFilterCriterion.FirstFilterCriterion );
          this.UpdateContextFromFilterCriterion( m_secondOperandContext, orFilterCriterion.SecondFilterCriterion );
        }
      }
      else
      {
        // Anything that isn't And or Or, including null, goes into the first operand; a
        // non-relational criterion leaves it empty.
        isFilterCriterionDisplayable = true;

        this.UpdateContextFromFilterCriterion( m_logicalOperatorContext, null );
        this.UpdateContextFromFilterCriterion( m_firstOperandContext, filterCriterion );
        this.UpdateContextFromFilterCriterion( m_secondOperandContext, null );
      }

      // For a nested criterion such as A And (B Or C) all contexts are cleared, so no stale values
      // stay behind the notification control.
      if( isFilterCriterionDisplayable == false )
      {
        this.UpdateContextFromFilterCriterion( m_logicalOperatorContext, null );
        this.UpdateContextFromFilterCriterion( m_firstOperandContext, null );
        this.UpdateContextFromFilterCriterion( m_secondOperandContext, null );
      }

      // Set last; a change here invalidates the tree so the form or the notification control is
      // loaded.
      this.IsFilterCriterionDisplayable = isFilterCriterionDisplayable;
    }

    private void UpdateContextFromFilterCriterion( LogicalOperatorContext context, FilterCriterion filterCriterion )
    {
      AndFilterCriterion andFilterCriterion = filterCriterion as AndFilterCriterion;
      OrFilterCriterion orFilterCriterion = filterCriterion as OrFilterCriterion;

      if( andFilterCriterion != null )
      {
        context.FilterCriteriaMode = Xceed.Wpf.DataGrid.FilterCriteriaMode.And;
      }
      else if( orFilterCriterion != null )
      {
        context.FilterCriteriaMode = Xceed.Wpf.DataGrid.FilterCriteriaMode.Or;
      }
      else
      {
        // Clearing returns the mode to its default, which coercion keeps at And.
        context.ClearValue( LogicalOperatorContext.FilterCriteriaModeProperty );
      }
    }

    private void UpdateContextFromFilterCriterion( OperandContext context, FilterCriterion filterCriterion )
    {
      RelationalFilterCriterion relationalFilterCriterion = filterCriterion as RelationalFilterCriterion;

      if( relationalFilterCriterion != null )
      {
        // The value is kept even when the criterion's exact type has no operator description
        // below.
        context.Value = relationalFilterCriterion.Value;
      }
      else
      {
        context.ClearValue( OperandContext.ValueProperty );
      }

      Type operatorType = relationalFilterCriterion != null ? relationalFilterCriterion.GetType() : null;
      FilterExpressionOperatorDescription description = null;

      // Matching uses the exact runtime type, so a subclass of a listed criterion leaves the
      // operator cleared.
      if( ( operatorType != null ) && ( m_operators.TryGetValue( operatorType, out description ) ) )
      {
        context.FilterOperator = description;
      }
      else
      {
        context.ClearValue( OperandContext.FilterOperatorProperty );
      }
    }

    private void UpdateFilterCriterionFromContext()
    {
      // Set while the contexts are being filled from FilterCriterion; building a criterion then
      // would write back partial state.
      if( m_preventUpdateFilterCriterionFromContext )
        return;

      FilterCriterion firstOperand = CreateFilterCriterionFromOperand( m_firstOperandContext );
      FilterCriterion secondOperand = CreateFilterCriterionFromOperand( m_secondOperandContext );
      // With only one operand complete, that operand alone becomes the criterion whatever the
      // logical mode; with neither, the result is null.
      FilterCriterion filterCriterion = firstOperand ?? secondOperand;

      // Coercion keeps the context's mode at And or Or, so the None case is reached only through
      // the goto statements below; any other mode throws.
      switch( m_logicalOperatorContext.FilterCriteriaMode )
      {
      default:
        throw new NotSupportedException();

      case FilterCriteriaMode.None:
      {
        // Nothing is assigned when the rebuilt criterion equals the current one by object.Equals,
        // which avoids a needless change notification.
        if( object.Equals( filterCriterion, this.FilterCriterion ) )
          return;

        if( filterCriterion != null )
        {
          // The guard marks this value as the editor's own, so OnFilterCriterionChanged skips
          // refilling the contexts and the user's entries stay as typed.
          using( PreventUpdateContextFromFilterCriterion( filterCriterion ) )
          {
            this.FilterCriterion = filterCriterion;
          }
        }
        else
        {
          // Null is assigned without the guard, so OnFilterCriterionChanged refills the contexts
          // from null, clearing both operands and the logical mode.
          this.FilterCriterion = null;
        }
      }
      break;

      case FilterCriteriaMode.And:
      {
        // Both sides must be complete to combine; a criterion typed only into the first operand is
        // kept alone until the second is filled.
        if( ( firstOperand != null ) && ( secondOperand != null ) )
        {
          filterCriterion = new AndFilterCriterion( firstOperand, secondOperand );
        }

        goto case FilterCriteriaMode.None;
      }

      case FilterCriteriaMode.Or:
      {
        if( ( firstOperand != null ) && ( secondOperand != null ) )
        {
          filterCriterion = new OrFilterCriterion( firstOperand, secondOperand );
        }

        goto case FilterCriteriaMode.None;
      }
      }
    }

    private FilterCriterion CreateFilterCriterionFromOperand( OperandContext context )
    {
      if( context == null )
        return null;

      object value = context.Value;

      // A missing value is accepted only for nullable data types: int yields no criterion, int?
      // keeps null, and string becomes an empty string.
      if( value == null )
      {
        Type dataType = this.DataType;

        if( ( dataType == null ) || ( !IsNullableType( dataType ) ) )
          return null;

        if( typeof( string ).IsAssignableFrom( dataType ) )
        {
          value = string.Empty;
        }
      }

      FilterExpressionOperatorDescription description = context.FilterOperator;

      // No operator, or one without an OperatorType such as the null choice, yields no criterion.
      if( description == null )
        return null;

      Type type = description.OperatorType;

      if( type == null )
        return null;

      RelationalFilterCriterion criterion = null;

      try
      {
        // Needs a public parameterless constructor; a failure to create it, a result that isn't
        // relational, or a Value setter that throws all yield null.
        criterion = Activator.CreateInstance( type ) as RelationalFilterCriterion;

        if( criterion == null )
          return null;

        criterion.Value = value;
      }
      catch( Exception )
      {
        return null;
      }

      return criterion;
    }

    private IDisposable PreventUpdateContextFromFilterCriterion( FilterCriterion current )
    {
      // Throws if another assignment is already marked; dispose the result to clear the marker.
      return new PreventUpdateContextFromFilterCriterionDisposable( this, current );
    }

    private IDisposable PreventUpdateFilterCriterionFromContext()
    {
      // Throws if the flag is already set, so these scopes can't be nested.
      return new PreventUpdateFilterCriterionFromContextDisposable( this );
    }

    private void InvalidateTree()
    {
      // Children are rebuilt lazily; the next measure pass runs EnsureTree.
      m_treeCreated = false;
      this.InvalidateMeasure();
    }

    private void OnLogicalOperatorContextPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      string propertyName = e.PropertyName;

      // An empty name means all properties changed, so it is treated like a mode change.
      if( string.IsNullOrEmpty( propertyName )
        || ( propertyName == LogicalOperatorContext.FilterCriteriaModeProperty.Name ) )
      {
        this.UpdateFilterCriterionFromContext();
      }
    }

    private void OnOperandContextPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      string propertyName = e.PropertyName;

      // Value templates and the operator list don't affect the criterion, so only operator and
      // value changes rebuild it.
      if( string.IsNullOrEmpty( propertyName )
        || ( propertyName == OperandContext.FilterOperatorProperty.Name )
        || ( propertyName == OperandContext.ValueProperty.Name ) )
      {
        this.UpdateFilterCriterionFromContext();
      }
    }

    private void OnColumnPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      string propertyName = e.PropertyName;

      // Only the properties that GetCellEditor reads can change the default template or the
      // foreign key state.
      if( string.IsNullOrEmpty( propertyName )
        || ( propertyName == ColumnBase.CellEditorProperty.Name )
        || ( propertyName == ColumnBase.CellEditorSelectorProperty.Name )
        || ( propertyName == Xceed.Wpf.DataGrid.Column.ForeignKeyConfigurationProperty.Name ) )
      {
        this.UpdateDefaultValueTemplate();
      }
    }

    #endregion

    /// <summary>
    /// Walks the slot array in index order and yields only filled slots; Current is null before the
    /// first MoveNext and after the end.
    /// </summary>
    private sealed class LogicalChildrenEnumerator : IEnumerator
    {
      #region Private members

      private readonly FrameworkElement[] m_children;
      private int m_index;
      private FrameworkElement m_current;

      #endregion

      #region Constructors

      internal LogicalChildrenEnumerator( FrameworkElement[] children )
      {
        m_children = children;
      }

      #endregion

      #region Implementing IEnumerator

      #region Current Property

      public object Current
      {
        get
        {
          return m_current;
        }
      }

      #endregion Current Property

      #region MoveNext Method

      public bool MoveNext()
      {
        // Advances past empty slots; m_index always points to the next slot to inspect.
        while( m_index < m_children.Length )
        {
          m_current = m_children[ m_index ];
          m_index++;

          if( m_current != null )
            return true;
        }

        m_current = null;
        return false;
      }

      #endregion MoveNext Method

      #region Reset Method

      public void Reset()
      {
        m_index = 0;
        m_current = null;
      }

      #endregion Reset Method

      #endregion Implementing IEnumerator
    }

    /// <summary>
    /// DataContext of the logical operator element: it exposes the And or Or choice and the two
    /// display texts bound from the editor.
    /// </summary>
    private sealed class LogicalOperatorContext : DependencyObject, INotifyPropertyChanged
    {
      #region Private Members

      /// <summary>
      /// Binds two-way by default so a template's selector writes the choice back, which triggers
      /// UpdateFilterCriterionFromContext.
      /// </summary>
      public static readonly DependencyProperty FilterCriteriaModeProperty =
        DependencyProperty.Register( "FilterCriteriaMode", typeof( FilterCriteriaMode ),
        typeof( LogicalOperatorContext ), new FrameworkPropertyMetadata( FilterCriteriaMode.And,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null,
                CoerceFilterCriteriaMode ) );

      public static readonly DependencyProperty AndTextProperty =
        FilterExpressionTreeEditor.AndTextProperty.AddOwner( typeof( LogicalOperatorContext ) );

      public static readonly DependencyProperty OrTextProperty =
        FilterExpressionTreeEditor.OrTextProperty.AddOwner( typeof( LogicalOperatorContext ) );

      /// <summary>
      /// Maps every mode other than And and Or to And, so the context never holds None.
      /// </summary>
      private static object CoerceFilterCriteriaMode( DependencyObject sender, object baseValue )
      {
        LogicalOperatorContext context = sender as LogicalOperatorContext;

        if( context == null )
          return baseValue;

        FilterCriteriaMode filterCriteriaMode = ( FilterCriteriaMode )baseValue;

        switch( filterCriteriaMode )
        {
        case FilterCriteriaMode.And:
        case FilterCriteriaMode.Or:
          return baseValue;

        default:
          return Xceed.Wpf.DataGrid.FilterCriteriaMode.And;
        }
      }

      #endregion Private Members

      #region Public Members

      #region FilterCriteriaMode

      public FilterCriteriaMode FilterCriteriaMode
      {
        get
        {
          return ( FilterCriteriaMode )this.GetValue( FilterCriteriaModeProperty );
        }
        set
        {
          this.SetValue( FilterCriteriaModeProperty, value );
        }
      }

      #endregion FilterCriteriaMode

      #region AndText

      public object AndText
      {
        get
        {
          return this.GetValue( AndTextProperty );
        }
        set
        {
          this.SetValue( AndTextProperty, value );
        }
      }

      #endregion AndText

      #region OrText

      public object OrText
      {
        get
        {
          return this.GetValue( OrTextProperty );
        }
        set
        {
          this.SetValue( OrTextProperty, value );
        }
      }

      #endregion OrText

      protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e )
      {
        base.OnPropertyChanged( e );

        this.OnPropertyChanged( e.Property.Name );
      }

      #endregion

      #region INotifyPropertyChanged Members

      public event PropertyChangedEventHandler PropertyChanged;

      private void OnPropertyChanged( string propertyName )
      {
        if( this.PropertyChanged != null )
        {
          this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
        }
      }

      #endregion
    }

    /// <summary>
    /// DataContext of each operand element: the selected operator, the list to choose from, the
    /// value, and the template for editing the value.
    /// </summary>
    private sealed class OperandContext : DependencyObject, INotifyPropertyChanged
    {
      #region Private Members

      /// <summary>
      /// Binds two-way by default so choosing an operator in the template updates the context and
      /// rebuilds the criterion.
      /// </summary>
      public static readonly DependencyProperty FilterOperatorProperty =
        DependencyProperty.Register( "FilterOperator", typeof( FilterExpressionOperatorDescription ),
        typeof( OperandContext ), new FrameworkPropertyMetadata( null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );

      /// <summary>
      /// Set once in the editor's constructor to the shared read-only operator list.
      /// </summary>
      public static readonly DependencyProperty FilterOperatorsProperty =
        DependencyProperty.Register( "FilterOperators", typeof( IList ), typeof( OperandContext ),
        new PropertyMetadata( null ) );

      public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register( "Value", typeof( object ), typeof( OperandContext ), new PropertyMetadata( null ) );

      /// <summary>
      /// Assigned by UpdateEffectiveValueTemplate with the editor's effective template, not
      /// inherited from the editor.
      /// </summary>
      public static readonly DependencyProperty ValueTemplateProperty =
        FilterExpressionTreeEditor.ValueTemplateProperty.AddOwner( typeof( OperandContext ) );

      #endregion Private Members

      #region Public Members

      #region FilterOperator

      public FilterExpressionOperatorDescription FilterOperator
      {
        get
        {
          return ( FilterExpressionOperatorDescription )this.GetValue( FilterOperatorProperty );
        }
        set
        {
          this.SetValue( FilterOperatorProperty, value );
        }
      }

      #endregion FilterOperator

      #region FilterOperators

      public IList FilterOperators
      {
        get
        {
          return ( IList )this.GetValue( FilterOperatorsProperty );
        }
        set
        {
          this.SetValue( FilterOperatorsProperty, value );
        }
      }

      #endregion FilterOperators

      #region Value

      public object Value
      {
        get
        {
          return this.GetValue( ValueProperty );
        }
        set
        {
          this.SetValue( ValueProperty, value );
        }
      }

      #endregion Value

      #region ValueTemplate

      public DataTemplate ValueTemplate
      {
        get
        {
          return ( DataTemplate )this.GetValue( ValueTemplateProperty );
        }
        set
        {
          this.SetValue( ValueTemplateProperty, value );
        }
      }

      #endregion ValueTemplate

      protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e )
      {
        base.OnPropertyChanged( e );

        this.OnPropertyChanged( e.Property.Name );
      }

      #endregion

      #region INotifyPropertyChanged Members

      public event PropertyChangedEventHandler PropertyChanged;

      private void OnPropertyChanged( string propertyName )
      {
        if( this.PropertyChanged != null )
        {
          this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
        }
      }

      #endregion
    }

    /// <summary>
    /// Cell editor context for operand elements; its Column is bound to the editor's Column and
    /// copied into ParentColumn on each change.
    /// </summary>
    private sealed class OperandEditorContext : CellEditorContext
    {
      #region Private Members

      internal static readonly DependencyProperty ColumnProperty =
        FilterExpressionTreeEditor.ColumnProperty.AddOwner( typeof( OperandEditorContext ),
        new UIPropertyMetadata( OnColumnChanged ) );

      internal ColumnBase Column
      {
        get
        {
          return ( ColumnBase )this.GetValue( ColumnProperty );
        }
      }

      private static void OnColumnChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
      {
        OperandEditorContext context = sender as OperandEditorContext;

        if( context == null )
          return;

        context.ParentColumn = ( ColumnBase )e.NewValue;
      }

      #endregion
    }

    /// <summary>
    /// Scope that marks a criterion as the editor's own assignment while it is set; Dispose clears
    /// the mark.
    /// </summary>
    private sealed class PreventUpdateContextFromFilterCriterionDisposable : IDisposable
    {
      #region Private Members
      private FilterExpressionTreeEditor m_owner;
      #endregion Private Members

      #region Constructors
      public PreventUpdateContextFromFilterCriterionDisposable( FilterExpressionTreeEditor owner,
        FilterCriterion filterCriterion )
      {
        // A second mark while one is active is refused with an exception rather than overwriting
        // it.
        if( owner.m_preventUpdateContextFromFilterCriterion != null )
          throw new InvalidOperationException();

        m_owner = owner;
        owner.m_preventUpdateContextFromFilterCriterion = filterCriterion;
      }
      #endregion Constructors

      #region Implementing IDisposable
      public void Dispose()
      {
        // The exchange makes Dispose effective once; later calls find no owner and do nothing.
        FilterExpressionTreeEditor owner = Interlocked.Exchange( ref m_owner, null );

        if( owner == null )
          return;

        owner.m_preventUpdateContextFromFilterCriterion = null;
      }
      #endregion Implementing IDisposable
    }

    /// <summary>
    /// Scope that blocks context-to-criterion updates; Dispose lifts the block.
    /// </summary>
    private sealed class PreventUpdateFilterCriterionFromContextDisposable : IDisposable
    {
      #region Private Members
      private FilterExpressionTreeEditor m_owner;
      #endregion Private Members

      #region Constructors
      public PreventUpdateFilterCriterionFromContextDisposable( FilterExpressionTreeEditor owner )
      {
        if( owner.m_preventUpdateFilterCriterionFromContext )
          throw new InvalidOperationException();

        m_owner = owner;
        owner.m_preventUpdateFilterCriterionFromContext = true;
      }
      #endregion Constructors

      #region Implementing IDisposable
      public void Dispose()
      {
        // As above, only the first Dispose resets the owner's flag.
        FilterExpressionTreeEditor owner = Interlocked.Exchange( ref m_owner, null );

        if( owner == null )
          return;

        owner.m_preventUpdateFilterCriterionFromContext = false;
      }
      #endregion Implementing IDisposable
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged( string propertyName )
    {
      if( this.PropertyChanged != null )
      {
        this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
      }
    }

    #endregion

    #region IWeakEventListener Members

    bool IWeakEventListener.ReceiveWeakEvent( Type managerType, object sender, EventArgs e )
    {
      return this.OnReceiveWeakEvent( managerType, sender, e );
    }

    protected virtual bool OnReceiveWeakEvent( Type managerType, object sender, EventArgs e )
    {
      // Every property change event is claimed as handled, even from a sender that matches none of
      // the branches, such as a column that was already replaced; other event managers get false.
      if( typeof( PropertyChangedEventManager ) == managerType )
      {
        PropertyChangedEventArgs args = ( PropertyChangedEventArgs )( object )e;

        // Dispatches by reference: the logical context, either operand context, or the current
        // Column.
        if( sender == m_logicalOperatorContext )
        {
          this.OnLogicalOperatorContextPropertyChanged( sender, args );
        }
        else if( ( sender == m_firstOperandContext )
          || ( sender == m_secondOperandContext ) )
        {
          this.OnOperandContextPropertyChanged( sender, args );
        }
        else if( sender == this.Column )
        {
          this.OnColumnPropertyChanged( sender, args );
        }
      }
      else
        return false;

      return true;
    }
    #endregion
  }
}
