/*
 * Hosts spanned cells, elements drawn over several adjacent row cells, on a single Canvas that is
 * the host's only visual and logical child. On Loaded the host registers with the grid's spanned
 * cell manager. The channel it then holds drives cell creation, adding, removal and destruction
 * through ISpannedCellHost, and is asked to UpdateCells on each measure pass. Callers only ever
 * see SpannedCellProxy wrappers, which m_mapping ties to the real SpannedCell. When a proxy's
 * layout is invalidated, it is queued in m_layoutInvalided, and a single dispatcher operation
 * later positions, sizes and clips every queued cell from the bounds of its fragment cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Utils.Collections;
using Xceed.Utils.Math;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid
{
  internal sealed class SpannedCellHost : FrameworkElement, ISpannedCellHost
  {
    internal SpannedCellHost()
    {
      m_canvas = new Canvas();
      this.AddLogicalChild( m_canvas );
      this.AddVisualChild( m_canvas );

      // Registration with the manager waits until Loaded, because the manager is looked up from
      // the element tree.
      this.Loaded += this.OnLoaded;
      this.Unloaded += this.OnUnloaded;
    }

    protected override int VisualChildrenCount
    {
      get
      {
        return 1;
      }
    }

    protected override IEnumerator LogicalChildren
    {
      get
      {
        yield return m_canvas;
      }
    }

    internal event EventHandler<RequestSpannedCellClipEventArgs> RequestSpannedCellClip;
    /// <summary>
    /// Returns whether any handler ran, so the caller knows whether the event arguments carry a
    /// result to apply.
    /// </summary>
    private Boolean OnRequestSpannedCellClip( RequestSpannedCellClipEventArgs e )
    {
      var handler = this.RequestSpannedCellClip;
      if( handler == null )
        return false;

      handler( this, e );
      return true;
    }

    protected override Visual GetVisualChild( int index )
    {
      // Only index 0, the canvas, is valid.
      if( ( index < 0 ) || ( index >= this.VisualChildrenCount ) )
        throw new ArgumentOutOfRangeException();

      return m_canvas;
    }

    protected override Size MeasureOverride( Size availableSize )
    {
      // Runs the channel's update before measuring, so cells it adds or removes this pass are
      // measured too.
      this.UpdateCells();
      m_canvas.Measure( availableSize );
      return m_canvas.DesiredSize;
    }

    protected override Size ArrangeOverride( Size finalSize )
    {
      m_canvas.Arrange( new Rect( finalSize ) );
      return finalSize;
    }

    /// <summary>
    /// Builds, in the coordinates of the first usable row, the union of all fragment cell bounds
    /// (area) and the union of their visible parts (clip). A fragment is skipped when it is
    /// detached, has an empty size, or its row does not intersect the canvas. The spanned cell is
    /// shown only when at least two fragments qualify.
    /// </summary>
    private void UpdateCellPositionAndSize( SpannedCellProxy proxy )
    {
      Visual reference = null;
      Rect area = Rect.Empty;
      Rect clip = Rect.Empty;
      int total = 0;

      foreach( SpannedCellFragment fragment in proxy.Fragments )
      {
        Cell cell = fragment.Cell;

        if( cell == null )
          continue;

        UIElement parent = VisualTreeHelper.GetParent( cell ) as UIElement;
        if( parent == null )
          continue;

        Size parentSize = parent.RenderSize;
        if( parentSize.IsEmpty )
          continue;

        Row row = cell.ParentRow;
        Size containerSize = row.RenderSize;

        if( containerSize.IsEmpty )
          continue;

        Size cellSize = cell.RenderSize;

        if( cellSize.IsEmpty )
          continue;

        Rect rowBounds = row.TransformToVisual( m_canvas ).TransformBounds( new Rect( containerSize ) );
        if( ( m_canvas.RenderSize.IsEmpty ) || ( !rowBounds.IntersectsWith( new Rect( m_canvas.RenderSize ) ) ) )
          continue;

        if( reference == null )
          reference = row;

        // The row-to-cell transform gives the row's vertical extent in cell coordinates, so each
        // fragment covers the full row height and the full cell width from x = 0.
        Rect visualBounds = row.TransformToDescendant( cell ).TransformBounds( new Rect( containerSize ) );
        Rect rectBounds = new Rect( 0, visualBounds.Y, cellSize.Width, visualBounds.Height );
        Rect bounds = cell.TransformToVisual( reference ).TransformBounds( rectBounds );
        area.Union( bounds );

        Rect factualBounds = cell.TransformToAncestor( parent ).TransformBounds( rectBounds );
        // A fragment lying wholly outside its parent gets a zero-size clip. Otherwise the clip is
        // clamped to the parent. For example, with a parent width of 100, Left -20 and Width 50
        // become X 0 and Width 30.
        if( ( factualBounds.Right <= 0 ) || ( factualBounds.Bottom <= 0 ) || ( factualBounds.Left >= parentSize.Width ) || ( factualBounds.Top >= parentSize.Height ) )
        {
          factualBounds.Width = 0;
          factualBounds.Height = 0;
        }
        else
        {
          if( factualBounds.Left < 0 )
          {
            factualBounds.Width += factualBounds.Left;
            factualBounds.X = 0;
          }
          if( factualBounds.Top < 0 )
          {
            factualBounds.Height += factualBounds.Top;
            factualBounds.Y = 0;
          }
          if( factualBounds.Right > parentSize.Width )
            factualBounds.Width = parentSize.Width - factualBounds.Left;
          if( factualBounds.Bottom > parentSize.Height )
            factualBounds.Height = parentSize.Height - factualBounds.Top;
        }

        factualBounds = parent.TransformToVisual( reference ).TransformBounds( factualBounds );
        clip.Union( factualBounds );
        ++total;
      }

      var spannedCell = proxy.Target;

      if( ( reference != null ) && ( total > 1 ) )
      {
        // Both rectangles move to canvas coordinates, and the visible region is limited to the
        // cell's own area.
        var generalTransform = reference.TransformToVisual( m_canvas );
        var intersect = generalTransform.TransformBounds( area );
        var overlap = generalTransform.TransformBounds( clip );
        overlap.Intersect( intersect );

        this.ApplyExternalClipping( spannedCell, m_canvas, ref intersect, ref overlap );

        // Any empty or non-positive result hides the cell and drops its clip. Hidden still takes
        // layout space, unlike Collapsed.
        if( ( intersect.IsEmpty ) || ( overlap.IsEmpty ) || ( intersect.Width <= 0 ) || ( intersect.Height <= 0 ) || ( overlap.Width <= 0 ) || ( overlap.Height <= 0 ) )
        {
          spannedCell.ClearValue( Cell.ClipProperty );
          spannedCell.Visibility = Visibility.Hidden;
          return;
        }
        else if( spannedCell.Visibility != Visibility.Visible )
          spannedCell.ClearValue( Cell.VisibilityProperty );

        // A clip is needed only when the visible part differs from the whole area.
        if( ( !DoubleUtil.AreClose( overlap.Left, intersect.Left ) ) || ( !DoubleUtil.AreClose( overlap.Top, intersect.Top ) ) || ( !DoubleUtil.AreClose( overlap.Width, intersect.Width ) ) || ( !DoubleUtil.AreClose( overlap.Height, intersect.Height ) ) )
        {
          // The clip geometry is relative to the spanned cell's own origin. For example, area
          // (100,20,200,40) with overlap (150,20,150,40) gives a clip of (50,0,150,40).
          var current = overlap;
          current.X -= intersect.X;
          current.Y -= intersect.Y;

          var geometry = spannedCell.Clip as RectangleGeometry;
          // The frozen geometry is reused when its bounds are unchanged, so a new Clip is not
          // assigned on every pass.
          if( ( geometry == null ) || ( geometry.Bounds != current ) )
          {
            geometry = new RectangleGeometry( current );
            if( geometry.CanFreeze )
              geometry.Freeze();

            spannedCell.Clip = geometry;
          }
        }
        else
        {
          spannedCell.ClearValue( Cell.ClipProperty );
        }

        // Position and size are written only when they differ, so the canvas is not re-arranged
        // needlessly.
        if( ( !DoubleUtil.AreClose( Canvas.GetLeft( spannedCell ), intersect.Left ) ) || ( !DoubleUtil.AreClose( Canvas.GetTop( spannedCell ), intersect.Top ) ) || ( !DoubleUtil.AreClose( spannedCell.Width, intersect.Width ) ) || ( !DoubleUtil.AreClose( spannedCell.Height, intersect.Height ) ) )
        {
          Canvas.SetLeft( spannedCell, intersect.Left );
          Canvas.SetTop( spannedCell, intersect.Top );
          spannedCell.Width = intersect.Width;
          spannedCell.Height = intersect.Height;
          m_canvas.InvalidateArrange();
        }
      }
      else if( spannedCell.Visibility != Visibility.Collapsed )
        spannedCell.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Lets a RequestSpannedCellClip handler limit the area further. If either result is empty,
    /// both refs become Rect.Empty and the caller hides the cell.
    /// </summary>
    private void ApplyExternalClipping( SpannedCell spannedCell, Visual reference, ref Rect area, ref Rect clip )
    {
      if( ( area.IsEmpty ) || ( clip.IsEmpty ) )
        return;

      RequestSpannedCellClipEventArgs e = new RequestSpannedCellClipEventArgs( spannedCell, reference, area );
      if( !this.OnRequestSpannedCellClip( e ) )
        return;

      var newArea = Rect.Intersect( area, e.GetArea( reference ) );

      var newClip = e.Clip;
      if( ( newArea.IsEmpty ) || ( newClip.IsEmpty ) )
      {
        area = Rect.Empty;
        clip = Rect.Empty;
        return;
      }

      area = newArea;
      // The handler's clip is relative to the new area's top-left corner, so it is shifted by that
      // corner before intersecting. For example, area origin (10,5) and clip (0,0,50,20) give
      // (10,5,50,20).
      newClip.Location = new Point( ( newArea.X + newClip.X ), ( newArea.Y + newClip.Y ) );
      clip.Intersect( newClip );
    }

    private void UpdateCells()
    {
      // Takes and clears any pending scheduled update and aborts it, because this call does the
      // work now. This keeps a measure pass and a queued update from both running.
      var operation = Interlocked.Exchange( ref m_updateCellsOperation, null );
      if( operation != null )
        operation.Abort();

      if( m_channel == null )
        return;

      m_channel.UpdateCells();
    }

    private void UpdateCellsLayout()
    {
      // Runs only when invoked through the scheduled operation. Clearing the field lets a proxy
      // invalidated during this pass schedule a new operation.
      var operation = Interlocked.Exchange( ref m_updateCellsLayoutOperation, null );
      if( operation == null )
        return;

      if( m_layoutInvalided.Count <= 0 )
        return;

      // The set is copied and cleared before iterating, so invalidations raised while cells are
      // updated go into a fresh batch.
      var set = m_layoutInvalided.ToList();
      m_layoutInvalided.Clear();

      foreach( var proxy in set )
      {
        // Skips proxies destroyed after they were queued.
        if( !m_mapping.ContainsKey( proxy ) )
          continue;

        this.UpdateCellPositionAndSize( proxy );
      }
    }

    private void ScheduleLayoutUpdate( SpannedCellProxy source )
    {
      // Unknown or destroyed proxies are ignored, and a proxy already queued does not schedule a
      // second operation.
      if( ( source == null ) || ( !m_mapping.ContainsKey( source ) ) )
        return;

      if( m_layoutInvalided.Add( source ) == false )
        return;

      if( m_updateCellsLayoutOperation == null )
        m_updateCellsLayoutOperation = this.Dispatcher.BeginInvoke( new Action( this.UpdateCellsLayout ), System.Windows.Threading.DispatcherPriority.Send );
    }

    private void OnLoaded( object sender, RoutedEventArgs e )
    {
      if( m_channel != null )
        return;

      var manager = DataGridControl.GetSpannedCellManager( this );
      if( manager == null )
        return;

      manager.RegisterHost( this );
    }

    private void OnUnloaded( object sender, RoutedEventArgs e )
    {
      // Only the channel is closed here. Registering again on a later Loaded requires the channel
      // to have been reset to null.
      if( m_channel != null )
        m_channel.Close();
    }

    #region ISpannedCellHost Members

    ISpannedCellHostChannel ISpannedCellHost.Channel
    {
      get
      {
        return m_channel;
      }
      set
      {
        // A channel can be set when none is held, or cleared to null. Replacing one non-null
        // channel with another throws.
        if( value == m_channel )
          return;

        if( ( m_channel != null ) && ( value != null ) )
          throw new InvalidOperationException();

        m_channel = value;
      }
    }

    ISpannedCell ISpannedCellHost.CreateCell()
    {
      SpannedCell cell = new SpannedCell();
      SpannedCellProxy proxy = new SpannedCellProxy( cell, this );
      m_mapping.Add( proxy, cell );

      // The default style key is taken from the grid's view when the host is already inside a
      // grid.
      var context = DataGridControl.GetDataGridContext( this );
      var owner = context?.DataGridControl;
      var view = owner?.View;
      if( view != null )
        cell.PrepareDefaultStyleKey( view );

      // Only the proxy leaves the host; the channel never gets the SpannedCell directly.
      return proxy;
    }

    void ISpannedCellHost.DestroyCell( ISpannedCell cell )
    {
      SpannedCellProxy proxy = ( SpannedCellProxy )cell;
      // After this call, AddCell and RemoveCell for the same proxy throw KeyNotFoundException from
      // the dictionary indexer.
      m_mapping.Remove( proxy );
    }

    void ISpannedCellHost.AddCell( ISpannedCell cell )
    {
      SpannedCellProxy proxy = ( SpannedCellProxy )cell;
      SpannedCell target = m_mapping[proxy];

      m_canvas.Children.Add( target );
    }

    void ISpannedCellHost.RemoveCell( ISpannedCell cell )
    {
      SpannedCellProxy proxy = ( SpannedCellProxy )cell;
      SpannedCell target = m_mapping[proxy];

      m_canvas.Children.Remove( target );
    }

    void ISpannedCellHost.ScheduleUpdate()
    {
      if( m_updateCellsOperation != null )
        return;

      // At most one update is pending at a time. UpdateCells clears the field, so a later call can
      // schedule again.
      m_updateCellsOperation = this.Dispatcher.BeginInvoke( new Action( this.UpdateCells ), System.Windows.Threading.DispatcherPriority.Send );
    }

    #endregion

    /// <summary>
    /// Wraps a SpannedCell behind ISpannedCell and routes InvalidateLayout back to its host's
    /// batched layout update.
    /// </summary>
    private sealed class SpannedCellProxy : ISpannedCell
    {
      internal SpannedCellProxy( SpannedCell target, SpannedCellHost host )
      {
        m_target = target;
        m_host = host;
      }

      internal SpannedCell Target
      {
        get
        {
          return m_target;
        }
      }

      internal ICollection<SpannedCellFragment> Fragments
      {
        get
        {
          return m_target.Fragments;
        }
      }

      Object ISpannedCell.Content
      {
        get
        {
          return m_target.Content;
        }
        set
        {
          m_target.Content = value;
        }
      }

      UIElement ISpannedCell.Container
      {
        get
        {
          return m_target;
        }
      }

      ICollection<SpannedCellFragment> ISpannedCell.Fragments
      {
        get
        {
          return this.Fragments;
        }
      }

      ISpannedCellConfiguration ISpannedCell.Configuration
      {
        get
        {
          return m_target.Configuration;
        }
        set
        {
          m_target.Configuration = value;
        }
      }

      void ISpannedCell.InvalidateLayout()
      {
        m_host.ScheduleLayoutUpdate( this );
      }

      private readonly SpannedCell m_target;
      private readonly SpannedCellHost m_host;
    }

    private readonly Canvas m_canvas;
    private ISpannedCellHostChannel m_channel;
    /// <summary>
    /// Holds only the proxies that were created and not yet destroyed; AddCell, RemoveCell and the
    /// layout updates look up proxies here.
    /// </summary>
    private readonly Dictionary<SpannedCellProxy, SpannedCell> m_mapping = new Dictionary<SpannedCellProxy, SpannedCell>();
    /// <summary>
    /// Proxies waiting for the next batched layout update; as a set, it holds each proxy at most
    /// once.
    /// </summary>
    private readonly HashSet<SpannedCellProxy> m_layoutInvalided = new HashSet<SpannedCellProxy>();
    private System.Windows.Threading.DispatcherOperation m_updateCellsOperation = null;
    private System.Windows.Threading.DispatcherOperation m_updateCellsLayoutOperation = null;
  }
}
