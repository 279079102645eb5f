/*
 * Defines two filter-editing controls and a small observable description of a filter operator
 * type: a content control that edits a filter operand together with a selectable operator, and a
 * control that edits the And/Or combination of criteria. Both controls register their dependency
 * properties in the static constructor. Both also override the metadata of the grid's
 * parent-control property. Whenever either control is attached to a different DataGridControl, the
 * callback calls PrepareDefaultStyleKey, so the control's default style key follows that grid's
 * view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Utils.Collections;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid
{
  public class FilterExpressionOperandEditor : ContentControl
  {
    static FilterExpressionOperandEditor()
    {
      // FilterOperator binds two-way by default, so an operator picked in the template flows back
      // to its binding source without an explicit Mode. FilterOperators, registered next, has no
      // such option.
      FilterOperatorProperty = DependencyProperty.Register( "FilterOperator", typeof( object ), typeof( FilterExpressionOperandEditor ), new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );

      FilterOperatorsProperty = DependencyProperty.Register( "FilterOperators", typeof( IList ), typeof( FilterExpressionOperandEditor ), new FrameworkPropertyMetadata( null ) );

      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( FilterExpressionOperandEditor ), new FrameworkPropertyMetadata( typeof( FilterExpressionOperandEditor ) ) );

      // This callback fires each time the control moves into or out of a grid.
      DataGridControl.ParentDataGridControlPropertyKey.OverrideMetadata( typeof( FilterExpressionOperandEditor ), new FrameworkPropertyMetadata( new PropertyChangedCallback( OnParentDataGridControlChanged ) ) );
    }

    public static readonly DependencyProperty FilterOperatorProperty;
    public static readonly DependencyProperty FilterOperatorsProperty;
    public object FilterOperator
    {
      get { return this.GetValue( FilterOperatorProperty ); }
      set { this.SetValue( FilterOperatorProperty, value ); }
    }
    public IList FilterOperators
    {
      get { return ( IList )this.GetValue( FilterOperatorsProperty ); }
      set { this.SetValue( FilterOperatorsProperty, value ); }
    }

    /// <summary>
    /// Virtual so a derived editor can choose the style key a view applies to it.
    /// </summary>
    protected virtual void PrepareDefaultStyleKey( ViewBase view )
    {
      ViewBase.SetDefaultStyleKey( this, view, typeof( FilterExpressionOperandEditor ), FrameworkElement.DefaultStyleKeyProperty );
    }

    private static void OnParentDataGridControlChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var editor = sender as FilterExpressionOperandEditor;
      if( editor == null )
        return;

      // When the control leaves a grid, NewValue is null, so a null view is passed on.
      var view = ( ( DataGridControl )e.NewValue )?.GetView();
      editor.PrepareDefaultStyleKey( view );
    }
  }
  public class FilterExpressionLogicalOperatorEditor : Control
  {
    static FilterExpressionLogicalOperatorEditor()
    {
      // The coerce callback runs on every set, so the stored mode can only be And or Or.
      FilterCriteriaModeProperty = DependencyProperty.Register( "FilterCriteriaMode", typeof( FilterCriteriaMode ), typeof( FilterExpressionLogicalOperatorEditor ), new FrameworkPropertyMetadata( FilterCriteriaMode.And, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceFilterCriteriaMode ) );

      // AddOwner reuses the tree editor's property identifiers, so both controls share the same
      // property and its default metadata.
      AndTextProperty = FilterExpressionTreeEditor.AndTextProperty.AddOwner( typeof( FilterExpressionLogicalOperatorEditor ) );
      OrTextProperty = FilterExpressionTreeEditor.OrTextProperty.AddOwner( typeof( FilterExpressionLogicalOperatorEditor ) );

      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( FilterExpressionLogicalOperatorEditor ), new FrameworkPropertyMetadata( typeof( FilterExpressionLogicalOperatorEditor ) ) );

      DataGridControl.ParentDataGridControlPropertyKey.OverrideMetadata( typeof( FilterExpressionLogicalOperatorEditor ), new FrameworkPropertyMetadata( OnParentDataGridControlChanged ) );
    }

    public static readonly DependencyProperty FilterCriteriaModeProperty;
    public FilterCriteriaMode FilterCriteriaMode
    {
      get { return ( FilterCriteriaMode )this.GetValue( FilterCriteriaModeProperty ); }
      set { this.SetValue( FilterCriteriaModeProperty, value ); }
    }

    /// <summary>
    /// Returns And for any mode other than And or Or, such as an integer cast to the enum. A sender
    /// of another type gets its value back unchanged.
    /// </summary>
    private static object CoerceFilterCriteriaMode( DependencyObject sender, object baseValue )
    {
      var control = sender as FilterExpressionLogicalOperatorEditor;
      if( control == null )
        return baseValue;

      var mode = ( FilterCriteriaMode )baseValue;
      switch( mode )
      {
        case FilterCriteriaMode.And:
        case FilterCriteriaMode.Or:
          return baseValue;

        default:
          return FilterCriteriaMode.And;
      }
    }

    public static readonly DependencyProperty AndTextProperty;
    public object AndText
    {
      get { return this.GetValue( AndTextProperty ); }
      set { this.SetValue( AndTextProperty, value ); }
    }

    public static readonly DependencyProperty OrTextProperty;
    public object OrText
    {
      get { return this.GetValue( OrTextProperty ); }
      set { this.SetValue( OrTextProperty, value ); }
    }

    protected virtual void PrepareDefaultStyleKey( ViewBase view )
    {
      ViewBase.SetDefaultStyleKey( this, view, typeof( FilterExpressionLogicalOperatorEditor ), FrameworkElement.DefaultStyleKeyProperty );
    }

    private static void OnParentDataGridControlChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var editor = sender as FilterExpressionLogicalOperatorEditor;
      if( editor == null )
        return;

      var view = ( ( DataGridControl )e.NewValue )?.GetView();
      editor.PrepareDefaultStyleKey( view );
    }
  }
  public class FilterExpressionOperatorDescription : INotifyPropertyChanged
  {
    /// <summary>
    /// The name is read from the lambda, so change notifications use the property's real name.
    /// </summary>
    internal static readonly string OperatorTypePropertyName = Xceed.Utils.PropertyHelper.GetPropertyName<FilterExpressionOperatorDescription, Type>( s => s.OperatorType );
    private Type m_operatorType;
    public Type OperatorType
    {
      get
      {
        return m_operatorType;
      }
      // Write-once rule: assigning the current value again is a no-op. Any different value, null
      // included, throws once a type is stored. For example, setting typeof(int) and then
      // typeof(int) again succeeds, but setting typeof(string) afterwards throws.
      set
      {
        if( value != m_operatorType )
        {
          if( m_operatorType != null )
            throw new InvalidOperationException( "The operator type can only be set once." );

          m_operatorType = value;
          this.OnPropertyChanged( OperatorTypePropertyName );
        }
      }
    }

    internal static readonly string DescriptionPropertyName = Xceed.Utils.PropertyHelper.GetPropertyName<FilterExpressionOperatorDescription, string>( s => s.Description );
    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    private string m_description = string.Empty;
    public event PropertyChangedEventHandler PropertyChanged;
    public string Description
    {
      get
      {
        return m_description;
      }
      set
      {
        if( value != m_description )
        {
          m_description = value;
          this.OnPropertyChanged( DescriptionPropertyName );
        }
      }
    }

    protected virtual void OnPropertyChanged( string propertyName )
    {
      // The handler is copied to a local first, so a subscriber removed between the null check and
      // the call cannot leave a null delegate to invoke.
      var handler = this.PropertyChanged;
      if( handler != null )
        handler( this, new PropertyChangedEventArgs( propertyName ) );
    }
  }
}
