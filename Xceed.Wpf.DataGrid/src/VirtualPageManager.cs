/*
 * Serves paged, optionally grouped data to virtual lists and fetches missing counts, child groups
 * and page contents on demand through asynchronous queries. BindGroup gives each group a state:
 * internal states hold child groups, leaf states hold pages of item slots. Calls through
 * IVirtualListSource are routed from list to group to state, and the state calls back into the
 * overload for its own kind. Derived classes do the actual data access by settling the promises
 * passed to the abstract Query and Commit methods; continuations on the scheduler captured at
 * construction then update states, pages and bound lists. Items whose page cannot be placed yet
 * wait in a store indexed by global position until a page absorbs them, and surplus unlocked pages
 * are released on the dispatcher, least recently used first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Xceed.Utils;
using Xceed.Utils.Collections;
using Xceed.Utils.Wpf;

namespace Xceed.Wpf.DataGrid
{
  /// <summary>
  /// Shared structures such as m_groupStates, m_pages, m_dataItems and the floating store are not
  /// locked. Query tasks and their continuations run on m_taskScheduler, and page release and
  /// floating updates are posted to m_dispatcher.
  /// </summary>
  internal abstract class VirtualPageManager : IVirtualListSource, INotifyPropertyChanged
  {
    #region Constructors

    /// <summary>
    /// Both arguments are required. The scheduler comes from the calling thread's current
    /// SynchronizationContext, so construction must happen on a thread that has one, because
    /// TaskScheduler.FromCurrentSynchronizationContext throws otherwise. Every query task and
    /// continuation later runs on that scheduler.
    /// </summary>
    protected VirtualPageManager( Dispatcher dispatcher, IDataGridVirtualizingCollectionViewGroupFactory groupFactory )
    {
      if( dispatcher == null )
        throw new ArgumentNullException( "dispatcher" );

      if( groupFactory == null )
        throw new ArgumentNullException( "groupFactory" );

      m_dispatcher = dispatcher;
      m_groupFactory = groupFactory;
      m_taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
    }

    #endregion

    #region Public & internal properties

    /// <summary>
    /// Defaults to 200. Setting a different value makes every existing page get rebuilt at the new
    /// size by MergeOrSplitPages, and may then schedule a release because MaxPageCount depends on
    /// the page size.
    /// </summary>
    public int PageSize
    {
      get
      {
        return m_pageSize;
      }
      set
      {
        // Values below 1 become 1, so a zero or negative setting acts like a page of one item.
        int pageSize = Math.Max( value, 1 );
        if( m_pageSize == pageSize )
          return;

        m_pageSize = pageSize;
        // Rebuilding comes before the release check, so the check counts the pages created at the
        // new size.
        this.MergeOrSplitPages();
        this.CheckReleasePagesConditions();
      }
    }

    /// <summary>
    /// Defaults to 1000 and is clamped to at least 1. It only feeds MaxPageCount, so a change can
    /// trigger a release but never rebuilds pages.
    /// </summary>
    public int MaxRealizedItemCount
    {
      get
      {
        return m_maxRealizedItemCount;
      }
      set
      {
        int maxRealizedItemCount = Math.Max( value, 1 );
        if( m_maxRealizedItemCount == maxRealizedItemCount )
          return;

        m_maxRealizedItemCount = maxRealizedItemCount;
        this.CheckReleasePagesConditions();
      }
    }

    /// <summary>
    /// Read by SchedulePrefetchItems each time an item is accessed. Setting it has no other side
    /// effect.
    /// </summary>
    public double PreemptivePageQueryRatio
    {
      get
      {
        return m_preemptivePageQueryRatio;
      }
      set
      {
        // Clamped to the range 0 to 1, so 1.5 is stored as 1 and -0.2 as 0.
        double preemptivePageQueryRatio = Math.Min( 1.0d, Math.Max( 0.0d, value ) );
        if( m_preemptivePageQueryRatio == preemptivePageQueryRatio )
          return;

        m_preemptivePageQueryRatio = preemptivePageQueryRatio;
      }
    }

    protected Dispatcher Dispatcher
    {
      get
      {
        return m_dispatcher;
      }
    }

    protected IDataGridVirtualizingCollectionViewGroupFactory GroupFactory
    {
      get
      {
        return m_groupFactory;
      }
    }

    /// <summary>
    /// Recomputed on every read by scanning the commit queries of all bound group states. A commit
    /// query whose token is cancelled but whose continuation has not yet removed it does not count.
    /// </summary>
    internal bool HasPendingCommit
    {
      get
      {
        return ( from state in m_groupStates.Values
                 from query in state.GetCommitItemsQueries
                 where !query.CancelToken.IsCancellationRequested
                 select query ).Any();
      }
    }

    /// <summary>
    /// The name comes from the lambda rather than a string literal. It is raised when a commit
    /// query is registered and again after its continuation has removed it.
    /// </summary>
    internal static readonly string HasPendingCommitPropertyName = PropertyHelper.GetPropertyName<VirtualPageManager, bool>( s => s.HasPendingCommit );

    #endregion

    #region Event RaisingMethods

    /// <summary>
    /// Listeners are expected to re-read HasPendingCommit, because the event carries only the
    /// property name.
    /// </summary>
    private void RaiseHasPendingCommitChanged()
    {
      this.OnPropertyChanged( HasPendingCommitPropertyName );
    }

    #endregion

    /// <summary>
    /// Ceiling of MaxRealizedItemCount divided by PageSize, with a minimum of 1. With the defaults,
    /// (1000 + 199) / 200 = 5 pages. With a PageSize of 300, (1000 + 299) / 300 = 4 pages. With a
    /// PageSize of 5000, the result is 1.
    /// </summary>
    private int MaxPageCount
    {
      get
      {
        int pageSize = Math.Max( this.PageSize, 1 );
        int maxRealizedItemCount = Math.Max( this.MaxRealizedItemCount, 1 );
        // Adding pageSize - 1 before the integer division rounds up, so a partly used last page
        // still counts toward the limit.
        int maxPageCount = ( maxRealizedItemCount + pageSize - 1 ) / pageSize;
        return Math.Max( maxPageCount, 1 );
      }
    }

    /// <summary>
    /// Non-zero while at least one DeferReadWriteQueries scope is active. Nested scopes each add
    /// one.
    /// </summary>
    private bool IsReadWriteQueryDeferred
    {
      get
      {
        return ( m_deferReadWriteQueriesCount != 0 );
      }
    }

    /// <summary>
    /// Non-zero while at least one CancelReadQueries scope is active. While it is, only commit
    /// queries can still be created.
    /// </summary>
    private bool IsReadQueryCancelled
    {
      get
      {
        return ( m_cancelReadQueriesCount != 0 );
      }
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Protected methods

    /// <summary>
    /// Called once for each new query, with true only for commit queries. It may return null, in
    /// which case the continuation skips status reporting and disposal.
    /// </summary>
    protected abstract IDataGridVirtualizingQueryStatus RegisterQueryStatus( bool isCommitting );

    /// <summary>
    /// Invoked from OnGroupsQueryCompleted with the name/count pairs returned by QueryGroups. A
    /// null result is treated as no children.
    /// </summary>
    protected abstract IList<DataGridVirtualizingCollectionViewGroupBase> CreateGroups( DataGridVirtualizingCollectionViewGroupBase parent, IList<GroupNameCountPair> values );

    protected abstract IList<object> CreateDataItems( DataGridVirtualizingCollectionViewGroupBase parent, IList<object> values );

    /// <summary>
    /// Every Query and Commit implementation gets a promise it must settle. The continuation
    /// attached in the matching Create method runs only after that task ends. Until then the query
    /// stays in its state's set, and while its token is not cancelled it blocks new non-forced
    /// queries of the same kind.
    /// </summary>
    protected abstract void QueryItemCount( DataGridVirtualizingCollectionViewGroupBase group, TaskCompletionSource<int> promise, CancellationToken cancelToken );

    /// <summary>
    /// startAt and length are the page's StartIndex and Size within the group. A result shorter
    /// than length is read by UpdatePage as the end of the group's items.
    /// </summary>
    protected abstract void QueryItems( DataGridVirtualizingCollectionViewGroupBase group, int startAt, int length, TaskCompletionSource<IList<object>> promise, CancellationToken cancelToken );

    /// <summary>
    /// The result becomes the child groups of the group and also provides each matching child's
    /// item count.
    /// </summary>
    protected abstract void QueryGroups( DataGridVirtualizingCollectionViewGroupBase group, TaskCompletionSource<IList<GroupNameCountPair>> promise, CancellationToken cancelToken );

    /// <summary>
    /// The returned list is what OnCommitItemsQueryCompleted walks: entries with cached OldValues
    /// are cleared and their pages are queried again.
    /// </summary>
    protected abstract void CommitItems( DataGridVirtualizingCollectionViewGroupBase group, IList<VirtualizedItemInfo> items, TaskCompletionSource<IList<VirtualizedItemInfo>> promise, CancellationToken cancelToken );

    /// <summary>
    /// The result is merged into the ObservableHashList that requested it. The comparer is taken
    /// from the item property.
    /// </summary>
    protected abstract void QueryDistinctValues( DataGridVirtualizingCollectionViewGroupBase group, DataGridItemPropertyBase itemProperty, TaskCompletionSource<ICollection<object>> promise, CancellationToken cancelToken );

    /// <summary>
    /// Virtual so derived managers can react to HasPendingCommit changes before or instead of
    /// subscribers.
    /// </summary>
    protected virtual void OnPropertyChanged( string propertyName )
    {
      // Copying the delegate first means the null check and the call use the same list of
      // handlers.
      PropertyChangedEventHandler handler = PropertyChanged;
      if( handler == null )
        return;

      handler( this, new PropertyChangedEventArgs( propertyName ) );
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Searches only the Children already loaded in the parent's internal state, comparing names
    /// with object.Equals, and never schedules a query. It returns false for a null parent, a leaf
    /// parent, an unbound parent or children not yet fetched.
    /// </summary>
    protected bool TryGetGroup( DataGridVirtualizingCollectionViewGroupBase parent, object name, out DataGridVirtualizingCollectionViewGroupBase value )
    {
      if( parent != null )
      {
        // The 'as' cast yields null for a LeafGroupState, which has no child groups.
        InternalGroupState parentState = this.GetGroupStateFromGroup( parent ) as InternalGroupState;
        IList<DataGridVirtualizingCollectionViewGroupBase> children = ( parentState != null ) ? parentState.Children : null;
        if( children != null )
        {
          foreach( DataGridVirtualizingCollectionViewGroupBase childGroup in children )
          {
            if( object.Equals( childGroup.Name, name ) )
            {
              value = childGroup;
              return true;
            }
          }
        }
      }

      value = null;
      return false;
    }

    /// <summary>
    /// Registers the list for the group and creates its state. Bottom-level groups get a
    /// LeafGroupState that holds pages; all others get an InternalGroupState that holds child
    /// groups.
    /// </summary>
    internal void BindGroup( DataGridVirtualizingCollectionViewGroupBase group, IVirtualList items )
    {
      if( group == null )
        throw new ArgumentNullException( "group" );

      if( items == null )
        throw new ArgumentNullException( "items" );

      // The new state starts with the group's own ItemCount when that count is positive, otherwise
      // with no known count.
      IGroupState state;
      if( !group.IsBottomLevel )
        state = new InternalGroupState( group );
      else
        state = new LeafGroupState( group );

      // Once the mapping exists, IsAlive becomes true for this group and queries created for it
      // will run instead of aborting.
      m_groupMappings.Add( group, items );
      m_groupStates.Add( group, state );
    }

    /// <summary>
    /// Removing the list mapping comes first, so any query task of this group that runs afterwards
    /// sees IsAlive false and aborts. Destroying the state then removes it, aborts its queries and
    /// either unbinds child groups recursively or releases the leaf's pages without committing.
    /// </summary>
    internal void UnbindGroup( DataGridVirtualizingCollectionViewGroupBase group )
    {
      if( group == null )
        throw new ArgumentNullException( "group" );

      // Unbinding a group that was never bound, or was already unbound, stops here.
      if( !m_groupMappings.RemoveKey( group ) )
        return;

      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return;

      // The state dispatches to the Destroy overload for its kind.
      state.Destroy( this );
    }

    /// <summary>
    /// Returns the absolute index of the page's first slot across the whole hierarchy, or -1 when
    /// the page's group no longer has a bound list or its position cannot be computed.
    /// </summary>
    internal int GetGlobalIndex( VirtualPage page )
    {
      LeafGroupState groupState = this.GetGroupStateFromPage( page );
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromGroupState( groupState );
      IVirtualList source = this.GetListFromGroup( group );
      if( source == null )
        return -1;

      // A null reference means the offset is measured from the root.
      return this.GetOffset( null, page );
    }

    /// <summary>
    /// While the returned handle is active, every new or re-run query task is queued instead of
    /// started. When the deferral ends through Dispose, the queued tasks are replayed by
    /// ExecuteDeferredQueries. The counter is changed by the handle's state object.
    /// </summary>
    internal IDisposable DeferReadWriteQueries()
    {
      return new DeferredDisposable( new DeferReadWriteQueriesDisposable( this ) );
    }

    /// <summary>
    /// When the scope starts, every current read query of every group is aborted, and while it
    /// lasts the Create methods for reads return null. Commit queries are not affected. Ending the
    /// scope does nothing, so aborted reads are not issued again automatically.
    /// </summary>
    internal IDisposable CancelReadQueries()
    {
      return new DeferredDisposable( new CancelReadQueriesDisposable( this ) );
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Returns null when read queries are cancelled or when, without force, a live count query
    /// already exists for the state. Otherwise it registers a new query. Its continuation removes
    /// the query, reports status, and on success passes the count to the leaf or internal
    /// completion handler, then disposes the query and status whatever the outcome.
    /// </summary>
    private DataGridVirtualizingQuery<int> CreateItemCountQuery( IGroupState state, bool force )
    {
      // Do not create a new query if the 'cancelling for read only' mode is active.
      if( this.IsReadQueryCancelled )
        return null;

      // Retrieve a snapshot of the current item count queries.
      ICollection<DataGridVirtualizingQuery<int>> queries = state.GetItemCountQueries;

      // Check if there are already pending queries if not forced.
      if( !force )
      {
        // A query whose token is already cancelled but which is still in the set does not prevent
        // a new one.
        if( queries.Any( q => !q.CancelToken.IsCancellationRequested ) )
          return null;
      }

      // Create the query.
      TaskCompletionSource<int> promise = new TaskCompletionSource<int>();
      CancellationTokenSource cancelToken = new CancellationTokenSource();
      DataGridVirtualizingQuery<int> query = new DataGridVirtualizingQuery<int>( promise, cancelToken );

      // Notify the query changing.
      IDataGridVirtualizingQueryStatus status = this.RegisterQueryStatus( false );

      // Add the query to the queue.
      queries.Add( query );

      // Schedule the query for removal once it has completed.
      promise.Task.ContinueWith( ( task ) =>
      {
        // ContinueWith is given no options, so this runs on m_taskScheduler after the promise
        // completes, faults or is cancelled. The set captured here is the state's live collection,
        // so removal also affects later duplicate checks.
        queries.Remove( query );

        // Notify the query changed.
        if( status != null )
        {
          // A cancelled promise is reported as Complete. Only a faulted one goes to Fail, with its
          // AggregateException.
          if( task.IsFaulted )
            status.Fail( task.Exception );
          else
            status.Complete();
        }

        try
        {
          // Result is read only for a successful task, because reading it on a faulted or
          // cancelled task would throw.
          if( !task.IsFaulted && !task.IsCanceled )
          {
            // BindGroup creates only these two concrete state types, so the cast in the else
            // branch matches an internal state.
            if( state is LeafGroupState )
              this.OnItemCountQueryCompleted( ( LeafGroupState )state, task.Result );
            else
              this.OnItemCountQueryCompleted( ( InternalGroupState )state, task.Result );
          }
        }
        finally
        {
          // The finally block disposes the query and status even when the completion handler
          // throws.
          query.Dispose();

          if( status != null )
            status.Dispose();
        }
      }, m_taskScheduler );

      return query;
    }

    /// <summary>
    /// Same lifecycle as the item count query, but only for internal states. Its result replaces
    /// the child groups through OnGroupsQueryCompleted.
    /// </summary>
    private DataGridVirtualizingQuery<IList<GroupNameCountPair>> CreateGroupsQuery( InternalGroupState state, bool force )
    {
      // Do not create a new query if the 'cancelling for read only' mode is active.
      if( this.IsReadQueryCancelled )
        return null;

      // Retrieve a snapshot of the current item count queries.
      ICollection<DataGridVirtualizingQuery<IList<GroupNameCountPair>>> queries = state.GetGroupsQueries;

      // Check if there are already pending queries if not forced.
      if( !force )
      {
        // Without force, one live groups query per state is enough. Refresh and GetCount therefore
        // piggyback on any query already in flight.
        if( queries.Any( q => !q.CancelToken.IsCancellationRequested ) )
          return null;
      }

      // Create the query.
      TaskCompletionSource<IList<GroupNameCountPair>> promise = new TaskCompletionSource<IList<GroupNameCountPair>>();
      CancellationTokenSource cancelToken = new CancellationTokenSource();
      DataGridVirtualizingQuery<IList<GroupNameCountPair>> query = new DataGridVirtualizingQuery<IList<GroupNameCountPair>>( promise, cancelToken );

      // Notify the query changing.
      IDataGridVirtualizingQueryStatus status = this.RegisterQueryStatus( false );

      // Add the query to the queue.
      queries.Add( query );

      // Schedule the query for removal once it has completed.
      promise.Task.ContinueWith( ( task ) =>
      {
        queries.Remove( query );

        // Notify the query changed.
        if( status != null )
        {
          if( task.IsFaulted )
            status.Fail( task.Exception );
          else
            status.Complete();
        }

        try
        {
          // A cancelled or faulted groups query leaves Children untouched, so GetCount keeps
          // returning the old number, or 0 when it was never loaded.
          if( !task.IsFaulted && !task.IsCanceled )
            this.OnGroupsQueryCompleted( state, task.Result );
        }
        finally
        {
          query.Dispose();

          if( status != null )
            status.Dispose();
        }
      }, m_taskScheduler );

      return query;
    }

    /// <summary>
    /// The duplicate check is per page, so several pages of one leaf can be loading at once. Forced
    /// creation, used for new or refreshed pages, adds a second query even if one is pending, and
    /// each completion updates the page in turn.
    /// </summary>
    private DataGridVirtualizingItemsQuery CreateItemsQuery( LeafGroupState state, VirtualPage page, bool force )
    {
      // Do not create a new query if the 'cancelling for read only' mode is active.
      if( this.IsReadQueryCancelled )
        return null;

      // Retrieve a snapshot of the current item count queries.
      ICollection<DataGridVirtualizingItemsQuery> queries = state.GetItemsQueries;

      // Check if there are already pending queries if not forced.
      if( !force )
      {
        // Pages are compared by reference. A released page keeps no entry in the tree, but its
        // queries are aborted by ReleasePage.
        if( queries.Any( q => ( q.Page == page ) && !q.CancelToken.IsCancellationRequested ) )
          return null;
      }

      // Create the query.
      TaskCompletionSource<IList<object>> promise = new TaskCompletionSource<IList<object>>();
      CancellationTokenSource cancelToken = new CancellationTokenSource();
      DataGridVirtualizingItemsQuery query = new DataGridVirtualizingItemsQuery( page, promise, cancelToken );

      // Notify the query changing.
      IDataGridVirtualizingQueryStatus status = this.RegisterQueryStatus( false );

      // Add the query to the queue.
      queries.Add( query );

      // Schedule the query for removal once it has completed.
      promise.Task.ContinueWith( ( task ) =>
      {
        queries.Remove( query );

        // Notify the query changed.
        if( status != null )
        {
          if( task.IsFaulted )
            status.Fail( task.Exception );
          else
            status.Complete();
        }

        try
        {
          // The page captured when the query was created is the one updated, even if other pages
          // were created since.
          if( !task.IsFaulted && !task.IsCanceled )
            this.OnItemsQueryCompleted( state, page, task.Result );
        }
        finally
        {
          query.Dispose();

          if( status != null )
            status.Dispose();
        }
      }, m_taskScheduler );

      return query;
    }

    /// <summary>
    /// Gathers dirty item infos inside the page's valid range and skips any already carried by a
    /// live commit query of the same leaf. If some remain, it creates a commit query for them.
    /// Unlike the read queries, it is not blocked by CancelReadQueries.
    /// </summary>
    private DataGridVirtualizingCommitItemsQuery CreateCommitItemsQuery( LeafGroupState state, VirtualPage page )
    {
      // Retrieve the page boundaries.
      int pageStartAt;
      int pageLength;
      // With the leaf itself as reference, only the clipped length is used. If the page starts at
      // 400 with Size 200 and the group has 450 items, the length is 50, so slots 50 to 199 are
      // ignored. An unknown item count means nothing is committed.
      if( !this.GetPageBounds( state, page, out pageStartAt, out pageLength ) )
        return null;

      // Collect all changed items.
      List<VirtualizedItemInfo> uncachedDirtyItems = new List<VirtualizedItemInfo>();
      // Slots that are empty or hold clean items are skipped.
      for( int i = 0; i < pageLength; i++ )
      {
        VirtualizedItemInfo itemInfo = page[ i ].Data;
        if( itemInfo == null )
          continue;

        if( !itemInfo.IsDirty )
          continue;

        uncachedDirtyItems.Add( itemInfo );
      }
      // Returning here registers no status and raises no HasPendingCommit change.
      if( uncachedDirtyItems.Count <= 0 )
        return null;

      // Retrieve a snapshot of all changed items being committed.
      HashSet<VirtualizedItemInfo> cachedDirtyItems = new HashSet<VirtualizedItemInfo>();
      ICollection<DataGridVirtualizingCommitItemsQuery> queries = state.GetCommitItemsQueries;
      // Only items in live commit queries are excluded. An item whose earlier commit was cancelled
      // can be sent again.
      foreach( DataGridVirtualizingCommitItemsQuery pendingQuery in queries.Where( q => !q.CancelToken.IsCancellationRequested ) )
      {
        foreach( VirtualizedItemInfo itemInfo in pendingQuery.Items )
          cachedDirtyItems.Add( itemInfo );
      }

      // Eliminate all duplicates.
      for( int i = uncachedDirtyItems.Count - 1; i >= 0; i-- )
      {
        // The loop walks backwards so RemoveAt does not shift the indexes still to be visited.
        if( !cachedDirtyItems.Contains( uncachedDirtyItems[ i ] ) )
          continue;

        uncachedDirtyItems.RemoveAt( i );
      }

      // Destroy the query if not items are to be committed.
      if( uncachedDirtyItems.Count <= 0 )
        return null;

      // Create the query.
      TaskCompletionSource<IList<VirtualizedItemInfo>> promise = new TaskCompletionSource<IList<VirtualizedItemInfo>>();
      CancellationTokenSource cancelToken = new CancellationTokenSource();
      // The query holds the filtered list, which is what LeafItemInfo.IsCommitting searches.
      DataGridVirtualizingCommitItemsQuery query = new DataGridVirtualizingCommitItemsQuery( uncachedDirtyItems, promise, cancelToken );

      // Notify the query changing.
      IDataGridVirtualizingQueryStatus status = this.RegisterQueryStatus( true );

      // Add the query to the queue.
      queries.Add( query );
      // Raised after the query is added, so listeners reading HasPendingCommit see true.
      RaiseHasPendingCommitChanged();

      // Schedule the query for removal once it has completed.
      promise.Task.ContinueWith( ( task ) =>
      {
        queries.Remove( query );

        // Notify the query changed.
        if( status != null )
        {
          if( task.IsFaulted )
            status.Fail( task.Exception );
          else
            status.Complete();
        }

        try
        {
          if( !task.IsFaulted && !task.IsCanceled )
            this.OnCommitItemsQueryCompleted( state, task.Result );
        }
        finally
        {
          query.Dispose();

          if( status != null )
            status.Dispose();
        }
        // Raised after the query has been removed and disposed, so listeners see the count without
        // it.
        RaiseHasPendingCommitChanged();
      }, m_taskScheduler );

      return query;
    }

    /// <summary>
    /// One live query is allowed for each pair of target list and item property in a state. There
    /// is no force option, and CancelReadQueries blocks it like the other reads.
    /// </summary>
    private DataGridVirtualizingDistinctValuesQuery CreateDistinctValuesQuery( IGroupState state, ObservableHashList source, DataGridItemPropertyBase itemProperty )
    {
      if( this.IsReadQueryCancelled )
        return null;

      ICollection<DataGridVirtualizingDistinctValuesQuery> queries = state.GetDistinctValuesQueries;
      // The list and property are compared with == against each pending query. Cancelled queries
      // do not count as pending.
      if( state.GetDistinctValuesQueries.Any( q => ( q.DistinctValues == source && q.ItemProperty == itemProperty ) && !q.CancelToken.IsCancellationRequested ) )
        return null;

      TaskCompletionSource<ICollection<object>> promise = new TaskCompletionSource<ICollection<object>>();
      CancellationTokenSource cancelToken = new CancellationTokenSource();
      DataGridVirtualizingDistinctValuesQuery query = new DataGridVirtualizingDistinctValuesQuery( source, itemProperty, promise, cancelToken );

      IDataGridVirtualizingQueryStatus status = this.RegisterQueryStatus( false );

      queries.Add( query );

      promise.Task.ContinueWith( ( task ) =>
      {
        queries.Remove( query );

        // Notify the query changed.
        if( status != null )
        {
          if( task.IsFaulted )
            status.Fail( task.Exception );
          else
            status.Complete();
        }

        try
        {
          if( !task.IsFaulted && !task.IsCanceled )
            this.OnDistinctValuesQueryCompleted( state, source, itemProperty, task.Result );
        }
        finally
        {
          query.Dispose();

          if( status != null )
            status.Dispose();
        }
      }, m_taskScheduler );

      return query;
    }

    /// <summary>
    /// Returns the number of child groups, not leaf items. When children are unknown it schedules a
    /// non-forced groups query and reads Children again, which is 0 until the groups query
    /// completes and raises the count change.
    /// </summary>
    private int GetCount( InternalGroupState state )
    {
      IList<DataGridVirtualizingCollectionViewGroupBase> children = state.Children;
      if( children != null )
        return children.Count;

      // Schedule the item count of this group if not specified.
      this.ScheduleGetGroupsQuery( state, false );

      // Retrieve the updated item count.
      children = state.Children;
      // Reading Children again covers the case where the groups were set while scheduling.
      // Otherwise the count is 0.
      if( children == null )
        return 0;

      return children.Count;
    }

    /// <summary>
    /// Returns the total number of leaf items under the group. When unknown it schedules a count
    /// query and reports 0 until that completes or UpdateLeafCount sums it.
    /// </summary>
    private int GetLeafCount( InternalGroupState state )
    {
      int? leafCount = state.ItemCount;
      if( leafCount != null )
        return leafCount.Value;

      // Schedule the item count of this group if not specified.
      this.ScheduleGetItemCountQuery( state, false );

      // Price the leaf count.
      return state.ItemCount ?? 0;
    }

    /// <summary>
    /// Returns a child group by position. Unlike the leaf path it schedules nothing, so it throws
    /// ArgumentOutOfRangeException while Children has not been loaded.
    /// </summary>
    private object GetItemAt( InternalGroupState state, int index )
    {
      if( index < 0 )
        throw new ArgumentException( "The value must be greater than or equal to zero.", "index" );

      IList<DataGridVirtualizingCollectionViewGroupBase> children = state.Children;
      // An unloaded children list is treated the same as an index past the end.
      if( ( children == null ) || ( index >= children.Count ) )
        throw new ArgumentOutOfRangeException( "index" );

      return children[ index ];
    }

    /// <summary>
    /// Descends to the deepest state whose span holds the index. If that is a leaf, the item comes
    /// from the leaf's page. Otherwise a child count is still unknown, and a placeholder info is
    /// parked in the floating store at the item's global position, reused on later requests and
    /// later moved into a real page.
    /// </summary>
    private Tuple<object, IDisposable> GetLeafItemAt( InternalGroupState state, int index, bool acquireLock )
    {
      if( state == null )
        throw new ArgumentNullException( "state" );

      if( index < 0 )
        throw new ArgumentException( "The value must be greater than or equal to zero.", "index" );

      int? leafCount = state.ItemCount;
      if( ( leafCount != null ) && ( index >= leafCount.Value ) )
        throw new ArgumentOutOfRangeException( "The index must be lesser than the number of items.", "index" );

      int internalOffset;
      // The explicit interface call reaches the state's own GetDeepestGroupForItemIndex. When it
      // stops at this internal state, the 'as' cast yields null and the floating path is taken.
      LeafGroupState internalState = ( ( IGroupStateVisitable )state ).GetDeepestGroupForItemIndex( this, index, out internalOffset ) as LeafGroupState;
      if( internalState != null )
        return this.CreateOrGetItemAt( internalState, internalOffset, acquireLock );

      // Retrieve the offset of item from the state base point.
      int stateOffset = this.GetOffset( null, state );
      // -1 means this state could not be located from the root through loaded children, so no
      // global position exists for the placeholder.
      if( stateOffset < 0 )
        throw new InvalidOperationException();

      // Create the index-based area in which that item is contained.
      RSTree1D<VirtualizedItemInfo>.Area floatingDataItemsArea = new RSTree1D<VirtualizedItemInfo>.Area( stateOffset + index, 1 );

      // Create or re-use a floating data item information.
      VirtualizedItemInfo itemInfo = m_floatingDataItems.GetEntriesWithin( floatingDataItemsArea ).Select( entry => entry.Item ).SingleOrDefault();
      // With a state offset of 1000 and an index of 5, the floating area is (1005, 1). A second
      // request for the same index finds and returns the same placeholder.
      if( itemInfo == null )
      {
        // The placeholder wraps a new EmptyDataItem and is registered in m_dataItems, so the
        // object returned to the caller can be traced back to its info.
        itemInfo = this.CreateItemInfo();
        m_floatingDataItems.Add( floatingDataItemsArea, itemInfo );
      }

      // Schedule a floating items update.
      this.ScheduleUpdateFloatingItems();

      // Return the wanted information.
      return new Tuple<object, IDisposable>( itemInfo.DataItem, ( acquireLock ) ? itemInfo.AcquireLock() : null );
    }

    /// <summary>
    /// Returns the position among the loaded child groups, or -1 for non-group items or while
    /// Children is unknown.
    /// </summary>
    private int GetIndexOf( InternalGroupState state, object item )
    {
      DataGridVirtualizingCollectionViewGroupBase childItem = item as DataGridVirtualizingCollectionViewGroupBase;
      if( childItem == null )
        return -1;

      IList<DataGridVirtualizingCollectionViewGroupBase> children = state.Children;
      if( children == null )
        return -1;

      return children.IndexOf( childItem );
    }

    /// <summary>
    /// Finds the item's info and measures its slot position relative to this state. Items that are
    /// floating, unknown or in pages outside this subtree give -1, because GetOffset climbs from
    /// the page's leaf and fails when it never reaches this state.
    /// </summary>
    private int GetIndexOfLeaf( InternalGroupState state, object item )
    {
      VirtualizedItemInfo itemInfo = this.GetItemInfoFromItem( item );
      return this.GetOffset( state, itemInfo );
    }

    private bool IsContained( InternalGroupState state, object item )
    {
      return ( this.GetIndexOf( state, item ) >= 0 );
    }

    private bool IsLeafContained( InternalGroupState state, object item )
    {
      return ( this.GetIndexOfLeaf( state, item ) >= 0 );
    }

    /// <summary>
    /// Yields the Children list captured on the first MoveNext. The version check runs when the
    /// consumer asks for the next element, so a count or children change made in between throws
    /// InvalidOperationException there.
    /// </summary>
    private IEnumerable<object> GetItems( InternalGroupState state )
    {
      IList<DataGridVirtualizingCollectionViewGroupBase> groups = state.Children;

      int version = m_version;

      foreach( DataGridVirtualizingCollectionViewGroupBase group in ( groups ?? Enumerable.Empty<object>() ) )
      {
        yield return group;

        // m_version increases only through IncrementVersion, on count or children changes, so page
        // creation during enumeration does not throw.
        this.EnsureVersion( version );
      }
    }

    /// <summary>
    /// Concatenates each child's own leaf enumeration but stops once the known ItemCount has been
    /// yielded. With an unknown or zero count nothing is yielded. With a count of 3 and children
    /// yielding 2 and 5 items, it yields both items of the first child and one of the second.
    /// </summary>
    private IEnumerable<object> GetLeafItems( InternalGroupState state )
    {
      int leafCount = state.ItemCount ?? 0;
      int version = m_version;
      IList<DataGridVirtualizingCollectionViewGroupBase> groups = ( leafCount > 0 ) ? state.Children : null;
      if( groups != null )
      {
        foreach( DataGridVirtualizingCollectionViewGroupBase group in groups )
        {
          IEnumerable<object> leafItems = group.GetLeafItems();

          foreach( object leafItem in leafItems )
          {
            yield return leafItem;

            this.EnsureVersion( version );

            // The countdown caps the output at ItemCount even when children enumerate more items.
            leafCount--;
            if( leafCount <= 0 )
              yield break;
          }
        }
      }
    }

    /// <summary>
    /// Asks for every index from 0 to ItemCount - 1 through GetLeafItemAt. Pages, placeholders and
    /// queries are therefore created as it goes, whereas GetLeafItems only walks the child
    /// enumerations.
    /// </summary>
    private IEnumerable<object> GetAllLeafItems( InternalGroupState state )
    {
      int leafCount = state.ItemCount ?? 0;
      int version = m_version;

      for( int i = 0; i < leafCount; i++ )
      {
        yield return this.GetLeafItemAt( state, i, false ).Item1;

        this.EnsureVersion( version );
      }
    }

    /// <summary>
    /// Subtracts each loaded child's leaf count from the index until the child holding it is found,
    /// then recurses into that child. With child counts 10 and 20 and an index of 25, the first
    /// child is skipped (offset 15) and the second is entered with 15. The walk stops at the first
    /// child with no state or no known count.
    /// </summary>
    private IGroupState GetDeepestGroupForItemIndex( InternalGroupState state, int index, out int offset )
    {
      if( state == null )
        throw new ArgumentNullException( "state" );

      if( index < 0 )
        throw new ArgumentException( "The value must be greater than or equal to zero.", "index" );

      int? leafCount = state.ItemCount;
      if( ( leafCount != null ) && ( index >= leafCount.Value ) )
        throw new ArgumentOutOfRangeException( "The index must be lesser than the number of items.", "index" );

      offset = index;

      IList<DataGridVirtualizingCollectionViewGroupBase> subGroups = state.Children;
      if( subGroups != null )
      {
        foreach( DataGridVirtualizingCollectionViewGroupBase subGroup in subGroups )
        {
          IGroupState subState = this.GetGroupStateFromGroup( subGroup );
          if( subState == null )
            break;

          int? subCount = subState.LeafCount;
          if( subCount == null )
            break;

          int count = subCount.Value;
          // The recursion writes the child's own deepest offset back into offset.
          if( offset < count )
            return subState.GetDeepestGroupForItemIndex( this, offset, out offset );

          offset = offset - count;
        }

        // Restored to the caller's index when no child covered it, either because a count was
        // unknown or the index lies past all loaded counts. The returned state is then this one.
        offset = index;
      }

      return state;
    }

    /// <summary>
    /// Calls CommitAll on each child group object rather than on its state. Children without a
    /// state are skipped, and nothing happens while Children is unknown.
    /// </summary>
    private void CommitAll( InternalGroupState state )
    {
      IList<DataGridVirtualizingCollectionViewGroupBase> subGroups = state.Children;
      if( subGroups == null )
        return;

      foreach( DataGridVirtualizingCollectionViewGroupBase subGroup in subGroups )
      {
        IGroupState subState = this.GetGroupStateFromGroup( subGroup );
        if( subState == null )
          continue;

        // The group's CommitAll is expected to come back through its list to
        // IVirtualListSource.CommitAll and so to the child's state.
        subGroup.CommitAll();
      }
    }

    /// <summary>
    /// A non-forced refresh is skipped while this group's count is unknown, so unvisited subgroups
    /// stay unloaded. Both forced and non-forced paths ask only for a non-forced groups query, so
    /// one already in flight is enough.
    /// </summary>
    private void Refresh( InternalGroupState state, bool forced )
    {
      if( !forced )
      {
        if( state.ItemCount == null )
          return;
      }

      this.ScheduleGetGroupsQuery( state, false );
    }

    /// <summary>
    /// Descendants are refreshed with forced false, so only groups whose counts are already known
    /// are queried again.
    /// </summary>
    private void RefreshAll( InternalGroupState state, bool forced )
    {
      this.Refresh( state, forced );

      IList<DataGridVirtualizingCollectionViewGroupBase> subGroups = state.Children;
      if( subGroups == null )
        return;

      foreach( DataGridVirtualizingCollectionViewGroupBase subGroup in subGroups )
      {
        IGroupState subState = this.GetGroupStateFromGroup( subGroup );
        if( subState == null )
          continue;

        InternalGroupState internalSubState = subState as InternalGroupState;
        // Each child is dispatched to the overload for its state type. A leaf child refreshes all
        // its existing pages.
        if( internalSubState != null )
          this.RefreshAll( internalSubState, false );
        else
        {
          LeafGroupState leafSubState = subState as LeafGroupState;
          if( leafSubState != null )
            this.RefreshAll( leafSubState, false );
        }
      }
    }

    /// <summary>
    /// Removing the state first turns a second Destroy of the same group into a no-op. Queries are
    /// aborted before children are unbound, and unbinding each child destroys its own subtree in
    /// turn.
    /// </summary>
    private void Destroy( InternalGroupState state )
    {
      if( !m_groupStates.Remove( state.Group ) )
        return;

      // Includes commit queries, unlike AbortReadQueries.
      this.AbortQueries( state );

      IList<DataGridVirtualizingCollectionViewGroupBase> subGroups = state.Children;
      if( subGroups != null )
      {
        foreach( DataGridVirtualizingCollectionViewGroupBase subGroup in subGroups )
          this.UnbindGroup( subGroup );
      }
    }

    /// <summary>
    /// Pages are released without committing, so dirty items in them are dropped along with the
    /// page.
    /// </summary>
    private void Destroy( LeafGroupState state )
    {
      if( !m_groupStates.Remove( state.Group ) )
        return;

      this.AbortQueries( state );

      // ToList takes a copy because ReleasePage removes entries from the tree being walked.
      foreach( RSTree1D<VirtualPage>.Entry entry in state.Pages.ToList() )
        this.ReleasePage( entry.Item, false );
    }

    /// <summary>
    /// Same pattern as the internal leaf count: a known count is returned directly, otherwise a
    /// non-forced count query is scheduled and 0 is reported meanwhile.
    /// </summary>
    private int GetCount( LeafGroupState state )
    {
      int? leafCount = state.ItemCount;
      if( leafCount != null )
        return leafCount.Value;

      // Schedule the item count of this group if not specified.
      this.ScheduleGetItemCountQuery( state, false );

      // Price the leaf count.
      return state.ItemCount ?? 0;
    }

    /// <summary>
    /// For a leaf, items and leaves are the same thing, so both counts share one implementation.
    /// </summary>
    private int GetLeafCount( LeafGroupState state )
    {
      return this.GetCount( state );
    }

    /// <summary>
    /// Indexes within a leaf go straight to the page layer, which creates the page and a
    /// placeholder when needed.
    /// </summary>
    private Tuple<object, IDisposable> GetItemAt( LeafGroupState state, int index, bool acquireLock )
    {
      return CreateOrGetItemAt( state, index, acquireLock );
    }

    private Tuple<object, IDisposable> GetLeafItemAt( LeafGroupState state, int index, bool acquireLock )
    {
      return this.GetItemAt( state, index, acquireLock );
    }

    /// <summary>
    /// Finds the item only through its slot in a page owned by this leaf, so floating items and
    /// items of other groups give -1. If the slot lies at or beyond a known ItemCount the page is
    /// out of date: it is queried again and -1 is returned. A slot at StartIndex 200, index 15
    /// gives 215, which is returned if ItemCount is 216 or more, or unknown.
    /// </summary>
    private int GetIndexOf( LeafGroupState state, object item )
    {
      // Attempt to retrieve the data item information if any.
      VirtualizedItemInfo itemInfo = this.GetItemInfoFromItem( item );

      // Attempt to retrieve the page entry containing the data item.
      VirtualPageEntry pageEntry = this.GetPageEntryFromItemInfo( itemInfo );

      // Attempt to retrieve the page containing the data item.
      VirtualPage page = this.GetPageFromPageEntry( pageEntry );
      if( page != null )
      {
        // Ensure the current state is the owner of the page (it's possible the group has been grouped later).
        if( ( state == this.GetGroupStateFromPage( page ) ) )
        {
          // Retrieve the page offset.
          int pageOffset = page.StartIndex + pageEntry.Index;

          // Proceed to the index value if it's within the boundaries of the group leaf count, else schedule the leaf count of this group.
          int? leafCount = state.ItemCount;
          // An unknown count is not a reason to reject the position.
          if( ( leafCount == null ) || ( pageOffset < leafCount.Value ) )
            return pageOffset;

          // Schedule the item information of that page.
          this.ScheduleGetItemsQuery( state, page, false );
        }
      }

      return -1;
    }

    private int GetIndexOfLeaf( LeafGroupState state, object item )
    {
      return this.GetIndexOf( state, item );
    }

    private bool IsContained( LeafGroupState state, object item )
    {
      return ( this.GetIndexOf( state, item ) >= 0 );
    }

    private bool IsLeafContained( LeafGroupState state, object item )
    {
      return this.IsContained( state, item );
    }

    /// <summary>
    /// Yields only the items of pages already created, in StartIndex order, and never past
    /// ItemCount. Gaps between pages are skipped, so a yielded item's position in the sequence need
    /// not equal its index. Each slot goes through CreateOrGetItemAt, so empty slots get
    /// placeholders and accesses may prefetch.
    /// </summary>
    private IEnumerable<object> GetItems( LeafGroupState state )
    {
      int leafCount = state.ItemCount ?? 0;
      if( ( leafCount <= 0 ) || ( state.Pages.Count <= 0 ) )
        yield break;

      // OrderBy buffers every page on the first MoveNext, so pages created during enumeration, for
      // example by prefetching, are neither visited nor a problem for the enumerator.
      using( IEnumerator<VirtualPage> pages = state.Pages.Select( entry => entry.Item ).OrderBy( p => p.StartIndex ).GetEnumerator() )
      {
        while( pages.MoveNext() )
        {
          VirtualPage page = pages.Current;
          // The version is captured per page, so a change made between pages is not detected,
          // while one made within a page is.
          int pageVersion = m_version;

          for( int i = 0; i < page.Size; i++ )
          {
            // With ItemCount 450, a page at 400 stops after slot 49, and no later page is read.
            int currentCount = i + page.StartIndex;
            if( currentCount >= leafCount )
              yield break;

            yield return this.CreateOrGetItemAt( page, i, false ).Item1;

            this.EnsureVersion( pageVersion );
          }
        }
      }
    }

    private IEnumerable<object> GetLeafItems( LeafGroupState state )
    {
      return this.GetItems( state );
    }

    /// <summary>
    /// Visits every index up to ItemCount through CreateOrGetItemAt. Missing pages are created and
    /// queried, which can release older unlocked pages along the way.
    /// </summary>
    private IEnumerable<object> GetAllLeafItems( LeafGroupState state )
    {
      int leafCount = state.ItemCount ?? 0;
      int version = m_version;

      for( int i = 0; i < leafCount; i++ )
      {
        yield return this.GetLeafItemAt( state, i, false ).Item1;

        this.EnsureVersion( version );
      }
    }

    /// <summary>
    /// A leaf has no deeper level, so after the bounds checks it returns itself with the offset
    /// unchanged.
    /// </summary>
    private IGroupState GetDeepestGroupForItemIndex( LeafGroupState state, int index, out int offset )
    {
      if( state == null )
        throw new ArgumentNullException( "state" );

      if( index < 0 )
        throw new ArgumentException( "The value must be greater than or equal to zero.", "index" );

      int? leafCount = state.ItemCount;
      if( ( leafCount != null ) && ( index >= leafCount.Value ) )
        throw new ArgumentOutOfRangeException( "The index must be lesser than the number of items.", "index" );

      offset = index;
      return state;
    }

    /// <summary>
    /// Schedules one commit query per page. Pages without new dirty items produce none. ToList
    /// copies the pages first.
    /// </summary>
    private void CommitAll( LeafGroupState state )
    {
      foreach( VirtualPage page in state.Pages.Select( entry => entry.Item ).ToList() )
        this.ScheduleCommitItemsQuery( state, page );
    }

    /// <summary>
    /// Every existing page is queried again non-forced, so a page with a live query is left alone.
    /// The count is queried only when forced, which is the case for a direct Refresh but not when a
    /// parent's RefreshAll reaches the leaf.
    /// </summary>
    private void Refresh( LeafGroupState state, bool forced )
    {
      // Refresh all pages.
      foreach( VirtualPage page in state.Pages.Select( entry => entry.Item ).ToList() )
        this.ScheduleGetItemsQuery( state, page, false );

      // Refresh count if the force parameter is true.
      if( forced )
        this.ScheduleGetItemCountQuery( state, false );
    }

    private void RefreshAll( LeafGroupState state, bool forced )
    {
      this.Refresh( state, forced );
    }

    /// <summary>
    /// Counts the leaf items before the state within reference (null means the root) by recursing
    /// up to reference and adding the group objects' own ItemCount for every earlier sibling at
    /// each level. If the root has children of 50 and 30 items before C, and C holds D after a
    /// 10-item sibling, D's offset is 90. It returns 0 for the reference itself or for the root
    /// when reference is null, and -1 when the state is not reachable from reference through loaded
    /// children. A parent must have an InternalGroupState, since the cast would throw on a leaf
    /// state.
    /// </summary>
    private int GetOffset( IGroupState reference, IGroupState state )
    {
      if( state != null )
      {
        // Custom instances.
        if( ( state == reference ) )
          return 0;

        // Get the local parent instance.
        InternalGroupState parentState = ( InternalGroupState )this.GetParentGroupState( state );

        // Custom instances.
        if( ( reference == null ) && ( parentState == null ) )
          return 0;

        // Get the parent offset.
        int localOffset = ( parentState != reference ) ? this.GetOffset( reference, parentState ) : 0;

        // Proceed to the calculation if the group has been found in the parent state, otherwise return a dead value in order to match an invalid page.
        if( localOffset >= 0 )
        {
          // An unloaded parent child list means the position cannot be known, and -1 results.
          IList<DataGridVirtualizingCollectionViewGroupBase> parentGroups = ( parentState != null ) ? parentState.Children : null;
          if( parentGroups != null )
          {
            for( int i = 0; i < parentGroups.Count; i++ )
            {
              DataGridVirtualizingCollectionViewGroupBase parentGroup = parentGroups[ i ];
              // Groups are compared by reference.
              if( ( parentGroup == state.Group ) )
                return localOffset;

              // Uses DataGridVirtualizingCollectionViewGroupBase.ItemCount, not the cached state
              // count.
              localOffset += parentGroup.ItemCount;
            }
          }
        }
      }

      // The -1 flows up through the recursion, because every caller treats a negative offset as
      // failure.
      return -1;
    }

    /// <summary>
    /// Adds the page's start within its leaf to the leaf's offset. A page with no owner in m_pages
    /// gives -1.
    /// </summary>
    private int GetOffset( IGroupState reference, VirtualPage page )
    {
      // Retrieve the owner state of that page.
      LeafGroupState state = this.GetGroupStateFromPage( page );
      if( state == null )
        return -1;

      // Proceed to the offset calculation.
      int offset = this.GetOffset( reference, state );
      if( offset < 0 )
        return -1;

      // Retrieve the page offset.
      return offset + page.StartIndex;
    }

    /// <summary>
    /// Adds the slot's index within the page. Infos without a Location have no page, so they give
    /// -1.
    /// </summary>
    private int GetOffset( IGroupState reference, VirtualizedItemInfo itemInfo )
    {
      if( itemInfo == null )
        return -1;

      // Retrieve the page entry containing the data item.
      VirtualPageEntry pageEntry = this.GetPageEntryFromItemInfo( itemInfo );

      // Retrieve the page containing the data item.
      VirtualPage page = this.GetPageFromPageEntry( pageEntry );

      // Retrieve the page owner offset.
      int offset = this.GetOffset( reference, page );
      if( offset < 0 )
        return -1;

      // Retrieve the offset of data item within the the page.
      return offset + pageEntry.Index;
    }

    /// <summary>
    /// Produces the page's start relative to reference, and its length clipped to the owner's
    /// ItemCount. With the owner at offset 100, StartIndex 400, Size 200 and ItemCount 450, the
    /// result is offset 500, length 50, true. With ItemCount 350 the length is -50 and the result
    /// is false. A length of 0 still returns true.
    /// </summary>
    private bool GetPageBounds( IGroupState reference, VirtualPage page, out int offset, out int length )
    {
      offset = 0;
      length = 0;

      // Find the group owner of this page.
      LeafGroupState ownerState = this.GetGroupStateFromPage( page );
      if( ownerState == null )
        return false;

      // Proceed to the calculation of the offset of the owner leaf group.
      offset = this.GetOffset( reference, ownerState );
      if( offset < 0 )
        return false;

      // Retrieve the number of leaf items.
      int? ownerItemCount = ownerState.ItemCount;
      // Without a known count the valid part of the page cannot be known, so callers treat the
      // page as having no bounds.
      if( ownerItemCount == null )
        return false;

      // Shift the page offset given its offset within the leaf group items.
      offset += page.StartIndex;

      // Retrieve the remaining length within the leaf group boundaries.
      length = Math.Min( page.Size, ownerItemCount.Value - page.StartIndex );

      // Validate bounds preventing a page to go beyond either index 0 or the total number of items.
      return ( ( offset >= 0 ) && !( length < 0 ) );
    }

    /// <summary>
    /// Builds an unstarted task; a new one is built for every retry because a Task can be started
    /// only once. When run, it aborts the query if the token is cancelled or the group was unbound.
    /// If a deferral began after scheduling, it re-wraps the same query and queues it as a retry.
    /// Otherwise it calls the derived QueryItemCount.
    /// </summary>
    private Task CreateGetItemCountQueryTask( IGroupState state, DataGridVirtualizingQuery<int> query )
    {
      TaskCompletionSource<int> promise = query.Promise;
      CancellationToken token = query.CancelToken.Token;

      // The token and promise are taken from the query before the task is built, so every retry
      // shares them.
      return new Task( () =>
      {
        // Ensure that the query isn't obsolete.
        if( token.IsCancellationRequested || !this.IsAlive( state ) )
          query.Abort();
        else
        {
          // Defer the retrieval of group information if read write queries are deferred.
          if( this.IsReadWriteQueryDeferred )
          {
            // Push the query again in the queue.
            Task deferredQuery = this.CreateGetItemCountQueryTask( state, query );
            // isFirstAttempt false puts the task in the retry queue, which ExecuteDeferredQueries
            // replays first.
            this.QueueQuery( deferredQuery, false );
          }
          else
            this.QueryItemCount( state.Group, promise, token );
        }
      } );
    }

    /// <summary>
    /// Same deferral and abort handling as the count task, for the child groups of an internal
    /// state.
    /// </summary>
    private Task CreateGetGroupsQueryTask( InternalGroupState state, DataGridVirtualizingQuery<IList<GroupNameCountPair>> query )
    {
      TaskCompletionSource<IList<GroupNameCountPair>> promise = query.Promise;
      CancellationToken token = query.CancelToken.Token;

      return new Task( () =>
      {
        // Ensure that the query isn't obsolete.
        if( token.IsCancellationRequested || !this.IsAlive( state ) )
          query.Abort();
        else
        {
          // Defer the retrieval of group information if read write queries are deferred.
          if( this.IsReadWriteQueryDeferred )
          {
            // Push the query again in the queue.
            Task deferredQuery = this.CreateGetGroupsQueryTask( state, query );
            this.QueueQuery( deferredQuery, false );
          }
          else
            this.QueryGroups( state.Group, promise, token );
        }
      } );
    }

    /// <summary>
    /// The page's StartIndex and Size are read when the task runs, not when it was scheduled.
    /// </summary>
    private Task CreateGetItemsQueryTask( LeafGroupState state, DataGridVirtualizingItemsQuery query )
    {
      VirtualPage page = query.Page;
      TaskCompletionSource<IList<object>> promise = query.Promise;
      CancellationToken token = query.CancelToken.Token;

      return new Task( () =>
      {
        // Ensure that the query isn't obsolete.
        if( token.IsCancellationRequested || !this.IsAlive( state ) )
          query.Abort();
        else
        {
          // Defer the retrieval of item information if read write queries are deferred.
          if( this.IsReadWriteQueryDeferred )
          {
            // Push the query again in the queue.
            Task deferredQuery = this.CreateGetItemsQueryTask( state, query );
            // Requeued tasks keep the original query, so the duplicate check still sees it as
            // pending.
            this.QueueQuery( deferredQuery, false );
          }
          else
            this.QueryItems( state.Group, page.StartIndex, page.Size, promise, token );
        }
      } );
    }

    /// <summary>
    /// Same pattern for distinct values. The target list stays on the query and is used by the
    /// completion handler.
    /// </summary>
    private Task CreateGetDistinctValuesQueryTask( IGroupState state, DataGridVirtualizingDistinctValuesQuery query )
    {
      DataGridItemPropertyBase itemProperty = query.ItemProperty;
      TaskCompletionSource<ICollection<object>> promise = query.Promise;
      CancellationToken token = query.CancelToken.Token;

      return new Task( () =>
      {
        // Ensure that the query isn't obsolete.
        if( token.IsCancellationRequested || !this.IsAlive( state ) )
          query.Abort();
        else
        {
          // Defer the retrieval of distinct value information if read write queries are deferred.
          if( this.IsReadWriteQueryDeferred )
          {
            // Push the query again in the queue.
            Task deferredQuery = this.CreateGetDistinctValuesQueryTask( state, query );
            this.QueueQuery( deferredQuery, false );
          }
          else
            this.QueryDistinctValues( state.Group, itemProperty, promise, token );
        }
      } );
    }

    /// <summary>
    /// Same abort and deferral handling. Before calling CommitItems it opens a read/write deferral
    /// of its own and hands it to the query, so every other query started while that scope lasts is
    /// queued.
    /// </summary>
    private Task CreateCommitItemsQueryTask( IGroupState state, DataGridVirtualizingCommitItemsQuery query )
    {
      IList<VirtualizedItemInfo> items = query.Items;
      TaskCompletionSource<IList<VirtualizedItemInfo>> promise = query.Promise;
      CancellationToken token = query.CancelToken.Token;

      return new Task( () =>
      {
        // An unbound group aborts its commit, so its dirty items are not sent.
        if( token.IsCancellationRequested || !this.IsAlive( state ) )
          query.Abort();
        else
        {
          // Defer the retrieval of item information if read write queries are deferred.
          if( this.IsReadWriteQueryDeferred )
          {
            // Push the query again in the queue.
            Task deferredQuery = this.CreateCommitItemsQueryTask( state, query );
            this.QueueQuery( deferredQuery, false );
          }
          else
          {
            // Prevent other queries from being executed (read and write).
            query.MakeExclusive( this.DeferReadWriteQueries() );

            // The items passed on are the ones collected when the query was created, not a fresh
            // scan of the page.
            this.CommitItems( state.Group, items, promise, token );
          }
        }
      } );
    }

    /// <summary>
    /// Each Schedule method follows the same three steps: create the query (null means skip), wrap
    /// it in a task, and execute it as a first attempt, which lands in queue 0 while deferred.
    /// </summary>
    private void ScheduleGetItemCountQuery( IGroupState state, bool force )
    {
      // Create a new query if possible.
      DataGridVirtualizingQuery<int> query = this.CreateItemCountQuery( state, force );
      if( query == null )
        return;

      // Create the task enclosing the query.
      Task task = this.CreateGetItemCountQueryTask( state, query );

      // Execute the query.
      this.ExecuteQuery( task, true );
    }

    /// <summary>
    /// Called from GetCount, Refresh and UpdateFloatingItems, always non-forced.
    /// </summary>
    private void ScheduleGetGroupsQuery( InternalGroupState state, bool force )
    {
      // Create a new query if possible.
      DataGridVirtualizingQuery<IList<GroupNameCountPair>> query = this.CreateGroupsQuery( state, force );
      if( query == null )
        return;

      // Create the task enclosing the query.
      Task task = this.CreateGetGroupsQueryTask( state, query );

      // Execute the query.
      this.ExecuteQuery( task, true );
    }

    /// <summary>
    /// force is true only for new pages and RefreshPage.
    /// </summary>
    private void ScheduleGetItemsQuery( LeafGroupState state, VirtualPage page, bool force )
    {
      // Create a new query if possible.
      DataGridVirtualizingItemsQuery query = this.CreateItemsQuery( state, page, force );
      if( query == null )
        return;

      // Create the task enclosing the query.
      Task task = this.CreateGetItemsQueryTask( state, query );

      // Execute the query.
      this.ExecuteQuery( task, true );
    }

    /// <summary>
    /// Reached through a state's GetDistinctValues.
    /// </summary>
    private void ScheduleGetDistinctValuesQuery( IGroupState state, ObservableHashList distinctValues, DataGridItemPropertyBase itemProperty )
    {
      // Create a new query if possible.
      DataGridVirtualizingDistinctValuesQuery query = this.CreateDistinctValuesQuery( state, distinctValues, itemProperty );
      if( query == null )
        return;

      // Create the task enclosing the query.
      Task task = this.CreateGetDistinctValuesQueryTask( state, query );

      // Execute the query.
      this.ExecuteQuery( task, true );
    }

    /// <summary>
    /// Reached from CommitAll and from ReleasePage when releasing with commit.
    /// </summary>
    private void ScheduleCommitItemsQuery( LeafGroupState state, VirtualPage page )
    {
      // Create a new query if possible.
      DataGridVirtualizingCommitItemsQuery query = this.CreateCommitItemsQuery( state, page );
      if( query == null )
        return;

      // Create the task enclosing the query.
      Task task = this.CreateCommitItemsQueryTask( state, query );

      // Execute the query.
      this.ExecuteQuery( task, true );
    }

    /// <summary>
    /// Returns the current PageSize. Pages made before a size change keep their old Size until
    /// MergeOrSplitPages rebuilds them.
    /// </summary>
    private int CalculatePageSize()
    {
      return m_pageSize;
    }

    /// <summary>
    /// Pages start at multiples of the page size, so the slot is the remainder. With index 437 and
    /// size 200 the slot is 37 and the page starts at 400.
    /// </summary>
    private int CalculateItemOffset( int index, int pageSize )
    {
      return index % pageSize;
    }

    /// <summary>
    /// Returns the first page the tree reports for the one-slot area at index, or false when there
    /// is none.
    /// </summary>
    private bool TryGetPage( LeafGroupState state, int index, out VirtualPage page )
    {
      page = null;

      RSTree1D<VirtualPage> pages = state.Pages;
      // Only the first entry is taken, because aligned pages of one size do not overlap.
      foreach( RSTree1D<VirtualPage>.Entry entry in pages.GetEntriesWithin( new RSTree1D<VirtualPage>.Area( index, 1 ) ) )
      {
        page = entry.Item;
        break;
      }

      return ( page != null );
    }

    /// <summary>
    /// A page is registered in the leaf's tree under its area, in the global m_pages map and with
    /// the Unlocked handler. ReleasePage undoes all three.
    /// </summary>
    private VirtualPage CreatePage( LeafGroupState state, int startAt, int size )
    {
      RSTree1D<VirtualPage> pages = state.Pages;
      RSTree1D<VirtualPage>.Area area = new RSTree1D<VirtualPage>.Area( startAt, size );
      VirtualPage page = new VirtualPage( this, startAt, size );

      // m_pages.Count is what the release limit counts, across all leaf groups.
      pages.Add( area, page );
      m_pages.Add( page, state );
      // Unlocking a page can bring the unlocked count over the limit, which OnPageUnlocked
      // rechecks.
      page.Unlocked += this.OnPageUnlocked;

      return page;
    }

    /// <summary>
    /// Unknown pages are ignored. When commit is requested, a commit for the page's dirty items is
    /// scheduled first, and the page is kept if any live commit exists for its group. Otherwise its
    /// item queries are aborted, its slot infos are removed from m_dataItems and detached, and it
    /// is removed from the tree and the map.
    /// </summary>
    private void ReleasePage( VirtualPage page, bool commit )
    {
      // Retrieve the state the that page.
      LeafGroupState ownerState = null;
      // Also ignores a page already released, so a second release does nothing.
      if( !m_pages.TryGetValue( page, out ownerState ) )
        return;

      if( commit )
      {
        // Enqueue a commit query.
        this.ScheduleCommitItemsQuery( ownerState, page );

        // Any live commit of the owning group, not only one for this page, keeps the page. A later
        // release pass tries again.
        if( ownerState.GetCommitItemsQueries.Any( query => !query.CancelToken.IsCancellationRequested ) )
          return;
      }

      // Abort all queries.
      this.AbortQueries( ownerState, page );

      // Unattach the unlocked event of the page.
      page.Unlocked -= this.OnPageUnlocked;

      // Remove all filled items in that page.
      for( int i = page.Size - 1; i >= 0; i-- )
        this.RemoveItem( page[ i ].Data );

      // Remove the page from the state.
      RSTree1D<VirtualPage> pages = ownerState.Pages;
      // Removal uses the same area the page was added with, which is why StartIndex and Size must
      // not change while the page is registered.
      RSTree1D<VirtualPage>.Area area = new RSTree1D<VirtualPage>.Area( page.StartIndex, page.Size );
      ownerState.Pages.Remove( area, page );

      // After this, GetGroupStateFromPage returns null for the page, so pending completions for it
      // find no owner.
      m_pages.Remove( page );
    }

    /// <summary>
    /// A null sequence is ignored.
    /// </summary>
    private void ReleasePages( IEnumerable<VirtualPage> pages, bool commit )
    {
      if( pages == null )
        return;

      foreach( VirtualPage page in pages )
        this.ReleasePage( page, commit );
    }

    /// <summary>
    /// Checks index against a known ItemCount; an unknown count accepts any index of 0 or more. An
    /// existing page has its overlapping floating items dropped, since its own slots take
    /// precedence. A missing page is created aligned, absorbs floating items, gets a forced items
    /// query and triggers the page limit check. With PageSize 200, index 437 yields the page 400 to
    /// 599.
    /// </summary>
    private VirtualPage CreateOrGetPageAt( LeafGroupState state, int index )
    {
      // Check the seeked index against the maximum bounds of that page owner.
      if( state == null )
        throw new ArgumentNullException( "state" );

      if( index < 0 )
        throw new ArgumentException( "The index must be greater than or equal to zero.", "index" );

      // Throws ArgumentOutOfRangeException at or past a known count, so callers must stay below
      // ItemCount.
      int? ownerItemCount = state.ItemCount;
      if( ( ownerItemCount != null ) && ( index >= ownerItemCount.Value ) )
        throw new ArgumentOutOfRangeException( "The index must be lesser than the number of items.", "index" );

      // Seek the page in which the given item is contained.
      VirtualPage page = null;
      // MergeFloatingItems runs before the items query is started, so placeholders are in the
      // slots when the results arrive.
      if( !this.TryGetPage( state, index, out page ) )
      {
        // Retrieve the size of the page.
        int pageSize = this.CalculatePageSize();

        // Retrieve the offset of the item within that page.
        int itemOffset = this.CalculateItemOffset( index, pageSize );

        // Calculate the page start at index.
        int pageStartAt = index - itemOffset;

        // Create the page.
        page = this.CreatePage( state, pageStartAt, pageSize );

        // Attach pending floating items within the page.
        this.MergeFloatingItems( page );

        // Schedule the query of item information for that page.
        this.ScheduleGetItemsQuery( state, page, true );

        // Check release condition given the number of pages has changed.
        this.CheckReleasePagesConditions();
      }
      else
      {
        // Drop all floating items within the retrieved page.
        this.DropFloatingItems( page );
      }

      // The returned page may be released later by the deferred release pass unless it is locked.
      return page;
    }

    /// <summary>
    /// Finds or creates the page and computes the slot as index modulo the current page size. This
    /// matches the page's own slot numbering because pages are aligned to that size.
    /// </summary>
    private Tuple<object, IDisposable> CreateOrGetItemAt( LeafGroupState state, int index, bool acquireLock )
    {
      VirtualPage page = this.CreateOrGetPageAt( state, index );

      // Retrieve the size of the page.
      int pageSize = this.CalculatePageSize();

      // Retrieve the offset of the item within the page.
      int itemOffset = this.CalculateItemOffset( index, pageSize );

      // The page-level overload fills the slot, updates access time and may prefetch neighbours.
      return this.CreateOrGetItemAt( page, itemOffset, acquireLock );
    }

    /// <summary>
    /// The placeholder object is a new EmptyDataItem, later swapped for the real item by
    /// UpdatePage.
    /// </summary>
    private VirtualizedItemInfo CreateItemInfo()
    {
      return this.CreateItemInfo( new EmptyDataItem() );
    }

    /// <summary>
    /// Registers the info keyed by its data object. Dictionary.Add throws if the same object is
    /// already registered, which is why UpdatePage looks the item up before creating one.
    /// </summary>
    private VirtualizedItemInfo CreateItemInfo( object dataItem )
    {
      VirtualizedItemInfo itemInfo = new VirtualizedItemInfo( dataItem );
      // Only the info is registered here; it has no slot until SetItemInfoLocation binds it.
      m_dataItems.Add( dataItem, itemInfo );
      return itemInfo;
    }

    /// <summary>
    /// With an entry, binds the info only if the slot is empty; an occupied slot is left as it is.
    /// With null, detaches the info from its current slot on both sides. To move an info, callers
    /// detach it first so two slots never point at it.
    /// </summary>
    private void SetItemInfoLocation( VirtualizedItemInfo itemInfo, VirtualPageEntry pageEntry )
    {
      if( pageEntry != null )
      {
        // The info's own previous Location is not cleared here.
        if( pageEntry.Data == null )
        {
          pageEntry.Data = itemInfo;
          itemInfo.Location = pageEntry;
        }
      }
      else
      {
        // Detaching an info that has no slot does nothing.
        if( itemInfo.Location != null )
        {
          itemInfo.Location.Data = null;
          itemInfo.Location = null;
        }
      }
    }

    /// <summary>
    /// An empty slot gets a placeholder. The page's access time is stamped, which ReleasePages uses
    /// to pick the oldest pages, and neighbouring pages may be prefetched. A lock is taken on the
    /// info only when requested.
    /// </summary>
    private Tuple<object, IDisposable> CreateOrGetItemAt( VirtualPage page, int index, bool acquireLock )
    {
      VirtualPageEntry pageEntry = page[ index ];

      VirtualizedItemInfo itemInfo = pageEntry.Data;
      // The slot keeps its existing info, real or placeholder, across repeated accesses.
      if( itemInfo == null )
      {
        // Create the item information.
        itemInfo = this.CreateItemInfo();
        this.SetItemInfoLocation( itemInfo, pageEntry );
      }

      // Update the last accessed information of the page owning that object.
      page.UpdateLastAccessed();

      // Adjacent items should be prefetched given the pre-emptive page creation settings.
      this.SchedulePrefetchItems( page, index );

      return new Tuple<object, IDisposable>( itemInfo.DataItem, ( acquireLock ) ? itemInfo.AcquireLock() : null );
    }

    /// <summary>
    /// Unregisters the data object and clears the slot link. A null info is ignored.
    /// </summary>
    private void RemoveItem( VirtualizedItemInfo itemInfo )
    {
      if( itemInfo == null )
        return;

      // Remove the item from the data items.
      object dataItem = itemInfo.DataItem;
      if( dataItem != null )
      {
        m_dataItems.Remove( dataItem );
      }

      // Reset the item info settings.
      this.SetItemInfoLocation( itemInfo, null );
    }

    /// <summary>
    /// Prefetch distance is ratio × page size. With the defaults, 0.25 × 200 = 50: touching slot 30
    /// prefetches the previous page, and touching slot 160 (199 - 160 = 39 &lt; 50) prefetches the
    /// next page. A distance below 1 disables prefetching. The next page needs a known count beyond
    /// this page, and both directions need CanCreatePrefetchPage.
    /// </summary>
    private void SchedulePrefetchItems( VirtualPage page, int index )
    {
      // Calculate the prefetch offset.
      int pageLength = page.Size;
      // A ratio of 0, or a ratio times a small page that stays below 1, turns prefetching off.
      double prefetchOffset = this.PreemptivePageQueryRatio * pageLength;

      // Cancel the prefetch if the offset is under 1
      if( prefetchOffset < 1.0d )
        return;

      // Find the group state owning the given page.
      LeafGroupState ownerState = this.GetGroupStateFromPage( page );
      if( ownerState == null )
        return;

      // Determine whether a pre-emptive query at the previous or next index should be performed.
      bool createPrevPage = ( index < prefetchOffset );
      // pageLength - index - 1 is the number of slots after the accessed one.
      bool createNextPage = ( ( pageLength - index - 1 ) < prefetchOffset );

      // Cancel the prefetch if no pre-emptive page should be created.
      if( !createPrevPage && !createNextPage )
        return;

      // Measured against the owner itself, this equals page.StartIndex, the page's start within
      // its group.
      int pageStartAt = this.GetOffset( ownerState, page );

      // Pre-emptively create pages if possible.
      if( createPrevPage && ( pageStartAt > 0 ) && this.CanCreatePrefetchPage() )
      {
        VirtualPage prevPage = this.CreateOrGetPageAt( ownerState, pageStartAt - 1 );
        prevPage.UpdateLastPrefetched();
      }
      // The previous page is skipped at index 0, and the next page is skipped when the count is
      // unknown or reached, so prefetching never goes outside known bounds.
      if( createNextPage && ( ownerState.ItemCount != null ) && ( pageStartAt + pageLength < ownerState.ItemCount.Value ) && this.CanCreatePrefetchPage() )
      {
        VirtualPage nextPage = this.CreateOrGetPageAt( ownerState, pageStartAt + pageLength );
        nextPage.UpdateLastPrefetched();
      }
    }

    /// <summary>
    /// Covers all five query kinds, commits included, and is used when a state is destroyed.
    /// </summary>
    private void AbortQueries( IGroupState state )
    {
      this.AbortQueries( state.GetItemCountQueries );
      this.AbortQueries( state.GetItemsQueries );
      this.AbortQueries( state.GetGroupsQueries );
      this.AbortQueries( state.GetDistinctValuesQueries );
      this.AbortQueries( state.GetCommitItemsQueries );
    }

    /// <summary>
    /// Only item queries for this page are aborted; count, group and commit queries of the leaf
    /// continue.
    /// </summary>
    private void AbortQueries( IGroupState state, VirtualPage page )
    {
      this.AbortQueries( state.GetItemsQueries.Where( item => item.Page == page ) );
    }

    /// <summary>
    /// Callers pass a lazy filter over a live set, so the set is copied with ToList before any
    /// query is aborted.
    /// </summary>
    private void AbortQueries( IEnumerable<DataGridVirtualizingQuery> queries )
    {
      if( queries == null )
        return;

      // Query.Abort is called on each copied query.
      foreach( DataGridVirtualizingQuery query in queries.ToList() )
      {
        query.Abort();
      }
    }

    /// <summary>
    /// Same as AbortQueries but without commit queries, so pending commits survive a
    /// CancelReadQueries scope.
    /// </summary>
    private void AbortReadQueries( IGroupState state )
    {
      this.AbortQueries( state.GetItemCountQueries );
      this.AbortQueries( state.GetItemsQueries );
      this.AbortQueries( state.GetGroupsQueries );
      this.AbortQueries( state.GetDistinctValuesQueries );
    }

    /// <summary>
    /// Applied to every bound group.
    /// </summary>
    private void AbortReadQueries()
    {
      foreach( IGroupState state in m_groupStates.Values )
      {
        this.AbortReadQueries( state );
      }
    }

    /// <summary>
    /// Rebuilds every leaf group's pages after a PageSize change. Each bound info is moved into the
    /// floating store at its global index, the old pages are released without commit, then pages of
    /// the new size are created across the old span until no floating item remains there, and their
    /// slots absorb the infos. Old pages 0 to 199 and 200 to 399 rebuilt with size 300 give pages 0
    /// to 299 and 300 to 599.
    /// </summary>
    private void MergeOrSplitPages()
    {
      if( m_pages.Count <= 0 )
        return;

      // Taken as a set of the owners of existing pages, so leaves without pages are not visited.
      HashSet<LeafGroupState> leafGroups = new HashSet<LeafGroupState>( m_pages.Values );
      foreach( LeafGroupState leafGroup in leafGroups )
      {
        List<VirtualPage> leafPages = new List<VirtualPage>();
        // Measured before release, since it depends only on group structure. Every area below is
        // global.
        int leafOffset = this.GetOffset( null, leafGroup );

        int groupMinStartIndex = int.MaxValue;
        int groupMaxEndIndex = int.MinValue;

        foreach( RSTree1D<VirtualPage>.Entry entry in leafGroup.Pages )
        {
          VirtualPage page = entry.Item;
          leafPages.Add( page );

          groupMinStartIndex = Math.Min( page.StartIndex, groupMinStartIndex );
          groupMaxEndIndex = Math.Max( page.StartIndex + page.Size, groupMaxEndIndex );

          // Move the data items to the floating root.
          for( int i = 0; i < page.Size; i++ )
          {
            VirtualizedItemInfo itemInfo = page[ i ].Data;
            if( itemInfo != null )
            {
              // Computed before the info is detached, because the offset is found through its
              // slot.
              int itemIndex = this.GetOffset( null, itemInfo );
              RSTree1D<VirtualizedItemInfo>.Area area = new RSTree1D<VirtualizedItemInfo>.Area( itemIndex, 1 );
              m_floatingDataItems.Add( area, itemInfo );

              // Detaching empties the slot, so the release below finds nothing to unregister and
              // the info stays in m_dataItems, keeping the item objects the same across the
              // rebuild.
              this.SetItemInfoLocation( itemInfo, null );
            }
          }
        }

        // Release all pages of this state.
        if( leafPages.Count > 0 )
        {
          // Destroy the pages.
          this.ReleasePages( leafPages, false );

          // Attempt to merge the items into one or more pages.
          RSTree1D<VirtualizedItemInfo>.Area floatingArea = new RSTree1D<VirtualizedItemInfo>.Area( leafOffset + groupMinStartIndex, Math.Min( groupMaxEndIndex, leafGroup.ItemCount ?? groupMaxEndIndex ) - groupMinStartIndex );
          // The span starts at the smallest old page start and ends at the largest old page end,
          // clipped to ItemCount when known, all shifted by the group offset. Each pass creates
          // the page for the first floating entry inside it, and that page's merge removes the
          // entries it covers.
          while( m_floatingDataItems.Overlaps( floatingArea ) )
          {
            RSTree<RSTree1D<VirtualizedItemInfo>.Area, VirtualizedItemInfo>.Entry entry = m_floatingDataItems.GetEntriesWithin( floatingArea ).First();
            // Converts the global index back to a position within the group.
            int pageStartIndex = entry.Region.Index - leafOffset;
            this.CreateOrGetPageAt( leafGroup, pageStartIndex );
          }

          // Floating items outside the rebuilt span are handled by a later pass.
          this.ScheduleUpdateFloatingItems();
        }
      }
    }

    /// <summary>
    /// Allows prefetch while the page count is under the limit. At or over it, only unlocked pages
    /// are counted. With a limit of 5 and 6 pages of which 2 are locked, 4 &lt; 5, so prefetch is
    /// allowed.
    /// </summary>
    private bool CanCreatePrefetchPage()
    {
      int maxPageCount = this.MaxPageCount;

      // Validate the creation of the pre-emptive page now while we are still under the threshold.
      if( m_pages.Count < maxPageCount )
        return true;

      // Locked pages cannot be released, so they do not count against the prefetch allowance.
      return ( m_pages.Where( entry => !entry.Key.IsLocked ).Count() < maxPageCount );
    }

    /// <summary>
    /// Release is never immediate here; it is only scheduled when the count exceeds the limit.
    /// </summary>
    private void CheckReleasePagesConditions()
    {
      if( m_pages.Count <= this.MaxPageCount )
        return;

      this.ScheduleReleasePages();
    }

    /// <summary>
    /// At most one release operation is pending at a time. Loaded priority lets it run after
    /// pending work of higher priority on the dispatcher.
    /// </summary>
    private void ScheduleReleasePages()
    {
      if( m_releasePagesOperation != null )
        return;

      // The stored operation doubles as the marker that ReleasePages checks.
      m_releasePagesOperation = m_dispatcher.BeginInvoke( new Action( this.ReleasePages ), DispatcherPriority.Loaded );
    }

    /// <summary>
    /// Releases the surplus over MaxPageCount, oldest first. The sort key is the later of
    /// LastAccessed and LastPrefetched, whichever is set, or DateTime.MinValue when neither is.
    /// With a surplus of 2 and pages used at t1 &lt; t2 &lt; t3, the pages at t1 and t2 go. Locked
    /// pages are never chosen, and pages with dirty items stay while their commit runs.
    /// </summary>
    private void ReleasePages()
    {
      // A run without a pending marker does nothing.
      if( m_releasePagesOperation == null )
        return;

      m_releasePagesOperation = null;

      // Retrieve the number of pages to dispose.
      int pageCount = m_pages.Count - this.MaxPageCount;
      // The surplus is recomputed when the operation runs, because pages may have been released or
      // the limit raised since it was scheduled.
      if( pageCount <= 0 )
        return;

      // Release all unused pages by retrieving the pages and sorting them by last used time.
      List<VirtualPage> pages =
        ( from page in m_pages.Keys
          where !page.IsLocked
          orderby
            ( page.LastAccessed != null ) ?
            ( ( page.LastPrefetched != null ) ?
              ( ( page.LastAccessed.Value >= page.LastPrefetched.Value ) ? page.LastAccessed.Value : page.LastPrefetched.Value )
              : page.LastAccessed.Value ) : ( ( page.LastAccessed != null ) ? page.LastAccessed.Value : page.LastPrefetched.GetValueOrDefault( DateTime.MinValue ) )
          select page ).Take( pageCount ).ToList();

      // commit true means dirty pages trigger a commit and are kept until it has finished.
      foreach( VirtualPage page in pages )
        this.ReleasePage( page, true );
    }

    /// <summary>
    /// A null sequence is ignored.
    /// </summary>
    private void RefreshPages( IEnumerable<VirtualPage> pages )
    {
      if( pages == null )
        return;

      foreach( VirtualPage page in pages )
        this.RefreshPage( page );
    }

    /// <summary>
    /// Pages that no longer have an owner are skipped. Otherwise a forced items query is added even
    /// if one is pending.
    /// </summary>
    private void RefreshPage( VirtualPage page )
    {
      LeafGroupState state = this.GetGroupStateFromPage( page );
      if( state == null )
        return;

      // Refresh the page.
      this.ScheduleGetItemsQuery( state, page, true );
    }

    /// <summary>
    /// Sets an internal group's ItemCount to the sum of its children's leaf counts, but only when
    /// Children is loaded and non-empty and every child has a state with a known count. Child
    /// counts of 10, 20 and unknown leave it unchanged. On a change it increments the version,
    /// notifies the group's list, then repeats for the parent.
    /// </summary>
    private void UpdateLeafCount( IGroupState state )
    {
      // Sum the leaf count of all children group.
      InternalGroupState internalState = state as InternalGroupState;
      if( internalState == null )
        return;

      IList<DataGridVirtualizingCollectionViewGroupBase> groups = internalState.Children;
      if( ( groups == null ) || ( groups.Count <= 0 ) )
        return;

      int groupLeafCount = 0;

      foreach( DataGridVirtualizingCollectionViewGroupBase group in groups )
      {
        IGroupState groupState = this.GetGroupStateFromGroup( group );
        // One child with an unknown count stops the whole update; partial sums are never stored.
        if( ( groupState == null ) || ( groupState.LeafCount == null ) )
          return;

        groupLeafCount += groupState.LeafCount.Value;
      }

      // Update the leaf count.
      int? leafCount = internalState.ItemCount;
      // An unchanged sum stops the climb here, since the ancestors' sums cannot have changed.
      if( ( leafCount != null ) && ( leafCount.Value == groupLeafCount ) )
        return;

      // Only ItemCount and a Reset are raised, not Count, because an internal list's Count is its
      // number of child groups.
      internalState.ItemCount = groupLeafCount;
      this.IncrementVersion();

      // Raise event notifications.
      IVirtualList source = this.GetListFromGroup( internalState.Group );
      if( source != null )
      {
        this.RaiseSourceListItemCountChanged( source );
        this.RaiseSourceListCollectionChanged( source, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
      }

      // Update parent groups.
      this.UpdateLeafCount( this.GetParentGroupState( internalState ) );
    }

    /// <summary>
    /// Reconciles a page with a fresh result. For each slot covered by the result, the data
    /// object's existing info is reused when known, a placeholder in the slot is turned into the
    /// real item, or a new info is created. Slots past the result are emptied, and displaced infos
    /// not reused are removed. A short result ends the group at StartIndex + result count; a full
    /// one only extends a smaller count. Any change ends in a Reset merged with the Replace events.
    /// </summary>
    private void UpdatePage( IVirtualList source, LeafGroupState state, VirtualPage page, IList<object> newItems )
    {
      bool eventCacheValidated = false;
      NotifyCollectionChangedEventArgs eventNotificationCache = null;

      // Categorize the group information by data item and pages.
      Dictionary<object, VirtualizedItemInfo> danglingItemInfo = new Dictionary<object, VirtualizedItemInfo>();

      // Retrieve updated group information to determine whether the whole collection has probably changed or not.
      for( int i = 0; i < page.Size; i++ )
      {
        VirtualPageEntry pageEntry = page[ i ];
        VirtualizedItemInfo itemInfo = pageEntry.Data;

        // newItems may be shorter than the page, but items beyond page.Size are ignored.
        if( i < newItems.Count )
        {
          // Update the data item only if needed.
          object newDataItem = newItems[ i ];

          VirtualizedItemInfo newItemInfo = this.GetItemInfoFromItem( newDataItem );
          // An object already registered anywhere, in another slot, another page or the floating
          // store, keeps its info and is moved here.
          if( newItemInfo == null )
          {
            // Attempt to reuse the data item info previously bound to a deleted data item.
            if( danglingItemInfo.TryGetValue( newDataItem, out newItemInfo ) )
              danglingItemInfo.Remove( newDataItem );
            else
              newItemInfo = null;
          }
          else
            danglingItemInfo.Remove( newDataItem );

          if( newItemInfo == null )
          {
            // A placeholder in this slot keeps its VirtualizedItemInfo instance. Only the data
            // object is swapped and m_dataItems is re-keyed, and a Replace is cached.
            if( ( itemInfo != null ) && ( itemInfo.DataItem is EmptyDataItem ) )
            {
              // Refresh the temporary item information with its permanent one.
              object oldDataItem = itemInfo.DataItem;

              // The Replace index is the slot's position within the group (slot index plus
              // StartIndex).
              eventNotificationCache = eventNotificationCache.MergeWith( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Replace, newDataItem, oldDataItem, pageEntry.Index + page.StartIndex ) );

              itemInfo.ReplaceDataItem( newDataItem );
              newItemInfo = itemInfo;

              // The placeholder key is removed before the real object is added, so the dictionary
              // keeps one entry per info.
              m_dataItems.Remove( oldDataItem );
              m_dataItems.Add( newDataItem, newItemInfo );

              eventCacheValidated = true;
            }
            else
            {
              // Create a new item information.
              newItemInfo = this.CreateItemInfo( newDataItem );
            }
          }

          // Already in this slot, so nothing moves. The continue also skips the notification flag
          // at the bottom of the loop.
          if( this.GetPageEntryFromItemInfo( newItemInfo ) == pageEntry )
            continue;

          // Put back the data item in case it has been pre-emptively attached.
          if( itemInfo != null )
          {
            // The previous occupant is kept aside, keyed by its data object, so a later slot in
            // the same result can take it back.
            danglingItemInfo.Add( itemInfo.DataItem, itemInfo );
            this.SetItemInfoLocation( itemInfo, null );
          }

          // Map the data item.
          this.SetItemInfoLocation( newItemInfo, null );
          // The info was detached from any previous slot just before, so it ends up bound only
          // here.
          this.SetItemInfoLocation( newItemInfo, pageEntry );
        }
        else
        {
          // Destroy the page entry and bind the old data item to a floating item.
          if( itemInfo == null )
            continue;

          // Slots past the result are emptied and their infos unregistered entirely.
          this.RemoveItem( itemInfo );
        }

        // The collection changed should be notified since there is a new or old element.
        eventCacheValidated = eventCacheValidated || ( itemInfo != null );
      }

      // Eliminate all data items bound to obsolete data items.
      if( danglingItemInfo.Count > 0 )
      {
        // Displaced infos that no later slot claimed are unregistered.
        foreach( VirtualizedItemInfo itemInfo in danglingItemInfo.Values )
        {
          this.RemoveItem( itemInfo );
        }

        // Any leftover means items disappeared from the page, so a Reset is needed.
        eventCacheValidated = true;
      }

      // Update the page end boundary.
      int pageEndIndex = page.StartIndex + newItems.Count;

      // Update the group count if changed or attempt to drop all obsolete pages.
      bool leafCountUpdated = false;
      // With page 400 to 599, a result of 50 items and ItemCount 1000, the count becomes 450 and
      // the unlocked pages starting at 600 or later are released. With an unknown count, a short
      // result sets it to 450.
      if( newItems.Count < page.Size )
      {
        if( state.ItemCount != null )
        {
          if( pageEndIndex < state.ItemCount.Value )
          {
            // Eliminate all pages right beyond this new page.
            int eliminationOffset = page.StartIndex + page.Size;
            // The release area runs from the page end up to near int.MaxValue. Locked pages past
            // the new end are kept.
            this.ReleasePages( state.Pages
                                    .GetEntriesWithin( new RSTree1D<VirtualPage>.Area( eliminationOffset, int.MaxValue - eliminationOffset - 1 ) )
                                    .Select( entry => new { entry, p = entry.Item } )
                                    .Where( a => !a.p.IsLocked )
                                    .Select( a => a.p )
                                    .ToList(), false );

            // Update the item count.
            leafCountUpdated = true;
          }
        }
        else
          leafCountUpdated = true;
      }
      else
      {
        // A full page with an unknown count does not set one; the count query handles that.
        if( state.ItemCount != null )
        {
          // Attempt to update the count only if the current page is outside of the boundaries.
          if( state.ItemCount.Value < pageEndIndex )
            leafCountUpdated = true;
        }
      }

      // When updated, the count becomes exactly the end of this page's data.
      if( leafCountUpdated )
      {
        // Update the item count.
        state.ItemCount = pageEndIndex;
        this.IncrementVersion();

        // Update event notification information.
        this.RaiseSourceListCountChanged( source );
        this.RaiseSourceListItemCountChanged( source );
        this.UpdateLeafCount( this.GetParentGroupState( state ) );

        eventCacheValidated = true;
      }

      // Notify the event information acquired from one or more data items.
      if( eventCacheValidated )
      {
        // The Reset is merged through MergeWith with any cached Replace events before being raised
        // on the page's list.
        eventNotificationCache = eventNotificationCache.MergeWith( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
        this.RaiseSourceListCollectionChanged( source, eventNotificationCache );
      }
    }

    /// <summary>
    /// For each incoming data object currently bound to a slot in another page, that slot gets a
    /// fresh placeholder and the old info is unregistered. The other page's list receives Replace
    /// events, and the pages touched are returned so the caller can query them again. If item X
    /// sits in page A at slot 5 and arrives in page B's result, A's slot 5 becomes a placeholder
    /// and A is queried again.
    /// </summary>
    private ICollection<VirtualPage> RemoveDuplicates( VirtualPage currentPage, IList<object> newItems )
    {
      // Categorize the item found in all pages.
      Dictionary<VirtualPage, IList<VirtualizedItemInfo>> pageCaches = new Dictionary<VirtualPage, IList<VirtualizedItemInfo>>();
      foreach( object newItem in newItems )
      {
        VirtualizedItemInfo itemInfo = this.GetItemInfoFromItem( newItem );
        VirtualPageEntry pageEntry = this.GetPageEntryFromItemInfo( itemInfo );
        VirtualPage page = this.GetPageFromPageEntry( pageEntry );
        // Items unknown, floating or already on this page are left to UpdatePage.
        if( ( page == null ) || ( page == currentPage ) )
          continue;

        IList<VirtualizedItemInfo> itemCaches = null;
        if( !pageCaches.TryGetValue( page, out itemCaches ) )
        {
          itemCaches = new List<VirtualizedItemInfo>();
          pageCaches.Add( page, itemCaches );
        }

        itemCaches.Add( itemInfo );
      }

      // Detach all item information found in other pages.
      foreach( KeyValuePair<VirtualPage, IList<VirtualizedItemInfo>> e in pageCaches )
      {
        VirtualPage page = e.Key;
        IList<VirtualizedItemInfo> dirtyItems = e.Value;

        LeafGroupState ownerState = this.GetGroupStateFromPage( page );
        DataGridVirtualizingCollectionViewGroupBase ownerGroup = this.GetGroupFromGroupState( ownerState );
        IVirtualList owner = this.GetListFromGroup( ownerGroup );

        NotifyCollectionChangedEventArgs ownerEventCache = null;
        foreach( VirtualizedItemInfo itemInfo in dirtyItems )
        {
          // Keep information about the previous item to release.
          VirtualPageEntry dirtyPageEntry = itemInfo.Location;
          // The slot and the old object are captured before RemoveItem clears the link.
          object oldDataItem = itemInfo.DataItem;

          // Release the previous item info.
          this.RemoveItem( itemInfo );

          // Allocate a new item info.
          VirtualizedItemInfo newItemInfo = this.CreateItemInfo();
          object newDataItem = newItemInfo.DataItem;
          // The new placeholder goes into the vacated slot, so the other page keeps its size and
          // positions.
          this.SetItemInfoLocation( newItemInfo, dirtyPageEntry );

          // If the other page's group has no bound list, the placeholder is still set but nothing
          // is raised.
          if( owner != null )
          {
            ownerEventCache = ownerEventCache.MergeWith( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Replace, newDataItem, oldDataItem, dirtyPageEntry.Index + page.StartIndex ) );
          }
        }

        // One merged notification per affected page.
        if( ( owner != null ) && ( ownerEventCache != null ) )
          this.RaiseSourceListCollectionChanged( owner, ownerEventCache );
      }

      // The returned pages are queried again by OnItemsQueryCompleted after this page has been
      // updated.
      return pageCaches.Keys;
    }

    /// <summary>
    /// Pulls every floating item inside the leaf's global range into pages by creating the page for
    /// the first remaining floating index until none is left in range. With the state at offset
    /// 1000 and 300 items, a floating item at 1250 causes the page for local index 250 (200 to 399
    /// with size 200) to be created. An unknown count schedules a count query instead.
    /// </summary>
    private void MergeFloatingItems( LeafGroupState state )
    {
      // Retrieve the offset of that state.
      int stateOffset = this.GetOffset( null, state );
      if( stateOffset < 0 )
        return;

      // Attach all floating items fitting withing that state if possible.
      int? count = state.ItemCount;
      // Without a count the range is unknown. The count query's completion schedules another
      // floating update.
      if( count != null )
      {
        // Stop the merge right there if the count equals zero.
        int internalCount = count.Value;
        // A group with no items cannot absorb anything, so its floating items wait for the root
        // count to drop them.
        if( internalCount <= 0 )
          return;

        // Retrieve the global area in which the page is found.
        RSTree1D<VirtualizedItemInfo>.Area globalArea = new RSTree1D<VirtualizedItemInfo>.Area( stateOffset, internalCount );

        // Create all the item information up until the global area is fully consumed.
        while( m_floatingDataItems.Overlaps( globalArea ) )
        {
          // Each pass either creates a page, which merges the items it covers, or finds an
          // existing page, which drops them.
          RSTree1D<VirtualizedItemInfo>.Area itemArea = m_floatingDataItems.GetEntriesWithin( globalArea ).First().Region;
          int itemStartIndex = itemArea.Index - stateOffset;

          // Creating the page also starts its items query and may trigger a release check.
          this.CreateOrGetPageAt( state, itemStartIndex );
        }
      }
      else
      {
        // Request the count of that state, which will force pending floating items to drop or to re-map.
        this.ScheduleGetItemCountQuery( state, false );
      }
    }

    /// <summary>
    /// For floating entries inside the page's global span, each one moves into its slot if that
    /// slot is empty. Then every floating entry still in the span is dropped, so only the page's
    /// own slot infos remain for those positions. Nothing happens when the page's group is unbound
    /// or its bounds are unknown.
    /// </summary>
    private void MergeFloatingItems( VirtualPage page )
    {
      // Retrieve the page global bounds along with its owner offset.
      LeafGroupState state = this.GetGroupStateFromPage( page );
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromGroupState( state );
      IVirtualList ownerList = this.GetListFromGroup( group );
      if( ownerList == null )
        return;

      int pageStartIndex, pageLength;
      // Global bounds are used (reference null), matching the floating store's indexes.
      if( !this.GetPageBounds( null, page, out pageStartIndex, out pageLength ) )
        return;

      // Stop the merge right there if there are not bounds to work with.
      if( ( pageStartIndex < 0 ) || ( pageLength <= 0 ) )
        return;

      // Attach the items and drop all superfluous items so that only the owner page is bound to a data item.
      List<RSTree<RSTree1D<VirtualizedItemInfo>.Area, VirtualizedItemInfo>.Entry> floatingDataItems = m_floatingDataItems.GetEntriesWithin( new RSTree1D<VirtualizedItemInfo>.Area( pageStartIndex, pageLength ) ).ToList();
      // No entries in the span means there is nothing to merge or drop.
      if( floatingDataItems.Count <= 0 )
        return;

      // Replace items that have yet not been bound.
      foreach( RSTree<RSTree1D<VirtualizedItemInfo>.Area, VirtualizedItemInfo>.Entry entry in floatingDataItems )
      {
        // With a page span starting at 500, a floating entry at 537 maps to slot 37.
        int entryLocalIndex = entry.Region.Index - pageStartIndex;
        VirtualPageEntry pageEntry = page[ entryLocalIndex ];

        // Occupied slots keep their info; the competing floating info is dropped below.
        if( pageEntry.Data == null )
        {
          m_floatingDataItems.Remove( entry );
          this.SetItemInfoLocation( entry.Item, pageEntry );
        }
      }

      // Remove all duplicates.
      this.DropFloatingItems( pageStartIndex, pageLength );
    }

    /// <summary>
    /// Used when an existing page is looked up: every floating entry overlapping its valid span is
    /// dropped, because the page's slots take precedence.
    /// </summary>
    private void DropFloatingItems( VirtualPage page )
    {
      // Retrieve the page global bounds along with its owner offset.
      LeafGroupState state = this.GetGroupStateFromPage( page );
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromGroupState( state );
      IVirtualList ownerList = this.GetListFromGroup( group );
      if( ownerList == null )
        return;

      int pageStartIndex, pageLength;
      if( !this.GetPageBounds( null, page, out pageStartIndex, out pageLength ) )
        return;

      // Stop the merge right there if there are not bounds to work with.
      if( ( pageStartIndex < 0 ) || ( pageLength <= 0 ) )
        return;

      // Drop all duplicates.
      this.DropFloatingItems( pageStartIndex, pageLength );
    }

    /// <summary>
    /// Removes the entries in the span from the floating store and unregisters their infos. A count
    /// of 500 leads to the call (500, int.MaxValue - 500), which drops everything past the root's
    /// last item.
    /// </summary>
    private void DropFloatingItems( int startIndex, int length )
    {
      // A negative length, such as a page past the count, is ignored. A length of 0 is passed to
      // the tree unchanged.
      if( length < 0 )
        return;

      // ToList copies the entries first because the loop removes them from the tree.
      List<RSTree<RSTree1D<VirtualizedItemInfo>.Area, VirtualizedItemInfo>.Entry> floatingDataItems = m_floatingDataItems.GetEntriesWithin( new RSTree1D<VirtualizedItemInfo>.Area( startIndex, length ) ).ToList();
      foreach( RSTree<RSTree1D<VirtualizedItemInfo>.Area, VirtualizedItemInfo>.Entry entry in floatingDataItems )
      {
        this.RemoveItem( entry.Item );
        m_floatingDataItems.Remove( entry );
      }
    }

    /// <summary>
    /// Coalesces requests: at most one update is pending, and none is scheduled while the floating
    /// store is empty.
    /// </summary>
    private void ScheduleUpdateFloatingItems()
    {
      if( m_updateFloatingItemsOperation != null )
        return;

      // The emptiness test is repeated when the update runs, since pages may have absorbed
      // everything by then.
      if( m_floatingDataItems.Count <= 0 )
        return;

      // Background priority is lower than the Loaded priority used for page release, so pending
      // releases run first.
      m_updateFloatingItemsOperation = m_dispatcher.BeginInvoke( new Action( this.UpdateFloatingItems ), DispatcherPriority.Background );
    }

    /// <summary>
    /// Starting from the first floating entry, it descends from the root to the deepest state with
    /// known counts. An internal state gets a groups query; a leaf merges floating items into
    /// pages. It then jumps past that state's leaves to the next floating entry beyond and repeats.
    /// It stops when a state's leaf count is unknown or zero, or when nothing floats beyond it.
    /// </summary>
    private void UpdateFloatingItems()
    {
      // Clearing the marker first lets work done below schedule another update.
      if( m_updateFloatingItemsOperation == null )
        return;

      m_updateFloatingItemsOperation = null;

      // Stop right there if there are not items to map.
      if( m_floatingDataItems.Count <= 0 )
        return;

      // Retrieve the root state.
      IGroupState state = this.GetGroupStateFromGroup( m_groupStates.Keys.FirstOrDefault() );
      // No bound group means no root, so the floating items stay until one is bound.
      if( state == null )
        return;

      // Travel to the root.
      IGroupState ownerState;
      // Any bound group leads to the same root by following parents.
      while( ( ownerState = this.GetParentGroupState( state ) ) != null )
        state = ownerState;

      // Seek the deepest group for each data item.
      RSTree<RSTree1D<VirtualizedItemInfo>.Area, VirtualizedItemInfo>.Entry floating = m_floatingDataItems.First();
      // Indexes in the floating store are global, which matches the root's leaf indexing.
      int index = floating.Region.Index;

      int internalIndex = 0;
      // Throws if the index is at or past a known root count, so items there must have been
      // dropped by the root count completion.
      IGroupState internalState = state.GetDeepestGroupForItemIndex( this, index, out internalIndex );
      while( internalState != null )
      {
        InternalGroupState internalState2 = internalState as InternalGroupState;
        // An internal result means a child count is missing; loading the children is what can make
        // the next descent go deeper.
        if( internalState2 != null )
          this.ScheduleGetGroupsQuery( internalState2, false );
        else
          this.MergeFloatingItems( ( LeafGroupState )internalState );

        // Attach the next block of data items located in the next group if any.
        int internalCount = internalState.LeafCount ?? 0;

        // An unknown or zero leaf count gives no way to step past the state.
        if( internalCount <= 0 )
          break;

        // The search resumes after the state's last leaf. A leaf at offset 200 with 100 items
        // continues from 300.
        index = this.GetOffset( null, internalState ) + internalCount;
        RSTree1D<VirtualizedItemInfo>.Area floatingArea = new RSTree1D<VirtualizedItemInfo>.Area( index, int.MaxValue - index - 1 );
        // The area reaches near int.MaxValue, so it covers every floating entry at or after index.
        if( !m_floatingDataItems.Overlaps( floatingArea ) )
          break;

        internalState = null;
        // The first entry for which a deepest state is found becomes the next target. If none is
        // found, internalState stays null and the loop ends.
        foreach( RSTree<RSTree1D<VirtualizedItemInfo>.Area, VirtualizedItemInfo>.Entry nextFloating in m_floatingDataItems.GetEntriesWithin( floatingArea ) )
        {
          index = nextFloating.Region.Index;
          internalState = state.GetDeepestGroupForItemIndex( this, index, out internalIndex );
          if( internalState != null )
            break;
        }
      }
    }

    /// <summary>
    /// While deferred, first attempts go to queue 0 and retries to queue 1. Otherwise the task is
    /// started on the captured scheduler.
    /// </summary>
    private void ExecuteQuery( Task task, bool isFirstAttempt )
    {
      // The query needs to be deferred.
      if( this.IsReadWriteQueryDeferred )
        this.QueueQuery( task, isFirstAttempt );
      else
        task.Start( m_taskScheduler );
    }

    /// <summary>
    /// Index 0 holds first attempts and index 1 holds retries.
    /// </summary>
    private void QueueQuery( Task task, bool isFirstAttempt )
    {
      // Tasks are queued without deduplication; each checks cancellation and liveness again when
      // it finally runs.
      m_deferredQueries[ ( isFirstAttempt ) ? 0 : 1 ].Enqueue( task );
    }

    /// <summary>
    /// Does nothing while any deferral is still active, so only the end of the outermost scope
    /// replays.
    /// </summary>
    private void ExecuteDeferredQueries()
    {
      // Put all queries back at work.
      if( this.IsReadWriteQueryDeferred )
        return;

      // Retries (queue 1) are replayed before first attempts (queue 0).
      for( int i = m_deferredQueries.Length - 1; i >= 0; i-- )
      {
        Queue<Task> deferredQueries = m_deferredQueries[ i ];

        while( deferredQueries.Count > 0 )
        {
          // Replayed with isFirstAttempt false, so if a deferral starts again during the replay,
          // the rest lands in the retry queue. A started task checks the deferral again when it
          // runs and requeues itself if needed.
          this.ExecuteQuery( deferredQueries.Dequeue(), false );
        }
      }
    }

    /// <summary>
    /// Alive means the group still has a bound list. UnbindGroup removes the list mapping first, so
    /// this turns false at the start of unbinding.
    /// </summary>
    private bool IsAlive( IGroupState state )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromGroupState( state );
      IVirtualList list = this.GetListFromGroup( group );
      return ( list != null );
    }

    #endregion

    /// <summary>
    /// The lookup helpers form a chain from item to info, slot, page, leaf state, group and list.
    /// Each returns null for null or unknown input, so chains can be written without checks in
    /// between.
    /// </summary>
    private DataGridVirtualizingCollectionViewGroupBase GetGroupFromList( IVirtualList source )
    {
      if( source != null )
      {
        DataGridVirtualizingCollectionViewGroupBase value = null;
        if( m_groupMappings.TryGetKey( source, out value ) )
          return value;
      }

      return null;
    }

    private IVirtualList GetListFromGroup( DataGridVirtualizingCollectionViewGroupBase source )
    {
      if( source != null )
      {
        IVirtualList value = null;
        if( m_groupMappings.TryGetValue( source, out value ) )
          return value;
      }

      return null;
    }

    private IGroupState GetGroupStateFromGroup( DataGridVirtualizingCollectionViewGroupBase source )
    {
      if( source != null )
      {
        IGroupState value = null;
        if( m_groupStates.TryGetValue( source, out value ) )
          return value;
      }

      return null;
    }

    /// <summary>
    /// Returns null for the root state or for a parent that has no state.
    /// </summary>
    private IGroupState GetParentGroupState( IGroupState source )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromGroupState( source );
      DataGridVirtualizingCollectionViewGroupBase parent = ( group != null ) ? group.Parent : null;
      return this.GetGroupStateFromGroup( parent );
    }

    /// <summary>
    /// Placeholders are found here too, since they are registered by their EmptyDataItem.
    /// </summary>
    private VirtualizedItemInfo GetItemInfoFromItem( object source )
    {
      if( source != null )
      {
        VirtualizedItemInfo value = null;
        if( m_dataItems.TryGetValue( source, out value ) )
          return value;
      }

      return null;
    }

    /// <summary>
    /// A detached or floating info has no Location and gives null.
    /// </summary>
    private VirtualPageEntry GetPageEntryFromItemInfo( VirtualizedItemInfo source )
    {
      if( source == null )
        return null;

      return source.Location;
    }

    private VirtualPage GetPageFromPageEntry( VirtualPageEntry source )
    {
      if( source == null )
        return null;

      return source.Owner;
    }

    /// <summary>
    /// Released pages give null, because ReleasePage removes them from m_pages.
    /// </summary>
    private LeafGroupState GetGroupStateFromPage( VirtualPage source )
    {
      if( source != null )
      {
        LeafGroupState value = null;
        if( m_pages.TryGetValue( source, out value ) )
          return value;
      }

      return null;
    }

    private DataGridVirtualizingCollectionViewGroupBase GetGroupFromGroupState( IGroupState source )
    {
      if( source == null )
        return null;

      return source.Group;
    }

    /// <summary>
    /// Bumped whenever counts or child lists change, which makes active enumerators throw.
    /// </summary>
    private void IncrementVersion()
    {
      m_version++;
    }

    /// <summary>
    /// Uses the same message as the framework collections for modification during enumeration.
    /// </summary>
    private void EnsureVersion( int version )
    {
      if( version != m_version )
        throw new InvalidOperationException( "Collection was modified; enumeration operation may not execute." );
    }

    /// <summary>
    /// A null list, as for an unbound group, is ignored.
    /// </summary>
    private void RaiseSourceListCountChanged( IVirtualList source )
    {
      if( source == null )
        return;

      source.NotifyPropertyChanged( new PropertyChangedEventArgs( VirtualList.CountPropertyName ) );
    }

    private void RaiseSourceListItemCountChanged( IVirtualList source )
    {
      if( source == null )
        return;

      source.NotifyPropertyChanged( new PropertyChangedEventArgs( VirtualList.ItemCountPropertyName ) );
    }

    /// <summary>
    /// Nothing is raised for a null list or a null event. Otherwise the indexer change comes before
    /// the collection event.
    /// </summary>
    private void RaiseSourceListCollectionChanged( IVirtualList source, NotifyCollectionChangedEventArgs e )
    {
      if( ( source == null ) || ( e == null ) )
        return;

      // Bindings that read by index learn that every position may have changed.
      source.NotifyPropertyChanged( new PropertyChangedEventArgs( VirtualList.IndexerPropertyName ) );
      source.NotifyCollectionChanged( e );
    }

    /// <summary>
    /// Ignored when the group has no bound list. Negative counts are clamped to 0, and an unchanged
    /// count stops here. For the root, floating items at or past the new count are dropped. Only
    /// ItemCount and a Reset are raised, since an internal list's Count is its number of children.
    /// </summary>
    private void OnItemCountQueryCompleted( InternalGroupState state, int itemCount )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromGroupState( state );
      IVirtualList list = this.GetListFromGroup( group );
      if( list == null )
        return;

      // Drop all floating items appearing after the indices given an Item Count of that particular group.
      itemCount = Math.Max( itemCount, 0 );
      // Comparing a nullable with an int is false while the count is unknown, so the first result
      // always applies.
      if( state.ItemCount == itemCount )
        return;

      state.ItemCount = itemCount;

      // Only the root's count bounds global indexes, so only the root can drop floating items by
      // count.
      if( state.Group.Parent == null )
        this.DropFloatingItems( itemCount, int.MaxValue - itemCount );

      this.IncrementVersion();
      // Parent sums are not updated here; they come from UpdateLeafCount calls elsewhere.
      this.RaiseSourceListItemCountChanged( list );
      this.RaiseSourceListCollectionChanged( list, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );

      // Attempt to map more floating items given at least one of the items belongs to that group.
      this.ScheduleUpdateFloatingItems();
    }

    /// <summary>
    /// Ignored when the group is unbound. New child groups are built from the returned pairs by the
    /// derived CreateGroups and compared with the old ones; removed groups are unbound and Children
    /// is replaced, with Count raised if the size changed and a Reset. Each pair's count is then
    /// copied into the matching child state by name, null names using a sentinel. Finally the
    /// ancestors' sums and the floating store are updated.
    /// </summary>
    private void OnGroupsQueryCompleted( InternalGroupState state, IList<GroupNameCountPair> items )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromGroupState( state );
      IVirtualList list = this.GetListFromGroup( group );
      if( list == null )
        return;

      // Compare old and new groups.
      IList<GroupNameCountPair> copy = ( items != null ) ? items : new GroupNameCountPair[ 0 ];
      // A null result or a null CreateGroups result is treated as no children.
      IList<DataGridVirtualizingCollectionViewGroupBase> oldChildren = state.Children ?? new DataGridVirtualizingCollectionViewGroupBase[ 0 ];

      // Pre-render the new group information based on the query completed notification.
      IList<DataGridVirtualizingCollectionViewGroupBase> newChildren = this.CreateGroups( group, copy ) ?? new DataGridVirtualizingCollectionViewGroupBase[ 0 ];

      // Diff both sides.
      HashSet<DataGridVirtualizingCollectionViewGroupBase> addedItems = new HashSet<DataGridVirtualizingCollectionViewGroupBase>();
      HashSet<DataGridVirtualizingCollectionViewGroupBase> removedItems = new HashSet<DataGridVirtualizingCollectionViewGroupBase>();
      HashSet<DataGridVirtualizingCollectionViewGroupBase> sameItems = new HashSet<DataGridVirtualizingCollectionViewGroupBase>();

      // The update block below runs when any of the three sets is non-empty, sameItems included,
      // so it is skipped only when old and new lists are both empty.
      oldChildren.Diff( newChildren, addedItems, removedItems, sameItems );

      // Update the state and notify.
      if( ( addedItems.Count > 0 ) || ( removedItems.Count > 0 ) || ( sameItems.Count > 0 ) )
      {
        // Unbind all removed items.
        foreach( DataGridVirtualizingCollectionViewGroupBase removedGroup in removedItems )
        {
          // Unbinding destroys each removed group's subtree and aborts its queries.
          this.UnbindGroup( removedGroup );
        }

        // Set the updated children.
        state.Children = newChildren;

        // Update item version
        this.IncrementVersion();

        // Update the list collection.
        if( oldChildren.Count != newChildren.Count )
          this.RaiseSourceListCountChanged( list );

        // Notify changes.
        this.RaiseSourceListCollectionChanged( list, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
      }

      // Attempt to propagate information acquired via events to sub-groups.
      var groups = from childGroup in newChildren
                   select new
                   {
                     childGroup,
                     childState = this.GetGroupStateFromGroup( childGroup ) as CollectionViewGroupState
                   };

      // Keyed by child group name, with null mapped to NullGroupName because dictionary keys
      // cannot be null. ToDictionary throws ArgumentException if two bound children share a name.
      Dictionary<object, CollectionViewGroupState> internalGroups = groups.Where( a => ( a.childState != null ) ).Select( a => a.childState ).ToDictionary( childState => childState.Group.Name ?? NullGroupName );
      // Pairs with no matching bound child are ignored.
      foreach( GroupNameCountPair pair in copy.Cast<GroupNameCountPair>() )
      {
        CollectionViewGroupState internalGroupState = null;
        if( internalGroups.TryGetValue( pair.Name ?? NullGroupName, out internalGroupState ) )
        {
          // Negative counts become 0. The count is stored on the child state whether it is a leaf
          // or internal.
          int internalItemCount = Math.Max( pair.ItemCount, 0 );
          // Only a changed count notifies the child's list, and only if that list is still bound.
          if( internalGroupState.ItemCount != internalItemCount )
          {
            // Update the item count.
            internalGroupState.ItemCount = internalItemCount;

            // Update the list.
            IVirtualList internalList = this.GetListFromGroup( internalGroupState.Group );
            if( internalList != null )
            {
              // Update the item count version.
              this.IncrementVersion();

              // Notify changes.
              this.RaiseSourceListItemCountChanged( internalList );
              this.RaiseSourceListCollectionChanged( internalList, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
            }
          }
        }
      }

      // Determine whether the leaf count in above groups should be updated.
      this.UpdateLeafCount( this.GetParentGroupState( state ) );

      // Attempt to map more floating items given at least one of the items belongs to that group.
      this.ScheduleUpdateFloatingItems();
    }

    /// <summary>
    /// Like the internal version, but Count is raised as well, because a leaf list's Count equals
    /// its item count. The parent sum is then updated.
    /// </summary>
    private void OnItemCountQueryCompleted( LeafGroupState state, int itemCount )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromGroupState( state );
      IVirtualList list = this.GetListFromGroup( group );
      if( list == null )
        return;

      // Drop all floating items appearing after the indices given an Item Count of that particular group.
      itemCount = Math.Max( itemCount, 0 );
      if( state.ItemCount == itemCount )
        return;

      state.ItemCount = itemCount;

      // Dropping past the new count applies when this leaf is itself the root.
      if( state.Group.Parent == null )
        this.DropFloatingItems( itemCount, int.MaxValue - itemCount );

      this.IncrementVersion();
      // Count is raised before ItemCount and the Reset.
      this.RaiseSourceListCountChanged( list );
      this.RaiseSourceListItemCountChanged( list );
      this.RaiseSourceListCollectionChanged( list, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );

      // Determine whether the leaf count in above groups should be updated.
      this.UpdateLeafCount( this.GetParentGroupState( state ) );

      // Attempt to map more floating items given at least one of the items belongs to that group.
      this.ScheduleUpdateFloatingItems();
    }

    /// <summary>
    /// Ignored when the group is unbound. The order matters: floating items are merged into the
    /// page first, so their placeholders sit in the slots that UpdatePage turns into real items.
    /// Duplicates elsewhere are evicted before the page is reconciled, so UpdatePage does not find
    /// the infos of items held by another page. The pages that lost items are then queried again,
    /// and a floating update is scheduled.
    /// </summary>
    private void OnItemsQueryCompleted( LeafGroupState state, VirtualPage page, IList<object> items )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromGroupState( state );
      IVirtualList list = this.GetListFromGroup( group );
      if( list == null )
        return;

      // Update all items within the page.
      IList<object> copy = ( items != null ) ? items : new object[ 0 ];

      // Attach pending floating items within the page.
      this.MergeFloatingItems( page );

      // Proceed to a clean up of all data items found in other page.
      ICollection<VirtualPage> duplicatedItems = this.RemoveDuplicates( page, copy );

      // Attempt to update the page as well as for the collection view.
      this.UpdatePage( list, state, page, copy );

      // Refresh pages containing the duplicated items.
      this.RefreshPages( duplicatedItems );

      // Attempt to map more floating items given at least one of the items belongs to that group.
      this.ScheduleUpdateFloatingItems();
    }

    /// <summary>
    /// Items that carry cached OldValues have them cleared and their pages queried again. Items
    /// without cached values are skipped. It does not return early for an unbound group, but then
    /// refreshes no pages.
    /// </summary>
    private void OnCommitItemsQueryCompleted( LeafGroupState state, IList<VirtualizedItemInfo> items )
    {
      DataGridVirtualizingCollectionViewGroupBase group = state.Group;
      IVirtualList list = this.GetListFromGroup( group );
      // Page refreshes are collected only when the list is bound.
      bool isListBound = ( list != null );

      // Send notification events.
      HashSet<VirtualPage> updatedPages = new HashSet<VirtualPage>();

      foreach( VirtualizedItemInfo itemInfo in items )
      {
        // Only infos that held cached values need their page reloaded.
        if( itemInfo.OldValues != null )
        {
          // Clear all cached values since the commit operation has succeeded.
          itemInfo.OldValues = null;

          // Register changed updated for that page.
          if( isListBound )
          {
            VirtualPage page = this.GetPageFromPageEntry( itemInfo.Location );
            if( page != null )
              updatedPages.Add( page );
          }
        }
      }

      // Attempt to refresh all pages updated by the commit operation.
      this.RefreshPages( updatedPages );
    }

    /// <summary>
    /// The result is copied into a set, with null treated as empty. The comparer is the property's
    /// DistinctValuesSortComparer, or its SortComparer when that is null. The target list is
    /// changed while its change notifications are deferred, so listeners see the result only when
    /// the deferral ends.
    /// </summary>
    private void OnDistinctValuesQueryCompleted( IGroupState state, ObservableHashList source, DataGridItemPropertyBase itemProperty, ICollection<object> distinctValues )
    {
      // Update the distinct values.
      HashSet<object> copyDistinctValues = new HashSet<object>( distinctValues ?? new object[ 0 ] );
      // Both comparers may be null, in which case null is passed on.
      IComparer comparer = itemProperty.DistinctValuesSortComparer ?? itemProperty.SortComparer;

      // The deferral is disposed even if RemoveUnusedDistinctValues throws, because of the using
      // block.
      using( source.DeferINotifyCollectionChanged() )
      {
        DataGridCollectionViewBase.RemoveUnusedDistinctValues( comparer, copyDistinctValues, source, null );
      }
    }

    /// <summary>
    /// An unlocked page becomes releasable, so the limit is checked again.
    /// </summary>
    private void OnPageUnlocked( object sender, EventArgs e )
    {
      this.CheckReleasePagesConditions();
    }

    /// <summary>
    /// Each entry point maps the list to its group and state, then lets the state dispatch back to
    /// the overload for its kind. Unknown lists give 0 for counts, -1 for indexes, empty sequences
    /// for enumerations, and InvalidOperationException for item getters.
    /// </summary>
    int IVirtualListSource.GetCount( IVirtualList source )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return 0;

      return state.GetCount( this );
    }

    int IVirtualListSource.GetLeafCount( IVirtualList source )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return 0;

      return state.GetLeafCount( this );
    }

    /// <summary>
    /// Internal groups return a child group; leaves return an item, creating its page and
    /// placeholder when needed.
    /// </summary>
    object IVirtualListSource.GetItemAt( IVirtualList source, int index )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        throw new InvalidOperationException( "The group does not exist." );

      return state.GetItemAt( this, index );
    }

    /// <summary>
    /// Only leaf states hand out a real lock; an internal state sets itemLock to null.
    /// </summary>
    object IVirtualListSource.GetItemAt( IVirtualList source, int index, out IDisposable itemLock )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        throw new InvalidOperationException( "The group does not exist." );

      return state.GetItemAt( this, index, out itemLock );
    }

    object IVirtualListSource.GetLeafItemAt( IVirtualList source, int index )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        throw new InvalidOperationException( "The group does not exist." );

      return state.GetLeafItemAt( this, index );
    }

    object IVirtualListSource.GetLeafItemAt( IVirtualList source, int index, out IDisposable itemLock )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        throw new InvalidOperationException( "The group does not exist." );

      return state.GetLeafItemAt( this, index, out itemLock );
    }

    /// <summary>
    /// Internal states search child groups and leaves search their own pages, so the same item can
    /// give different results at different levels.
    /// </summary>
    int IVirtualListSource.GetIndexOf( IVirtualList source, object item )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return -1;

      return state.GetIndexOf( this, item );
    }

    int IVirtualListSource.GetIndexOfLeaf( IVirtualList source, object item )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return -1;

      return state.GetIndexOfLeaf( this, item );
    }

    /// <summary>
    /// Non-group items are never contained in an internal state's direct children.
    /// </summary>
    bool IVirtualListSource.Contains( IVirtualList source, object item )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      return ( ( state != null ) && ( state.IsContained( this, item ) ) );
    }

    bool IVirtualListSource.ContainsLeaf( IVirtualList source, object item )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      return ( ( state != null ) && ( state.IsLeafContained( this, item ) ) );
    }

    /// <summary>
    /// Returns a wrapper only if the item sits in a page whose leaf state is this state or one of
    /// its descendants, found by climbing parents from that leaf. Floating and unknown items give
    /// null.
    /// </summary>
    IVirtualItemInfo IVirtualListSource.GetLeafItemInfo( IVirtualList source, object item )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return null;

      VirtualizedItemInfo internalItemInfo = this.GetItemInfoFromItem( item );
      VirtualPageEntry internalPageEntry = this.GetPageEntryFromItemInfo( internalItemInfo );
      VirtualPage internalPage = this.GetPageFromPageEntry( internalPageEntry );
      IGroupState internalState = this.GetGroupStateFromPage( internalPage );

      // The climb ends at the root, where GetParentGroupState returns null.
      for( IGroupState current = internalState; current != null; current = this.GetParentGroupState( current ) )
      {
        if( ( current == state ) )
          return new LeafItemInfo( this, internalItemInfo );
      }

      return null;
    }

    /// <summary>
    /// Returns the global index of the group's first leaf, or -1 when its position cannot be
    /// computed.
    /// </summary>
    int IVirtualListSource.GetStartIndexOf( IVirtualList source )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return -1;

      return this.GetOffset( null, state );
    }

    /// <summary>
    /// Enumeration is lazy; the version checks apply as the consumer iterates.
    /// </summary>
    IEnumerable<object> IVirtualListSource.GetItems( IVirtualList source )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return Enumerable.Empty<object>();

      return state.GetItems( this );
    }

    IEnumerable<object> IVirtualListSource.GetLeafItems( IVirtualList source )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return Enumerable.Empty<object>();

      return state.GetLeafItems( this );
    }

    /// <summary>
    /// Unlike GetLeafItems, this visits every index and may create pages and queries for the whole
    /// group.
    /// </summary>
    IEnumerable<object> IVirtualListSource.GetAllLeafItems( IVirtualList source )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return Enumerable.Empty<object>();

      return state.GetAllLeafItems( this );
    }

    /// <summary>
    /// A missing state, list or property makes this return without doing anything, and the target
    /// list keeps its content.
    /// </summary>
    void IVirtualListSource.GetDistinctValues( IVirtualList source, ObservableHashList distinctValues, DataGridItemPropertyBase itemProperty )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( ( state == null ) || ( distinctValues == null ) || ( itemProperty == null ) )
        return;

      state.GetDistinctValues( this, distinctValues, itemProperty );
    }

    /// <summary>
    /// Internal states forward to their child groups; leaves schedule a commit for each page.
    /// </summary>
    void IVirtualListSource.CommitAll( IVirtualList source )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return;

      // Commit the current state.
      state.CommitAll( this );
    }

    /// <summary>
    /// A direct refresh is always forced: leaves also query their count, and internal states reload
    /// children even when their count is unknown.
    /// </summary>
    void IVirtualListSource.Refresh( IVirtualList source )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return;

      // Refresh the current state.
      state.Refresh( this );
    }

    /// <summary>
    /// Forced only at this level; descendants are refreshed only if their counts are already known.
    /// </summary>
    void IVirtualListSource.RefreshAll( IVirtualList source )
    {
      DataGridVirtualizingCollectionViewGroupBase group = this.GetGroupFromList( source );
      IGroupState state = this.GetGroupStateFromGroup( group );
      if( state == null )
        return;

      // Refresh the current state and its entire sub-levels.
      state.RefreshAll( this );
    }

    #region Private Fields

    /// <summary>
    /// All dispatcher work for page release and floating updates is posted here.
    /// </summary>
    private readonly Dispatcher m_dispatcher;
    private readonly IDataGridVirtualizingCollectionViewGroupFactory m_groupFactory;
    /// <summary>
    /// Depth counters for nested defer and cancel scopes; zero means inactive.
    /// </summary>
    private int m_deferReadWriteQueriesCount;
    private int m_cancelReadQueriesCount;
    private readonly TaskScheduler m_taskScheduler;
    /// <summary>
    /// Non-null while a release pass is pending on the dispatcher.
    /// </summary>
    private DispatcherOperation m_releasePagesOperation;
    /// <summary>
    /// Non-null while a floating update is pending.
    /// </summary>
    private DispatcherOperation m_updateFloatingItemsOperation;
    /// <summary>
    /// Compared by the enumerators to detect changes between steps.
    /// </summary>
    private int m_version;

    /// <summary>
    /// Defaults: 200 items per page, 1000 realized items (a 5-page limit), and prefetch within 25%
    /// of a page edge.
    /// </summary>
    private int m_pageSize = 200;
    private int m_maxRealizedItemCount = 1000;
    private double m_preemptivePageQueryRatio = 0.25d;

    /// <summary>
    /// Two-way map between groups and their lists. A group's presence is what IsAlive checks.
    /// </summary>
    private readonly BiMap<DataGridVirtualizingCollectionViewGroupBase, IVirtualList> m_groupMappings = new BiMap<DataGridVirtualizingCollectionViewGroupBase, IVirtualList>();
    /// <summary>
    /// State per bound group, removed by Destroy. Its keys are also used to find the root for
    /// floating updates.
    /// </summary>
    private readonly Dictionary<DataGridVirtualizingCollectionViewGroupBase, IGroupState> m_groupStates = new Dictionary<DataGridVirtualizingCollectionViewGroupBase, IGroupState>();
    /// <summary>
    /// Maps data objects, real or placeholder, to their info, covering both slotted and floating
    /// infos. Each object can appear only once.
    /// </summary>
    private readonly Dictionary<object, VirtualizedItemInfo> m_dataItems = new Dictionary<object, VirtualizedItemInfo>();
    /// <summary>
    /// Maps each live page to its owning leaf. Its Count is compared with MaxPageCount across all
    /// groups.
    /// </summary>
    private readonly Dictionary<VirtualPage, LeafGroupState> m_pages = new Dictionary<VirtualPage, LeafGroupState>();
    /// <summary>
    /// Infos waiting for a page, each stored under a one-slot area at its global leaf index.
    /// </summary>
    private readonly RSTree1D<VirtualizedItemInfo> m_floatingDataItems = new RSTree1D<VirtualizedItemInfo>();
    /// <summary>
    /// Index 0 holds deferred first attempts and index 1 deferred retries; ExecuteDeferredQueries
    /// replays index 1 first.
    /// </summary>
    private readonly Queue<Task>[] m_deferredQueries = new Queue<Task>[] { new Queue<Task>(), new Queue<Task>() };

    /// <summary>
    /// Stands in for null group names as a dictionary key. A private object can never match a real
    /// name.
    /// </summary>
    private static readonly object NullGroupName = new object();

    #endregion

    #region Private Types

    #region IGroupState

    /// <summary>
    /// Adds to the visitable operations the state's group and the live set of pending queries for
    /// each kind. The Create methods add to these sets, and the continuations and AbortQueries work
    /// on them.
    /// </summary>
    private interface IGroupState : IGroupStateVisitable
    {
      DataGridVirtualizingCollectionViewGroupBase Group { get; }

      ICollection<DataGridVirtualizingQuery<int>> GetItemCountQueries { get; }

      ICollection<DataGridVirtualizingItemsQuery> GetItemsQueries { get; }

      ICollection<DataGridVirtualizingQuery<IList<GroupNameCountPair>>> GetGroupsQueries { get; }

      ICollection<DataGridVirtualizingCommitItemsQuery> GetCommitItemsQueries { get; }

      ICollection<DataGridVirtualizingDistinctValuesQuery> GetDistinctValuesQueries { get; }
    }

    #endregion

    #region IGroupStateVisitable

    /// <summary>
    /// Double-dispatch surface: each method takes the manager and forwards to the manager overload
    /// for the state's concrete type, so callers need no type tests.
    /// </summary>
    private interface IGroupStateVisitable
    {
      // Group indexer operations.
      int? LeafCount { get; }

      /// <summary>
      /// Counts at the state's own level: child groups for internal states, items for leaves.
      /// </summary>
      int GetCount( VirtualPageManager visitor );

      // Leaf indexer operations.
      int GetLeafCount( VirtualPageManager visitor );

      // Item indexer operations.
      object GetItemAt( VirtualPageManager visitor, int index );

      object GetItemAt( VirtualPageManager visitor, int index, out IDisposable itemLock );

      object GetLeafItemAt( VirtualPageManager visitor, int index );

      object GetLeafItemAt( VirtualPageManager visitor, int index, out IDisposable itemLock );

      // Search by item operations
      int GetIndexOf( VirtualPageManager visitor, object item );

      int GetIndexOfLeaf( VirtualPageManager visitor, object item );

      bool IsContained( VirtualPageManager visitor, object item );

      bool IsLeafContained( VirtualPageManager visitor, object item );

      // Enumeration operations
      IEnumerable<object> GetItems( VirtualPageManager visitor );

      IEnumerable<object> GetLeafItems( VirtualPageManager visitor );

      IEnumerable<object> GetAllLeafItems( VirtualPageManager visitor );

      void GetDistinctValues( VirtualPageManager visitor, ObservableHashList distinctValues, DataGridItemPropertyBase itemProperty );

      // Index searching
      IGroupState GetDeepestGroupForItemIndex( VirtualPageManager visitor, int index, out int offset );

      // Index refreshing
      void CommitAll( VirtualPageManager visitor );

      void Refresh( VirtualPageManager visitor );

      void RefreshAll( VirtualPageManager visitor );

      void Destroy( VirtualPageManager visitor );
    }

    #endregion

    #region CollectionViewGroupState

    /// <summary>
    /// Common storage for both state kinds: the group, the cached item count and one HashSet per
    /// query kind. Every interface member is routed to an abstract method that the concrete class
    /// forwards to the matching manager overload.
    /// </summary>
    private abstract class CollectionViewGroupState : IGroupState, IGroupStateVisitable
    {
      private readonly DataGridVirtualizingCollectionViewGroupBase m_group;
      private int? m_itemCount;

      private readonly ICollection<DataGridVirtualizingQuery<int>> m_getItemCountQueries = new HashSet<DataGridVirtualizingQuery<int>>();
      private readonly ICollection<DataGridVirtualizingItemsQuery> m_getItemsQueries = new HashSet<DataGridVirtualizingItemsQuery>();
      private readonly ICollection<DataGridVirtualizingQuery<IList<GroupNameCountPair>>> m_getGroupsQueries = new HashSet<DataGridVirtualizingQuery<IList<GroupNameCountPair>>>();
      private readonly ICollection<DataGridVirtualizingCommitItemsQuery> m_getCommitItemsQueries = new HashSet<DataGridVirtualizingCommitItemsQuery>();
      private readonly ICollection<DataGridVirtualizingDistinctValuesQuery> m_getDistinctValuesQueries = new HashSet<DataGridVirtualizingDistinctValuesQuery>();

      /// <summary>
      /// Throws ArgumentNullException for a null group.
      /// </summary>
      internal CollectionViewGroupState( DataGridVirtualizingCollectionViewGroupBase group )
      {
        if( group == null )
          throw new ArgumentNullException( "group" );

        m_group = group;

        // Only a positive count is trusted. A group reporting 0 starts with an unknown count, so
        // first use schedules a count query instead of showing an empty group.
        int count = group.ItemCount;
        if( count > 0 )
          m_itemCount = count;
      }

      public DataGridVirtualizingCollectionViewGroupBase Group
      {
        get
        {
          return m_group;
        }
      }

      public ICollection<DataGridVirtualizingQuery<int>> GetItemCountQueries
      {
        get
        {
          return m_getItemCountQueries;
        }
      }

      public ICollection<DataGridVirtualizingItemsQuery> GetItemsQueries
      {
        get
        {
          return m_getItemsQueries;
        }
      }

      public ICollection<DataGridVirtualizingQuery<IList<GroupNameCountPair>>> GetGroupsQueries
      {
        get
        {
          return m_getGroupsQueries;
        }
      }

      public ICollection<DataGridVirtualizingCommitItemsQuery> GetCommitItemsQueries
      {
        get
        {
          return m_getCommitItemsQueries;
        }
      }

      public ICollection<DataGridVirtualizingDistinctValuesQuery> GetDistinctValuesQueries
      {
        get
        {
          return m_getDistinctValuesQueries;
        }
      }

      internal int? ItemCount
      {
        get
        {
          return m_itemCount;
        }
        set
        {
          m_itemCount = value;
        }
      }

      /// <summary>
      /// Both kinds report ItemCount as their leaf count. For internal states that value is the
      /// leaf total set by the parent's groups query or by UpdateLeafCount.
      /// </summary>
      int? IGroupStateVisitable.LeafCount
      {
        get
        {
          return this.ItemCount;
        }
      }

      int IGroupStateVisitable.GetCount( VirtualPageManager visitor )
      {
        return this.GetCount( visitor );
      }

      int IGroupStateVisitable.GetLeafCount( VirtualPageManager visitor )
      {
        return this.GetLeafCount( visitor );
      }

      object IGroupStateVisitable.GetItemAt( VirtualPageManager visitor, int index )
      {
        return this.GetItemAt( visitor, index );
      }

      object IGroupStateVisitable.GetItemAt( VirtualPageManager visitor, int index, out IDisposable itemLock )
      {
        return this.GetItemAt( visitor, index, out itemLock );
      }

      object IGroupStateVisitable.GetLeafItemAt( VirtualPageManager visitor, int index )
      {
        return this.GetLeafItemAt( visitor, index );
      }

      object IGroupStateVisitable.GetLeafItemAt( VirtualPageManager visitor, int index, out IDisposable itemLock )
      {
        return this.GetLeafItemAt( visitor, index, out itemLock );
      }

      int IGroupStateVisitable.GetIndexOf( VirtualPageManager visitor, object item )
      {
        return this.GetIndexOf( visitor, item );
      }

      int IGroupStateVisitable.GetIndexOfLeaf( VirtualPageManager visitor, object item )
      {
        return this.GetIndexOfLeaf( visitor, item );
      }

      bool IGroupStateVisitable.IsContained( VirtualPageManager visitor, object item )
      {
        return this.IsContained( visitor, item );
      }

      bool IGroupStateVisitable.IsLeafContained( VirtualPageManager visitor, object item )
      {
        return this.IsLeafContained( visitor, item );
      }

      IEnumerable<object> IGroupStateVisitable.GetItems( VirtualPageManager visitor )
      {
        return this.GetItems( visitor );
      }

      IEnumerable<object> IGroupStateVisitable.GetLeafItems( VirtualPageManager visitor )
      {
        return this.GetLeafItems( visitor );
      }

      IEnumerable<object> IGroupStateVisitable.GetAllLeafItems( VirtualPageManager visitor )
      {
        return this.GetAllLeafItems( visitor );
      }

      void IGroupStateVisitable.GetDistinctValues( VirtualPageManager visitor, ObservableHashList distinctValues, DataGridItemPropertyBase itemProperty )
      {
        this.GetDistinctValues( visitor, distinctValues, itemProperty );
      }

      IGroupState IGroupStateVisitable.GetDeepestGroupForItemIndex( VirtualPageManager visitor, int index, out int offset )
      {
        return this.GetDeepestGroupForItemIndex( visitor, index, out offset );
      }

      void IGroupStateVisitable.CommitAll( VirtualPageManager visitor )
      {
        this.CommitAll( visitor );
      }

      void IGroupStateVisitable.Refresh( VirtualPageManager visitor )
      {
        this.Refresh( visitor );
      }

      void IGroupStateVisitable.RefreshAll( VirtualPageManager visitor )
      {
        this.RefreshAll( visitor );
      }

      void IGroupStateVisitable.Destroy( VirtualPageManager visitor )
      {
        this.Destroy( visitor );
      }

      protected abstract int GetCount( VirtualPageManager visitor );

      protected abstract int GetLeafCount( VirtualPageManager visitor );

      protected abstract object GetItemAt( VirtualPageManager visitor, int index );

      protected abstract object GetItemAt( VirtualPageManager visitor, int index, out IDisposable itemLock );

      protected abstract object GetLeafItemAt( VirtualPageManager visitor, int index );

      protected abstract object GetLeafItemAt( VirtualPageManager visitor, int index, out IDisposable itemLock );

      protected abstract int GetIndexOf( VirtualPageManager visitor, object item );

      protected abstract int GetIndexOfLeaf( VirtualPageManager visitor, object item );

      protected abstract bool IsContained( VirtualPageManager visitor, object item );

      protected abstract bool IsLeafContained( VirtualPageManager visitor, object item );

      protected abstract IEnumerable<object> GetItems( VirtualPageManager visitor );

      protected abstract IEnumerable<object> GetLeafItems( VirtualPageManager visitor );

      protected abstract IEnumerable<object> GetAllLeafItems( VirtualPageManager visitor );

      protected abstract void GetDistinctValues( VirtualPageManager visitor, ObservableHashList distinctValues, DataGridItemPropertyBase itemProperty );

      protected abstract IGroupState GetDeepestGroupForItemIndex( VirtualPageManager visitor, int index, out int offset );

      protected abstract void CommitAll( VirtualPageManager visitor );

      protected abstract void Refresh( VirtualPageManager visitor );

      protected abstract void RefreshAll( VirtualPageManager visitor );

      protected abstract void Destroy( VirtualPageManager visitor );
    }

    #endregion

    #region InternalGroupState

    /// <summary>
    /// Children stays null until the first groups query completes; null means not loaded rather
    /// than empty.
    /// </summary>
    private sealed class InternalGroupState : CollectionViewGroupState
    {
      /// <summary>
      /// Replaced as a whole by OnGroupsQueryCompleted, never changed in place.
      /// </summary>
      private IList<DataGridVirtualizingCollectionViewGroupBase> m_children;

      internal InternalGroupState( DataGridVirtualizingCollectionViewGroupBase group )
        : base( group )
      {
      }

      internal IList<DataGridVirtualizingCollectionViewGroupBase> Children
      {
        get
        {
          return m_children;
        }
        set
        {
          m_children = value;
        }
      }

      protected override int GetCount( VirtualPageManager visitor )
      {
        return visitor.GetCount( this );
      }

      protected override int GetLeafCount( VirtualPageManager visitor )
      {
        return visitor.GetLeafCount( this );
      }

      protected override object GetItemAt( VirtualPageManager visitor, int index )
      {
        return visitor.GetItemAt( this, index );
      }

      /// <summary>
      /// Child groups are returned without a lock.
      /// </summary>
      protected override object GetItemAt( VirtualPageManager visitor, int index, out IDisposable itemLock )
      {
        itemLock = null;
        return this.GetItemAt( visitor, index );
      }

      protected override object GetLeafItemAt( VirtualPageManager visitor, int index )
      {
        return visitor.GetLeafItemAt( this, index, false ).Item1;
      }

      protected override object GetLeafItemAt( VirtualPageManager visitor, int index, out IDisposable itemLock )
      {
        Tuple<object, IDisposable> node = visitor.GetLeafItemAt( this, index, true );
        itemLock = node.Item2;
        return node.Item1;
      }

      protected override int GetIndexOf( VirtualPageManager visitor, object item )
      {
        return visitor.GetIndexOf( this, item );
      }

      protected override int GetIndexOfLeaf( VirtualPageManager visitor, object item )
      {
        return visitor.GetIndexOfLeaf( this, item );
      }

      protected override bool IsContained( VirtualPageManager visitor, object item )
      {
        return visitor.IsContained( this, item );
      }

      protected override bool IsLeafContained( VirtualPageManager visitor, object item )
      {
        return visitor.IsLeafContained( this, item );
      }

      protected override IEnumerable<object> GetItems( VirtualPageManager visitor )
      {
        return visitor.GetItems( this );
      }

      protected override IEnumerable<object> GetLeafItems( VirtualPageManager visitor )
      {
        return visitor.GetLeafItems( this );
      }

      protected override IEnumerable<object> GetAllLeafItems( VirtualPageManager visitor )
      {
        return visitor.GetAllLeafItems( this );
      }

      protected override void GetDistinctValues( VirtualPageManager visitor, ObservableHashList distinctValues, DataGridItemPropertyBase itemProperty )
      {
        visitor.ScheduleGetDistinctValuesQuery( this, distinctValues, itemProperty );
      }

      protected override IGroupState GetDeepestGroupForItemIndex( VirtualPageManager visitor, int index, out int offset )
      {
        return visitor.GetDeepestGroupForItemIndex( this, index, out offset );
      }

      protected override void CommitAll( VirtualPageManager visitor )
      {
        visitor.CommitAll( this );
      }

      /// <summary>
      /// Forced, so a refresh goes ahead even while the count is unknown.
      /// </summary>
      protected override void Refresh( VirtualPageManager visitor )
      {
        visitor.Refresh( this, true );
      }

      protected override void RefreshAll( VirtualPageManager visitor )
      {
        visitor.RefreshAll( this, true );
      }

      protected override void Destroy( VirtualPageManager visitor )
      {
        visitor.Destroy( this );
      }
    }

    #endregion

    #region LeafGroupState

    /// <summary>
    /// Holds only pages; the leaf count lives in the base ItemCount.
    /// </summary>
    private sealed class LeafGroupState : CollectionViewGroupState
    {
      /// <summary>
      /// Pages are stored under their (StartIndex, Size) area, which is how TryGetPage finds the
      /// page covering an index.
      /// </summary>
      private readonly RSTree1D<VirtualPage> m_pages = new RSTree1D<VirtualPage>();

      internal LeafGroupState( DataGridVirtualizingCollectionViewGroupBase group )
        : base( group )
      {
      }

      internal RSTree1D<VirtualPage> Pages
      {
        get
        {
          return m_pages;
        }
      }

      protected override int GetCount( VirtualPageManager visitor )
      {
        return visitor.GetCount( this );
      }

      protected override int GetLeafCount( VirtualPageManager visitor )
      {
        return visitor.GetLeafCount( this );
      }

      protected override object GetItemAt( VirtualPageManager visitor, int index )
      {
        return visitor.GetItemAt( this, index, false ).Item1;
      }

      protected override object GetItemAt( VirtualPageManager visitor, int index, out IDisposable itemLock )
      {
        Tuple<object, IDisposable> node = visitor.GetItemAt( this, index, true );
        itemLock = node.Item2;
        return node.Item1;
      }

      protected override object GetLeafItemAt( VirtualPageManager visitor, int index )
      {
        return visitor.GetLeafItemAt( this, index, false ).Item1;
      }

      protected override object GetLeafItemAt( VirtualPageManager visitor, int index, out IDisposable itemLock )
      {
        Tuple<object, IDisposable> node = visitor.GetLeafItemAt( this, index, true );
        itemLock = node.Item2;
        return node.Item1;
      }

      protected override int GetIndexOf( VirtualPageManager visitor, object item )
      {
        return visitor.GetIndexOf( this, item );
      }

      protected override int GetIndexOfLeaf( VirtualPageManager visitor, object item )
      {
        return visitor.GetIndexOfLeaf( this, item );
      }

      protected override bool IsContained( VirtualPageManager visitor, object item )
      {
        return visitor.IsContained( this, item );
      }

      protected override bool IsLeafContained( VirtualPageManager visitor, object item )
      {
        return visitor.IsLeafContained( this, item );
      }

      protected override IEnumerable<object> GetItems( VirtualPageManager visitor )
      {
        return visitor.GetItems( this );
      }

      protected override IEnumerable<object> GetLeafItems( VirtualPageManager visitor )
      {
        return visitor.GetLeafItems( this );
      }

      protected override IEnumerable<object> GetAllLeafItems( VirtualPageManager visitor )
      {
        return visitor.GetAllLeafItems( this );
      }

      protected override void GetDistinctValues( VirtualPageManager visitor, ObservableHashList distinctValues, DataGridItemPropertyBase itemProperty )
      {
        visitor.ScheduleGetDistinctValuesQuery( this, distinctValues, itemProperty );
      }

      protected override IGroupState GetDeepestGroupForItemIndex( VirtualPageManager visitor, int index, out int offset )
      {
        return visitor.GetDeepestGroupForItemIndex( this, index, out offset );
      }

      protected override void CommitAll( VirtualPageManager visitor )
      {
        visitor.CommitAll( this );
      }

      protected override void Refresh( VirtualPageManager visitor )
      {
        visitor.Refresh( this, true );
      }

      protected override void RefreshAll( VirtualPageManager visitor )
      {
        visitor.RefreshAll( this, true );
      }

      protected override void Destroy( VirtualPageManager visitor )
      {
        visitor.Destroy( this );
      }
    }

    #endregion

    #region LeafItemInfo

    /// <summary>
    /// A live view over one item info given to callers of GetLeafItemInfo. Each property reads
    /// current state rather than a snapshot.
    /// </summary>
    private sealed class LeafItemInfo : IVirtualItemInfo
    {
      private readonly VirtualPageManager m_owner;
      private readonly VirtualizedItemInfo m_itemInfo;

      internal LeafItemInfo( VirtualPageManager owner, VirtualizedItemInfo itemInfo )
      {
        m_owner = owner;
        m_itemInfo = itemInfo;
      }

      /// <summary>
      /// True while a live commit query of the item's current leaf includes this info. It is false
      /// once the item leaves its page.
      /// </summary>
      public bool IsCommitting
      {
        get
        {
          VirtualPageEntry pageEntry = m_owner.GetPageEntryFromItemInfo( m_itemInfo );
          VirtualPage page = m_owner.GetPageFromPageEntry( pageEntry );
          LeafGroupState pageState = m_owner.GetGroupStateFromPage( page );
          return ( ( pageState != null ) && pageState.GetCommitItemsQueries.Any( query => !query.CancelToken.IsCancellationRequested && query.Items.Contains( m_itemInfo ) ) );
        }
      }

      public bool IsDirty
      {
        get
        {
          return m_itemInfo.IsDirty;
        }
      }

      /// <summary>
      /// Setting a non-null value marks the item as needing a page reload after a successful
      /// commit; OnCommitItemsQueryCompleted clears it.
      /// </summary>
      public VirtualizedItemValueCollection CachedValues
      {
        get
        {
          return m_itemInfo.OldValues;
        }
        set
        {
          m_itemInfo.OldValues = value;
        }
      }
    }

    #endregion

    #region DeferReadWriteQueriesDisposable

    /// <summary>
    /// Scope state for DeferReadWriteQueries: the counter moves with the scope, and IsDeferred
    /// reflects whether any scope is active.
    /// </summary>
    private sealed class DeferReadWriteQueriesDisposable : DeferredDisposableState
    {
      private readonly VirtualPageManager m_owner;

      internal DeferReadWriteQueriesDisposable( VirtualPageManager owner )
      {
        m_owner = owner;
      }

      protected override void Increment()
      {
        m_owner.m_deferReadWriteQueriesCount++;
      }

      protected override void Decrement()
      {
        m_owner.m_deferReadWriteQueriesCount--;
      }

      protected override bool IsDeferred
      {
        get
        {
          return m_owner.IsReadWriteQueryDeferred;
        }
      }

      /// <summary>
      /// The queues are replayed only on an explicit Dispose; a finalization path skips replay.
      /// </summary>
      protected override void OnDeferEnded( bool disposing )
      {
        // Don't wait for the finalizer.
        if( !disposing )
          return;

        m_owner.ExecuteDeferredQueries();
      }
    }

    #endregion

    #region CancelReadQueriesDisposable

    /// <summary>
    /// Scope state for CancelReadQueries, driving the cancellation counter.
    /// </summary>
    private sealed class CancelReadQueriesDisposable : DeferredDisposableState
    {
      private readonly VirtualPageManager m_owner;

      internal CancelReadQueriesDisposable( VirtualPageManager owner )
      {
        m_owner = owner;
      }

      protected override void Increment()
      {
        m_owner.m_cancelReadQueriesCount++;
      }

      protected override void Decrement()
      {
        m_owner.m_cancelReadQueriesCount--;
      }

      protected override bool IsDeferred
      {
        get
        {
          return m_owner.IsReadQueryCancelled;
        }
      }

      /// <summary>
      /// The base start logic runs first, then every current read query is aborted, so reads
      /// already scheduled stop once they run.
      /// </summary>
      protected override void OnDeferStarted()
      {
        base.OnDeferStarted();

        m_owner.AbortReadQueries();
      }

      /// <summary>
      /// Nothing is restarted when cancellation ends; pages and counts reload on later access or
      /// refresh.
      /// </summary>
      protected override void OnDeferEnded( bool disposing )
      {
      }
    }

    #endregion

    #endregion
  }
}
