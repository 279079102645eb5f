/*
 * Stacking panel that virtualizes and lays out data grid item containers for printing, and acts as
 * its own scroll source. MeasureOverride uses GenerateItems to realize containers from the first
 * visible index until the available size along the stacking axis is filled. Cleanup then drops
 * containers outside that range, and the measured sizes update the extent and viewport reported to
 * the owning ScrollViewer. Along the stacking axis, offsets and sizes count items; across it they
 * count pixels. PageRight, PageLeft and the IPrintPageInit methods move across printed pages and
 * show or hide print elements for each page. Offset setters invalidate measure, which
 * DeferScrollInfoRefresh can postpone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Xceed.Utils.Wpf;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid.Print
{
  [Obsolete( "The PrintVirtualizingStackPanel class is obsolete and has been replaced by the PrintTableViewItemsHost class." )]
  public sealed class PrintVirtualizingStackPanel : DataGridVirtualizingPanel, ICustomVirtualizingPanel, IScrollInfo, IDeferableScrollInfoRefresh, IAutoScrollerProvider, IPrintPageInit
  {
    #region Member Variables

    /// <summary>
    /// Scroll extent. Along the stacking axis it is the item count (set from ItemCount in
    /// MeasureOverride); across it is the widest measured container in pixels.
    /// </summary>
    private Size m_extent = new Size( 0, 0 );
    /// <summary>
    /// Visible area in the same units as m_extent: the number of items that fit along the stacking
    /// axis, and pixels across it.
    /// </summary>
    private Size m_viewport = new Size( 0, 0 );
    /// <summary>
    /// Current scroll position. X is the horizontal offset and Y the vertical one, each in the unit
    /// of its axis as described for m_extent.
    /// </summary>
    private Point m_offset = new Point( 0, 0 );
    private bool m_canHScroll;
    private bool m_canVScroll;
    /// <summary>
    /// ScrollViewer that is told through InvalidateScrollInfo whenever the extent, viewport or
    /// offset changes.
    /// </summary>
    private ScrollViewer m_owner;
    /// <summary>
    /// Pixel viewport width and pixel offset that MakeVisible(int, Rect) compares against to decide
    /// horizontal scrolling.
    /// </summary>
    private double m_viewportWidthInPixel;
    private double m_horizontalOffsetInPixel;

    /// <summary>
    /// True while a LayoutSuspendedHelper is alive. During that time, measure invalidations for
    /// m_layoutSuspendedOrientation are only recorded in m_layoutInvalidated instead of being
    /// performed.
    /// </summary>
    private bool m_layoutSuspended;
    private Orientation m_layoutSuspendedOrientation;
    private bool m_layoutInvalidated;

    #endregion

    #region Constructors

    public PrintVirtualizingStackPanel()
    {
    }

    #endregion

    #region Static Properties

    /// <summary>
    /// Stacking axis, Vertical by default. It decides which offset counts items and which counts
    /// pixels throughout the panel.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register( "Orientation", typeof( Orientation ), typeof( PrintVirtualizingStackPanel ), new UIPropertyMetadata( Orientation.Vertical ) );

    #endregion //Static Properties


    #region Public Properties

    public Orientation Orientation
    {
      get
      {
        return ( Orientation )GetValue( OrientationProperty );
      }
      set
      {
        SetValue( OrientationProperty, value );
      }
    }

    #endregion


    #region Protected Methods

    /// <summary>
    /// Routes base-class requests through the same item-based BringIntoView logic that MakeVisible
    /// uses.
    /// </summary>
    protected override void BringIndexIntoView( int index )
    {
      ( ( ICustomVirtualizingPanel )this ).BringIntoView( index );
    }

    /// <summary>
    /// Resets the scroll state together with the children, so the next measure starts from offset
    /// zero and rebuilds the extent and viewport.
    /// </summary>
    protected override void OnClearChildren()
    {
      base.OnClearChildren();

      m_viewport.Height = 0;
      m_viewport.Width = 0;

      m_extent.Height = 0;
      m_extent.Width = 0;

      m_offset.X = 0;
      m_offset.Y = 0;
    }

    /// <summary>
    /// Places the realized children in a stack. Children from the scroll position onward are placed
    /// forward; earlier children, such as headers, are placed backwards before the origin. The
    /// cross axis is shifted by its pixel offset.
    /// </summary>
    protected override Size ArrangeOverride( Size finalSize )
    {
      UIElementCollection children = this.InternalChildren;

      IItemContainerGenerator generator = this.CustomItemContainerGenerator;

      Orientation orientation = this.Orientation; // performance. Called a lot

      // Find the first item that needs arranging. If we have anything in view we start at
      // the top left item (or bottom right). If we are scrolled, we start at the mathematically
      // determined position.

      // Determine the offsets to the first items

      GeneratorPosition layoutStart = new GeneratorPosition( 0, 0 );

      // Without a generator, layout starts at child 0. With one, the offset along the stacking
      // axis is read as an item index and mapped to the child that holds it.
      if( generator != null )
      {
        layoutStart = generator.GeneratorPositionFromIndex(
            ( int )( orientation == Orientation.Vertical ? this.VerticalOffset : this.HorizontalOffset ) );
      }

      Point offset = new Point();
      Point memory = new Point();
      Point minExtent = new Point();

      // Forward layout starts at 0.05 on the stacking axis when scrolled. The cross axis starts at
      // minus its pixel offset, so scrolling across slides the content left or up.
      if( orientation == Orientation.Vertical )
      {
        if( this.VerticalOffset != 0 )
          offset.Y = 0.05;

        if( this.HorizontalOffset != 0 )
          offset.X = ( -this.HorizontalOffset );
      }
      else
      {
        if( this.HorizontalOffset != 0 )
          offset.X = 0.05;

        if( this.VerticalOffset != 0 )
          offset.Y = ( -this.VerticalOffset );
      }

      // Children from the start position onward are stacked forward. Example: vertical, scrolled,
      // 20-pixel rows, start at child 3. Child 3 goes at Y 0.05 and child 4 at 20.05.
      for( int i = Math.Max( layoutStart.Index, 0 ); i < children.Count; i++ )
      {
        UIElement child = children[ i ];

        Rect finalRect = new Rect();

        finalRect.X = offset.X;
        finalRect.Y = offset.Y;

        if( orientation == Orientation.Vertical )
        {
          // Each row is stretched to at least the extent width, which is the widest container
          // found by measure, so all rows share the same width.
          finalRect.Width = Math.Max( m_extent.Width, child.DesiredSize.Width );
          finalRect.Height = child.DesiredSize.Height;

          offset.Y = offset.Y + finalRect.Height;

          memory.Y = finalRect.Bottom;

          if( finalRect.Right > memory.X )
          {
            memory.X = finalRect.Right;
          }
        }
        else
        {
          finalRect.Width = child.DesiredSize.Width;
          finalRect.Height = Math.Max( m_extent.Height, child.DesiredSize.Height );

          offset.X = offset.X + finalRect.Width;

          memory.X = finalRect.Right;

          if( finalRect.Bottom > memory.Y )
          {
            memory.Y = finalRect.Bottom;
          }
        }

        child.Arrange( finalRect );
      }

      // Arrange header items at the left

      // Determine the offsets to the first items

      if( orientation == Orientation.Vertical )
      {
        if( this.VerticalOffset != 0 )
          offset.Y = 0.05;

        if( this.HorizontalOffset != 0 )
          offset.X = ( -this.HorizontalOffset );

        minExtent.X = offset.X;
      }
      else
      {
        if( this.HorizontalOffset != 0 )
          offset.X = 0.05;

        if( this.VerticalOffset != 0 )
          offset.Y = ( -this.VerticalOffset );

        minExtent.Y = offset.Y;
      }

      // Children before the start position are stacked backwards, so they land above or left of
      // the first scrolled item. Continuing the example, child 2 goes at Y -19.95 and child 1 at
      // -39.95. The loop never runs when the start index is 0 or lies beyond the children.
      for( int i = layoutStart.Index - 1; ( i >= 0 ) && ( i < children.Count ); i-- )
      {
        UIElement child = children[ i ];

        Rect finalRect = new Rect();

        if( orientation == Orientation.Vertical )
        {
          finalRect.Width = Math.Max( m_extent.Width, child.DesiredSize.Width );
          finalRect.Height = child.DesiredSize.Height;

          // The offset moves back before the rectangle is placed, so each earlier child ends
          // exactly where the following one begins.
          offset.Y -= finalRect.Height;

          minExtent.Y = offset.Y;
        }
        else
        {
          finalRect.Width = child.DesiredSize.Width;
          finalRect.Height = Math.Max( m_extent.Height, child.DesiredSize.Height );

          offset.X -= finalRect.Width;

          minExtent.X = finalRect.X;
        }

        finalRect.X = offset.X;
        finalRect.Y = offset.Y;

        child.Arrange( finalRect );
      }

      // The panel always reports the size it was given, whatever the stacked content totals.
      return finalSize;
    }

    /// <summary>
    /// Computes how many items fit from the vertical offset onward and which cross-axis size is
    /// needed. It updates viewport and extent in the units of each axis and notifies the
    /// ScrollViewer when either changes.
    /// </summary>
    protected override Size MeasureOverride( Size availableSize )
    {
      UIElementCollection children = this.InternalChildren;
      IItemContainerGenerator generator = this.CustomItemContainerGenerator;

      // Get the generator position of the first visible data item

      int firstVisibleIndex = Convert.ToInt32( this.VerticalOffset );

      bool updateExtent = false;

      int itemCount = this.ItemCount;

      Size infiniteSize = new Size( double.PositiveInfinity, double.PositiveInfinity );

      Orientation orientation = this.Orientation; // performance. Called a lot

      // If we are past the end of the total items, go back to the last item

      if( firstVisibleIndex >= itemCount )
      {
        // Clamps to the last item and writes it back, so the stored offset stays a valid index.
        // Example: 10 items with VerticalOffset 12 give index 9; with no items this gives 0.
        firstVisibleIndex = Math.Max( 0, itemCount - 1 );

        m_offset.Y = firstVisibleIndex;
      }

      // totalPrimarySize is summed only by the loop used when there is no generator; GenerateItems
      // keeps its own running total.
      double totalPrimarySize = 0;
      double maxOpposedSize = 0;
      int visibleCount = 0;

      // With no items, viewport and extent collapse to zero and the owner is always notified.
      if( itemCount <= 0 )
      {
        m_extent = new Size( 0, 0 );
        m_viewport = new Size( 0, 0 );

        updateExtent = true;
      }
      else
      {
        if( generator != null )
        {
          // GenerateItems realizes and measures containers and returns how many fit. Its
          // cross-axis maximum is then raised to at least the current m_extent.Width.
          visibleCount = this.GenerateItems( availableSize, orientation, firstVisibleIndex, out maxOpposedSize );

          if( maxOpposedSize < m_extent.Width )
            maxOpposedSize = m_extent.Width;
        }

        // if the generator is not active, we do not need to generate visuals, we just measure the panel.
        else
        {
          // Without a generator, the existing children are measured in order. visibleCount grows
          // in the loop header, so the child that crosses the limit breaks out before being
          // counted. Example: rows of 100 with 250 available give a count of 2.
          for( int i = 0; i < children.Count; visibleCount++, i++ )
          {
            UIElement child = children[ i ];

            child.Measure( infiniteSize );

            if( orientation == Orientation.Vertical )
            {
              if( child.DesiredSize.Width > maxOpposedSize )
              {
                maxOpposedSize = child.DesiredSize.Width;
              }

              totalPrimarySize += child.DesiredSize.Height;

              if( totalPrimarySize > availableSize.Height )
                break;
            }
            else
            {
              if( child.DesiredSize.Height > maxOpposedSize )
              {
                maxOpposedSize = child.DesiredSize.Height;
              }

              totalPrimarySize += child.DesiredSize.Width;

              if( totalPrimarySize > availableSize.Width )
                break;
            }
          }
        }

        if( orientation == Orientation.Vertical )
        {
          // Viewport width is the widest container, capped at a finite available width. Example:
          // 800-pixel rows in a 600 slot give viewport 600 and extent 800, leaving 200 pixels to
          // scroll.
          double currentViewportWidth = maxOpposedSize > availableSize.Width && !double.IsInfinity( availableSize.Width )
                                      ? availableSize.Width : maxOpposedSize;

          if( m_viewport.Width != currentViewportWidth )
          {
            m_viewport.Width = currentViewportWidth;
            updateExtent = true;
          }

          // Along the stacking axis, viewport and extent are item counts, matching the vertical
          // offset being an item index.
          if( m_viewport.Height != visibleCount )
          {
            m_viewport.Height = visibleCount;
            updateExtent = true;
          }

          if( m_extent.Width != maxOpposedSize )
          {
            m_extent.Width = maxOpposedSize;
            updateExtent = true;
          }

          if( m_extent.Height != itemCount )
          {
            m_extent.Height = itemCount;
            updateExtent = true;
          }
        }
        else
        {
          // Horizontal orientation applies the same rules with the axes swapped: height is in
          // pixels, width counts items.
          double currentViewportHeight = maxOpposedSize > availableSize.Height && !double.IsInfinity( availableSize.Height )
                                                                                     ? availableSize.Height
                                                                                     : maxOpposedSize;

          if( m_viewport.Height != currentViewportHeight )
          {
            m_viewport.Height = currentViewportHeight;
            updateExtent = true;
          }

          double currentViewportWidth = visibleCount;

          if( m_viewport.Width != currentViewportWidth )
          {
            m_viewport.Width = currentViewportWidth;
            updateExtent = true;
          }

          if( m_extent.Height != maxOpposedSize )
          {
            m_extent.Height = maxOpposedSize;
            updateExtent = true;
          }

          if( m_extent.Width != itemCount )
          {
            m_extent.Width = itemCount;
            updateExtent = true;
          }
        }
      }

      // Any change to viewport or extent is pushed to the ScrollViewer so its scroll bars refresh.
      if( updateExtent && ( m_owner != null ) )
      {
        m_owner.InvalidateScrollInfo();
      }

      Size desiredSize = new Size( availableSize.Width, availableSize.Height );

      // If the VirtualizingStackPanel is suposed be infinite, it has got to
      // return a value for the PostHeight, otherwise DataGridControl won't be 
      // able to build nested tables.

      if( double.IsInfinity( desiredSize.Width ) )
      {
        desiredSize.Width = ( orientation == Orientation.Vertical ) ? m_extent.Width : totalPrimarySize;
      }

      if( double.IsInfinity( desiredSize.Height ) )
      {
        desiredSize.Height = ( orientation == Orientation.Vertical ) ? totalPrimarySize : m_extent.Height;
      }

      return desiredSize;
    }

    #endregion //Methods

    #region Generation

    /// <summary>
    /// Realizes containers forward from firstVisibleIndex. It stops when the items run out, the
    /// generator returns null, or the running size along the stacking axis exceeds the available
    /// size. Returns the number of items that fit and outputs the largest cross-axis size.
    /// Containers outside that range are then removed by Cleanup.
    /// </summary>
    private int GenerateItems( Size availableSize, Orientation orientation, int firstVisibleIndex,
                                       out double opposedSize )
    {
      opposedSize = 0;

      IItemContainerGenerator generator = this.CustomItemContainerGenerator;
      GeneratorPosition startPos = generator.GeneratorPositionFromIndex( firstVisibleIndex );

      // Offset 0 means the start item already has a realized child at Index. Otherwise the item
      // lies after that child, so new containers go at Index + 1.
      int childIndex = ( startPos.Offset == 0 ) ? startPos.Index : startPos.Index + 1;
      int itemCount = this.ItemCount;
      Size infiniteSize = new Size( double.PositiveInfinity, double.PositiveInfinity );
      UIElementCollection children = this.InternalChildren;

      bool newlyRealized = false;

      int firstGeneratedIndex = 0;
      double primarySize = 0;

      // Passing true to StartAt lets generation begin on an already realized item, so existing
      // containers are returned rather than rebuilt.
      using( generator.StartAt( startPos, GeneratorDirection.Forward, true ) )
      {
        bool reachedLimit = false;
        bool lastItemTooBig = false;

        while( !reachedLimit )
        {
          int itemIndex = firstVisibleIndex + firstGeneratedIndex;

          // Check it is a valid item index
          if( itemIndex >= itemCount )
          {
            reachedLimit = true;
          }
          else
          {
            // Ask the generator for the next item

            UIElement child = ( UIElement )generator.GenerateNext( out newlyRealized );

            // No item was generated because we hit the end
            if( child == null )
            {
              reachedLimit = true;
            }

            // We generated only one item so insert and prepare it.
            else
            {
              // Since we have finished generating the item, we wont need to clean it up if
              // the layout is stopped. So only add and prepare it if was newly generated.
              if( newlyRealized )
              {
                // Containers past the current children are appended; others are inserted at
                // childIndex, keeping children in item order.
                if( childIndex >= children.Count )
                {
                  this.AddInternalChild( child );
                }
                else
                {
                  this.InsertInternalChild( childIndex, child );
                }

                generator.PrepareItemContainer( child );
              }

              // 3. Update all the counters.

              firstGeneratedIndex++;
              childIndex++;

              child.Measure( infiniteSize );

              // Cross-axis width hint. A header that measures zero wide falls back to the real
              // desired width recorded by its PassiveLayoutDecorator.
              double opposedSizeHint = child.DesiredSize.Width;

              if( opposedSizeHint == 0 )
              {
                // Hack to avoid issue for headers when there is a vertical scrollbar.
                PassiveLayoutDecorator passiveLayoutDecorator = GetPassiveLayoutDecorator( child as HeaderFooterItem );

                if( passiveLayoutDecorator != null )
                {
                  opposedSizeHint = passiveLayoutDecorator.RealDesiredSize.Width;
                }
              }

              // Vertical: the widest hint becomes opposedSize and heights are added up.
              // Horizontal: the width hint is added up and heights give opposedSize.
              if( orientation == Orientation.Vertical )
              {
                if( opposedSizeHint > opposedSize )
                {
                  opposedSize = opposedSizeHint;
                }

                primarySize += child.DesiredSize.Height;

                if( primarySize > availableSize.Height )
                {
                  reachedLimit = true;
                  lastItemTooBig = true;
                }
              }
              else
              {
                if( child.DesiredSize.Height > opposedSize )
                {
                  opposedSize = child.DesiredSize.Height;
                }

                primarySize += opposedSizeHint;

                if( primarySize > availableSize.Width )
                {
                  reachedLimit = true;
                  lastItemTooBig = true;
                }
              }
            }
          }
        }

        // The item that crossed the limit is dropped from the count unless it is the only one.
        // Example: rows of 100 with 250 available generate three items, 300 exceeds 250, and the
        // count becomes 2. The third item then falls outside the range given to Cleanup, so its
        // container is removed again unless it holds focus.
        if( lastItemTooBig && ( firstGeneratedIndex > 1 ) )
        {
          firstGeneratedIndex--;
        }
      }

      // The kept range is firstVisibleIndex through firstVisibleIndex + count - 1. Example: first
      // 4 with count 2 keeps items 4 and 5.
      int actualFirstItem =
          ( firstVisibleIndex > 0 ) ? firstVisibleIndex : 0;
      int actualLastItem =
          firstVisibleIndex + ( firstGeneratedIndex - 1 );
      this.Cleanup( actualFirstItem, actualLastItem );

      return firstGeneratedIndex;
    }

    /// <summary>
    /// Looks for a PassiveLayoutDecorator only as the item's first visual child or that child's
    /// first child. Returns null for a non-HeaderFooterItem or when neither level holds one.
    /// </summary>
    private PassiveLayoutDecorator GetPassiveLayoutDecorator( HeaderFooterItem item )
    {
      if( ( item == null ) || ( VisualTreeHelper.GetChildrenCount( item ) == 0 ) )
        return null;

      DependencyObject child = VisualTreeHelper.GetChild( item, 0 );

      if( child == null )
        return null;

      PassiveLayoutDecorator pass = child as PassiveLayoutDecorator;

      if( ( pass == null ) && ( VisualTreeHelper.GetChildrenCount( child ) > 0 ) )
      {
        pass = VisualTreeHelper.GetChild( child, 0 ) as PassiveLayoutDecorator;
      }

      return pass;
    }

    /// <summary>
    /// Removes realized containers whose item index lies outside actualFirstItem..actualLastItem,
    /// restoring their print visibility before removal.
    /// </summary>
    private void Cleanup( int actualFirstItem, int actualLastItem )
    {
      UIElementCollection children = this.InternalChildren;
      IItemContainerGenerator generator = this.CustomItemContainerGenerator;

      // A range of -1 to -1 clears everything: every print element is restored, then all children
      // and all generator state are removed.
      if( ( actualFirstItem == actualLastItem ) && ( actualFirstItem == -1 ) )
      {
        // Restore the visibility of the previously printed elements.
        this.RestoreElementVisibility( this.GetPrintElements() );

        this.RemoveInternalChildRange( 0, children.Count );
        generator.RemoveAll();

        return;
      }

      // Walks backwards so that removing a child does not shift the indexes still to be visited.
      for( int index = children.Count - 1; index >= 0; index-- )
      {
        // Translate the UIELement Collection index to a GeneratorPosition.

        GeneratorPosition childGeneratorPos = new GeneratorPosition( index, 0 );

        // Translate the GeneratorPosition to a data index        

        int itemIndex = generator.IndexFromGeneratorPosition( childGeneratorPos );

        if( itemIndex != -1 ) // avoid headers
        {
          if( ( itemIndex < actualFirstItem ) || ( itemIndex > actualLastItem ) )
          {
            // if the focused element is a descendant of this element, we need
            // to avoid cleaning it up or we lose the focus
            DependencyObject scope = System.Windows.Input.FocusManager.GetFocusScope( children[ index ] );
            var focusedElement = System.Windows.Input.FocusManager.GetFocusedElement( scope ) as DependencyObject;

            if( ( focusedElement == null ) || ( !TreeHelper.IsDescendantOf( focusedElement, children[ index ] ) ) )
            {
              // Restore the visibility of the previously printed elements.
              this.RestoreElementVisibility( children[ index ] as IPrintInfo );

              // Remove the unneeded child.
              this.RemoveInternalChildRange( index, 1 );

              // Tell the generator that the item has been removed.
              generator.Remove( childGeneratorPos, 1 );
            }
          }
        }
      }
    }

    /// <summary>
    /// Null-tolerant helpers called before removal, so print content hidden by PreparePage is shown
    /// again on containers leaving the panel.
    /// </summary>
    private void RestoreElementVisibility( IPrintInfo element )
    {
      if( element == null )
        return;

      element.RestoreElementVisibility();
    }

    private void RestoreElementVisibility( IEnumerable<IPrintInfo> elements )
    {
      if( elements == null )
        return;

      foreach( IPrintInfo element in elements )
      {
        this.RestoreElementVisibility( element );
      }
    }

    #endregion //Generation Methods

    #region IScrollInfo Members

    public bool CanHorizontallyScroll
    {
      get
      {
        return m_canHScroll;
      }
      set
      {
        m_canHScroll = value;
      }
    }

    public bool CanVerticallyScroll
    {
      get
      {
        return m_canVScroll;
      }
      set
      {
        m_canVScroll = value;
      }
    }

    public double ExtentHeight
    {
      get
      {
        return m_extent.Height;
      }
    }

    public double ExtentWidth
    {
      get
      {
        return m_extent.Width;
      }
    }

    public double HorizontalOffset
    {
      get
      {
        return m_offset.X;
      }
    }

    /// <summary>
    /// In vertical orientation the vertical offset counts items, so a line is one item; otherwise a
    /// line moves by ScrollViewerHelper.PixelScrollingCount.
    /// </summary>
    public void LineDown()
    {
      if( this.Orientation == Orientation.Vertical )
        SetVerticalOffset( VerticalOffset + 1 );
      else
        SetVerticalOffset( VerticalOffset + ScrollViewerHelper.PixelScrollingCount );
    }

    /// <summary>
    /// The horizontal offset counts items only in horizontal orientation, so a line is one item
    /// there and ScrollViewerHelper.PixelScrollingCount otherwise.
    /// </summary>
    public void LineLeft()
    {
      if( Orientation == Orientation.Horizontal )
        SetHorizontalOffset( HorizontalOffset - 1 );
      else
        SetHorizontalOffset( HorizontalOffset - ScrollViewerHelper.PixelScrollingCount );

    }

    public void LineRight()
    {
      if( Orientation == Orientation.Horizontal )
        SetHorizontalOffset( HorizontalOffset + 1 );
      else
        SetHorizontalOffset( HorizontalOffset + ScrollViewerHelper.PixelScrollingCount );
    }

    public void LineUp()
    {
      if( this.Orientation == Orientation.Vertical )
        this.SetVerticalOffset( this.VerticalOffset - 1 );
      else
        SetVerticalOffset( VerticalOffset - ScrollViewerHelper.PixelScrollingCount );
    }

    /// <summary>
    /// Scrolls so that the given rectangle of a visual becomes visible. It first maps the visual to
    /// the realized container that owns it, then to that container's item index.
    /// </summary>
    public Rect MakeVisible( Visual visual, Rect rectangle )
    {
      UIElementCollection children = this.InternalChildren;
      IItemContainerGenerator generator = this.CustomItemContainerGenerator;

      Rect resultRect = rectangle;

      // Walk up logical tree until we find the parent item container
      int childIndex = children.IndexOf( ( UIElement )visual );
      // When the visual is nested inside a child, the rectangle is transformed into that child's
      // coordinates and the child's index is used.
      if( childIndex == -1 )
      {
        bool found = false;

        foreach( UIElement parent in children )
        {
          if( parent.IsAncestorOf( visual ) )
          {
            childIndex = children.IndexOf( parent );

            // parent is the visual that owns the GIs. It does not necessarely own the DOs,
            // so we must take this into account when indexing children.
            GeneralTransform generalTransform2 = visual.TransformToAncestor( parent );
            resultRect = generalTransform2.TransformBounds( rectangle );

            found = true;
            break;
          }
        }
      }

      // find the data index that the PG index refers to
      int itemIndex = generator.IndexFromGeneratorPosition( new GeneratorPosition( childIndex, 0 ) );

      // -1 means the child is not a generated item container, so no scrolling happens and the
      // rectangle is returned as is.
      if( itemIndex != -1 )
      {
        return this.MakeVisible( itemIndex, resultRect );
      }

      // Report back the resulting rectangle
      return resultRect;
    }

    /// <summary>
    /// Wheel moves always use SystemParameters.WheelScrollLines units of the current axis, whatever
    /// the orientation.
    /// </summary>
    public void MouseWheelDown()
    {
      this.SetVerticalOffset( this.VerticalOffset + System.Windows.SystemParameters.WheelScrollLines );
    }

    public void MouseWheelLeft()
    {
      this.SetHorizontalOffset( this.HorizontalOffset - System.Windows.SystemParameters.WheelScrollLines );
    }

    public void MouseWheelRight()
    {
      this.SetHorizontalOffset( this.HorizontalOffset + System.Windows.SystemParameters.WheelScrollLines );
    }

    public void MouseWheelUp()
    {
      this.SetVerticalOffset( this.VerticalOffset - System.Windows.SystemParameters.WheelScrollLines );
    }

    /// <summary>
    /// A page is one viewport height, which in vertical orientation is the number of items that
    /// fit.
    /// </summary>
    public void PageDown()
    {
      this.SetVerticalOffset( this.VerticalOffset + this.ViewportHeight );
    }

    /// <summary>
    /// Clears the per-element compensation offsets that PageRight accumulates, then moves back one
    /// viewport width.
    /// </summary>
    public void PageLeft()
    {
      for( int childIndex = 0; childIndex < this.InternalChildren.Count; childIndex++ )
      {
        var child = this.InternalChildren[ childIndex ] as DependencyObject;

        if( child != null )
        {
          TableView.SetCompensationOffset( child, 0 );
        }
      }

      this.SetHorizontalOffset( this.HorizontalOffset - this.ViewportWidth );
    }

    /// <summary>
    /// Advances to the next printed page horizontally. For each detail relation it takes the
    /// smallest page-right offset the print elements report. It then scrolls to the largest of
    /// these across all relations, and compensates each relation for the difference.
    /// </summary>
    public void PageRight()
    {
      var relationWidth = new Dictionary<string, double>(); // nested column manager can offset columns per relation
      string notUsed = string.Empty;

      // Fallback target, used when no print element reports an edge or the largest reported edge
      // is infinite.
      double pageRight = this.HorizontalOffset + this.ViewportWidth;

      foreach( IPrintInfo printElement in this.GetPrintElements() )
      {
        double width = printElement.GetPageRightOffset( this.HorizontalOffset, this.ViewportWidth );

        DataGridContext containingContext = DataGridControl.GetDataGridContext( ( DependencyObject )printElement );
        string relationName = ( containingContext.SourceDetailConfiguration == null )
                            ? notUsed
                            : containingContext.SourceDetailConfiguration.RelationName;

        double currentPageRight;

        if( !relationWidth.TryGetValue( relationName, out currentPageRight ) )
        {
          relationWidth.Add( relationName, width );
        }
        else
        {
          if( width != currentPageRight )
          {
            relationWidth[ relationName ] = Math.Min( currentPageRight, width );
          }
        }
      }

      // Get the largest width
      double min = ( relationWidth.Count > 0 ) ? relationWidth.Values.Max() : pageRight;

      if( double.IsPositiveInfinity( min ) )
      {
        min = pageRight;
      }

      // Each relation's elements are shifted by how far that relation's edge falls short of the
      // chosen offset, added to their previous compensation. Example: master edges 500 and 450
      // keep 450, and a relation at 600 keeps 600. Scrolling to 600 then adds 150 to master
      // elements and 0 to the relation's.
      foreach( IPrintInfo printElement in this.GetPrintElements() )
      {
        DependencyObject dependencyObject = printElement as DependencyObject;
        DataGridContext containingContext = DataGridControl.GetDataGridContext( dependencyObject );
        string relationName = ( containingContext.SourceDetailConfiguration == null )
                            ? notUsed
                            : containingContext.SourceDetailConfiguration.RelationName;
        double pageNumberRight;

        if( relationWidth.TryGetValue( relationName, out pageNumberRight ) )
        {
          double previousOffset = TableView.GetCompensationOffset( dependencyObject );
          double offset = previousOffset + ( min - Math.Min( pageNumberRight, min ) );
          TableView.SetCompensationOffset( dependencyObject, offset );
        }
      }

      this.SetHorizontalOffset( min );
    }

    public void PageUp()
    {
      this.SetVerticalOffset( this.VerticalOffset - this.ViewportHeight );
    }

    public ScrollViewer ScrollOwner
    {
      get
      {
        return m_owner;
      }
      set
      {
        m_owner = value;
      }
    }

    /// <summary>
    /// Positive infinity goes to the last item (ExtentWidth - 1) in horizontal orientation, or to
    /// the pixel end ExtentWidth - ViewportWidth in vertical orientation. Negative infinity goes to
    /// 0. A finite offset becomes 0 when negative or when the viewport already covers the extent,
    /// compared against ItemCount in horizontal orientation. Example: vertical with viewport 600
    /// and extent 800, -10 becomes 0 and 150 is kept; with viewport 900, any offset becomes 0.
    /// </summary>
    public void SetHorizontalOffset( double offset )
    {
      bool changed = false;

      Orientation orientation = this.Orientation; // performance. Called a lot

      // Force the offset to either zero (if orientation is vertical), or to a 
      // value > -1 and < Extent.Width if the orientation is horizontal and 
      // the offset doesn't equal infinity).
      if( double.IsInfinity( offset ) )
      {
        if( offset == double.PositiveInfinity )
        {
          if( orientation == Orientation.Horizontal )
          {
            offset = ExtentWidth - 1;
          }
          else
          {
            offset = ExtentWidth - ViewportWidth;
          }
        }
        else
        {
          offset = 0;
        }
      }
      else
      {
        double extentWidth = ( orientation == Orientation.Vertical ) ? ExtentWidth : ItemCount;

        if( ( offset < 0 ) || ( m_viewport.Width >= extentWidth ) )
        {
          offset = 0;
        }
      }

      // Only a real change notifies the owner and invalidates measure, which
      // InvalidateMeasureHelper may defer.
      if( m_offset.X != offset )
      {
        m_offset.X = offset;
        changed = true;
      }

      if( changed )
      {
        if( m_owner != null )
        {
          m_owner.InvalidateScrollInfo();
        }

        this.InvalidateMeasureHelper( Orientation.Horizontal );
      }
    }

    /// <summary>
    /// Applies the same infinity handling as SetHorizontalOffset on the vertical axis. Finite
    /// values are stored as given.
    /// </summary>
    public void SetVerticalOffset( double offset )
    {
      bool changed = false;

      Orientation orientation = this.Orientation; // performance. Called a lot

      // Force the offset to either zero (if orientation is horizontal), or to a 
      // value > -1 and < Extent.Height if the orientation is vertical and the
      // offset doesn't equal infinity).
      if( double.IsInfinity( offset ) )
      {
        if( offset == double.PositiveInfinity )
        {
          if( orientation == Orientation.Vertical )
          {
            offset = this.ExtentHeight - 1;
          }
          else
          {
            offset = this.ExtentHeight - this.ViewportHeight;
          }
        }
        else
        {
          offset = 0;
        }
      }

      if( m_offset.Y != offset )
      {
        m_offset.Y = offset;
        changed = true;
      }

      if( changed )
      {
        if( m_owner != null )
        {
          m_owner.InvalidateScrollInfo();
        }

        this.InvalidateMeasureHelper( Orientation.Vertical );
      }
    }

    public double VerticalOffset
    {
      get
      {
        return m_offset.Y;
      }
    }

    public double ViewportHeight
    {
      get
      {
        return m_viewport.Height;
      }
    }

    public double ViewportWidth
    {
      get
      {
        return m_viewport.Width;
      }
    }

    #endregion //IScrollInfo Members

    #region ICustomVirtualizingPanel Members

    /// <summary>
    /// Example: with offset 10 and viewport 5, index 15 (just past the end) scrolls by one to 11.
    /// Index 20 or 3 scrolls to that index, and index 12 leaves the offset unchanged.
    /// </summary>
    void ICustomVirtualizingPanel.BringIntoView( int index )
    {
      if( index == this.VerticalOffset + this.ViewportHeight )
        this.SetVerticalOffset( this.VerticalOffset + 1 );
      else if( index < this.VerticalOffset || index > this.VerticalOffset + this.ViewportHeight )
        this.SetVerticalOffset( index );
    }

    #endregion

    #region IDeferableScrollInfoRefresh Members

    /// <summary>
    /// Only the stacking axis can be deferred. For the other axis null is returned, and
    /// invalidations happen at once.
    /// </summary>
    IDisposable IDeferableScrollInfoRefresh.DeferScrollInfoRefresh( Orientation orientation )
    {
      return ( this.Orientation == orientation )
           ? new LayoutSuspendedHelper( this, orientation )
           : null;
    }

    /// <summary>
    /// While the helper is alive, measure invalidations for the deferred axis are only recorded.
    /// Dispose clears the flag and replays a single invalidation if any were recorded. Nested
    /// helpers share one flag, so the first one disposed ends the deferral.
    /// </summary>
    private sealed class LayoutSuspendedHelper : IDisposable
    {
      private PrintVirtualizingStackPanel m_panel;

      public LayoutSuspendedHelper( PrintVirtualizingStackPanel panel, Orientation orientation )
      {
        if( panel == null )
          throw new ArgumentNullException( "panel" );

        m_panel = panel;

        m_panel.m_layoutSuspendedOrientation = orientation;
        m_panel.m_layoutSuspended = true;
      }

      public void Dispose()
      {
        m_panel.m_layoutSuspended = false;

        if( m_panel.m_layoutInvalidated )
        {
          m_panel.InvalidateMeasureHelper( m_panel.m_layoutSuspendedOrientation );
        }
      }
    }

    /// <summary>
    /// Single point for offset-driven invalidation. Clearing m_layoutInvalidated after a real
    /// InvalidateMeasure means a later Dispose replays only invalidations recorded since then.
    /// </summary>
    private void InvalidateMeasureHelper( Orientation orientation )
    {
      if( m_layoutSuspended && ( m_layoutSuspendedOrientation == orientation ) )
      {
        m_layoutInvalidated = true;
      }
      else
      {
        this.InvalidateMeasure();
        m_layoutInvalidated = false;
      }
    }

    #endregion

    #region IAutoScrollerProvider Members

    /// <summary>
    /// Auto-scrolling goes through a print-specific scroller bound to this panel.
    /// </summary>
    AutoScroller IAutoScrollerProvider.CreateAutoScroller( ScrollViewer scrollViewer )
    {
      return new PrintTableViewAutoScroller( scrollViewer, this );
    }

    #endregion

    #region IPrintPageInit Members

    /// <summary>
    /// Hands each print element the current horizontal offset and viewport width so it can show
    /// only what belongs to this page. RestorePage undoes it.
    /// </summary>
    void IPrintPageInit.PreparePage()
    {
      double horizontalOffset = this.HorizontalOffset;
      double viewportWidth = this.ViewportWidth;

      foreach( IPrintInfo printElement in this.GetPrintElements() )
      {
        printElement.UpdateElementVisibility( horizontalOffset, viewportWidth );
      }
    }

    void IPrintPageInit.RestorePage()
    {
      foreach( IPrintInfo printElement in this.GetPrintElements() )
      {
        printElement.RestoreElementVisibility();
      }
    }

    void IPrintPageInit.UpdatePage()
    {
    }

    /// <summary>
    /// Lazy sequence: each enumeration rescans the children that implement IPrintInfo, reading the
    /// child count once when it starts.
    /// </summary>
    private IEnumerable<IPrintInfo> GetPrintElements()
    {
      UIElementCollection children = this.InternalChildren;
      int count = children.Count;

      for( int index = 0; index < count; index++ )
      {
        IPrintInfo visual = children[ index ] as IPrintInfo;

        if( visual == null )
          continue;

        yield return visual;
      }
    }

    #endregion

    /// <summary>
    /// Brings the item into view vertically, then scrolls horizontally by column index. A rectangle
    /// starting left of the pixel offset scrolls to the column holding its left edge. One ending
    /// past the right edge is aligned on its left column when wider than the viewport; otherwise
    /// the column holding its centre becomes the last one shown. The rectangle is returned
    /// unchanged.
    /// </summary>
    private Rect MakeVisible( int index, Rect rectangle )
    {
      ( ( ICustomVirtualizingPanel )this ).BringIntoView( index );

      if( rectangle.Left < m_horizontalOffsetInPixel )
      {
        double offset = this.GetItemOffsetFromPixelOffset( rectangle.Left );
        this.SetHorizontalOffset( offset );
      }
      else if( rectangle.Right > m_horizontalOffsetInPixel + m_viewportWidthInPixel )
      {
        if( rectangle.Width > m_viewportWidthInPixel )
        {
          double offset = this.GetItemOffsetFromPixelOffset( rectangle.Left );
          this.SetHorizontalOffset( offset );
        }
        else
        {
          double offset = this.GetItemOffsetFromPixelOffset( rectangle.Right - ( rectangle.Width / 2 ) );
          this.SetHorizontalOffset( offset - ( this.ViewportWidth - 1 ) );
        }
      }

      return rectangle;
    }

    /// <summary>
    /// Maps a pixel position to the index of the visible column containing it by summing column
    /// widths from the left. Both ends are inclusive, so a boundary pixel belongs to the earlier
    /// column. Example: widths 100, 150, 80 give 1 for pixel 180 and 0 for pixel 100. Returns 0
    /// when no DataGridControl is found or the pixel lies past the last column.
    /// </summary>
    private double GetItemOffsetFromPixelOffset( double pixelOffset )
    {
      DataGridContext context = DataGridControl.GetDataGridContext( this );
      DataGridControl dataGridControl = context != null ? context.DataGridControl : null;

      if( dataGridControl == null )
        return 0;

      ReadOnlyColumnCollection columns = dataGridControl.DataGridContext.VisibleColumns;

      double position = 0;

      for( int i = 0; i < columns.Count; i++ )
      {
        double width = ( double )columns[ i ].Width;

        if( ( pixelOffset >= position ) && ( pixelOffset <= position + width ) )
          return i;

        position += width;
      }

      return 0;
    }

    private delegate void CleanupHandler();
  }
}
