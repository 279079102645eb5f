/*
 * Hosts column filter content in a separate tool window and gives it the grid control, the data
 * grid context and the filter context taken from a configuration. The window closes on the Close
 * command, on the CloseFilter command, or when a Closed routed event bubbles up from its content.
 * The configuration's min and max sizes apply only until the first Loaded: the window sizes to its
 * content within them and is moved inside the placement rectangle, then those limits and
 * SizeToContent are cleared. ColumnFilterControlWindowConfiguration is an immutable holder of
 * these values.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Xceed.Wpf.DataGrid
{
  internal class ColumnFilterControlWindow : Window
  {
    /// <summary>
    /// A bubbling routed event raised by content inside the window; the constructor's handler
    /// closes the window when it arrives.
    /// </summary>
    internal static readonly RoutedEvent ClosedEvent;
    private readonly ColumnFilterControlWindowConfiguration m_configuration;

    static ColumnFilterControlWindow()
    {
      ClosedEvent = EventManager.RegisterRoutedEvent(
        "Closed",
        RoutingStrategy.Bubble,
        typeof( RoutedEventHandler ),
        typeof( ColumnFilterControlWindow ) );

      ResizeModeProperty.OverrideMetadata(
        typeof( ColumnFilterControlWindow ),
        new FrameworkPropertyMetadata( ResizeMode.CanResizeWithGrip ) );

      ShowInTaskbarProperty.OverrideMetadata(
        typeof( ColumnFilterControlWindow ),
        new FrameworkPropertyMetadata( false ) );

      WindowStyleProperty.OverrideMetadata(
        typeof( ColumnFilterControlWindow ),
        new FrameworkPropertyMetadata( WindowStyle.ToolWindow ) ); 
    }

    internal ColumnFilterControlWindow( ColumnFilterControlWindowConfiguration configuration )
    {
      if( configuration == null )
        throw new ArgumentNullException( "configuration" );

      m_configuration = configuration;

      // Sets the grid, its context and the filter context on this window so content hosted in it
      // can resolve them from its root.
      this.SetValue( DataGridControl.ParentDataGridControlPropertyKey, configuration.DataGridContext.DataGridControl );

      DataGridControl.SetDataGridContext( this, configuration.DataGridContext );

      this.SetValue( ColumnFilterControl.ColumnFilterContextProperty, configuration.FilterContext );

      this.MinWidth = configuration.StartMinSize.Width;
      this.MaxWidth = configuration.StartMaxSize.Width;
      this.MinHeight = configuration.StartMinSize.Height;
      this.MaxHeight = configuration.StartMaxSize.Height;
      // Sizing to content within the start min and max bounds gives the window its first size
      // before Loaded runs.
      this.SizeToContent = SizeToContent.WidthAndHeight;

      this.Loaded += this.OnLoaded;
      this.AddHandler( ColumnFilterControlWindow.ClosedEvent, new RoutedEventHandler( this.OnFilterEditorClosed ) );

      this.CommandBindings.Add( new CommandBinding( ApplicationCommands.Close, this.OnCloseCommand ) );
      this.CommandBindings.Add( new CommandBinding( DataGridCommands.CloseFilter, this.OnCloseCommand ) );
    }

    internal ColumnFilterControlWindowConfiguration Configuration
    {
      get
      {
        return m_configuration;
      }
    }

    private void UpdatePosition()
    {
      Rect placement = this.Configuration.Placement;

      // An empty placement leaves the window wherever the system put it.
      if( placement.IsEmpty )
        return;

      // The window's extent, taken from its top-left and bottom-right corners converted to screen
      // coordinates.
      var bounds = new Rect( this.PointToScreen( new Point( 0, 0 ) ), this.PointToScreen( new Point( this.ActualWidth, this.ActualHeight ) ) );
      Point position = placement.TopLeft;

      // Example: placement X 100 to 400 and width 350 gives 100 + 350 > 400, so X becomes Max(0,
      // 50) = 50 and the right edge lands on 400; Max stops X going below 0 for a wider window.
      if( position.X + bounds.Width > placement.Right )
        position.X = Math.Max( 0, placement.Right - bounds.Width );

      if( position.Y + bounds.Height > placement.Bottom )
        position.Y = Math.Max( 0, placement.Bottom - bounds.Height );

      this.Left = position.X;
      this.Top = position.Y;
    }

    private void OnLoaded( object sender, RoutedEventArgs e )
    {
      // Detaching first makes the sizing and positioning run once, even if the window is loaded
      // again.
      this.Loaded -= this.OnLoaded;

      this.UpdatePosition();

      // Once the window is positioned, the start constraints are removed so resizing with the grip
      // is no longer bounded by them.
      this.ClearValue( FrameworkElement.MaxWidthProperty );
      this.ClearValue( FrameworkElement.MaxHeightProperty );
      this.ClearValue( FrameworkElement.MinWidthProperty );
      this.ClearValue( FrameworkElement.MinHeightProperty );
      this.ClearValue( Window.SizeToContentProperty );
    }

    private void OnCloseCommand( object sender, ExecutedRoutedEventArgs e )
    {
      // Marking the command handled stops it from routing further once this window closes.
      e.Handled = true;
      this.Close();
    }

    private void OnFilterEditorClosed( object sender, RoutedEventArgs e )
    {
      this.Close();
    }
  }

  internal sealed class ColumnFilterControlWindowConfiguration
  {
    private readonly DataGridContext m_dataGridContext;
    private readonly ColumnFilterContext m_filterContext;
    private readonly Size m_startMinSize;
    private readonly Size m_startMaxSize;
    private readonly Rect m_placement;

    /// <summary>
    /// Only dataGridContext is checked; filterContext may be null, and an empty placement makes the
    /// window skip repositioning.
    /// </summary>
    internal ColumnFilterControlWindowConfiguration( DataGridContext dataGridContext, ColumnFilterContext filterContext, Size startMinSize, Size startMaxSize, Rect placement )
    {
      if( dataGridContext == null )
        throw new ArgumentNullException( "dataGridContext" );

      m_dataGridContext = dataGridContext;
      m_filterContext = filterContext;
      m_startMinSize = startMinSize;
      m_startMaxSize = startMaxSize;
      m_placement = placement;
    }

    internal DataGridContext DataGridContext
    {
      get
      {
        return m_dataGridContext;
      }
    }

    internal ColumnFilterContext FilterContext
    {
      get
      {
        return m_filterContext;
      }
    }

    internal Size StartMinSize
    {
      get
      {
        return m_startMinSize;
      }
    }

    internal Size StartMaxSize
    {
      get
      {
        return m_startMaxSize;
      }
    }

    internal Rect Placement
    {
      get
      {
        return m_placement;
      }
    }
  }
}
