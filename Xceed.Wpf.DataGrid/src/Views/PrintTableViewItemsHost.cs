/*
 * Lays out a data grid's item containers for printing as vertically stacked pages, with no
 * virtualization inside a page, and serves as its own scroll logic for the hosting ScrollViewer. A
 * measure pass clears the per-context width caches and regenerates the page from the current item
 * offset. Regeneration reuses, generates or recycles containers through the custom generator and
 * measures each one, which refills the caches. Arrange then stacks the page's containers at the
 * cached widths and moves every other child into an empty rectangle. Scrolling and paging change
 * the offsets and regenerate or re-arrange. The print hooks wait for pending data, toggle element
 * visibility per horizontal window and add per-context compensation offsets when paging right.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Utils.Wpf;
using Xceed.Wpf.DataGrid.Print;

namespace Xceed.Wpf.DataGrid.Views
{
  /// <summary>
  /// Implements IScrollInfo on itself, so the owning ScrollViewer reads extents and calls the
  /// scroll methods below directly. Vertical values are item indexes: the extent is the item count
  /// and the offset is the first item shown. Horizontal values are pixels.
  /// </summary>
  public sealed class PrintTableViewItemsHost : DataGridItemsHost, IScrollInfo, IDeferableScrollInfoRefresh, IAutoScrollerProvider, IPrintPageInit
  {
    private ScrollViewer m_scrollOwner;
    /// <summary>
    /// Horizontal scroll position in pixels; arrange shifts every container left by this amount.
    /// </summary>
    private double m_horizontalOffset;
    /// <summary>
    /// Index of the first item of the page, stored as a double for IScrollInfo; it is truncated to
    /// an int when used as a start index.
    /// </summary>
    private double m_verticalOffset;
    private double m_viewportWidth;
    /// <summary>
    /// Recomputed on each page regeneration as the larger of the widest measured context and the
    /// synchronized scroll viewers' width.
    /// </summary>
    private double m_extentWidth;

    /// <summary>
    /// Every container generated for the current page, including sticky headers and any container
    /// that was generated but did not fit; arrange filters them by index.
    /// </summary>
    private readonly ContainerInfoCollection m_layoutedContainers = new ContainerInfoCollection();
    private TableViewPage m_lastGeneratedPage = TableViewPage.Empty; // The lastly generated page - just before layout.
    private TableViewPage m_lastLayoutedPage = TableViewPage.Empty; // The lastly layouted page - during layout.
    /// <summary>
    /// Keyed by context name (empty for the master context, the relation name for a detail). Holds
    /// the widest DesiredSize.Width measured at infinite size for that context during the current
    /// measure pass.
    /// </summary>
    private readonly Dictionary<string, double> m_cachedContainerDesiredWidth = new Dictionary<string, double>();
    /// <summary>
    /// Same keying; holds the widest RealDesiredSize width from header/footer items'
    /// PassiveLayoutDecorator and serves as a fallback when the desired width is zero.
    /// </summary>
    private readonly Dictionary<string, double> m_cachedContainerRealDesiredWidth = new Dictionary<string, double>();
    /// <summary>
    /// Contexts whose first row has already been measured at the available width with column
    /// stretching reported as calculated, so later rows skip that extra measure.
    /// </summary>
    private readonly HashSet<string> m_autoWidthCalculatedDataGridContextList = new HashSet<string>();
    private Size m_lastMeasureAvailableSize; // The lastly measure available size.
    /// <summary>
    /// -1 means no pending request; BringIntoViewCore sets it, page generation starts the page
    /// there, and arrange resets it.
    /// </summary>
    private int m_indexToBringIntoView = -1;
    /// <summary>
    /// Exit action created by UpdatePage while it waits for data; InvalidatePrintPage takes it once
    /// and queues it on the dispatcher.
    /// </summary>
    private Action m_invalidatePrintPage;

    /// <summary>
    /// Gives typed access to the explicit IScrollInfo members implemented below.
    /// </summary>
    private IScrollInfo ScrollInfo
    {
      get { return this; }
    }

    protected override Size MeasureOverride( Size availableSize )
    {
      // Reset the cached widths on each measure pass.
      this.m_cachedContainerDesiredWidth.Clear();
      this.m_cachedContainerRealDesiredWidth.Clear();
      this.m_autoWidthCalculatedDataGridContextList.Clear();

      // Keep the lastly measure available size to be able to reuse it
      // when the page is regenerated outside of a measure pass.
      m_lastMeasureAvailableSize = availableSize;
      // forceMeasure is true here, so reused containers are measured again as well, refilling the
      // width caches that were just cleared.
      TableViewPage pageInfo = this.GeneratePageAndUpdateIScrollInfoValues( availableSize, true );

      // Width is the viewport width computed during generation; height depends on whether the
      // whole item list fits.
      return this.GetNewDesiredSize( pageInfo );
    }

    protected override Size ArrangeOverride( Size finalSize )
    {
      HashSet<UIElement> arrangedContainers = new HashSet<UIElement>();

      // With no page, nothing enters the set, so the loop below sends every child out of view.
      if( m_lastGeneratedPage != TableViewPage.Empty )
      {
        TableViewPageInfo pageInfo = m_lastGeneratedPage.InnerPage;
        int startIndex = pageInfo.Start;
        int endIndex = pageInfo.End;

        double verticalOffset = 0;

        // Selects page items by their own index and sticky headers by the index of the item they
        // were generated for, so a header whose own index lies before the page is still shown.
        // Sorting is required because the collection's enumeration order is not defined. Each
        // container is stacked below the previous one using its rendered height.
        foreach( UIElement element in
          from ci in m_layoutedContainers
          let realizedIndex = ci.Index
          let relatedIndex = ci.RelatedTo
          where ( ( realizedIndex >= startIndex ) && ( realizedIndex <= endIndex ) ) ||
                ( ( relatedIndex >= startIndex ) && ( relatedIndex <= endIndex ) )
          orderby realizedIndex
          select ci.Container )
        {
          arrangedContainers.Add( element );
          // A negative X scrolls the content left by the horizontal offset.
          this.ArrangeContainer( element, -m_horizontalOffset, verticalOffset );
          verticalOffset += element.RenderSize.Height;
        }
      }

      // Hide out of view containers left in the visual tree.
      foreach( UIElement element in this.Children )
      {
        if( !arrangedContainers.Contains( element ) )
        {
          this.ArrangeContainerOutOfView( element );
        }
      }

      // Records what was laid out and clears the bring-into-view request, since the page generated
      // in measure already started at that index.
      m_lastLayoutedPage = m_lastGeneratedPage;
      m_indexToBringIntoView = -1;

      return finalSize;
    }

    protected override void BringIntoViewCore( int index )
    {
      // When bringing into view is delayed, the page checks are skipped and the request is always
      // queued for the next measure.
      if( !this.DelayBringIntoView )
      {
        // If we don't have any page yet, we can't try to bring an item into view.
        if( m_lastGeneratedPage == TableViewPage.Empty )
          return;

        // If the index is in the inner page, we don't want to move the scrollviewer.
        TableViewPageInfo pageInfo = m_lastGeneratedPage.InnerPage;
        if( ( index >= pageInfo.Start ) && ( index < pageInfo.End ) )
          return;
      }

      // The request is only stored; the next measure generates the page starting at this index.
      this.InvalidateMeasure();
      m_indexToBringIntoView = index;
    }

    /// <summary>
    /// Item changes alter ExtentHeight, so a new measure regenerates the page and refreshes the
    /// scroll info.
    /// </summary>
    protected override void OnItemsAdded()
    {
      // We refresh this instance since the items has changed and the ScrollInfo should be updated.
      this.InvalidateMeasure();
    }

    protected override void OnItemsRemoved( IList<DependencyObject> containers )
    {
      // We refresh this instance since the items has changed and the ScrollInfo should be updated.
      this.InvalidateMeasure();
    }

    protected override void OnItemsReset()
    {
      // We refresh this instance since the items has changed and the ScrollInfo should be updated.
      this.InvalidateMeasure();
    }

    protected override void OnContainersRemoved( IList<DependencyObject> removedContainers )
    {
      // Removed containers are collapsed, taken out of the visual children and dropped from the
      // layout bookkeeping.
      foreach( UIElement container in removedContainers )
      {
        ClearContainer( container );
        this.Children.Remove( container );

        ContainerInfo containerInfo = null;
        if( m_layoutedContainers.TryGetValue( container, out containerInfo ) && ( containerInfo.Index >= 0 ) )
        {
          m_layoutedContainers.Remove( containerInfo );
        }
      }
    }

    /// <summary>
    /// Recycling candidates are only collapsed; they stay in Children so they can be reused without
    /// being added again.
    /// </summary>
    protected override void OnRecyclingCandidatesCleaned( IList<DependencyObject> recyclingCandidates )
    {
      foreach( UIElement container in recyclingCandidates )
      {
        ClearContainer( container );
      }
    }

    /// <summary>
    /// Includes containers generated past the page end, which are laid out out of view.
    /// </summary>
    internal IEnumerable<UIElement> GetLayoutedContainers()
    {
      return m_layoutedContainers.Select( item => item.Container );
    }

    /// <summary>
    /// Without an owning ScrollViewer there is nothing to notify.
    /// </summary>
    private void InvalidateScrollInfo()
    {
      ScrollViewer scrollOwner = this.ScrollInfo.ScrollOwner;

      if( scrollOwner == null )
        return;

      scrollOwner.InvalidateScrollInfo();
    }

    /// <summary>
    /// Measures a container twice when needed: the first row of each context at the available width
    /// so column stretching can be computed, then every container at infinite size, whose result
    /// feeds the per-context width caches.
    /// </summary>
    private void MeasureContainer( UIElement container )
    {
      DataGridContext dataGridContext = DataGridControl.GetDataGridContext( container );
      string dataGridContextName = GetDataGridContextName( container, dataGridContext );

      bool containerIsRow = this.ContainerIsRow( container );

      // Applies only to rows (or header/footer items whose root is a Row) of a context not yet
      // listed; other containers take the else branch.
      if( ( m_autoWidthCalculatedDataGridContextList.Contains( dataGridContextName ) == false ) && containerIsRow )
      {
        // Measure the first row of each context with the available width
        // so the column stretching can be calculated.
        dataGridContext.ColumnStretchingManager.ColumnStretchingCalculated = false;

        container.Measure( new Size( m_lastMeasureAvailableSize.Width, double.PositiveInfinity ) );

        // The context is recorded only when the stretching manager reports success, so a later row
        // of the same context gets another try.
        if( dataGridContext.ColumnStretchingManager.ColumnStretchingCalculated )
        {
          m_autoWidthCalculatedDataGridContextList.Add( dataGridContextName ); // avoid to call container.Measure again for this context
        }
      }
      else
      {
        // Stale measure results would be reused otherwise; the walk up from the cells host panel
        // invalidates every element between it and the container.
        container.InvalidateMeasure();

        // We need to invalidate the measure of each element between the row's
        // cells host panel and the container.
        Row row = Row.FromContainer( container );
        if( row != null )
        {
          UIElement desc = row.CellsHostPanel;
          while( ( desc != null ) && ( desc != container ) )
          {
            desc.InvalidateMeasure();
            desc = VisualTreeHelper.GetParent( desc ) as UIElement;
          }
        }
      }

      // Finally, we are remeasuring to get the RealDesiredSize
      container.Measure( new Size( Double.PositiveInfinity, Double.PositiveInfinity ) );

      double contextWidth = ( double )container.DesiredSize.Width;

      // Keep the greatest desired width of each context.
      double currentValue;
      // Example: rows of the Orders context measuring 600, 640 and 620 leave 640 cached for
      // Orders.
      if( m_cachedContainerDesiredWidth.TryGetValue( dataGridContextName, out currentValue ) )
      {
        if( currentValue < contextWidth )
        {
          m_cachedContainerDesiredWidth[ dataGridContextName ] = contextWidth;
        }
      }
      else
      {
        m_cachedContainerDesiredWidth.Add( dataGridContextName, contextWidth );
      }

      HeaderFooterItem item = container as HeaderFooterItem;
      // Only header/footer items yield a decorator; for other containers this is null and the
      // real-width cache is untouched.
      PassiveLayoutDecorator passiveLayoutDecorator = this.GetPassiveLayoutDecorator( item );

      if( passiveLayoutDecorator != null )
      {
        contextWidth = ( double )passiveLayoutDecorator.RealDesiredSize.Width;
        if( m_cachedContainerRealDesiredWidth.TryGetValue( dataGridContextName, out currentValue ) )
        {
          if( currentValue < contextWidth )
          {
            m_cachedContainerRealDesiredWidth[ dataGridContextName ] = contextWidth;
          }
        }
        else
        {
          m_cachedContainerRealDesiredWidth.Add( dataGridContextName, contextWidth );
        }
      }
    }

    /// <summary>
    /// Height comes from the container's own desired height; width is the shared width of its
    /// context, so all containers of one context line up.
    /// </summary>
    private void ArrangeContainer( UIElement container, double horizontalOffset, double verticalOffset )
    {
      Point top = new Point( horizontalOffset, verticalOffset );
      DataGridContext dataGridContext = DataGridControl.GetDataGridContext( container );
      string dataGridContextName = GetDataGridContextName( container, dataGridContext );

      double containerWidth = this.GetContainerWidth( dataGridContextName );
      Size containerSize = new Size( containerWidth, container.DesiredSize.Height );

      container.Arrange( new Rect( top, containerSize ) );
    }

    private void ArrangeContainerOutOfView( UIElement container )
    {
      // An empty rectangle at the origin keeps the element in the tree while giving it no visible
      // area.
      container.Arrange( new Rect() );
    }

    /// <summary>
    /// Looks for the decorator as the item's first visual child or that child's first child;
    /// returns null when neither is one.
    /// </summary>
    private PassiveLayoutDecorator GetPassiveLayoutDecorator( HeaderFooterItem item )
    {
      if( ( item == null ) || ( VisualTreeHelper.GetChildrenCount( item ) == 0 ) )
      {
        return null;
      }

      DependencyObject content = VisualTreeHelper.GetChild( item, 0 );
      if( content == null )
        return null;

      PassiveLayoutDecorator passiveLayoutDecorator = content as PassiveLayoutDecorator;
      if( ( passiveLayoutDecorator == null ) && ( VisualTreeHelper.GetChildrenCount( content ) > 0 ) )
      {
        passiveLayoutDecorator = VisualTreeHelper.GetChild( content, 0 ) as PassiveLayoutDecorator;
      }

      return passiveLayoutDecorator;
    }

    /// <summary>
    /// Example: the master context (empty name) with cached width 700 and synchronized width 800
    /// gets 800. A detail context with no cached entry gets the synchronized width. A detail
    /// context with cached width 0 falls back to its real desired width, or 0 if that is missing
    /// too.
    /// </summary>
    private double GetContainerWidth( string dataGridContextName )
    {
      double synchronizedExtentWidth = this.GetSynchronizedExtentWidth();

      double realDesiredWidth = 0;
      bool hasDesiredWidth = m_cachedContainerDesiredWidth.TryGetValue( dataGridContextName, out realDesiredWidth );

      if( !hasDesiredWidth )
      {
        realDesiredWidth = synchronizedExtentWidth;
      }

      if( string.IsNullOrEmpty( dataGridContextName ) )
      {
        realDesiredWidth = Math.Max( synchronizedExtentWidth, realDesiredWidth );
      }

      if( realDesiredWidth == 0 )
      {
        m_cachedContainerRealDesiredWidth.TryGetValue( dataGridContextName, out realDesiredWidth );
      }

      return realDesiredWidth;
    }

    /// <summary>
    /// Returns 0 when the owner is not a DataGridScrollViewer, so widths then come only from the
    /// caches.
    /// </summary>
    private double GetSynchronizedExtentWidth()
    {
      DataGridScrollViewer scrollViewer = this.ScrollInfo.ScrollOwner as DataGridScrollViewer;

      if( scrollViewer == null )
        return 0;

      return scrollViewer.SynchronizedScrollViewersWidth;
    }

    /// <summary>
    /// Largest width over all contexts; a context whose desired width is 0 contributes its real
    /// desired width instead.
    /// </summary>
    private double GetMaxDesiredWidth()
    {
      double maxValue = 0;

      foreach( KeyValuePair<string, double> item in m_cachedContainerDesiredWidth )
      {
        double value = item.Value;

        if( value == 0 )
        {
          m_cachedContainerRealDesiredWidth.TryGetValue( item.Key, out value );
        }

        if( value > maxValue )
        {
          maxValue = value;
        }
      }

      return maxValue;
    }

    /// <summary>
    /// Example: 200 items with an inner page length of 30 do not all fit, so the panel takes the
    /// whole available height (1000), or the inner page's size if the height is infinite. With 10
    /// items and an outer page size of 400, it takes min(1000, 400) = 400. An empty page gets
    /// height 0.
    /// </summary>
    private Size GetNewDesiredSize( TableViewPage pageInfo )
    {
      double availableHeight = m_lastMeasureAvailableSize.Height;
      double newHeight;

      if( pageInfo == TableViewPage.Empty )
      {
        newHeight = 0;
      }
      else if( pageInfo.InnerPage.Length < this.ScrollInfo.ExtentHeight )
      {
        // Not all the items fit in the page, take the whole available height.
        newHeight = double.IsPositiveInfinity( availableHeight ) ? pageInfo.InnerPage.Size : availableHeight;
      }
      else
      {
        // All the items fit in the page, take only the height of the page.
        double pageHeight = pageInfo.OuterPage.Size;
        newHeight = Math.Min( availableHeight, pageHeight );
      }

      return new Size( this.ScrollInfo.ViewportWidth, newHeight );
    }

    /// <summary>
    /// True for a Row, or for a header/footer item whose visual root type is a Row type.
    /// </summary>
    private bool ContainerIsRow( UIElement container )
    {
      if( container is Row )
        return true;

      HeaderFooterItem headerFooterItem = container as HeaderFooterItem;

      return ( ( headerFooterItem != null ) && typeof( Row ).IsAssignableFrom( headerFooterItem.VisualRootElementType ) );
    }

    private string GetDataGridContextName( UIElement container, DataGridContext dataGridContext )
    {
      // The master context has no source detail configuration and maps to the empty name.
      if( dataGridContext.SourceDetailConfiguration == null )
        return string.Empty;

      return dataGridContext.SourceDetailConfiguration.RelationName;
    }

    /// <summary>
    /// Generates a page on TableView.
    /// </summary>
    /// <param name="startAt">Index to start traversal</param>
    /// <param name="availableHeight">Height of the page</param>
    /// <returns>Page info generated</returns>
    private TableViewPage GeneratePage( int startAt, double availableHeight, bool forceMeasure )
    {
      // Without a generator the previous page is returned and nothing is recycled.
      ICustomItemContainerGenerator generator = this.CustomItemContainerGenerator;

      if( generator == null )
        return m_lastGeneratedPage;

      bool reGenerate = ( forceMeasure ||
         ( m_lastGeneratedPage == TableViewPage.Empty ) ||
         ( m_lastGeneratedPage.InnerPage.Start != startAt ) ||
         ( Math.Abs( m_lastGeneratedPage.ViewportHeight - availableHeight ) < 1 ) );

      if( !reGenerate )
      {
        return m_lastGeneratedPage;
      }

      // Enabled so that containers released below can be handed out again by GenerateNext.
      generator.IsRecyclingEnabled = true;
      int itemsAvailable = generator.ItemCount - 0;

      HashSet<UIElement> containersNotInPage = new HashSet<UIElement>();
      ContainerInfoCollection oldLayoutedContainers = new ContainerInfoCollection();
      // Splits the previous containers: non-recyclable ones are kept and remembered, ones with a
      // realized index become reuse candidates, and those without an index are recycled
      // immediately.
      foreach( ContainerInfo oldContainerInfo in m_layoutedContainers )
      {
        UIElement element = oldContainerInfo.Container;
        int originalRealizedIndex = generator.GetRealizedIndexForContainer( element );

        if( !CanRecycleContainer( element ) )
        {
          // The containers that cannot be recycled must be kept.
          containersNotInPage.Add( element );
          oldLayoutedContainers.Add( new ContainerInfo( element, originalRealizedIndex, oldContainerInfo.RelatedTo ) );
        }
        else if( originalRealizedIndex >= 0 )
        {
          oldLayoutedContainers.Add( new ContainerInfo( element, originalRealizedIndex, oldContainerInfo.RelatedTo ) );
        }
        else
        {
          // If the container doesn't have a valid index, recycle it right away.
          this.RecycleContainer( generator, element, originalRealizedIndex );
        }
      }

      // Now, starting at the specified index, generates containers onto
      // page until we get to the end of the page.
      m_layoutedContainers.Clear();

      // When the generator reports no items, the page stays Empty and every remembered container,
      // non-recyclable ones included, is recycled by the loop below.
      TableViewPage pageInfo = TableViewPage.Empty;
      if( itemsAvailable > 0 )
      {
        pageInfo = this.GenerateContainers( generator,
        startAt,
        itemsAvailable,
        availableHeight,
        forceMeasure,
        oldLayoutedContainers,
        m_layoutedContainers );

        // Non-recyclable containers that were not regenerated for this page are moved back into
        // the layout set so they are not recycled; they are later arranged out of view unless
        // their index falls in the page.
        foreach( UIElement element in containersNotInPage )
        {
          ContainerInfo oldContainerInfo = null;
          if( oldLayoutedContainers.TryGetValue( element, out oldContainerInfo ) )
          {
            oldLayoutedContainers.Remove( oldContainerInfo );

            ContainerInfo newContainerInfo = null;

            // Add it in case it has not been added while generating the page.
            if( !m_layoutedContainers.TryGetValue( element, out newContainerInfo ) )
            {
              m_layoutedContainers.Add( oldContainerInfo );
            }
          }
        }

      }

      // Recycle all the remaining layouted containers that were not in the page.
      foreach( ContainerInfo containerInfo in oldLayoutedContainers )
      {
        // Whatever is still in the old set was neither reused nor kept, so it is collapsed and
        // released from the generator.
        this.RecycleContainer( generator, containerInfo.Container, containerInfo.Index );
      }

      this.CleanRecyclingCandidates();

      // Save info on newly generated page.
      m_lastGeneratedPage = pageInfo;

      // Lets a print update that is waiting for data continue once a page has been generated.
      this.InvalidatePrintPage();

      return pageInfo;
    }

    /// <summary>
    /// Walks items from startIndex, subtracting each generated container's height from the
    /// available height. Example with height 100 and items of 40: after item 0 the remainder is 60
    /// (end 0, size 40), after item 1 it is 20 (end 1, size 80), and item 2 drops it to -20, so it
    /// is not counted and the loop stops. The page is 0..1 with size 80; item 2's container is
    /// still generated and is arranged out of view.
    /// </summary>
    private TableViewPage GenerateContainers(
      ICustomItemContainerGenerator generator,
      int startIndex,
      int itemCount,
      double availableHeight,
      bool forceMeasure,
      ContainerInfoCollection oldLayoutedContainers,
      ContainerInfoCollection newLayoutedContainers )
    {
      // Do not generate anything if we don't have a valid index to start.
      if( ( startIndex < 0 ) || ( startIndex >= itemCount ) )
      {
        // An out-of-range start, including any start when itemCount is 0, yields an empty page.
        return TableViewPage.Empty;
      }

      int endIndex = startIndex;
      double pageSize = 0;

      double height = availableHeight;

      for( int itemIndex = startIndex; itemIndex < itemCount; ++itemIndex )
      {
        bool isFirstElement = ( itemIndex == startIndex );

        // Generate the container of the item and the containers of its sticky headers.
        IEnumerable<ContainerInfo> newContainerInfoCollection = this.GenerateContainers(
          generator,
          itemIndex,
          forceMeasure,
          oldLayoutedContainers,
          newLayoutedContainers );

        // Sticky headers returned with the item also use up height.
        foreach( ContainerInfo newContainerInfo in newContainerInfoCollection )
        {
          UIElement container = newContainerInfo.Container;

          // In the print scenario, we don't want any virtualization to occur
          // as we always want a WYSIWYG result. Therefore we ignore the item's
          // physical size and arrange it in the page should it fit.

          // Get the container's size.
          double increasedPageSize = container.DesiredSize.Height;

          // Subtract the container size from the available height.
          height -= increasedPageSize;

          // If the container fits in the page (the height stays positive), we
          // can consider it as a part of the page we want to return.
          if( ( height >= 0 ) || isFirstElement )
          {
            // The first container of the page is always counted, even when it is taller than the
            // page, so a page never ends before its start item.
            isFirstElement = false;

            // Save index to last added (valid) element as the end index.
            endIndex = itemIndex;

            // Increment page size with new container's info.
            pageSize += increasedPageSize;
          }
        }

        // We have reach the end of the page, no need to generate more containers.
        if( height <= 0 )
        {
          // A remainder of exactly 0 also ends the page.
          break;
        }
      }

      // Inner and outer page are the same here, since no partial items are tracked.
      TableViewFullPageInfo pageInfo = new TableViewFullPageInfo( startIndex, endIndex, pageSize );
      return new TableViewPage( pageInfo, pageInfo, availableHeight );
    }

    /// <summary>
    /// Generates or reuses the container for one item plus its sticky headers and returns only the
    /// containers newly added to the layout set, so callers never count a container's height twice.
    /// </summary>
    private IEnumerable<ContainerInfo> GenerateContainers(
      ICustomItemContainerGenerator generator,
      int realizedIndex,
      bool forceMeasure,
      ContainerInfoCollection oldLayoutedContainers,
      ContainerInfoCollection newLayoutedContainers )
    {
      List<ContainerInfo> newContainerInfoCollection = new List<ContainerInfo>();

      GeneratorPosition position = generator.GeneratorPositionFromIndex( realizedIndex );
      // Generation runs inside this block; disposing it ends the generator's positioned
      // generation.
      using( generator.StartAt( position, GeneratorDirection.Forward, true ) )
      {
        UIElement container = this.GenerateContainer( generator, realizedIndex, forceMeasure );

        if( container != null )
        {
          ContainerInfo oldContainerInfo = null;
          // Taking it out of the old set is what keeps a reused container from being recycled at
          // the end of GeneratePage.
          if( oldLayoutedContainers.TryGetValue( container, out oldContainerInfo ) )
          {
            oldLayoutedContainers.Remove( oldContainerInfo );
          }

          ContainerInfo newContainerInfo = null;
          if( !newLayoutedContainers.TryGetValue( container, out newContainerInfo ) )
          {
            newContainerInfo = new ContainerInfo( container, realizedIndex );

            newContainerInfoCollection.Add( newContainerInfo );
            newLayoutedContainers.Add( newContainerInfo );
          }
        }
      }

      // Sticky headers are generated only when the item's container was newly added to the page.
      if( newContainerInfoCollection.Count > 0 )
      {
        CustomItemContainerGenerator customGenerator = generator as CustomItemContainerGenerator;

        if( customGenerator != null )
        {
          // Generate all the headers related to this item.
          List<StickyContainerGenerated> stickyHeaders = customGenerator.GenerateStickyHeaders( newContainerInfoCollection[ 0 ].Container, true, false, false );

          for( int i = 0; i < stickyHeaders.Count; i++ )
          {
            StickyContainerGenerated stickyHeaderGenerated = stickyHeaders[ i ];

            // Get the container for the sticky header this would be another item container.
            UIElement container = stickyHeaderGenerated.StickyContainer as UIElement;

            if( container != null )
            {
              ContainerInfo oldContainerInfo = null;
              if( oldLayoutedContainers.TryGetValue( container, out oldContainerInfo ) )
              {
                oldLayoutedContainers.Remove( oldContainerInfo );
              }

              ContainerInfo newContainerInfo = null;
              if( !newLayoutedContainers.TryGetValue( container, out newContainerInfo ) )
              {
                // Sticky headers keep their own index and record the item's index as RelatedTo,
                // which arrange uses to include them.
                newContainerInfo = new ContainerInfo( container, stickyHeaderGenerated.Index, realizedIndex );

                newContainerInfoCollection.Add( newContainerInfo );
                newLayoutedContainers.Add( newContainerInfo );
              }
            }
          }
        }

        // Sort them in the correct display order, since we added the headers later
        if( newContainerInfoCollection.Count > 1 )
        {
          // Sorted by ascending Index so the caller consumes heights in display order.
          newContainerInfoCollection.Sort( new ContainerInfoComparer() );
        }
      }

      return newContainerInfoCollection;
    }

    /// <summary>
    /// Either collapses the container or only flags it as a recycling candidate, then releases it
    /// from the generator when it has a realized index.
    /// </summary>
    private void RecycleContainer( ICustomItemContainerGenerator generator, UIElement element, int realizedIndex, bool clearContainer = true )
    {
      // Clear the container if it must be cleared.
      // Otherwise, just make sure it is set as a RecyclingCandidate.
      if( clearContainer )
      {
        this.ClearContainer( element );
      }
      else
      {
        IDataGridItemContainer itemContainer = element as IDataGridItemContainer;

        if( itemContainer != null )
        {
          itemContainer.IsRecyclingCandidate = true;
        }
      }

      // Release the container from the generator using the item's realized index.
      if( ( generator != null ) && ( realizedIndex >= 0 ) )
      {
        try
        {
          // The realized index is converted to a generator position and one container is removed
          // at that position.
          GeneratorPosition position = generator.GeneratorPositionFromIndex( realizedIndex );
          generator.Remove( position, 1 );
        }
        catch
        {
        }
      }
    }

    private void CleanRecyclingCandidates()
    {
      ( ( CustomItemContainerGenerator )this.CustomItemContainerGenerator ).CleanRecyclingCandidates();
    }

    /// <summary>
    /// New containers are added to Children, prepared and measured; a reused container is measured
    /// again only when forceMeasure is set. Returns null when the generator has nothing to produce.
    /// </summary>
    private UIElement GenerateContainer( ICustomItemContainerGenerator generator, int index, bool forceMeasure )
    {
      bool isNewlyRealized = false;
      UIElement container = ( UIElement )generator.GenerateNext( out isNewlyRealized );

      if( container == null )
      {
        return null;
      }

      if( isNewlyRealized )
      {
        // Prepare the container by applying any generic and specific layout and properties.
        IList<UIElement> children = this.Children;

        // A recycled container may still be a child, so it is added only when missing.
        if( !children.Contains( container ) )
        {
          children.Add( container );
        }

        this.PrepareContainer( container );
        this.MeasureContainer( container );
      }
      else if( forceMeasure )
      {
        this.MeasureContainer( container );
      }

      return container;
    }

    private void PrepareContainer( UIElement container )
    {
      // Container might have been hidden when it was cleared.
      container.ClearValue( VisibilityProperty );

      DataItemDataProviderBase dataItem = Xceed.Wpf.DataGrid.CustomItemContainerGenerator.GetDataItemProperty( container );

      // Containers without data, or with an empty data item, keep only the visibility reset.
      if( ( dataItem == null ) || dataItem.IsEmpty )
        return;

      object item = dataItem.Data;

      if( item == null )
        return;

      this.ParentDataGridControl.PrepareItemContainer( container, item );
    }

    private void ClearContainer( UIElement container )
    {
      // Collapsing is the only cleanup; the container stays in the visual children.
      container.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Re-generates the entire page and updates the scroll info if
    /// things change.
    /// </summary>
    private void GeneratePageAndUpdateIScrollInfoValues()
    {
      // Skip if OnApplyTemplate and ArrangeOverride have not been executed
      if( this.CachedRootDataGridContext != null )
      {
        // Regenerates with the last measure size and forceMeasure false, so only newly realized
        // containers are measured.
        TableViewPage pageInfo = this.GeneratePageAndUpdateIScrollInfoValues( m_lastMeasureAvailableSize, false );
        Size newDesiredSize = this.GetNewDesiredSize( pageInfo );
        // A different desired size needs a full measure; otherwise re-arranging the new page is
        // enough.
        if( newDesiredSize != this.DesiredSize )
        {
          this.InvalidateMeasure();
        }
        else
        {
          this.InvalidateArrange();
        }
      }
      else
      {
        // Before the root context exists only the automation peers are refreshed.
        this.InvalidateDescendantAutomationPeers();
      }
    }

    private TableViewPage GeneratePageAndUpdateIScrollInfoValues( Size availableSize, bool forceMeasure )
    {
      IScrollInfo scrollInfo = this.ScrollInfo;
      // The vertical offset is clamped to [0, ExtentHeight - 1]: with 50 items an offset of 70
      // becomes 49; with no items it becomes 0.
      double contentHeight = Math.Max( 0, scrollInfo.ExtentHeight - 1 );
      double offset = Math.Max( Math.Min( m_verticalOffset, contentHeight ), 0 );
      if( offset != m_verticalOffset )
      {
        // Keep the vertical offset within the extent.
        this.SetVerticalOffsetCore( offset );
      }

      // Example: an offset of 12.7 starts the page at item 12.
      int startIndex = ( int )m_verticalOffset;

      // If an item must be brought into view, the page starts at that item.
      TableViewPage pageInfo = TableViewPage.Empty;
      // A pending bring-into-view index replaces the offset as the start; an index past the last
      // item leaves the page Empty.
      if( m_indexToBringIntoView < 0 )
      {
        pageInfo = this.GeneratePage( startIndex, availableSize.Height, forceMeasure );
      }
      else if( m_indexToBringIntoView <= ( int )contentHeight )
      {
        pageInfo = this.GeneratePage( m_indexToBringIntoView, availableSize.Height, forceMeasure );
      }

      m_extentWidth = Math.Max( this.GetMaxDesiredWidth(), this.GetSynchronizedExtentWidth() );
      // With unbounded width the viewport is the whole extent; otherwise it is the smaller of the
      // extent and the available width.
      m_viewportWidth = ( double.IsInfinity( availableSize.Width ) ) ? m_extentWidth : Math.Min( m_extentWidth, availableSize.Width );

      if( pageInfo != TableViewPage.Empty )
      {
        // The offset follows the page actually generated, which matters when it started at a
        // bring-into-view index.
        this.SetVerticalOffsetCore( pageInfo.InnerPage.Start );
      }

      this.InvalidateScrollInfo();
      this.InvalidateDescendantAutomationPeers();

      return pageInfo;
    }

    private void ScrollByHorizontalOffset( double offset )
    {
      this.ScrollToHorizontalOffset( this.ScrollInfo.HorizontalOffset + offset );
    }

    private void ScrollToHorizontalOffset( double offset )
    {
      IScrollInfo scrollInfo = this.ScrollInfo;
      // The offset is clamped to [0, ExtentWidth], not to the extent minus the viewport, so a
      // page-right can move up to the full extent width.
      double contentWidth = Math.Max( scrollInfo.ExtentWidth, 0 );
      offset = Math.Max( offset, 0 );
      offset = Math.Min( offset, contentWidth );

      if( scrollInfo.HorizontalOffset == offset )
      {
        return;
      }

      m_horizontalOffset = offset;

      // Horizontal scrolling only shifts the arranged containers, so no page regeneration or
      // measure is needed.
      this.InvalidateArrange();

      this.InvalidateScrollInfo();
    }

    private void ScrollByVerticalOffset( double offset )
    {
      this.ScrollToVerticalOffset( this.ScrollInfo.VerticalOffset + offset );
    }

    private void ScrollToVerticalOffset( double offset )
    {
      IScrollInfo scrollInfo = this.ScrollInfo;

      // The offset cannot go past the last item.
      double contentHeight = Math.Max( scrollInfo.ExtentHeight - 1, 0 );
      // Clamped to [0, ExtentHeight - 1] because the offset is the index of the page's first item.
      offset = Math.Max( offset, 0 );
      offset = Math.Min( offset, contentHeight );

      if( scrollInfo.VerticalOffset == offset )
      {
        return;
      }

      this.SetVerticalOffsetCore( offset );

      // A new vertical offset means a new first item, so the page is regenerated.
      this.GeneratePageAndUpdateIScrollInfoValues();
    }

    private void SetVerticalOffsetCore( double offset )
    {
      m_verticalOffset = offset;
    }

    private void InvalidatePrintPage()
    {
      // The exchange takes the action and clears the field in one step, so each registered action
      // is queued at most once.
      Action invalidatePrintPage = Interlocked.Exchange( ref m_invalidatePrintPage, null );

      if( invalidatePrintPage == null )
        return;

      // Queued at Loaded priority, so it runs after the pending layout work on the dispatcher.
      this.Dispatcher.BeginInvoke( invalidatePrintPage, DispatcherPriority.Loaded );
    }

    #region IScrollInfo Members

    bool IScrollInfo.CanHorizontallyScroll { get; set; }

    bool IScrollInfo.CanVerticallyScroll { get; set; }

    double IScrollInfo.ExtentHeight
    {
      // The number of items, or 0 before the root context is available.
      get { return ( this.CachedRootDataGridContext != null ) ? this.CustomItemContainerGenerator.ItemCount : 0; }
    }

    double IScrollInfo.ExtentWidth
    {
      get { return m_extentWidth; }
    }

    double IScrollInfo.HorizontalOffset
    {
      get { return m_horizontalOffset; }
    }

    void IScrollInfo.SetHorizontalOffset( double offset )
    {
      // Setting the current offset again does nothing.
      if( offset == m_horizontalOffset )
        return;

      this.ScrollToHorizontalOffset( offset );
    }

    ScrollViewer IScrollInfo.ScrollOwner
    {
      get { return m_scrollOwner; }
      set { m_scrollOwner = value; }
    }

    double IScrollInfo.VerticalOffset
    {
      get { return m_verticalOffset; }
    }

    void IScrollInfo.SetVerticalOffset( double offset )
    {
      if( offset == m_verticalOffset )
        return;

      this.ScrollToVerticalOffset( offset );
    }

    double IScrollInfo.ViewportHeight
    {
      get
      {
        if( m_lastGeneratedPage == TableViewPage.Empty )
        {
          return 0;
        }

        TableViewPageInfo pageInfo = m_lastGeneratedPage.InnerPage;
        double availableHeight = m_lastGeneratedPage.ViewportHeight;

        // An item that does not fully fit in the viewport is not counted.
        if( pageInfo.Size > availableHeight )
        {
          return Math.Max( 1, pageInfo.Length - 1 );
        }

        return Math.Max( 1, pageInfo.Length );
      }
    }

    double IScrollInfo.ViewportWidth
    {
      get { return m_viewportWidth; }
    }

    void IScrollInfo.LineDown()
    {
      // Vertical line steps move by one item.
      this.ScrollByVerticalOffset( 1 );
    }

    void IScrollInfo.LineLeft()
    {
      // Horizontal line steps move by the helper's pixel count.
      this.ScrollByHorizontalOffset( ScrollViewerHelper.PixelScrollingCount * -1 );
    }

    void IScrollInfo.LineRight()
    {
      this.ScrollByHorizontalOffset( ScrollViewerHelper.PixelScrollingCount );
    }

    void IScrollInfo.LineUp()
    {
      this.ScrollByVerticalOffset( -1 );
    }

    void IScrollInfo.MouseWheelDown()
    {
      // Mouse wheel steps move by the system's wheel line count, in items vertically and in pixels
      // times the pixel count horizontally.
      this.ScrollByVerticalOffset( SystemParameters.WheelScrollLines );
    }

    void IScrollInfo.MouseWheelLeft()
    {
      this.ScrollByHorizontalOffset( SystemParameters.WheelScrollLines * ScrollViewerHelper.PixelScrollingCount * -1 );
    }

    void IScrollInfo.MouseWheelRight()
    {
      this.ScrollByHorizontalOffset( SystemParameters.WheelScrollLines * ScrollViewerHelper.PixelScrollingCount );
    }

    void IScrollInfo.MouseWheelUp()
    {
      this.ScrollByVerticalOffset( SystemParameters.WheelScrollLines * -1 );
    }

    void IScrollInfo.PageDown()
    {
      if( m_lastGeneratedPage == TableViewPage.Empty )
      {
        return;
      }

      // The next page starts after the last item of the current one; regeneration clamps the
      // offset when that is past the end.
      this.SetVerticalOffsetCore( m_lastGeneratedPage.InnerPage.End + 1 );
      this.GeneratePageAndUpdateIScrollInfoValues();
    }

    void IScrollInfo.PageLeft()
    {
      this.ScrollByHorizontalOffset( this.ScrollInfo.ViewportWidth * -1 );
    }

    /// <summary>
    /// Each print element proposes a right offset; the smallest proposal per context is kept and
    /// all contexts then move to the largest. Example: the master context proposes 500 and the
    /// Orders context 420, so the panel scrolls to 500 and Orders elements get 80 added to their
    /// compensation offset, while master elements get 0.
    /// </summary>
    void IScrollInfo.PageRight()
    {
      IScrollInfo scrollInfo = this.ScrollInfo;

      Dictionary<string, double> saveOffsetPerDataGridContexts = new Dictionary<string, double>();
      double currentHorizontalOffset = scrollInfo.HorizontalOffset + scrollInfo.ViewportWidth;

      foreach( IPrintInfo printElement in this.GetPrintElements() )
      {
        double pageRightOffset = printElement.GetPageRightOffset( scrollInfo.HorizontalOffset, scrollInfo.ViewportWidth );
        DataGridContext dataGridContext = DataGridControl.GetDataGridContext( ( DependencyObject )printElement );
        string relationName = ( dataGridContext.SourceDetailConfiguration == null ) ? string.Empty : dataGridContext.SourceDetailConfiguration.RelationName;

        double previousRightOffset;
        if( !saveOffsetPerDataGridContexts.TryGetValue( relationName, out previousRightOffset ) )
        {
          saveOffsetPerDataGridContexts.Add( relationName, pageRightOffset );
        }
        else if( !pageRightOffset.Equals( previousRightOffset ) )
        {
          // Keep the smallest offset.
          saveOffsetPerDataGridContexts[ relationName ] = Math.Min( previousRightOffset, pageRightOffset );
        }
      }

      // All contexts then advance to the largest proposal. When there are no print elements, the
      // page simply moves right by one viewport width.
      double realRightOffset = ( saveOffsetPerDataGridContexts.Count > 0 ) ? saveOffsetPerDataGridContexts.Values.Max() : currentHorizontalOffset;

      // An infinite proposal falls back to moving one viewport width.
      if( double.IsPositiveInfinity( realRightOffset ) )
      {
        realRightOffset = currentHorizontalOffset;
      }

      foreach( IPrintInfo printElement in this.GetPrintElements() )
      {
        DependencyObject dependencyObject = ( DependencyObject )printElement;
        DataGridContext dataGridContext = DataGridControl.GetDataGridContext( dependencyObject );
        string relationName = ( dataGridContext.SourceDetailConfiguration == null ) ? string.Empty : dataGridContext.SourceDetailConfiguration.RelationName;

        double rightOffset;
        if( saveOffsetPerDataGridContexts.TryGetValue( relationName, out rightOffset ) )
        {
          double previousCompensationOffset = TableView.GetCompensationOffset( dependencyObject );
          // Adds how far this context's own proposal falls short of the shared offset; a context
          // already at or past that offset adds 0.
          double newCompensationOffset = previousCompensationOffset + ( realRightOffset - Math.Min( rightOffset, realRightOffset ) );

          TableView.SetCompensationOffset( dependencyObject, newCompensationOffset );
          // The same value is stored on the element and on its data grid context.
          TableView.SetCompensationOffset( DataGridControl.GetDataGridContext( dependencyObject ), newCompensationOffset );
        }
      }

      this.ScrollToHorizontalOffset( realRightOffset );
    }

    void IScrollInfo.PageUp()
    {
      if( m_lastGeneratedPage == TableViewPage.Empty )
      {
        return;
      }

      IScrollInfo scrollInfo = this.ScrollInfo;
      // Moves back by the number of items the viewport currently holds, not below item 0.
      double offset = Math.Max( 0, scrollInfo.VerticalOffset - scrollInfo.ViewportHeight );

      this.SetVerticalOffsetCore( offset );
      this.GeneratePageAndUpdateIScrollInfoValues();
    }

    Rect IScrollInfo.MakeVisible( Visual visual, Rect rectangle )
    {
      // Only a visual inside one of this panel's containers is brought into view vertically; the
      // rectangle is returned in that container's coordinates.
      UIElement element = DataGridItemsHost.GetItemsHostContainerFromElement( this, visual );

      if( element != null )
      {
        // Convert the rect to this panel's coordinate system.
        Rect itemBounds = visual.TransformToAncestor( this ).TransformBounds( rectangle );

        // Convert the rect to the container's coordinate system.
        rectangle = visual.TransformToAncestor( element ).TransformBounds( rectangle );

        // If it is not located in the visible area, bring the element into the view.
        if( ( itemBounds.Bottom > this.RenderSize.Height ) || ( itemBounds.Top < 0 ) )
        {
          ICustomItemContainerGenerator generator = this.CustomItemContainerGenerator;

          if( generator != null )
          {
            int realizedIndex = generator.GetRealizedIndexForContainer( element );
            if( realizedIndex >= 0 )
            {
              ( ( ICustomVirtualizingPanel )this ).BringIntoView( realizedIndex );
            }
          }
        }
      }

      IScrollInfo scrollInfo = this.ScrollInfo;

      // Make sure it is not located outside the left visible area.
      if( rectangle.Left < scrollInfo.HorizontalOffset )
      {
        this.ScrollToHorizontalOffset( rectangle.Left );
      }
      // Make sure it is not located outside the right visible area.
      else if( rectangle.Right > ( scrollInfo.HorizontalOffset + scrollInfo.ViewportWidth ) )
      {
        // Example: offset 100, viewport 400, rectangle 450..600 exceeds 500, so the offset becomes
        // min(450, 200) = 200, which shows the right edge without passing the left edge.
        this.ScrollToHorizontalOffset( Math.Min( rectangle.Left, rectangle.Right - scrollInfo.ViewportWidth ) );
      }

      return rectangle;
    }

    #endregion

    #region IDeferScrollInfoRefresh Members

    IDisposable IDeferableScrollInfoRefresh.DeferScrollInfoRefresh( Orientation orientation )
    {
      return null;
    }

    #endregion

    /// <summary>
    /// Gives the ScrollViewer an auto scroller that works with this panel.
    /// </summary>
    AutoScroller IAutoScrollerProvider.CreateAutoScroller( ScrollViewer scrollViewer )
    {
      return new PrintTableViewAutoScroller( scrollViewer, this );
    }

    #region IPrintPageInit Members

    /// <summary>
    /// Before a page is printed, each print element updates its visibility for the horizontal
    /// window starting at the current offset.
    /// </summary>
    void IPrintPageInit.PreparePage()
    {
      IScrollInfo scrollInfo = this.ScrollInfo;
      double offset = scrollInfo.HorizontalOffset;
      double viewportWidth = scrollInfo.ViewportWidth;

      foreach( IPrintInfo printElement in this.GetPrintElements() )
      {
        // Update the visibility of the elements according to the visible area.
        printElement.UpdateElementVisibility( offset, viewportWidth );
      }
    }

    /// <summary>
    /// Undoes the visibility changes made by PreparePage.
    /// </summary>
    void IPrintPageInit.RestorePage()
    {
      foreach( IPrintInfo printElement in this.GetPrintElements() )
      {
        printElement.RestoreElementVisibility();
      }
    }

    void IPrintPageInit.UpdatePage()
    {
      // Check if we need to wait before measuring/arranging currently realized items.
      CustomItemContainerGenerator generator = this.CustomItemContainerGenerator as CustomItemContainerGenerator;

      if( generator == null )
        return;

      DataGridControl parentDataGridControl = ParentDataGridControl;

      if( parentDataGridControl == null )
        return;

      TimeSpan asyncDataRetrievalTimeout = parentDataGridControl.AsyncDataRetrievalTimeout;

      // While any realized item is still an EmptyDataItem, the dispatcher is pumped until the exit
      // action runs, which happens when GeneratePage calls InvalidatePrintPage, or until the
      // parent's async data timeout expires. A timeout throws TimeoutException.
      while( generator.RealizedItems.Any( item => ( item is EmptyDataItem ) ) )
      {
        if( m_invalidatePrintPage == null )
          m_invalidatePrintPage = DispatcherHelper.RegisterExitAction();
        if( !DispatcherHelper.DoEvents( m_invalidatePrintPage, asyncDataRetrievalTimeout ) )
          throw new TimeoutException( "Failed to update the page in the allotted time." );
      }
    }

    #endregion

    /// <summary>
    /// Includes containers generated past the page's end, since it walks the whole layout set.
    /// </summary>
    private IEnumerable<IPrintInfo> GetPrintElements()
    {
      foreach( UIElement element in this.GetLayoutedContainers() )
      {
        IPrintInfo printInfo = element as IPrintInfo;

        if( printInfo == null )
          continue;

        yield return printInfo;
      }
    }

    /// <summary>
    /// Pairs a container with its realized index and, for sticky headers, the index of the item
    /// they were generated for; -1 when unrelated.
    /// </summary>
    private sealed class ContainerInfo
    {
      private readonly UIElement m_container;
      private readonly int m_index;
      private readonly int m_relatedTo;

      internal ContainerInfo( UIElement container, int index )
        : this( container, index, -1 )
      {
      }

      internal ContainerInfo( UIElement container, int index, int relatedTo )
      {
        // A null container is rejected because the collection uses the container as its key.
        if( container == null )
          throw new ArgumentNullException( "container" );

        m_container = container;
        m_index = index;
        m_relatedTo = relatedTo;
      }

      internal UIElement Container
      {
        get
        {
          return m_container;
        }
      }

      internal int Index
      {
        get
        {
          return m_index;
        }
      }

      internal int RelatedTo
      {
        get
        {
          return m_relatedTo;
        }
      }
    }

    /// <summary>
    /// Stores at most one info per container, keyed by the container instance.
    /// </summary>
    private sealed class ContainerInfoCollection : ICollection<ContainerInfo>
    {
      private readonly Dictionary<UIElement, ContainerInfo> m_collection =
        new Dictionary<UIElement, ContainerInfo>( );

      public int Count
      {
        get
        {
          return m_collection.Count;
        }
      }

      bool ICollection<ContainerInfo>.IsReadOnly
      {
        get
        {
          return false;
        }
      }

      public bool Contains( ContainerInfo item )
      {
        if( item == null )
          throw new ArgumentNullException( "item" );

        ContainerInfo value = null;
        // True only when the stored info is this very instance, not merely one for the same
        // container.
        return ( m_collection.TryGetValue( item.Container, out value ) && 
          ( object.ReferenceEquals( item, value ) ) );
      }

      public void Add( ContainerInfo item )
      {
        if( item == null )
          throw new ArgumentNullException( "item" );

        // Adding a second info for a container already present throws, as Dictionary.Add does for
        // duplicate keys.
        m_collection.Add( item.Container, item );
      }

      public void Clear()
      {
        m_collection.Clear();
      }

      public bool Remove( ContainerInfo item )
      {
        if( item == null )
          throw new ArgumentNullException( "item" );

        ContainerInfo value = null;
        // Removes only when the given instance is the one stored, so a stale info cannot remove a
        // newer entry for the same container.
        if( !m_collection.TryGetValue( item.Container, out value ) || 
          !object.ReferenceEquals( item, value ) )
          return false;

        m_collection.Remove( item.Container );
        return true;
      }

      public bool TryGetValue( UIElement container, out ContainerInfo containerInfo )
      {
        if( container == null )
        {
          containerInfo = null;
          return false;
        }

        return m_collection.TryGetValue( container, out containerInfo );
      }

      public void CopyTo( ContainerInfo[] array, int index )
      {
        m_collection.Values.CopyTo( array, index );
      }

      public IEnumerator<ContainerInfo> GetEnumerator()
      {
        // Enumerates the dictionary's values, whose order is not defined; callers sort when order
        // matters.
        return ( IEnumerator<ContainerInfo> )m_collection.Values.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return this.GetEnumerator();
      }
    }

    private sealed class ContainerInfoComparer : IComparer<ContainerInfo>
    {
      #region IComparer<ContainerInfo> Members

      public int Compare( ContainerInfo x, ContainerInfo y )
      {
        // Orders by ascending Index.
        return x.Index - y.Index;
      }

      #endregion
    }
  }
}
