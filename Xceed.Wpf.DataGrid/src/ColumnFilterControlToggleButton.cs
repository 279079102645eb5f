/*
 * A toggle button that, when checked, either opens a drop-down popup holding a ColumnFilterControl
 * or, when auto filtering is off but the expression editor can open, shows that editor and
 * unchecks itself again. It listens weakly for PropertyChanged on the ColumnFilterContext attached
 * to it and recomputes the read-only HasFilter and CanFilter flags when a relevant property name
 * arrives. The popup and the checked state follow each other: unchecking closes the popup, and a
 * popup closed by an outside click or the CloseFilter command unchecks the button unless the
 * button is being pressed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid
{
  public class ColumnFilterControlToggleButton : ToggleButton, IWeakEventListener
  {
    /// <summary>
    /// Owned by this button for its whole lifetime; the constructor configures it once and gives it
    /// its ColumnFilterControl child.
    /// </summary>
    private readonly Popup m_popup = new Popup();
    /// <summary>
    /// Read-only properties whose keys stay private, so HasFilter and CanFilter change only through
    /// UpdateHasFilter and UpdateCanFilter.
    /// </summary>
    private static readonly DependencyPropertyKey HasFilterPropertyKey = DependencyProperty.RegisterReadOnly( "HasFilter", typeof( bool ), typeof( ColumnFilterControlToggleButton ), new PropertyMetadata( false ) );
    public static readonly DependencyProperty HasFilterProperty = HasFilterPropertyKey.DependencyProperty;
    private static readonly DependencyPropertyKey CanFilterPropertyKey = DependencyProperty.RegisterReadOnly( "CanFilter", typeof( bool ), typeof( ColumnFilterControlToggleButton ), new PropertyMetadata( false ) );
    public static readonly DependencyProperty CanFilterProperty = CanFilterPropertyKey.DependencyProperty;

    static ColumnFilterControlToggleButton()
    {
      DefaultStyleKeyProperty.OverrideMetadata(
        typeof( ColumnFilterControlToggleButton ),
        new FrameworkPropertyMetadata( typeof( ColumnFilterControlToggleButton ) ) );

      // The change callback moves the weak listener to the new filter context and recomputes both
      // read-only flags whenever the context on this button changes.
      ColumnFilterControl.ColumnFilterContextProperty.OverrideMetadata( typeof( ColumnFilterControlToggleButton ), new FrameworkPropertyMetadata( OnColumnFilterContextChanged ) );
    }

    public ColumnFilterControlToggleButton()
    {
      this.m_popup.Closed += this.OnPopupClosed;
      this.m_popup.PopupAnimation = PopupAnimation.Slide;
      // With StaysOpen false, a click outside closes the popup and raises Closed, which
      // OnPopupClosed turns into an uncheck.
      this.m_popup.StaysOpen = false;
      this.m_popup.AllowsTransparency = true;
      this.m_popup.PlacementTarget = this;
      // Relative placement puts the popup's origin at the button's top-left corner; OnChecked then
      // pushes it down by the button's height.
      this.m_popup.Placement = PlacementMode.Relative;
      this.m_popup.Child = new ColumnFilterControl();

      // Lets the CloseFilter command, routed up from the popup's content, close the popup.
      this.CommandBindings.Add( new CommandBinding( DataGridCommands.CloseFilter, this.OnCloseFilter ) );
    }

    public bool HasFilter
    {
      get
      {
        return ( bool )this.GetValue( ColumnFilterControlToggleButton.HasFilterProperty );
      }
    }

    private bool CalculateHasFilter()
    {
      ColumnFilterContext filtercontext = ColumnFilterControl.GetColumnFilterContext( this );
      return ( filtercontext != null ) && filtercontext.HasFilter;
    }

    private void UpdateHasFilter()
    {
      this.SetValue( ColumnFilterControlToggleButton.HasFilterPropertyKey, this.CalculateHasFilter() );
    }

    public bool CanFilter
    {
      get
      {
        return ( bool )this.GetValue( ColumnFilterControlToggleButton.CanFilterProperty );
      }
    }

    /// <summary>
    /// A null context gives false; otherwise auto filtering alone is enough, and without it the
    /// expression editor must be openable.
    /// </summary>
    private bool CalculateCanFilter()
    {
      ColumnFilterContext filtercontext = ColumnFilterControl.GetColumnFilterContext( this );

      if( filtercontext == null )
        return false;

      if( filtercontext.IsAutoFilteringEnabled )
        return true;

      return ColumnFilterControl.CanOpenFilterExpressionEditor( filtercontext );
    }

    private void UpdateCanFilter()
    {
      this.SetValue( ColumnFilterControlToggleButton.CanFilterPropertyKey, this.CalculateCanFilter() );
    }

    protected override void OnChecked( RoutedEventArgs e )
    {
      base.OnChecked( e );

      ColumnFilterContext filtercontext = ColumnFilterControl.GetColumnFilterContext( this );

      // For example, with IsAutoFilteringEnabled false and an editor that can open, the editor is
      // shown and the popup is never opened.
      if( this.ShouldOpenFilterExpressionEditor( filtercontext ) )
      {
        ColumnFilterControl.ShowFilterExpressionEditor( filtercontext, this );
        // The uncheck is queued at Send priority instead of being set inline, so it runs after the
        // current Checked handling; SetCurrentValue keeps any binding or style value on IsChecked.
        this.Dispatcher.BeginInvoke( ( Action )( () => this.SetCurrentValue( ToggleButton.IsCheckedProperty, false ) ), System.Windows.Threading.DispatcherPriority.Send );
        return;
      }

      // Calculate popup's behaviour in code to preserve ways how styles and template could access to it.
      double height = this.RenderSize.Height;
      // An infinite or NaN height gives an offset of 0; a height of 22 puts the popup's top 22
      // units down, directly under the button.
      this.m_popup.VerticalOffset = ( !double.IsInfinity( height ) && !double.IsNaN( height ) ) ? height : 0;
      this.m_popup.IsOpen = true;
    }

    protected override void OnUnchecked( RoutedEventArgs e )
    {
      base.OnUnchecked( e );

      this.m_popup.IsOpen = false;
    }

    protected internal virtual void PrepareDefaultStyleKey( Xceed.Wpf.DataGrid.Views.ViewBase view )
    {
      // Uses ViewBase.SetDefaultStyleKey to set this button's default style key for the given
      // view.
      ViewBase.SetDefaultStyleKey( this, view, typeof( ColumnFilterControlToggleButton ), ColumnFilterControlToggleButton.DefaultStyleKeyProperty );
    }

    private bool ShouldOpenFilterExpressionEditor( ColumnFilterContext filterContext )
    {
      return ( filterContext != null ) && !filterContext.IsAutoFilteringEnabled && ColumnFilterControl.CanOpenFilterExpressionEditor( filterContext );
    }

    private void OnPopupClosed( object sender, EventArgs e )
    {
      // While the button is pressed, its own click will toggle IsChecked; unchecking here as well
      // would let that click check it again and reopen the popup.
      if( this.IsPressed )
        return;

      this.SetCurrentValue( ToggleButton.IsCheckedProperty, false );
    }

    private void OnCloseFilter( object sender, RoutedEventArgs e )
    {
      this.m_popup.IsOpen = false;
    }

    private static void OnColumnFilterContextChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ColumnFilterControlToggleButton item = sender as ColumnFilterControlToggleButton;

      if( item == null )
        return;

      ColumnFilterContext oldFilterContext = ( ColumnFilterContext )e.OldValue;
      ColumnFilterContext newFilterContext = ( ColumnFilterContext )e.NewValue;

      // An empty property name subscribes to every property change; the weak manager keeps the
      // context from holding the button alive, and removing the old listener stops stale updates.
      if( oldFilterContext != null )
        PropertyChangedEventManager.RemoveListener( oldFilterContext, item, string.Empty );

      if( newFilterContext != null )
        PropertyChangedEventManager.AddListener( newFilterContext, item, string.Empty );

      item.UpdateCanFilter();
      item.UpdateHasFilter();
    }

    private void OnFilterContextPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      string propertyName = e.PropertyName;

      // A null or empty property name means all properties may have changed, so both flags are
      // recomputed.
      bool hasPropertyFilter = ( string.IsNullOrEmpty( propertyName ) || ( propertyName == ColumnFilterContext.HasFilterProperty.Name ) );
      bool canFilterPropertyChanged = ( string.IsNullOrEmpty( propertyName ) || ( propertyName == ColumnFilterContext.IsAdvancedFilteringEnabledProperty.Name ) || ( propertyName == ColumnFilterContext.IsAutoFilteringEnabledProperty.Name ) || ( propertyName == ColumnFilterContext.AdvancedFilterModeProperty.Name ) );

      if( hasPropertyFilter )
        this.UpdateHasFilter();

      if( canFilterPropertyChanged )
        this.UpdateCanFilter();
    }

    bool IWeakEventListener.ReceiveWeakEvent( Type managerType, object sender, EventArgs e )
    {
      return this.OnReceiveWeakEvent( managerType, sender, e );
    }

    protected virtual bool OnReceiveWeakEvent( Type managerType, object sender, EventArgs e )
    {
      if( typeof( PropertyChangedEventManager ) == managerType )
      {
        // Events from a context that is no longer this button's current one are dropped, even
        // though the manager still delivered them.
        if( sender == ColumnFilterControl.GetColumnFilterContext( this ) )
          this.OnFilterContextPropertyChanged( sender, ( PropertyChangedEventArgs )e );
      }
      else
      {
        // Returning false tells the weak event manager that this listener did not handle an event
        // from another manager.
        return false;
      }

      return true;
    }
  }
}
