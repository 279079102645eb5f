/*
 * Finds and highlights grid cells whose displayed value matches the search criterion, across
 * items, visible columns and nested detail levels. StartOrRestartSearch restarts a delay timer
 * whose tick highlights matches in realized rows. NextOrPrevious walks from the current cell
 * through Find, SearchOnCurrentItem and SearchOnDetails, recording each level of a hit in
 * m_matchLevelInfos; ExpandToMatchLevel and BringMatchIntoView then expand groups and details and
 * scroll to the cell. The walk yields to the dispatcher, so items-source, column and current-item
 * events can set m_stopFindOperation and end it. WaitOnOperations runs before new work so pending
 * dispatcher operations are cancelled first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Xceed.Utils.Wpf;
using Xceed.Wpf.DataGrid.SearchCriteria;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid
{
  /// <summary>
  /// Receives grid notifications through weak event managers, which deliver them via
  /// ReceiveWeakEvent instead of strong event handler references.
  /// </summary>
  internal class SearchingManager : DependencyObject, IWeakEventListener
  {
    /// <summary>
    /// Longest stretch Find scans items before pumping the dispatcher once; for example, after 100
    /// ms of scanning, queued work is processed and the clock restarts.
    /// </summary>
    private static readonly TimeSpan MaxFindProcessDuration = TimeSpan.FromMilliseconds( 100 );

    internal SearchingManager( DataGridControl dataGridControl )
    {
      m_dataGridControl = dataGridControl;
      // Stored before the items-source processing below, because ClearHighlightedCells may
      // enumerate this generator's realized containers when the items host is not a
      // DataGridItemsHost.
      m_customItemContainerGenerator = dataGridControl.CustomItemContainerGenerator;

      // The two-way binding keeps this manager's SearchText and the grid's SearchText in step, so
      // a change on either side reaches OnSearchTextChanged and then the search control.
      Binding searchTextBinding = new Binding( DataGridControl.SearchTextProperty.Name )
      {
        Source = dataGridControl,
        Mode = BindingMode.TwoWay
      };

      BindingOperations.SetBinding( this, SearchTextProperty, searchTextBinding );

      // Must be created before ProcessDataGridControlItemsSourceChanged below, whose
      // WaitOnOperations call stops this timer; SetStartDelay can later change its 100 ms
      // interval.
      m_delayedSearchTimer = new WeakTimer( TimeSpan.FromMilliseconds( 100 ), new EventHandler( OnDelayedSearchTimerElapsed ) );

      // Classifies the current items source and picks the field reader before subscribing for
      // later items-source swaps, detail configuration and column changes, and current-item
      // changes.
      this.ProcessDataGridControlItemsSourceChanged();
      ItemsSourceChangeCompletedEventManager.AddListener( dataGridControl, this );
      // Only the top-level detail configurations are watched here;
      // ProcessDetailConfigurationsChanged adds listeners for configurations added inside them.
      CollectionChangedEventManager.AddListener( m_dataGridControl.DetailConfigurations, this );
      CollectionChangedEventManager.AddListener( dataGridControl.VisibleColumns, this );
      // Only GlobalCurrentItem changes are delivered, and each one stops a running search.
      PropertyChangedEventManager.AddListener( dataGridControl, this, DataGridControl.GlobalCurrentItemPropertyName );
    }

    internal SearchControl SearchControl
    {
      get
      {
        return m_searchControl;
      }
      set
      {
        // Only one search control may be attached: assigning a second non-null control while one
        // is set throws, while assigning null detaches it and allows a new one afterwards.
        if( m_searchControl != null && value != null )
        {
          throw new DataGridException( "An attempt was made to add more than one search control to the DataGridControl" );
        }

        if( value != m_searchControl )
        {
          m_searchControl = value;
          m_hasSearchControl = m_searchControl != null;
          m_dataGridControl.HasSearchControl = m_hasSearchControl;
        }
      }
    }

    internal bool HasSearchControl
    {
      get
      {
        return m_hasSearchControl;
      }
    }

    internal string SearchText
    {
      get
      {
        return (string)this.GetValue( SearchTextProperty );
      }
      set
      {
        this.SetValue( SearchTextProperty, value );
      }
    }

    static internal readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
      "SearchText",
      typeof( string ),
      typeof( SearchingManager ),
      new PropertyMetadata( string.Empty, new PropertyChangedCallback( OnSearchTextChanged ) ) );

    /// <summary>
    /// Forwards the new text to the attached search control, turning null into an empty string;
    /// with no control attached the value is only stored.
    /// </summary>
    private static void OnSearchTextChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      if( !( sender is SearchingManager ) || ( ( SearchingManager )sender ).m_searchControl == null )
      {
        return;
      }

      ( ( SearchingManager )sender ).m_searchControl.SetSearchText( e.NewValue != null ? e.NewValue.ToString() : string.Empty );
    }

    internal bool HasSearchText
    {
      get
      {
        return m_hasSearchText;
      }
    }

    internal ContainsSearchCriterion SearchCriterion
    {
      get { return m_searchCriterion; }
    }

    private static bool GetMustBeCollapsed( DependencyObject obj )
    {
      return ( bool )obj.GetValue( SearchingManager.MustBeCollapsedProperty );
    }

    private static void SetMustBeCollapsed( DependencyObject obj, bool value )
    {
      obj.SetValue( SearchingManager.MustBeCollapsedProperty, value );
    }

    private static void ClearMustBeCollapsed( DependencyObject obj )
    {
      obj.ClearValue( SearchingManager.MustBeCollapsedProperty );
    }

    /// <summary>
    /// Marks a context whose details were expanded only so the search could look inside them;
    /// CollapseFromCurrentContextUp reads and clears the mark to undo that expansion.
    /// </summary>
    private static readonly DependencyProperty MustBeCollapsedProperty = DependencyProperty.RegisterAttached( "MustBeCollapsed", typeof( bool ), typeof( SearchingManager ), new PropertyMetadata( false ) );

    /// <summary>
    /// Reads a column's raw value from an item by field name;
    /// ProcessDataGridControlItemsSourceChanged or NextOrPrevious assigns one of the three
    /// GetValueWith readers, depending on the items source.
    /// </summary>
    private Func<string, object, DataGridItemPropertyCollection, object> GetFieldValue
    {
      get;
      set;
    }

    /// <summary>
    /// Cancels pending work, stores the text in the criterion and the bound SearchText, then
    /// restarts the timer; calling Stop before Start makes highlighting wait a full interval after
    /// the latest call, so rapid successive calls lead to a single HighlightCells.
    /// </summary>
    internal void StartOrRestartSearch( string text, bool hasSearchText )
    {
      this.WaitOnOperations();

      m_searchCriterion.SearchedString = text;
      this.SearchText = text;
      // Taken as given; when false, the timer tick clears highlights instead of computing matches.
      m_hasSearchText = hasSearchText;

      m_delayedSearchTimer.Stop();
      m_delayedSearchTimer.Start();
    }

    internal void SetStartDelay( double delay )
    {
      // Negative delays are clamped: for example -50 gives TimeSpan.Zero, while 250 gives a 250 ms
      // wait before highlighting.
      m_delayedSearchTimer.Interval = delay >= 0d ? TimeSpan.FromMilliseconds( delay ) : TimeSpan.Zero;
    }

    /// <summary>
    /// Cancels running search work and queues a fresh clear of all highlights; a clear already
    /// queued is aborted first so only one runs.
    /// </summary>
    internal void ResetOrClose( bool hasSearchText, bool keepOpened = true )
    {
      this.AbortOperations();
      if( ( m_clearHighlightedCellsDispatcherOperation != null ) )
      {
        m_clearHighlightedCellsDispatcherOperation.Abort();
        m_clearHighlightedCellsDispatcherOperation = null;
      }

      m_clearHighlightedCellsDispatcherOperation = this.Dispatcher.BeginInvoke( DispatcherPriority.Input, new Action( this.ClearHighlightedCells ) );

      // The search control stays open only when there is text and keepOpened is true; otherwise
      // the default search control template is removed from the view's fixed headers and
      // QueueSetFocusHelper is called.
      if( hasSearchText & keepOpened )
        return;

      ViewBase view = m_dataGridControl.GetView();
      if( view != null )
      {
        view.FixedHeaders.Remove( TableView.DefaultSearchControlTemplate );
      }

      m_dataGridControl.QueueSetFocusHelper( false );
    }

    /// <summary>
    /// Runs one synchronous find from the current cell in the given direction; the UI keeps
    /// responding only through the dispatcher pumping inside Find. On success the recorded path is
    /// expanded and scrolled to; on failure the search control shows the end was reached in this
    /// direction; if the search was stopped meanwhile, neither happens.
    /// </summary>
    internal void NextOrPrevious( bool isForward )
    {
      this.WaitOnOperations();

      // - if CurrentItem and CurrentColumn == null, we need to take the top-left corner to start looking.
      // - if m_isUsingItemCollection, an item wich isn't a DataRowView could fail to use GetFieldValue either with PropertyInfo 
      //   or with DataRowView, we need find an item which ones is not an EmptyDataItem to choose the right way to get the value
      // - if the data source is based on a object model, we will use the binding path of columns for getting desired values.
      if( m_isUsingItemCollection && m_itemType == null )
      {
        // The reader is chosen from the first item only, and m_itemType stays null on an empty
        // source so the choice is retried on the next call.
        object item = m_dataGridControl.Items.Count > 0 ? m_dataGridControl.Items[ 0 ] : null;

        m_itemType = item != null ? item.GetType() : null;

        if (m_itemType == null)
        {
          // the data source is empty
          return;
        }

        if( item is DataRowView )
        {
          this.GetFieldValue = this.GetValueWithDataRowView;
        }
        else
        {
          this.GetFieldValue = this.GetValueWithPropertyInfo;
        }
      }

      // Must be set before GetCurrentIndexes, which uses it to step past the current column.
      m_isForward = isForward;

      int currentItemIndex = 0;
      int currentColumnIndex = 0;
      DataGridContext currentContext = null;

      if( !this.GetCurrentIndexes( out currentItemIndex, out currentColumnIndex, out currentContext ) )
      {
        return;
      }

      // Going forward, the current item's details follow its cells and are searched; going
      // backward they lie after the starting cell, so they are skipped for the first item.
      bool findOnFirstItemDetails = isForward;
      int currentDetailConfigurationIndex = isForward ? 0 : currentContext.DetailConfigurations.Count - 1;

      // One step function serves items, columns and detail configurations: +1 forward, -1
      // backward.
      m_operation = isForward ? ( i => i + 1 ) : ( Func<int, int> )( i => i - 1 );
      m_newItemsReceived = false;
      // Reset here because WaitOnOperations above set the stop flag through AbortOperations.
      m_stopFindOperation = false;

      if( m_hasSearchControl )
      {
        m_searchControl.SetIsSearching( true );
      }

      // The virtualizing view is listened to only while Find runs, so its CollectionChanged can
      // set m_newItemsReceived for the wait on placeholder items.
      if( m_isVirtualizingCollectionView )
      {
        CollectionChangedEventManager.AddListener( m_dataGridVirtualizingCollectionViewBase, this );
      }

      bool searchSucceded =
        this.Find(
          currentItemIndex,
          currentColumnIndex,
          currentContext,
          currentDetailConfigurationIndex,
          true,
          true,
          findOnFirstItemDetails );

      if( m_isVirtualizingCollectionView )
      {
        CollectionChangedEventManager.RemoveListener( m_dataGridVirtualizingCollectionViewBase, this );
      }

      if( m_hasSearchControl )
      {
        m_searchControl.ClearIsSearching();
      }

      // When the search was stopped, neither expansion nor an end-reached state is applied; the
      // reset done by the stopping code stands.
      if( !m_stopFindOperation )
      {
        if( searchSucceded )
        {
          this.ExpandToMatchLevel();
        }
        else
        {
          this.SetSearchingStates();
        }
      }
    }

    /// <summary>
    /// Resolves where the walk starts. Without a global current item, the first realized data row,
    /// or the first leaf item of a realized group header, supplies the item and its context. The
    /// column is the global current column when a current item exists, else the context's first
    /// visible column. Returns false when no item, context or column is found.
    /// </summary>
    private bool GetCurrentIndexes( out int currentItemIndex, out int currentColumnIndex, out DataGridContext currentContext )
    {
      currentItemIndex = -1;
      currentColumnIndex = -1;
      currentContext = null;
      ColumnBase currentColumn = null;

      object currentItem = m_dataGridControl.GlobalCurrentItem;

      // avoid to select an EmptyDataItem as a currentItem
      // example with several pages of data when virtualization is disabled
      if( currentItem == null && m_customItemContainerGenerator.RealizedItems.Count > 0 )
      {
        foreach( var realizedContainer in m_customItemContainerGenerator.RealizedContainers )
        {
          if( realizedContainer.GetType() == typeof( DataRow ) )
          {
            currentItem = ( ( DataRow )realizedContainer ).DataContext;
          }
          // handle the fact that the user could have clicked on a group header
          else
          {
            var headerFooterItem = realizedContainer as HeaderFooterItem;
            if( headerFooterItem == null )
              continue;

            // only group headers
            if( !( headerFooterItem.Container is GroupHeaderControl ) )
              continue;

            var groupHeaderControl = ( GroupHeaderControl )headerFooterItem.Container;

            // use the first item of the group
            var collectionViewGroup = groupHeaderControl.Group.CollectionViewGroup;
            if( collectionViewGroup == null )
              continue;

            currentItem = collectionViewGroup.GetFirstLeafItem();
          }

          currentContext = DataGridControl.GetDataGridContext( realizedContainer );
          break;
        }
      }

      if( currentItem == null )
      {
        return false;
      }

      if( currentContext == null )
      {
        currentContext = m_dataGridControl.CurrentContext;
      }

      if( currentContext == null )
      {
        return false;
      }

      if( m_dataGridControl.GlobalCurrentItem != null )
      {
        currentColumn = m_dataGridControl.GlobalCurrentColumn;
      }

      if( currentColumn == null && currentContext.VisibleColumns.Count > 0 )
      {
        currentColumn = currentContext.VisibleColumns[ 0 ];
      }

      if( currentColumn == null )
      {
        return false;
      }

      currentItemIndex = currentContext.Items.IndexOf( currentItem );
      // The column index already points one step past the current column: with the current column
      // at 2 a forward search starts at 3, and from the last column forward the index equals the
      // count, so only details and later items are searched.
      currentColumnIndex = currentContext.VisibleColumns.IndexOf( currentColumn ) + ( m_isForward ? 1 : -1 );
      return true;
    }

    /// <summary>
    /// Walks the items of one context from currentItemIndex in the search direction, checking each
    /// item's cells and details (cells first forward, details first backward) and recording the
    /// item index on the match path on a hit. The two find flags limit only the first item. When a
    /// start level runs out, the walk climbs to the parent context. Any exception ends the walk
    /// with false.
    /// </summary>
    private bool Find
      (
        int currentItemIndex,
        int currentColumnIndex,
        DataGridContext currentContext,
        int currentDetailConfigurationIndex,
        bool isStartLevel,
        bool findOnFirstParentItem,
        bool findOnFirstItemDetails
      )
    {
      try
      {
        var now = DateTime.UtcNow;
        CollectionView items = currentContext.Items;
        ReadOnlyColumnCollection columns = currentContext.VisibleColumns;
        DataGridCollectionViewBase currentContextCollectionView = currentContext.ItemsSourceCollection as DataGridCollectionViewBase;
        DataGridItemPropertyCollection itemProperties = currentContextCollectionView != null ? currentContextCollectionView.ItemProperties : null;

        // End indexes lie one past the range in the walk direction: with 10 items, forward stops
        // at 10 and backward at -1; the zero indexes are where each following item starts.
        int endItemIndex = m_isForward ? items.Count : -1;
        int zeroColumnIndex = m_isForward ? 0 : columns.Count - 1;
        int zeroDetailIndex = m_isForward ? 0 : currentContext.DetailConfigurations.Count - 1;
        bool searchSucceded = false;

        while( currentItemIndex != endItemIndex )
        {
          if( m_stopFindOperation )
          {
            return false;
          }

          object itemBeingSearched = items.GetItemAt( currentItemIndex );

          // verify if we are not in front of the fake item
          // we need to wait that the fake item is replaced with a real item        
          while( itemBeingSearched is EmptyDataItem )
          {
            // Pumps the dispatcher until the virtualizing view reports new items through
            // m_newItemsReceived, then re-reads the same index; AbortOperations or a current-item
            // change can end the wait through m_stopFindOperation.
            DispatcherHelper.DoEvents( DispatcherPriority.ApplicationIdle );

            if( m_stopFindOperation )
            {
              return false;
            }

            if( m_newItemsReceived )
            {
              m_newItemsReceived = false;
              itemBeingSearched = items.GetItemAt( currentItemIndex );
            }
          }

          if( m_isForward )
          {
            searchSucceded = this.SearchOnCurrentItem( findOnFirstParentItem, columns, itemBeingSearched, currentColumnIndex, itemProperties, currentContext );
            if( searchSucceded )
            {
              // SetMatchLevelInfo fills the entry at the head of the path, which the successful
              // cell or detail search has just added.
              this.SetMatchLevelInfo( currentItemIndex, isStartLevel, currentContext );
              return true;
            }

            searchSucceded = this.SearchOnDetails( findOnFirstItemDetails, currentContext, itemBeingSearched, currentDetailConfigurationIndex );
            if( searchSucceded )
            {
              this.SetMatchLevelInfo( currentItemIndex, isStartLevel, currentContext );
              return true;
            }
          }
          else
          {
            searchSucceded = this.SearchOnDetails( findOnFirstItemDetails, currentContext, itemBeingSearched, currentDetailConfigurationIndex );
            if( searchSucceded )
            {
              this.SetMatchLevelInfo( currentItemIndex, isStartLevel, currentContext );
              return true;
            }

            searchSucceded = this.SearchOnCurrentItem( findOnFirstParentItem, columns, itemBeingSearched, currentColumnIndex, itemProperties, currentContext );
            if( searchSucceded )
            {
              this.SetMatchLevelInfo( currentItemIndex, isStartLevel, currentContext );
              return true;
            }
          }

          currentItemIndex = m_operation( currentItemIndex );
          currentColumnIndex = zeroColumnIndex;
          currentDetailConfigurationIndex = zeroDetailIndex;
          // After the first item, the limits coming from the starting cell no longer apply.
          findOnFirstParentItem = true;
          findOnFirstItemDetails = true;
          
          // Looping on all the elements between the indexes may be time-consuming.
          // this delay will allow DataGrid to update the event queue if necessary.
          if( DateTime.UtcNow.Subtract( now ) <= MaxFindProcessDuration )
          {
            continue;
          }

          DispatcherHelper.DoEvents( DispatcherPriority.ApplicationIdle );
          // The clock restarts only after pumping, so the stop flag is checked on every item but
          // pumping happens at most once per 100 ms of scanning.
          now = DateTime.UtcNow;
        }

        // if no more items on current starting level, search on previous level the next detail
        if( isStartLevel && ( currentContext.ParentDataGridContext != null ) )
        {
          // Climbs one level and resumes on this context's parent item at the detail configuration
          // after this one: a child from configuration 1 of 3 searched forward resumes at
          // configuration 2, then continues with later parent items.
          DataGridContext parentContext = currentContext.ParentDataGridContext;
          currentDetailConfigurationIndex = m_operation( parentContext.DetailConfigurations.IndexOf( currentContext.SourceDetailConfiguration ) );
          currentItemIndex = parentContext.Items.IndexOf( currentContext.ParentItem );
          currentColumnIndex = m_isForward ? 0 : parentContext.VisibleColumns.Count - 1;
          // Forward, the parent item's cells lie above its details and were already passed, so
          // they are skipped; backward they come next and are searched from the last column.
          findOnFirstParentItem = m_isForward ? false : true;

          // The parent call is also a start level, so it can keep climbing through further
          // ancestors and becomes the start context of any hit.
          searchSucceded = this.Find( currentItemIndex, currentColumnIndex, parentContext, currentDetailConfigurationIndex, true, findOnFirstParentItem, true );
          if( searchSucceded )
          {
            return true;
          }
        }
      }
      catch
      {
      }

      return false;
    }

    /// <summary>
    /// When the item's cells may be searched, a hit appends the column-level entry that ends the
    /// match path; ExpandToMatchLevel stops at it.
    /// </summary>
    private bool SearchOnCurrentItem( bool findOnFirstParentItem, IList<ColumnBase> columns, object itemBeingSearched, int currentColumnIndex, DataGridItemPropertyCollection itemProperties, DataGridContext currentContext )
    {
      if( findOnFirstParentItem )
      {
        ColumnBase column = this.FindColumnMatch( columns, itemBeingSearched, currentColumnIndex, itemProperties );
        if( column != null )
        {
          m_matchLevelInfos.Add( new MatchLevelInfo()
            {
              MatchedColumn = column,
              IsMatchedColumnLevel = true
            } );
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Searches each visible detail configuration of the item from the given index in the walk
    /// direction, running a nested non-start Find over the detail context from its first item,
    /// column and configuration, or its last ones backward. A hit inserts the configuration index
    /// at the head of the path, so entries run from the outermost level to the matched cell.
    /// </summary>
    private bool SearchOnDetails( bool findOnFirstItemDetails, DataGridContext currentContext, object itemBeingSearched, int currentDetailConfigurationIndex )
    {
      if( findOnFirstItemDetails )
      {
        DetailConfigurationCollection detailConfigurations = currentContext.DetailConfigurations;
        int endDetailCfgIndex = m_isForward ? detailConfigurations.Count : -1;

        while( currentDetailConfigurationIndex != endDetailCfgIndex )
        {
          DetailConfiguration detailConfig = detailConfigurations[ currentDetailConfigurationIndex ];
          if( detailConfig.Visible )
          {
            DataGridContext detailContext = this.GetOrCreateDetailContext( currentContext, itemBeingSearched, detailConfig );
            int detailItemIndex = 0;
            int detailColumnIndex = 0;
            int detailConfigIndex = 0;
            if( !m_isForward )
            {
              detailItemIndex = detailContext.Items.Count - 1;
              detailColumnIndex = detailContext.VisibleColumns.Count - 1;
              detailConfigIndex = detailContext.DetailConfigurations.Count - 1;
            }

            bool detailSearchSucceded = this.Find( detailItemIndex, detailColumnIndex, detailContext, detailConfigIndex, false, true, true );
            // Details expanded only for this search are collapsed again right away, whether or not
            // they matched; ExpandToMatchLevel re-expands the levels of a hit later.
            if( GetMustBeCollapsed( detailContext.ParentDataGridContext ) )
            {
              this.CollapseFromCurrentContextUp( detailContext );
            }

            if( detailSearchSucceded )
            {
              m_matchLevelInfos.Insert( 0, new MatchLevelInfo()
              {
                CurrentDetailConfigurationIndex = currentDetailConfigurationIndex
              } );
              return true;
            }
          }

          currentDetailConfigurationIndex = m_operation( currentDetailConfigurationIndex );
        }
      }

      return false;
    }

    /// <summary>
    /// Reuses the live child context when the item's details are already expanded; otherwise builds
    /// a detail view for the item from the configuration's detail description and wraps it in a new
    /// context. A configuration never expanded before is expanded for real, and
    /// m_isForcingDetailLevelFirstExpansion makes ProcessVisibleColumnsChanged ignore column
    /// changes, AbortOperations keep a queued BringMatchIntoView, and the next
    /// ClearCurrentHighlightedCell skip once.
    /// </summary>
    private DataGridContext GetOrCreateDetailContext( DataGridContext parentContext, object parentItem, DetailConfiguration detailConfiguration )
    {
      if( ( parentContext.CustomItemContainerGenerator != null ) && parentContext.AreDetailsExpanded( parentItem ) )
      {
        return parentContext.GetChildContext( parentItem, detailConfiguration );
      }

      DataGridCollectionViewBase parentCollectionView = parentContext.ItemsSourceCollection as DataGridCollectionViewBase;
      DataGridDetailDescription dataGridDetailDescription = detailConfiguration.DetailDescription;
      // The description is initialized against the parent view once and flagged, so later searches
      // skip this step.
      if( !dataGridDetailDescription.IsInitialized )
      {
        dataGridDetailDescription.InternalInitialize( parentCollectionView );
        dataGridDetailDescription.IsInitialized = true;
      }

      IEnumerable details = dataGridDetailDescription.GetDetailsForParentItem( parentCollectionView, parentItem );
      DataGridCollectionViewBase detailCollectionView = parentCollectionView.CreateDetailDataGridCollectionViewBase( details, dataGridDetailDescription, parentCollectionView );
      DataGridContext detailContext = new DataGridContext( parentContext, m_dataGridControl, parentItem, detailCollectionView, detailConfiguration );

      // we need to expand details to compute appended logical children and to be able to get the item index
      if( !detailConfiguration.HasBeenExpanded )
      {
        m_isForcingDetailLevelFirstExpansion = true;
        detailContext = this.ExpandFromTrueContextDown( detailContext );
      }

      return detailContext;
    }

    /// <summary>
    /// Recurses up to the nearest context that has no parent or whose parent already shows this
    /// item's details, then, on the way back down, expands each parent's details for its item and
    /// marks that parent MustBeCollapsed. Returns the live child context matching the given one;
    /// with two collapsed levels, the outer one is expanded first.
    /// </summary>
    private DataGridContext ExpandFromTrueContextDown( DataGridContext currentContext )
    {
      if( ( currentContext.ParentDataGridContext == null ) || ( ( currentContext.ParentDataGridContext.CustomItemContainerGenerator != null )
        && currentContext.ParentDataGridContext.AreDetailsExpanded( currentContext.ParentItem ) ) )
      {
        return currentContext;
      }

      DataGridContext parentContext = this.ExpandFromTrueContextDown( currentContext.ParentDataGridContext );
      parentContext.ExpandDetails( currentContext.ParentItem );
      SetMustBeCollapsed( parentContext, true );

      return parentContext.GetChildContext( currentContext.ParentItem, currentContext.SourceDetailConfiguration );
    }

    /// <summary>
    /// Undoes ExpandFromTrueContextDown from the inside out: collapses the parent's details for
    /// this item, clears its mark, and continues with the grandparent while that one is still
    /// marked.
    /// </summary>
    private void CollapseFromCurrentContextUp( DataGridContext currentContext )
    {
      DataGridContext parentContext = currentContext.ParentDataGridContext;
      parentContext.CollapseDetails( currentContext.ParentItem );
      ClearMustBeCollapsed( parentContext );

      if( ( parentContext.ParentDataGridContext == null ) || !GetMustBeCollapsed( parentContext.ParentDataGridContext ) )
      {
        return;
      }

      this.CollapseFromCurrentContextUp( parentContext );
    }


    /// <summary>
    /// Every level records its item index in the path head, but only a start-level context, the
    /// outermost one reached, records itself as where ExpandToMatchLevel begins.
    /// </summary>
    private void SetMatchLevelInfo( int currentItemIndex, bool isStartLevel, DataGridContext currentContext )
    {
      MatchLevelInfo currentMatchLevelInfo = m_matchLevelInfos[ 0 ];
      currentMatchLevelInfo.CurrentItemIndex = currentItemIndex;
      if( isStartLevel )
      {
        currentMatchLevelInfo.StartLevelContext = currentContext;
      }
    }

    /// <summary>
    /// One step of the path to a match: a detail step holds the item index and the detail
    /// configuration to enter; the final step holds the item index and the matched column.
    /// </summary>
    private class MatchLevelInfo
    {
      internal int CurrentItemIndex
      {
        get;
        set;
      }

      internal ColumnBase MatchedColumn
      {
        get;
        set;
      }

      internal bool IsMatchedColumnLevel
      {
        get;
        set;
      }

      internal DataGridContext StartLevelContext
      {
        get;
        set;
      }

      internal int CurrentDetailConfigurationIndex
      {
        get;
        set;
      }
    }

    /// <summary>
    /// Tests columns from the given index in the walk direction, passing the raw field value
    /// through the column's GetDisplayedValue delegate before matching; columns without that
    /// delegate are skipped. Returns the first matching column, or null.
    /// </summary>
    private ColumnBase FindColumnMatch( IList<ColumnBase> columns, object itemBeingSearched, int currentColumnIndex, DataGridItemPropertyCollection itemProperties )
    {
      int endColumnIndex = m_isForward ? columns.Count : -1;
      while( currentColumnIndex != endColumnIndex )
      {
        ColumnBase column = columns[ currentColumnIndex ];
        ColumnBase.GetDisplayedValueDelegate method = column.GetDisplayedValue;

        if( method != null )
        {
          object value = this.GetFieldValue( column.FieldName, itemBeingSearched, itemProperties );
          object fieldValue = method( value );

          if( m_searchCriterion.IsMatch( fieldValue ) )
          {
            return column;
          }
        }

        currentColumnIndex = m_operation( currentColumnIndex );
      }

      return null;
    }

    /// <summary>
    /// Replays the path from the start context: each item's group and parent groups are expanded,
    /// then details are expanded if needed and the walk enters the child context of the recorded
    /// configuration, until the column-level entry or a context without details gives the item and
    /// column. The path is cleared and scrolling is queued at Input priority.
    /// </summary>
    private void ExpandToMatchLevel()
    {
      object matchedItem = null;
      ColumnBase matchedColumn = null;

      DataGridContext matchedContext = m_matchLevelInfos[ 0 ].StartLevelContext;
      foreach( MatchLevelInfo info in m_matchLevelInfos )
      {
        matchedItem = matchedContext.Items.GetItemAt( info.CurrentItemIndex );

        Group group = matchedContext.GetGroupFromItem( matchedItem );
        if( group != null )
        {
          group.IsExpanded = true;
          foreach( Group parentGroup in group.ParentGroups )
          {
            parentGroup.IsExpanded = true;
          }
        }

        if( !matchedContext.HasDetails || info.IsMatchedColumnLevel )
        {
          matchedColumn = info.MatchedColumn;
          break;
        }
        else if( !matchedContext.AreDetailsExpanded( matchedItem ) )
        {
          matchedContext.ExpandDetails( matchedItem );
        }

        matchedContext = matchedContext.GetChildContext( matchedItem,
          matchedContext.DetailConfigurations[ info.CurrentDetailConfigurationIndex ] );
      }

      m_matchLevelInfos.Clear();

      m_bringMatchIntoViewDispatcherOperation = this.Dispatcher.BeginInvoke( DispatcherPriority.Input,
        new Action<DataGridContext, object, ColumnBase>( this.BringMatchIntoView ),
          matchedContext,
          matchedItem,
          matchedColumn );
    }

    /// <summary>
    /// Retries itself at Input priority until the matched row is realized, making the item current
    /// with auto-scroll on each attempt so the grid brings it in. Once the row is realized, the
    /// cell is made current, shown if collapsed, flagged as the current match, and scrolled into
    /// view in a later Input pass, replacing any scroll still queued.
    /// </summary>
    private void BringMatchIntoView( DataGridContext matchedContext, object matchedItem, ColumnBase matchedColumn )
    {
      // We need DataRow to be realized and all its Cells
      DataRow dataRow = matchedContext.GetContainerFromItem( matchedItem ) as DataRow;
      if( ( dataRow == null ) || !m_customItemContainerGenerator.RealizedContainers.Contains( dataRow ) )
      {
        matchedContext.SetCurrent( matchedItem, null, null, null, false, true, false, AutoScrollCurrentItemSourceTriggers.CurrentItemChanged );
        if( m_bringMatchIntoViewDispatcherOperation != null )
        {
          m_bringMatchIntoViewDispatcherOperation.Abort();
        }

        m_bringMatchIntoViewDispatcherOperation = this.Dispatcher.BeginInvoke( DispatcherPriority.Input,
          new Action<DataGridContext, object, ColumnBase>( this.BringMatchIntoView ),
          matchedContext,
          matchedItem,
          matchedColumn );
        return;
      }

      DataGridContext associatedContext = DataGridControl.GetDataGridContext( dataRow );
      if( associatedContext != null )
      {
        associatedContext.SetCurrent( matchedItem, dataRow, null, matchedColumn, false, true, false, AutoScrollCurrentItemSourceTriggers.None );
      }

      Cell cell = null;
      // The cell lookup may give null, in which case the row is current but no cell is flagged.
      cell = ( Cell )dataRow.Cells[ matchedColumn ];

      // Force needed in hierarchy mode when cell is still not visible
      if( cell != null )
      {
        if( cell.Visibility == Visibility.Collapsed )
        {
          cell.ClearValue( UIElement.VisibilityProperty );
          if( associatedContext != null )
          {
            associatedContext.SetCurrent( matchedItem, dataRow, null, matchedColumn, false, true, false, AutoScrollCurrentItemSourceTriggers.None );
          }
        }

        cell.SetIsCurrentSearchMatch( true );

        if( m_cellBringIntoViewDispatcherOperation != null )
        {
          m_cellBringIntoViewDispatcherOperation.Abort();
        }

        m_cellBringIntoViewDispatcherOperation = this.Dispatcher.BeginInvoke( DispatcherPriority.Input, new Action( cell.BringIntoView ) );
      }
    }

    /// <summary>
    /// Reads the field by column name from a DataRowView; any other item yields null.
    /// </summary>
    private object GetValueWithDataRowView( string fieldName, object item, DataGridItemPropertyCollection itemProperties )
    {
      DataRowView dataRowView = item as DataRowView;
      if( dataRowView == null )
      {
        return null;
      }

      return dataRowView[ fieldName ];
    }

    /// <summary>
    /// Looks up a public property named like the field on the type of the first item seen by
    /// NextOrPrevious; a missing property yields null.
    /// </summary>
    private object GetValueWithPropertyInfo( string fieldName, object item, DataGridItemPropertyCollection itemProperties )
    {
      PropertyInfo property = m_itemType.GetProperty( fieldName );
      if( property == null )
      {
        return null;
      }

      return property.GetValue( item, null );
    }

    /// <summary>
    /// Used when the source is a DataGridCollectionView or a virtualizing view: resolves the field
    /// through the view's item properties, and an unknown field yields null.
    /// </summary>
    private object GetValueWithItemProperty( string fieldName, object item, DataGridItemPropertyCollection itemProperties )
    {
      DataGridItemPropertyBase itemProperty = ItemsSourceHelper.GetItemPropertyFromProperty( itemProperties, fieldName );
      if( itemProperty == null )
        return null;

      return ItemsSourceHelper.GetValueFromItemProperty( itemProperty, item );
    }

    /// <summary>
    /// The timer fires once per restart: it is stopped here before highlighting.
    /// </summary>
    private void OnDelayedSearchTimerElapsed( object sender, EventArgs e )
    {
      WeakTimer m_SearchTimer = ( WeakTimer )sender;
      m_SearchTimer.Stop();

      this.HighlightCells();
    }

    /// <summary>
    /// Without search text, cancels work and clears every highlight. Otherwise re-evaluates only
    /// the cells in view of realized data rows, setting or clearing each match flag; cells whose
    /// column has no GetDisplayedValue delegate keep their previous flag. The current-match flag is
    /// then cleared from the current cell.
    /// </summary>
    private void HighlightCells()
    {
      if( !m_hasSearchText )
      {
        this.AbortOperations();
        this.ClearHighlightedCells();

        return;
      }

      foreach( DependencyObject realizedContainer in m_customItemContainerGenerator.RealizedContainers )
      {
        DataRow dataRow = realizedContainer as DataRow;
        if( dataRow == null )
        {
          continue;
        }

        foreach( Cell cell in dataRow.CellsInView )
        {
          ColumnBase parentColumn = cell.ParentColumn;
          if( parentColumn == null )
          {
            continue;
          }

          ColumnBase.GetDisplayedValueDelegate method = parentColumn.GetDisplayedValue;
          if( method == null )
            continue;

          object fieldValue = method( cell.Content );
          if( m_searchCriterion.IsMatch( fieldValue ) )
          {
            cell.SetIsSearchMatch( true );
          }
          else
          {
            cell.ClearIsSearchMatch();
          }
        }
      }

      this.ClearCurrentHighlightedCell();
    }

    /// <summary>
    /// Clears both the match and current-match flags on every existing cell of the cached
    /// containers, then drops the queued clear operation so later calls see none pending.
    /// </summary>
    private void ClearHighlightedCells()
    {
      // First realized containers retrieval can have no effect if m_clearHighlightedCellsDispatcherOperation
      // is not aborted because some not DataRow visual containers could already be there.
      if( m_existingContainers == null )
      {
        // The items host's children take precedence over the generator's realized containers, and
        // the choice is cached in m_existingContainers for all later calls.
        DataGridItemsHost itemsHost = m_dataGridControl.ItemsHost as DataGridItemsHost;
        if( itemsHost != null )
        {
          m_existingContainers = itemsHost.Children;
        }
        else
        {
          m_existingContainers = m_customItemContainerGenerator.RealizedContainers;
        }
      }

      foreach( object container in m_existingContainers )
      {
        DataRow dataRow = container as DataRow;
        if( dataRow == null )
          continue;

        foreach( Cell cell in dataRow.ExistingCells )
        {
          cell.ClearIsSearchMatch();
          cell.ClearIsCurrentSearchMatch();
        }
      }

      if( m_clearHighlightedCellsDispatcherOperation != null )
      {
        m_clearHighlightedCellsDispatcherOperation.Abort();
        m_clearHighlightedCellsDispatcherOperation = null;
      }
    }

    /// <summary>
    /// The first call after a forced detail expansion only lowers the flag and leaves the current
    /// cell alone. Otherwise clears the current-match flag on the cell of the global current item
    /// and column, if that row and cell are realized in the current context.
    /// </summary>
    private void ClearCurrentHighlightedCell()
    {
      if( m_isForcingDetailLevelFirstExpansion )
      {
        m_isForcingDetailLevelFirstExpansion = false;
        return;
      }

      // if something is searched and the cell highlighting is refreshed,
      // we need to clear cell highlighting of the CurrentItem and CurrentColumn
      // if we are not searching anymore.
      object item = m_dataGridControl.GlobalCurrentItem;
      if( item == null )
      {
        return;
      }

      ColumnBase column = m_dataGridControl.GlobalCurrentColumn;
      if( column == null )
      {
        return;
      }

      DataRow dataRow = m_dataGridControl.CurrentContext.GetContainerFromItem( item ) as DataRow;
      if( dataRow == null )
      {
        return;
      }

      Cell cell = ( Cell )dataRow.Cells[ column ];
      if( cell == null )
      {
        return;
      }

      cell.ClearIsCurrentSearchMatch();
    }

    /// <summary>
    /// Cancels timer, find and scroll work, then blocks until a clear operation still pending has
    /// run, so it cannot wipe highlights produced by the search that follows.
    /// </summary>
    private void WaitOnOperations()
    {
      this.AbortOperations();

      if( ( m_clearHighlightedCellsDispatcherOperation != null ) &&
        ( m_clearHighlightedCellsDispatcherOperation.Status == DispatcherOperationStatus.Pending ) )
      {
        m_clearHighlightedCellsDispatcherOperation.Wait();
      }
    }

    /// <summary>
    /// Stopping the timer drops a pending highlight, and the stop flag ends a running Find at its
    /// next check. While a first detail expansion is being forced, a queued BringMatchIntoView is
    /// kept. The search control states are reset at the end.
    /// </summary>
    private void AbortOperations()
    {
      m_delayedSearchTimer.Stop();

      m_stopFindOperation = true;

      if( ( m_bringMatchIntoViewDispatcherOperation != null )
        && !m_isForcingDetailLevelFirstExpansion )
      {
        m_bringMatchIntoViewDispatcherOperation.Abort();
        m_bringMatchIntoViewDispatcherOperation = null;
      }

      if( m_cellBringIntoViewDispatcherOperation != null )
      {
        m_cellBringIntoViewDispatcherOperation.Abort();
        m_cellBringIntoViewDispatcherOperation = null;
      }

      this.SetSearchingStates( true );
    }

    /// <summary>
    /// With reset, clears the searching state and both end-reached states; otherwise marks that the
    /// search in the current direction found nothing more. Does nothing without a search control.
    /// </summary>
    private void SetSearchingStates( bool reset = false )
    {
      if( m_hasSearchControl )
      {
        if( reset )
        {
          m_searchControl.ClearIsSearching();
          m_searchControl.ClearIsPreviousSearchEnded();
          m_searchControl.ClearIsNextSearchEnded();

          return;
        }

        if( m_isForward )
        {
          m_searchControl.SetIsNextSearchEnded( true );
        }
        else
        {
          m_searchControl.SetIsPreviousSearchEnded( true );
        }
      }
    }

    /// <summary>
    /// Reclassifies the items source: a virtualizing view or a DataGridCollectionView reads fields
    /// through item properties, while any other source leaves the reader choice to NextOrPrevious
    /// by resetting m_itemType. Highlights are then recomputed for the new data.
    /// </summary>
    private void ProcessDataGridControlItemsSourceChanged()
    {
      this.WaitOnOperations();

      if( m_dataGridControl == null )
      {
        return;
      }

      m_dataGridVirtualizingCollectionViewBase = m_dataGridControl.ItemsSource as DataGridVirtualizingCollectionViewBase;
      m_isVirtualizingCollectionView = m_dataGridVirtualizingCollectionViewBase != null;
      m_isUsingItemCollection = !( m_dataGridControl.ItemsSource is DataGridCollectionView ) && !m_isVirtualizingCollectionView;
      m_itemType = null;

      if( !m_isUsingItemCollection )
      {
        this.GetFieldValue = this.GetValueWithItemProperty;
      }

      this.HighlightCells();
    }

    /// <summary>
    /// Moves listeners from removed to added detail configurations, covering their nested
    /// configuration collections and visible columns, so changes inside added configurations also
    /// reach OnReceiveWeakEvent.
    /// </summary>
    private void ProcessDetailConfigurationsChanged( NotifyCollectionChangedEventArgs e )
    {
      // Remove listening on previous values
      if( e.OldItems != null )
      {
        foreach( object oldItem in e.OldItems )
        {
          var config = oldItem as DetailConfiguration;
          CollectionChangedEventManager.RemoveListener( config.DetailConfigurations, this );
          CollectionChangedEventManager.RemoveListener( config.VisibleColumns, this );
        }
      }

      // Add listeners on new values
      if( e.NewItems != null )
      {
        foreach( object newItem in e.NewItems )
        {
          var config = newItem as DetailConfiguration;
          CollectionChangedEventManager.AddListener( config.DetailConfigurations, this );
          CollectionChangedEventManager.AddListener( config.VisibleColumns, this );
        }
      }
    }

    /// <summary>
    /// Column changes caused by a forced first detail expansion are ignored so the running search
    /// is not cancelled; otherwise pending work is cancelled and highlighting is queued rather than
    /// run now.
    /// </summary>
    private void ProcessVisibleColumnsChanged()
    {
      if( m_isForcingDetailLevelFirstExpansion )
      {
        return;
      }

      this.WaitOnOperations();

      // wait that the ItemsProvider will be ready with new columns
      this.Dispatcher.BeginInvoke( DispatcherPriority.Input, new Action( this.HighlightCells ) );
    }

    /// <summary>
    /// A change of the global current item stops a running Find at its next check and resets the
    /// search control states.
    /// </summary>
    private void ProcessGlobalCurrentChanged()
    {
      m_stopFindOperation = true;
      this.SetSearchingStates( true );
    }


    bool IWeakEventListener.ReceiveWeakEvent( Type managerType, object sender, EventArgs e )
    {
      return this.OnReceiveWeakEvent( managerType, sender, e );
    }

    /// <summary>
    /// Routes by event manager and sender: detail configuration collections, identified by exact
    /// type, update listeners; the virtualizing view, listened to only during NextOrPrevious,
    /// signals that placeholder items may now be real; any other collection sender is treated as a
    /// visible column collection. The only property subscription is GlobalCurrentItem. Other
    /// managers return false.
    /// </summary>
    protected virtual bool OnReceiveWeakEvent( Type managerType, object sender, EventArgs e )
    {
      if( managerType == typeof( ItemsSourceChangeCompletedEventManager ) )
      {
        this.ProcessDataGridControlItemsSourceChanged();
        return true;
      }

      if( managerType == typeof( CollectionChangedEventManager ) )
      {
        if( sender.GetType() == typeof( DetailConfigurationCollection ) )
        {
          ProcessDetailConfigurationsChanged( e as NotifyCollectionChangedEventArgs );
        }
        else if( sender is DataGridVirtualizingCollectionViewBase )
        {
          m_newItemsReceived = true;
        }
        else
        {
          ProcessVisibleColumnsChanged();
        }
        return true;
      }

      if( managerType == typeof( PropertyChangedEventManager ) )
      {
        ProcessGlobalCurrentChanged();
        return true;
      }

      return false;
    }

    private readonly DataGridControl m_dataGridControl;
    /// <summary>
    /// Holds the searched string; both highlighting and Find test displayed values against it.
    /// </summary>
    private readonly ContainsSearchCriterion m_searchCriterion = new ContainsSearchCriterion();
    /// <summary>
    /// Path of the current hit, from the outermost searched level to the matched column; filled by
    /// Find and emptied by ExpandToMatchLevel.
    /// </summary>
    private readonly List<MatchLevelInfo> m_matchLevelInfos = new List<MatchLevelInfo>( 5 );
    private readonly WeakTimer m_delayedSearchTimer;

    private SearchControl m_searchControl;

    private bool m_hasSearchControl;
    private bool m_hasSearchText;
    private bool m_isForward;

    /// <summary>
    /// Step for the current direction, +1 or -1, set by NextOrPrevious.
    /// </summary>
    private Func<int, int> m_operation;

    /// <summary>
    /// Raised when a search expands a detail level for the first time; lowered by the next
    /// ClearCurrentHighlightedCell.
    /// </summary>
    private bool m_isForcingDetailLevelFirstExpansion;

    /// <summary>
    /// Set by the virtualizing view's CollectionChanged; Find polls it while waiting on placeholder
    /// items.
    /// </summary>
    private bool m_newItemsReceived;

    private CustomItemContainerGenerator m_customItemContainerGenerator;
    /// <summary>
    /// Chosen once by ClearHighlightedCells and reused on every later call.
    /// </summary>
    private IEnumerable m_existingContainers;

    private DataGridVirtualizingCollectionViewBase m_dataGridVirtualizingCollectionViewBase;
    private bool m_isVirtualizingCollectionView;

    private Type m_itemType;
    /// <summary>
    /// True when the items source is neither a DataGridCollectionView nor a virtualizing view; the
    /// field reader then depends on m_itemType.
    /// </summary>
    private bool m_isUsingItemCollection;
    private DispatcherOperation m_bringMatchIntoViewDispatcherOperation;
    private DispatcherOperation m_cellBringIntoViewDispatcherOperation;
    private DispatcherOperation m_clearHighlightedCellsDispatcherOperation;

    /// <summary>
    /// Set by AbortOperations and by current-item changes, cleared by NextOrPrevious; Find checks
    /// it between items and while waiting on placeholders.
    /// </summary>
    private bool m_stopFindOperation;
  }
}
