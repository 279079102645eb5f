/*
 * Groups neighbouring table-view cells into spanned cells and keeps a host's spanned-cell visuals
 * in step with those groups. Each registered fragment gets a FragmentChannel whose invalidations
 * mark its FragmentInfo dirty and ask the single registered host for an update. The host calls
 * back through ISpannedCellHostChannel.UpdateCells, which recomputes grid coordinates, breaks
 * groups that hold dirty fragments and regroups them with row-first or column-first strategies. It
 * then creates, recycles, configures or destroys visuals through the host. The fragment map, group
 * list, dirty sets and the m_area spatial index are shared by all these steps, and Dispose
 * detaches everything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using Xceed.Utils.Collections;

namespace Xceed.Wpf.DataGrid.Views
{
  /// <summary>
  /// Implements ISpannedCellHostChannel itself so the single registered host can call back
  /// UpdateCells and Close, while each fragment talks through its own FragmentChannel instead.
  /// </summary>
  internal class TableViewSpannedCellManager : SpannedCellManager, ISpannedCellHostChannel
  {
    /// <summary>
    /// Both subscriptions stay attached until Dispose removes them; Dispose is the only place that
    /// detaches them.
    /// </summary>
    internal TableViewSpannedCellManager( TableView view, CustomItemContainerGenerator itemContainerGenerator )
    {
      if( view == null )
        throw new ArgumentNullException( "view" );
      if( itemContainerGenerator == null )
        throw new ArgumentNullException( "itemContainerGenerator" );

      m_view = view;
      m_itemContainerGenerator = itemContainerGenerator;

      m_view.PropertyChanged += this.OnViewPropertyChanged;
      m_itemContainerGenerator.ItemsChanged += this.OnItemContainerGeneratorItemsChanged;
    }

    protected TableView View
    {
      get
      {
        return m_view;
      }
    }

    /// <summary>
    /// Returning false makes CanMerge refuse any pair of fragments from different DataGridContext
    /// instances; a derived manager can override it to allow merging across contexts.
    /// </summary>
    protected virtual bool CanMergeMultipleContexts
    {
      get
      {
        return false;
      }
    }

    private bool IsCellSpanningEnabled
    {
      get
      {
        // Reads the field once into a local, because Dispose sets m_view to null.
        var view = m_view;

        return ( view != null ) && view.AllowCellSpanning;
      }
    }

    private bool IsDisposed
    {
      get
      {
        // m_view doubles as the disposed flag: Dispose swaps it to null, and the entry points
        // below return early once it is null.
        return ( m_view == null );
      }
    }

    protected virtual SpannedCellSelector GetSpannedCellSelector( IEnumerable<SpannedCellFragment> fragments )
    {
      if( fragments != null )
      {
        // Only the first fragment's context picks the selector. Null is returned when there is no
        // fragment or no context; CanMerge treats that as a refusal and ConfigureCell as no
        // content.
        var fragment = fragments.FirstOrDefault();
        var dataGridContext = ( fragment != null ) ? fragment.DataGridContext : null;

        if( dataGridContext != null )
        {
          return dataGridContext.SpannedCellSelector ?? new DefaultSpannedCellSelector( false );
        }
      }

      return null;
    }

    protected virtual SpannedCellConfigurationSelector GetSpannedCellConfigurationSelector( DependencyObject container, IEnumerable<SpannedCellFragment> fragments )
    {
      if( fragments != null )
      {
        // Same lookup as GetSpannedCellSelector, but the fallback selector is built around the
        // visual cell's container.
        var fragment = fragments.FirstOrDefault();
        var dataGridContext = ( fragment != null ) ? fragment.DataGridContext : null;

        if( dataGridContext != null )
        {
          return dataGridContext.SpannedCellConfigurationSelector ?? new DefaultSpannedCellConfigurationSelector( container );
        }
      }

      return null;
    }

    protected virtual SpannedCellConflictResolutionMode GetSpannedCellConflictResolutionMode( SpannedCellFragment fragment )
    {
      // RowFirst is the fallback when the fragment has no context; the mode decides which
      // MergeStrategy receives the fragment in MergeFragments.
      var dataGridContext = ( fragment != null ) ? fragment.DataGridContext : null;

      if( dataGridContext != null )
      {
        return dataGridContext.SpannedCellConflictResolutionMode;
      }

      return SpannedCellConflictResolutionMode.RowFirst;
    }

    protected virtual void OnViewPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      var propertyName = e.PropertyName;

      // A null or empty property name signals that all properties changed, following the
      // INotifyPropertyChanged convention. Toggling AllowCellSpanning rebuilds every group, or
      // lets UpdateCells clear them all when spanning is now off.
      if( string.IsNullOrEmpty( propertyName ) || ( propertyName == TableView.AllowCellSpanningProperty.Name ) )
      {
        this.MarkAllFragmentsDirty();
        this.MarkAllCellsDirty();
        this.ScheduleUpdate();
      }
    }

    internal override void InvalidateSpannedCells()
    {
      if( this.IsDisposed )
        return;

      // Dirty fragments force a new location pass and a full regrouping.
      // InvalidateSpannedCellConfigurations below only dirties existing cells, so they keep their
      // grouping and just reselect content and configuration.
      this.MarkAllFragmentsDirty();
      this.ScheduleUpdate();
    }

    internal override void InvalidateSpannedCellConfigurations()
    {
      if( this.IsDisposed )
        return;

      this.MarkAllCellsDirty();
      this.ScheduleUpdate();
    }

    internal override void RegisterFragment( ISpannedCellFragment fragment )
    {
      if( fragment == null )
        throw new ArgumentNullException( "fragment" );

      if( this.IsDisposed )
        return;

      // The channel is the only route by which the fragment reports changes back to this manager.
      var channel = new FragmentChannel( this, fragment );
      var fragmentInfo = new FragmentInfo( fragment, channel );

      // Dictionary.Add throws when the same fragment is registered twice.
      m_fragments.Add( fragment, fragmentInfo );

      // The new fragment is queued for location and merging at the next update, even when no
      // update is scheduled here.
      this.MarkDirty( fragmentInfo );

      fragment.Channel = channel;

      // A lone fragment has nothing to merge with, so an update is requested only once at least
      // two fragments are known.
      if( this.IsCellSpanningEnabled && ( m_fragments.Count > 1 ) )
      {
        this.ScheduleUpdate();
      }
    }

    internal override void RegisterHost( ISpannedCellHost host )
    {
      if( host == null )
        throw new ArgumentNullException( "host" );

      if( this.IsDisposed )
        return;

      // Only one host is supported at a time. A second host is accepted only after the first has
      // gone through ISpannedCellHostChannel.Close, which sets m_host back to null.
      if( m_host != null )
        throw new InvalidOperationException();

      m_host = host;
      m_host.Channel = this;

      // Fragments registered before the host could not schedule anything, so everything is marked
      // dirty and the first update is requested now.
      if( this.IsCellSpanningEnabled && ( m_fragments.Count > 1 ) )
      {
        this.MarkAllFragmentsDirty();
        this.MarkAllCellsDirty();
        this.ScheduleUpdate();
      }
    }

    internal override void Dispose()
    {
      // Exchange lets the body run only once; from here IsDisposed is true and the other entry
      // points become no-ops.
      var view = Interlocked.Exchange( ref m_view, null );
      if( view == null )
        return;

      view.PropertyChanged -= this.OnViewPropertyChanged;

      m_itemContainerGenerator.ItemsChanged -= this.OnItemContainerGeneratorItemsChanged;
      m_itemContainerGenerator = null;

      // The host goes first so its visuals are removed and destroyed while it is still known; that
      // also empties m_cells before Clear runs.
      this.UnregisterHost();

      // Channels are disposed without notifying the manager, so UnregisterFragment is not
      // re-entered and m_fragments is not changed while its keys are being enumerated.
      foreach( var fragment in m_fragments.Keys )
      {
        this.DisposeChannel( fragment );
      }

      this.Clear();
      m_fragments.Clear();
    }

    private static Region GetRegion( FragmentInfo fragmentInfo )
    {
      // A fragment with no location, or with a negative index, gives Region.Empty, which every
      // CanMerge overload rejects. Region takes the column as x and the row as y, so row 4, column
      // 2 becomes the 1x1 region X=2, Y=4.
      var location = ( fragmentInfo != null ) ? fragmentInfo.Location : null;

      if( location == null )
        return Region.Empty;

      var rowIndex = location.Value.Row;
      var columnIndex = location.Value.Column;

      if( ( rowIndex < 0 ) || ( columnIndex < 0 ) )
        return Region.Empty;

      return new Region( columnIndex, rowIndex );
    }

    private static Region GetRegion( CellInfo cellInfo )
    {
      var fragmentInfos = ( cellInfo != null ) ? cellInfo.Fragments : null;

      return TableViewSpannedCellManager.GetRegion( fragmentInfos );
    }

    /// <summary>
    /// Bounding box of all located fragments. For example, fragments at row 3 and row 5 of column 1
    /// give X=1, Y=3, W=1, H=3, whether or not row 4 is a member.
    /// </summary>
    private static Region GetRegion( IEnumerable<FragmentInfo> fragmentInfos )
    {
      var region = Region.Empty;

      if( fragmentInfos != null )
      {
        foreach( var fragmentInfo in fragmentInfos )
        {
          if( fragmentInfo.Location != null )
          {
            var itemPosition = fragmentInfo.Location.Value;
            var rowIndex = itemPosition.Row;
            var columnIndex = itemPosition.Column;

            if( ( rowIndex >= 0 ) && ( columnIndex >= 0 ) )
            {
              region.Union( columnIndex, rowIndex );
            }
          }
        }
      }

      return region;
    }

    private void Clear()
    {
      // A ToList snapshot is needed because UnregisterCell removes entries from m_cells during the
      // loop; DisposeCell skips visuals when there is no host.
      foreach( var cellInfo in m_cells.ToList() )
      {
        this.UnregisterCell( cellInfo, m_host );
      }

      // Locations are dropped along with m_area below, so the next update rebuilds both from
      // scratch.
      foreach( var fragmentInfo in m_fragments.Values )
      {
        fragmentInfo.Location = null;
        fragmentInfo.CellInfo = null;
      }

      m_area.Clear();
      m_cells.Clear();

      m_dirtyFragments.Clear();
      m_dirtyCells.Clear();
    }

    /// <summary>
    /// Tests whether two single fragments may share a cell. Row means spanning down rows, so both
    /// must have the same Left (column); Column means the same Top (row). With checkDistance they
    /// must also be direct neighbours: Row fragments at row 3 and row 4 of column 2 pass, while
    /// rows 3 and 5 fail with distance 2. A Row x with a Column y is refused, and so is the
    /// reverse. Without checkDistance only alignment is tested, which is how a fragment is compared
    /// with every member of an existing group.
    /// </summary>
    private bool CanMerge( FragmentInfo x, FragmentInfo y, bool checkDistance )
    {
      // NOTE: FragmentInfo.Location can be null during merge operation
      // if Cell is not yet Arranged have no position inside the ItemsControl
      // even if it is || can be a non-spanning Cell (because of merge || BreakCell order
      // not merging || breaking know spanning directions)

      var xDataGridContext = x.Fragment.DataGridContext;
      var yDataGridContext = y.Fragment.DataGridContext;

      if( ( xDataGridContext != yDataGridContext ) && ( !this.CanMergeMultipleContexts ) )
        return false;

      var xDirection = x.Direction;
      var yDirection = y.Direction;

      // None means the fragment takes no part in spanning, so it never joins a group.
      if( ( xDirection == CellSpanningDirection.None ) || ( yDirection == CellSpanningDirection.None ) )
        return false;

      var xRegion = TableViewSpannedCellManager.GetRegion( x );
      var yRegion = TableViewSpannedCellManager.GetRegion( y );

      if( xRegion.IsEmpty || yRegion.IsEmpty )
        return false;

      switch( xDirection )
      {
        case CellSpanningDirection.Row:
          switch( yDirection )
          {
            case CellSpanningDirection.Row:
            case CellSpanningDirection.Both:
              if( xRegion.Left != yRegion.Left )
                return false;

              if( checkDistance )
              {
                var distance = Math.Abs( yRegion.Top - xRegion.Top );
                if( distance != 1 )
                  return false;
              }
              break;

            case CellSpanningDirection.Column:
            default:
              return false;
          }
          break;

        case CellSpanningDirection.Column:
          if( ( yDirection != CellSpanningDirection.Column ) && ( yDirection != CellSpanningDirection.Both ) )
            return false;

          if( xRegion.Top != yRegion.Top )
            return false;

          if( checkDistance )
          {
            var distance = Math.Abs( yRegion.Left - xRegion.Left );
            if( distance != 1 )
              return false;
          }
          break;

        // When x spans both ways, the row and column offsets together must total 1, so diagonal
        // neighbours (1 + 1 = 2) are refused. Alignment then follows y's direction.
        case CellSpanningDirection.Both:
          if( checkDistance )
          {
            var distance = Math.Abs( yRegion.Top - xRegion.Top ) + Math.Abs( yRegion.Left - xRegion.Left );
            if( distance != 1 )
              return false;
          }

          if( yDirection == CellSpanningDirection.Row )
          {
            if( xRegion.Left != yRegion.Left )
              return false;
          }
          else if( yDirection == CellSpanningDirection.Column )
          {
            if( xRegion.Top != yRegion.Top )
              return false;
          }
          else if( yDirection == CellSpanningDirection.Both )
          {
            if( checkDistance && ( xRegion.Left != yRegion.Left ) && ( xRegion.Top != yRegion.Top ) )
              return false;
          }
          else
          {
            System.Diagnostics.Debug.Assert( false );
            throw new NotSupportedException();
          }
          break;

        default:
          System.Diagnostics.Debug.Assert( false );
          throw new NotSupportedException();
      }

      // Merging is refused when x's column being in the fixed set equals y's column being in the
      // scrolling set. That covers x fixed with y scrolling (true == true) and neither listed
      // (false == false). The test applies only when both contexts use a
      // TableViewColumnVirtualizationManagerBase.
      var xColumnVirtualizationManager = xDataGridContext.ColumnVirtualizationManager as TableViewColumnVirtualizationManagerBase;
      var yColumnVirtualizationManager = yDataGridContext.ColumnVirtualizationManager as TableViewColumnVirtualizationManagerBase;

      if( ( xColumnVirtualizationManager != null ) && ( yColumnVirtualizationManager != null ) )
      {
        if( xColumnVirtualizationManager.FixedFieldNames.Contains( x.Fragment.Column ) == yColumnVirtualizationManager.ScrollingFieldNames.Contains( y.Fragment.Column ) )
          return false;
      }

      // The context's selector has the final say; with no context it is null and the pair is
      // refused.
      var spannedCellSelector = this.GetSpannedCellSelector( new[] { x.Fragment, y.Fragment } );
      if( ( spannedCellSelector == null ) || !spannedCellSelector.CanMerge( x.Fragment, y.Fragment ) )
        return false;

      return true;
    }

    private bool CanMerge( FragmentInfo x, FragmentInfo y )
    {
      return this.CanMerge( x, y, true );
    }

    /// <summary>
    /// The fragment's region must tile with the group's bounding box. A Both fragment takes the
    /// direction of the group's first non-Both member, so it cannot widen a vertical group. A Row
    /// group must stay one column wide in the fragment's column, and a Column group one row high.
    /// Every member must then be aligned with the fragment; no distance is checked, because only
    /// the block as a whole has to touch it.
    /// </summary>
    private bool CanMerge( FragmentInfo fragmentInfo, CellInfo cellInfo )
    {
      var fragmentRegion = TableViewSpannedCellManager.GetRegion( fragmentInfo );
      var cellRegion = TableViewSpannedCellManager.GetRegion( cellInfo );

      if( !this.CanMerge( fragmentRegion, cellRegion ) )
        return false;

      var fragmentDirection = fragmentInfo.Direction;

      if( fragmentDirection == CellSpanningDirection.Both )
      {
        // FirstOrDefault returns null when every member spans both ways, and in that case the
        // fragment keeps Both and no width or height limit applies.
        var itemInfo = cellInfo.Fragments.FirstOrDefault( i => i.Direction != CellSpanningDirection.Both );

        if( itemInfo != null )
        {
          fragmentDirection = itemInfo.Direction;
        }
      }

      switch( fragmentDirection )
      {
        case CellSpanningDirection.Row:
          if( ( fragmentRegion.Left != cellRegion.Left ) || ( cellRegion.Width != 1 ) )
            return false;
          break;

        case CellSpanningDirection.Column:
          if( ( fragmentRegion.Top != cellRegion.Top ) || ( cellRegion.Height != 1 ) )
            return false;
          break;
      }

      if( !cellInfo.Fragments.All( itemInfo => this.CanMerge( fragmentInfo, itemInfo, false ) ) )
        return false;

      return true;
    }

    /// <summary>
    /// Each group's direction is its first non-Both member's direction, or Both when all members
    /// are Both. Different directions merge only when one side is Both, so a Row group and a Column
    /// group are refused. A Row result needs both groups one column wide in the same column, a
    /// Column result one row high, and every cross pair of members must be aligned.
    /// </summary>
    private bool CanMerge( CellInfo x, CellInfo y )
    {
      var xRegion = TableViewSpannedCellManager.GetRegion( x );
      var yRegion = TableViewSpannedCellManager.GetRegion( y );

      if( !this.CanMerge( xRegion, yRegion ) )
        return false;

      // Projecting to a nullable direction lets FirstOrDefault yield null when every member is
      // Both, which GetValueOrDefault turns into Both.
      var xDirection = x.Fragments.Select( fragmentInfo => new { FragmentInfo = fragmentInfo, Direction = fragmentInfo.Direction } ).Where( a => a.Direction != CellSpanningDirection.Both ).Select( a => ( CellSpanningDirection? )a.Direction ).FirstOrDefault().GetValueOrDefault( CellSpanningDirection.Both );
      var yDirection = y.Fragments.Select( fragmentInfo => new { FragmentInfo = fragmentInfo, Direction = fragmentInfo.Direction } ).Where( a => a.Direction != CellSpanningDirection.Both ).Select( a => ( CellSpanningDirection? )a.Direction ).FirstOrDefault().GetValueOrDefault( CellSpanningDirection.Both );

      CellSpanningDirection direction;

      if( xDirection != yDirection )
      {
        if( xDirection == CellSpanningDirection.Both )
        {
          direction = yDirection;
        }
        else if( yDirection == CellSpanningDirection.Both )
        {
          direction = xDirection;
        }
        else
        {
          return false;
        }
      }
      else
      {
        direction = xDirection;
      }

      switch( direction )
      {
        case CellSpanningDirection.Row:
          if( ( xRegion.Left != yRegion.Left ) || ( xRegion.Width != 1 ) || ( yRegion.Width != 1 ) )
            return false;
          break;

        case CellSpanningDirection.Column:
          if( ( xRegion.Top != yRegion.Top ) || ( xRegion.Height != 1 ) || ( yRegion.Height != 1 ) )
            return false;
          break;
      }

      foreach( var fragmentInfo in x.Fragments )
      {
        if( !y.Fragments.All( itemInfo => this.CanMerge( fragmentInfo, itemInfo, false ) ) )
          return false;
      }

      return true;
    }

    /// <summary>
    /// Two regions tile when the area of their union equals the sum of their areas. X0,Y2 1x2 plus
    /// X0,Y4 1x1 gives a union of X0,Y2 1x3: 3 = 2 + 1, so true. (0,0) and (1,1) give a 2x2 union:
    /// 4 ≠ 2, so false. Identical regions give 1 ≠ 2, so overlaps are refused as well.
    /// </summary>
    private bool CanMerge( Region x, Region y )
    {
      if( x.IsEmpty || y.IsEmpty )
        return false;

      var xy = x;
      xy.Union( y );

      var xArea = x.Width * x.Height;
      var yArea = y.Width * y.Height;
      var xyArea = xy.Width * xy.Height;

      return ( xArea + yArea ) == xyArea;
    }

    /// <summary>
    /// Reached through FragmentChannel.Close. The fragment's group is broken so its other members
    /// are regrouped, and the fragment leaves the index, the dirty set and the map. An update is
    /// scheduled only when a group was broken.
    /// </summary>
    private void UnregisterFragment( ISpannedCellFragment fragment )
    {
      if( fragment == null )
        throw new ArgumentNullException( "fragment" );

      if( this.IsDisposed )
        return;

      FragmentInfo fragmentInfo;

      if( !m_fragments.TryGetValue( fragment, out fragmentInfo ) )
      {
        fragmentInfo = null;
      }

      // Clears fragment.Channel and detaches the channel; Close has already emptied the channel's
      // references by the time this runs.
      this.DisposeChannel( fragment );

      if( fragmentInfo.Location != null )
      {
        m_area.Remove( fragmentInfo.Location.Value, fragmentInfo );
      }

      var hasCellInfoUpdated = false;

      if( fragmentInfo != null )
      {
        var cellInfo = fragmentInfo.CellInfo;

        if( cellInfo != null )
        {
          this.BreakCell( cellInfo );

          hasCellInfoUpdated = true;
        }

        fragmentInfo.CellInfo = null;

        m_dirtyFragments.Remove( fragmentInfo );
      }

      m_fragments.Remove( fragment );

      if( hasCellInfoUpdated )
      {
        this.ScheduleUpdate();
      }
    }

    /// <summary>
    /// Exchange lets the teardown run once. Clearing host.Channel stops the host from calling back.
    /// </summary>
    private void UnregisterHost()
    {
      var host = Interlocked.Exchange( ref m_host, null );

      if( host == null )
        return;

      host.Channel = null;

      // The loop runs backward because UnregisterCell removes the entry from m_cells.
      for( var index = m_cells.Count - 1; index >= 0; index-- )
      {
        this.UnregisterCell( m_cells[ index ], host );
      }

      // Reset so that a host registered later can schedule a fresh update.
      m_updateScheduled = false;
    }

    /// <summary>
    /// Members are detached without being marked dirty. The visual is destroyed through the host
    /// unless the visual or the host is null, and the group leaves both collections.
    /// </summary>
    private void UnregisterCell( CellInfo cellInfo, ISpannedCellHost host )
    {
      var fragments = cellInfo.Fragments;

      for( var index = 0; index < fragments.Count; index++ )
      {
        fragments[ index ].CellInfo = null;
      }

      fragments.Clear();

      this.DisposeCell( cellInfo.Cell, host );

      cellInfo.Cell = null;

      m_dirtyCells.Remove( cellInfo );
      m_cells.Remove( cellInfo );
    }

    private void DisposeCell( ISpannedCell cell, ISpannedCellHost host )
    {
      if( ( cell == null ) || ( host == null ) )
        return;

      // The visual's fragment list is emptied before the host removes and destroys it.
      cell.Fragments.Clear();
      host.RemoveCell( cell );
      host.DestroyCell( cell );
    }

    private void DisposeChannel( ISpannedCellFragment fragment )
    {
      var channel = ( FragmentChannel )( ( fragment != null ) ? fragment.Channel : null );

      if( channel == null )
        return;

      // Clearing the fragment's channel first, then calling Dispose, which does not notify,
      // detaches without calling UnregisterFragment.
      fragment.Channel = null;
      channel.Dispose();
    }

    /// <summary>
    /// Walks backward so RemoveAt does not shift entries not yet visited. The group ends with no
    /// members and is marked dirty, so UpdateDirtyCells frees or recycles its visual. Spanning
    /// members are marked dirty for the next merge round, while None members just stay alone.
    /// </summary>
    private void BreakCell( CellInfo cellInfo )
    {
      var fragmentInfos = cellInfo.Fragments;

      for( var index = fragmentInfos.Count - 1; index >= 0; index-- )
      {
        var fragmentInfo = fragmentInfos[ index ];

        fragmentInfo.CellInfo = null;
        fragmentInfos.RemoveAt( index );

        this.MarkDirty( cellInfo );

        if( fragmentInfo.Direction != CellSpanningDirection.None )
        {
          this.MarkDirty( fragmentInfo );
        }
      }
    }

    private void UpdateDirtyFragmentsLocation()
    {
      if( m_dirtyFragments.Count <= 0 )
        return;

      // NOTE: Because Cells are child of ItemsControl and can only be measured after being moved, we can't yet access the item container
      // without breaking the layout system (resulting in the item being garbage collected). We have to wait that it is properly generated.

      foreach( var fragment in m_dirtyFragments )
      {
        // The current group is marked dirty because a moved member can change the group's shape or
        // content even if the grouping survives.
        this.MarkDirty( fragment.CellInfo );

        var oldLocation = fragment.Location;
        var newLocation = this.CalculateFragmentLocation( fragment );

        // Lifted comparison on Coord?: null against a value counts as a change, and an equal
        // coordinate skips the index work.
        if( oldLocation != newLocation )
        {
          fragment.Location = newLocation;

          // m_area feeds the neighbour lookups, so the old entry must leave before the new one is
          // added, or GetFragmentAt could see the fragment in two places.
          if( oldLocation != null )
          {
            m_area.Remove( oldLocation.Value, fragment );
          }

          if( newLocation != null )
          {
            m_area.Add( newLocation.Value, fragment );
          }
        }
      }
    }

    private void BreakCellsWithDirtyFragments()
    {
      if( m_dirtyFragments.Count <= 0 )
        return;

      // Distinct because several dirty fragments can share a group; ToList fixes the list before
      // BreakCell rewrites each member's CellInfo.
      var cellInfos = m_dirtyFragments
        .Where( f => f.CellInfo != null )
        .Select( f => f.CellInfo )
        .Distinct()
        .ToList();

      foreach( var cellInfo in cellInfos )
      {
        this.BreakCell( cellInfo );
      }
    }

    /// <summary>
    /// Sorts fragments into one strategy per conflict-resolution mode, each created on first use.
    /// The array is sized from the enum's value count, with slot 0 for RowFirst and slot 1 for
    /// ColumnFirst. Strategies run in slot order, so all RowFirst fragments merge before
    /// ColumnFirst ones; any other mode throws NotSupportedException.
    /// </summary>
    private void MergeFragments( IEnumerable<FragmentInfo> fragmentInfos )
    {
      if( fragmentInfos == null )
        return;

      var strategies = new MergeStrategy[ System.Enum.GetValues( typeof( SpannedCellConflictResolutionMode ) ).Length ];

      foreach( var fragmentInfo in fragmentInfos )
      {
        var mode = this.GetSpannedCellConflictResolutionMode( fragmentInfo.Fragment );
        MergeStrategy strategy = null;

        switch( mode )
        {
          case SpannedCellConflictResolutionMode.RowFirst:
            strategy = strategies[ 0 ];
            if( strategy == null )
            {
              strategy = new RowFirstStrategy( this );
              strategies[ 0 ] = strategy;
            }
            break;

          case SpannedCellConflictResolutionMode.ColumnFirst:
            strategy = strategies[ 1 ];
            if( strategy == null )
            {
              strategy = new ColumnFirstStrategy( this );
              strategies[ 1 ] = strategy;
            }
            break;

          default:
            throw new NotSupportedException();
        }

        strategy.AddFragment( fragmentInfo );
      }

      for( var index = 0; index < strategies.Length; index++ )
      {
        var strategy = strategies[ index ];

        if( strategy != null )
        {
          strategy.Merge();
        }
      }
    }

    private void MergeFragments( FragmentInfo x, FragmentInfo y )
    {
      // Starts a new group from two lone fragments; marking it dirty makes UpdateDirtyCells give
      // it a visual.
      var cellInfo = new CellInfo();

      cellInfo.Fragments.Add( x );
      cellInfo.Fragments.Add( y );

      x.CellInfo = cellInfo;
      y.CellInfo = cellInfo;

      m_cells.Add( cellInfo );

      this.MarkDirty( cellInfo );
    }

    private void MergeFragments( FragmentInfo fragmentInfo, CellInfo cellInfo )
    {
      // Adds a lone fragment to an existing group; the group is marked dirty so its visual is
      // reconfigured with the new member.
      fragmentInfo.CellInfo = cellInfo;
      cellInfo.Fragments.Add( fragmentInfo );

      this.MarkDirty( cellInfo );
    }

    /// <summary>
    /// Moves every member of y into x. y is left empty but stays in m_cells until UpdateDirtyCells
    /// finds it with no members, unregisters it and sends its visual to the recycle queue.
    /// </summary>
    private void MergeFragments( CellInfo x, CellInfo y )
    {
      foreach( var cellFragmentInfos in y.Fragments )
      {
        x.Fragments.Add( cellFragmentInfos );
        cellFragmentInfos.CellInfo = x;
      }
      y.Fragments.Clear();

      this.MarkDirty( x );
      this.MarkDirty( y );
    }

    /// <summary>
    /// Locations are computed once up front. Rounds then repeat while fragments are dirty: groups
    /// with dirty members are broken, which dirties their other spanning members, and the dirty set
    /// is copied and cleared. Merging then runs on the copy. A merge that breaks a neighbouring
    /// group dirties its members again and causes another round. Visuals are touched only after
    /// grouping settles; with spanning off everything is torn down instead.
    /// </summary>
    private void UpdateCells()
    {
      if( this.IsCellSpanningEnabled )
      {
        this.UpdateDirtyFragmentsLocation();

        while( m_dirtyFragments.Count > 0 )
        {
          this.BreakCellsWithDirtyFragments();

          var fragmentInfos = m_dirtyFragments.ToList();

          this.MarkAllFragmentsClean();
          this.MergeFragments( fragmentInfos );
        }

        this.UpdateDirtyCells();
        this.MarkAllCellsClean();
      }
      else
      {
        this.Clear();
      }
    }

    /// <summary>
    /// Groups with zero or one member lose their visual and are unregistered. Larger groups without
    /// a visual get one, and the rest are reconfigured in place.
    /// </summary>
    private void UpdateDirtyCells()
    {
      if( m_dirtyCells.Count <= 0 )
        return;

      // NOTE: Here we can safely talk to the item container because merging is complete and item is arranged. For this reason,
      // this method is safe even RealizationSuspender is not up.

      var cellsToRecycle = new Queue<ISpannedCell>();
      var cellsToCreate = new Queue<CellInfo>();
      var cellsToDestroy = new Queue<CellInfo>();

      foreach( var cellInfo in m_dirtyCells )
      {
        if( cellInfo.Fragments.Count <= 1 )
        {
          var cell = cellInfo.Cell;
          // The visual is detached before UnregisterCell runs, so DisposeCell does not destroy it
          // there and it can be reused below.
          cellInfo.Cell = null;

          if( cell != null )
          {
            cellsToRecycle.Enqueue( cell );
          }

          cellsToDestroy.Enqueue( cellInfo );
        }
        else if( cellInfo.Cell == null )
        {
          cellsToCreate.Enqueue( cellInfo );
        }
        else
        {
          this.ConfigureCell( cellInfo );
        }
      }

      while( cellsToDestroy.Count > 0 )
      {
        this.UnregisterCell( cellsToDestroy.Dequeue(), m_host );
      }

      while( cellsToCreate.Count > 0 )
      {
        var cellInfo = cellsToCreate.Dequeue();
        ISpannedCell cell = null;

        // Recycled visuals are used before the host is asked to create any. For example, if one
        // group emptied by a merge and one new group appear in the same pass, the new group takes
        // the old visual and CreateCell is never called.
        if( cellsToRecycle.Count > 0 )
        {
          cell = cellsToRecycle.Dequeue();
        }
        else
        {
          cell = m_host.CreateCell();

          if( cell != null )
          {
            m_host.AddCell( cell );
          }
        }

        cellInfo.Cell = cell;

        this.ConfigureCell( cellInfo );
      }

      // Visuals left unused after all new groups are served are removed and destroyed.
      while( cellsToRecycle.Count > 0 )
      {
        this.DisposeCell( cellsToRecycle.Dequeue(), m_host );
      }
    }

    /// <summary>
    /// Brings the visual's fragment list in line with the group by set difference. If the visual
    /// holds {A,B} and the group {B,C}: B is found and removed from the set, C is added, and A is
    /// left in the set and removed, giving {B,C}. Content is chosen before configuration because
    /// the configuration selector receives it, and layout is invalidated last.
    /// </summary>
    private void ConfigureCell( CellInfo cellInfo )
    {
      var cell = cellInfo.Cell;

      if( cell == null )
        return;

      var fragments = cell.Fragments;
      var set = new HashSet<SpannedCellFragment>( fragments );

      foreach( var itemInfo in cellInfo.Fragments )
      {
        var fragment = itemInfo.Fragment;

        if( !set.Remove( fragment ) )
        {
          fragments.Add( fragment );
        }
      }

      foreach( var fragment in set )
      {
        fragments.Remove( fragment );
      }

      var spannedCellSelector = this.GetSpannedCellSelector( fragments );
      var spannedCellConfigurationSelector = this.GetSpannedCellConfigurationSelector( cell.Container, fragments );
      var content = spannedCellSelector != null ? spannedCellSelector.SelectContent( fragments ) : null;
      var configuration = spannedCellConfigurationSelector != null ? spannedCellConfigurationSelector.SelectConfiguration( content, fragments ) : null;

      cell.Configuration = configuration;
      cell.Content = content;
      cell.InvalidateLayout();
    }

    /// <summary>
    /// Returns row = realized index of the fragment's container in the generator, and column =
    /// position of the column in VisibleColumns. It returns null when the context, column or cell
    /// is missing, the column is not visible, or the container is missing or not realized.
    /// </summary>
    private Coord? CalculateFragmentLocation( FragmentInfo fragmentInfo )
    {
      var fragment = fragmentInfo.Fragment;

      var dataGridContext = fragment.DataGridContext;
      var column = fragment.Column;
      var cell = fragment.Cell;

      if( ( dataGridContext == null ) || ( column == null ) || ( cell == null ) )
        return null;

      var columns = dataGridContext.VisibleColumns;
      // The search starts at VisiblePosition clamped to the last index and walks left until it
      // finds the column. With VisiblePosition 5 and four visible columns it starts at 3; an empty
      // list gives -1 and returns null.
      var columnIndex = Math.Min( column.VisiblePosition, columns.Count - 1 );

      while( ( columnIndex >= 0 ) && ( columns[ columnIndex ] != column ) )
      {
        columnIndex--;
      }

      if( columnIndex < 0 )
        return null;

      var container = DataGridControl.GetContainer( cell );
      if( container == null )
        return null;

      var rowIndex = m_itemContainerGenerator.GetRealizedIndexForContainer( container );
      if( rowIndex < 0 )
        return null;

      return new Coord( rowIndex, columnIndex );
    }

    /// <summary>
    /// The four neighbour lookups step one slot in the grid and return null for an unlocated
    /// fragment or an empty slot.
    /// </summary>
    private TableViewSpannedCellManager.FragmentInfo GetTopNeighborFragment( TableViewSpannedCellManager.FragmentInfo item )
    {
      var location = ( item != null ) ? item.Location : null;

      if( location == null )
        return null;

      return this.GetFragmentAt( new Coord( location.Value.Row - 1, location.Value.Column ) );
    }

    private TableViewSpannedCellManager.FragmentInfo GetBottomNeighborFragment( TableViewSpannedCellManager.FragmentInfo item )
    {
      var location = ( item != null ) ? item.Location : null;

      if( location == null )
        return null;

      return this.GetFragmentAt( new Coord( location.Value.Row + 1, location.Value.Column ) );
    }

    private TableViewSpannedCellManager.FragmentInfo GetLeftNeighborFragment( TableViewSpannedCellManager.FragmentInfo item )
    {
      var location = ( item != null ) ? item.Location : null;

      if( location == null )
        return null;

      return this.GetFragmentAt( new Coord( location.Value.Row, location.Value.Column - 1 ) );
    }

    private TableViewSpannedCellManager.FragmentInfo GetRightNeighborFragment( TableViewSpannedCellManager.FragmentInfo item )
    {
      var location = ( item != null ) ? item.Location : null;

      if( location == null )
        return null;

      return this.GetFragmentAt( new Coord( location.Value.Row, location.Value.Column + 1 ) );
    }

    private FragmentInfo GetFragmentAt( Coord position )
    {
      // Coord converts implicitly to an Area. SingleOrDefault gives null when the slot is empty
      // and throws if two fragments are recorded at the same coordinate.
      return m_area.GetEntriesWithin( position ).Select( entry => entry.Item ).SingleOrDefault();
    }

    /// <summary>
    /// Collapses repeated requests into one host call; the flag is cleared when the host calls
    /// back. With no host nothing is scheduled, and the dirty state waits for RegisterHost.
    /// </summary>
    private void ScheduleUpdate()
    {
      if( m_updateScheduled || ( m_host == null ) )
        return;

      m_updateScheduled = true;
      m_host.ScheduleUpdate();
    }

    private bool MarkDirty( FragmentInfo item )
    {
      // Returns true only when the fragment is newly added, which callers use to avoid repeated
      // scheduling.
      return ( item != null ) && m_dirtyFragments.Add( item );
    }

    private bool MarkDirty( CellInfo item )
    {
      return ( item != null ) && m_dirtyCells.Add( item );
    }

    private void MarkAllFragmentsDirty()
    {
      foreach( var fragment in m_fragments.Values )
      {
        this.MarkDirty( fragment );
      }
    }

    private void MarkAllCellsDirty()
    {
      foreach( var cellInfo in m_cells )
      {
        this.MarkDirty( cellInfo );
      }
    }

    private bool MarkClean( FragmentInfo item )
    {
      // Used by the strategies to drop a neighbour they just absorbed, which BreakCell may have
      // re-dirtied, so UpdateCells does not start another round for it.
      return ( item != null ) && m_dirtyFragments.Remove( item );
    }

    private void MarkAllFragmentsClean()
    {
      if( m_dirtyFragments.Count <= 0 )
        return;

      m_dirtyFragments.Clear();
    }

    private void MarkAllCellsClean()
    {
      if( m_dirtyCells.Count <= 0 )
        return;

      m_dirtyCells.Clear();
    }

    private void OnContentChanged( ISpannedCellFragment fragment )
    {
      FragmentInfo fragmentInfo = null;

      // Change notifications from fragments no longer in the map are ignored.
      if( !m_fragments.TryGetValue( fragment, out fragmentInfo ) )
        return;

      // A content change sends the fragment through location, merging and configuration again; no
      // new schedule is made when it was already dirty.
      if( !this.MarkDirty( fragmentInfo ) )
        return;

      this.ScheduleUpdate();
    }

    private void OnDirectionChanged( ISpannedCellFragment fragment )
    {
      FragmentInfo fragmentInfo = null;

      if( !m_fragments.TryGetValue( fragment, out fragmentInfo ) )
        return;

      // The cached direction is what AddFragment and CanMerge read, and only this handler
      // refreshes it, so an unchanged value skips all work.
      var oldDirection = fragmentInfo.Direction;
      var newDirection = fragment.Direction;

      if( oldDirection == newDirection )
        return;

      fragmentInfo.Direction = newDirection;

      if( !this.MarkDirty( fragmentInfo ) )
        return;

      this.ScheduleUpdate();
    }

    /// <summary>
    /// Layout changes leave the grouping alone; only the visual of the fragment's group, if there
    /// is one, is invalidated.
    /// </summary>
    private void OnLayoutChanged( ISpannedCellFragment fragment )
    {
      FragmentInfo fragmentInfo = null;

      if( !m_fragments.TryGetValue( fragment, out fragmentInfo ) )
        return;

      var cellInfo = fragmentInfo.CellInfo;
      var cell = ( cellInfo != null ) ? cellInfo.Cell : null;

      if( cell == null )
        return;

      cell.InvalidateLayout();
    }

    private void OnItemContainerGeneratorItemsChanged( object sender, CustomGeneratorChangedEventArgs e )
    {
      // Item changes can shift realized row indices, so every fragment's location is recomputed on
      // the next update.
      this.MarkAllFragmentsDirty();
      this.ScheduleUpdate();
    }

    void ISpannedCellHostChannel.UpdateCells()
    {
      if( this.IsDisposed )
        return;

      // The flag is cleared before the update so requests raised during UpdateCells schedule a new
      // pass.
      m_updateScheduled = false;
      this.UpdateCells();
    }

    void ISpannedCellHostChannel.Close()
    {
      if( this.IsDisposed )
        return;

      // Only the host is released; fragments stay registered and keep their dirty state for a
      // later host.
      this.UnregisterHost();
    }

    /// <summary>
    /// Per-fragment state: the source, the SpannedCellFragment passed to selectors and visuals, the
    /// channel, the owning group, the grid location and the cached direction. CellInfo is null
    /// while the fragment is ungrouped, and Location while it is unplaced.
    /// </summary>
    private sealed class FragmentInfo
    {
      internal FragmentInfo( ISpannedCellFragment source, FragmentChannel channel )
      {
        m_source = source;
        // Made once at registration; ConfigureCell matches members against the visual's list by
        // this object.
        m_fragment = new SpannedCellFragment( source.Element );
        m_channel = channel;
        // Snapshot of the direction, refreshed only by OnDirectionChanged.
        m_direction = source.Direction;
      }

      internal ISpannedCellFragment Source
      {
        get
        {
          return m_source;
        }
      }

      internal SpannedCellFragment Fragment
      {
        get
        {
          return m_fragment;
        }
      }

      internal FragmentChannel Channel
      {
        get
        {
          return m_channel;
        }
      }

      internal CellInfo CellInfo
      {
        get
        {
          return m_cellInfo;
        }
        set
        {
          m_cellInfo = value;
        }
      }

      internal Coord? Location
      {
        get
        {
          return m_location;
        }
        set
        {
          m_location = value;
        }
      }

      internal CellSpanningDirection Direction
      {
        get
        {
          return m_direction;
        }
        set
        {
          m_direction = value;
        }
      }

      private readonly ISpannedCellFragment m_source;
      private readonly SpannedCellFragment m_fragment;
      private readonly FragmentChannel m_channel;
      private CellInfo m_cellInfo;
      private Coord? m_location;
      private CellSpanningDirection m_direction;
    }

    /// <summary>
    /// Forwards a fragment's invalidations to the manager; once disposed, m_manager is null and
    /// every call is ignored. Close, called from the fragment side, also unregisters the fragment,
    /// while Dispose, used by the manager, detaches silently.
    /// </summary>
    private sealed class FragmentChannel : ISpannedCellFragmentChannel
    {
      internal FragmentChannel( TableViewSpannedCellManager manager, ISpannedCellFragment fragment )
      {
        m_manager = manager;
        m_fragment = fragment;
      }

      public void InvalidateContent()
      {
        var manager = m_manager;
        if( manager == null )
          return;

        manager.OnContentChanged( m_fragment );
      }

      public void InvalidateDirection()
      {
        var manager = m_manager;
        if( manager == null )
          return;

        manager.OnDirectionChanged( m_fragment );
      }

      public void InvalidateLayout()
      {
        var manager = m_manager;
        if( manager == null )
          return;

        manager.OnLayoutChanged( m_fragment );
      }

      public void Close()
      {
        this.Dispose( true );
      }

      internal void Dispose()
      {
        this.Dispose( false );
      }

      private void Dispose( bool notifyManager )
      {
        // Exchange lets Close or Dispose take effect only once, whichever runs first.
        var manager = Interlocked.Exchange( ref m_manager, null );

        if( manager == null )
          return;

        var fragment = Interlocked.Exchange( ref m_fragment, null );

        if( notifyManager && ( fragment != null ) )
        {
          manager.UnregisterFragment( fragment );
        }
      }

      private TableViewSpannedCellManager m_manager;
      private ISpannedCellFragment m_fragment;
    }

    /// <summary>
    /// A group of fragments shown as one spanned cell, plus the host visual for it. Groups with two
    /// or more members get a visual, and UpdateDirtyCells removes any group left with fewer.
    /// </summary>
    private sealed class CellInfo
    {
      internal IList<FragmentInfo> Fragments
      {
        get
        {
          return m_fragments;
        }
      }

      internal ISpannedCell Cell
      {
        get
        {
          return m_cell;
        }
        set
        {
          m_cell = value;
        }
      }

      private readonly List<FragmentInfo> m_fragments = new List<FragmentInfo>();
      private ISpannedCell m_cell;
    }

    /// <summary>
    /// Grid position of a fragment: Row is the realized container index, Column the index in
    /// VisibleColumns.
    /// </summary>
    [DebuggerDisplay( "{Row}, {Column}" )]
    private struct Coord : IEquatable<Coord>
    {
      internal Coord( int row, int column )
      {
        this.Row = row;
        this.Column = column;
      }

      internal readonly int Row;
      internal readonly int Column;

      public static implicit operator RSTree2D<FragmentInfo>.Area( Coord value )
      {
        // Turns a coordinate into the Area form that m_area stores and queries, with extent 1 on
        // both axes.
        return new RSTree2D<FragmentInfo>.Area( value.Row, 1, value.Column, 1 );
      }

      public static bool operator ==( Coord x, Coord y )
      {
        return x.Equals( y );
      }

      public static bool operator !=( Coord x, Coord y )
      {
        return !( x == y );
      }

      public override int GetHashCode()
      {
        return this.Row ^ this.Column;
      }

      public override bool Equals( object obj )
      {
        if( !( obj is Coord ) )
          return false;

        return this.Equals( ( Coord )obj );
      }

      public bool Equals( Coord target )
      {
        return ( target.Row == this.Row ) && ( target.Column == this.Column );
      }
    }

    /// <summary>
    /// Inclusive rectangle in grid units, with X as the column and Y as the row. The default value
    /// has zero size and is empty, and the position and size getters throw on an empty region, so
    /// callers test IsEmpty first.
    /// </summary>
    [DebuggerDisplay( "X = {Left}, Y = {Top}, W = {Width}, H = {Height}" )]
    private struct Region : IEquatable<Region>
    {
      private int m_x;
      private int m_y;
      private int m_width;
      private int m_height;

      internal Region( int x, int y )
        : this( x, y, 1, 1 )
      {
      }

      internal Region( int x, int y, int width, int height )
      {
        if( x < 0 )
          throw new ArgumentException( "The value must be greater than or equal to zero.", "x" );
        if( y < 0 )
          throw new ArgumentException( "The value must be greater than or equal to zero.", "y" );
        if( width <= 0 )
          throw new ArgumentException( "The value must be greater than zero.", "width" );
        if( height <= 0 )
          throw new ArgumentException( "The value must be greater than zero.", "height" );
        // Keeps x + width below int.MaxValue so Right and Bottom cannot overflow; x = int.MaxValue
        // - 5 with width 5 throws.
        if( ( int.MaxValue - x ) <= width )
          throw new ArgumentException( "The right part must not exceed int.MaxValue.", "width" );
        if( ( int.MaxValue - y ) <= height )
          throw new ArgumentException( "The bottom part must not exceed int.MaxValue.", "height" );

        m_x = x;
        m_y = y;
        m_width = width;
        m_height = height;
      }

      internal int Left
      {
        get
        {
          if( this.IsEmpty )
            throw new InvalidOperationException();

          return m_x;
        }
      }

      internal int Top
      {
        get
        {
          if( this.IsEmpty )
            throw new InvalidOperationException();

          return m_y;
        }
      }

      internal int Right
      {
        get
        {
          if( this.IsEmpty )
            throw new InvalidOperationException();

          // Inclusive edge: X=2 with W=3 gives Right = 4.
          return m_x + m_width - 1;
        }
      }

      internal int Bottom
      {
        get
        {
          if( this.IsEmpty )
            throw new InvalidOperationException();

          return m_y + m_height - 1;
        }
      }

      internal int Width
      {
        get
        {
          if( this.IsEmpty )
            throw new InvalidOperationException();

          return m_width;
        }
      }

      internal int Height
      {
        get
        {
          if( this.IsEmpty )
            throw new InvalidOperationException();

          return m_height;
        }
      }

      internal bool IsEmpty
      {
        get
        {
          return ( m_width <= 0 ) || ( m_height <= 0 );
        }
      }

      public static bool operator ==( Region x, Region y )
      {
        return x.Equals( y );
      }

      public static bool operator !=( Region x, Region y )
      {
        return !( x == y );
      }

      public override int GetHashCode()
      {
        return this.Left.GetHashCode() ^ this.Right.GetHashCode() ^ this.Top.GetHashCode() ^ this.Bottom.GetHashCode();
      }

      public override bool Equals( object obj )
      {
        if( !( obj is Region ) )
          return false;

        return this.Equals( ( Region )obj );
      }

      public bool Equals( Region region )
      {
        return ( m_x == region.m_x ) && ( m_y == region.m_y ) && ( m_width == region.m_width ) && ( m_height == region.m_height );
      }

      /// <summary>
      /// Grows the rectangle just enough to hold the point; an empty region becomes that single
      /// slot. For example, X=2, W=1 unioned with x=4 has 4 &gt; Right 2, so W becomes 3 and covers
      /// columns 2 to 4.
      /// </summary>
      internal void Union( int x, int y )
      {
        if( x < 0 )
          throw new ArgumentException( "The value must be greater than or equal to zero.", "x" );
        if( y < 0 )
          throw new ArgumentException( "The value must be greater than or equal to zero.", "y" );

        if( this.IsEmpty )
        {
          m_x = x;
          m_y = y;
          m_width = 1;
          m_height = 1;

          return;
        }

        if( x < this.Left )
        {
          m_width += this.Left - x;
          m_x = x;
        }
        else if( x > this.Right )
        {
          m_width += x - this.Right;
        }

        if( y < this.Top )
        {
          m_height += this.Top - y;
          m_y = y;

          // A point above Top cannot also be below Bottom, so the vertical check can stop here.
          return;
        }

        if( y > this.Bottom )
        {
          m_height += y - this.Bottom;
        }
      }

      /// <summary>
      /// Adding the two corners is enough, because their bounding box is the whole other region.
      /// </summary>
      internal void Union( Region region )
      {
        if( region.IsEmpty )
          return;

        if( this.IsEmpty )
        {
          m_x = region.m_x;
          m_y = region.m_y;
          m_width = region.m_width;
          m_height = region.m_height;

          return;
        }

        this.Union( region.Left, region.Top );
        this.Union( region.Right, region.Bottom );
      }

      /// <summary>
      /// An empty region stays empty. When no overlap is found, all four fields are zeroed so
      /// IsEmpty becomes true.
      /// </summary>
      internal void Intersect( Region region )
      {
        if( this.IsEmpty )
          return;

        var zero = true;

        if( !region.IsEmpty )
        {
          var xMax = Math.Max( this.Left, region.Left );
          var xMin = Math.Min( this.Right, region.Right );
          var yMax = Math.Max( this.Top, region.Top );
          var yMin = Math.Min( this.Bottom, region.Bottom );

          if( ( xMax < xMin ) && ( yMax < yMin ) )
          {
            zero = false;

            var width = xMin - xMax;
            var height = yMin - yMax;

            if( ( xMax != this.Left ) || ( yMax != this.Top ) || ( width != this.Width ) || ( height != this.Height ) )
            {
              m_x = xMax;
              m_y = yMax;
              m_width = width;
              m_height = height;
            }
          }
        }

        if( zero )
        {
          m_x = 0;
          m_y = 0;
          m_width = 0;
          m_height = 0;
        }
      }

      /// <summary>
      /// Default value of the struct: all fields zero, so IsEmpty is true.
      /// </summary>
      internal static readonly Region Empty;
    }

    /// <summary>
    /// Collects fragments through AddFragment and then runs Merge once; MergeFragments builds fresh
    /// instances on each call.
    /// </summary>
    private abstract class MergeStrategy
    {
      protected MergeStrategy( TableViewSpannedCellManager owner )
      {
        m_owner = owner;
      }

      protected TableViewSpannedCellManager Owner
      {
        get
        {
          return m_owner;
        }
      }

      internal abstract void AddFragment( FragmentInfo fragmentInfo );
      internal abstract void Merge();

      private readonly TableViewSpannedCellManager m_owner;
    }

    private sealed class RowFirstStrategy : MergeStrategy
    {
      internal RowFirstStrategy( TableViewSpannedCellManager owner )
        : base( owner )
      {
      }

      /// <summary>
      /// A Both fragment is queued for both passes; None fragments are skipped.
      /// </summary>
      internal override void AddFragment( FragmentInfo fragmentInfo )
      {
        switch( fragmentInfo.Direction )
        {
          case CellSpanningDirection.Row:
            m_rowSpanningFragmentInfos.Add( fragmentInfo );
            break;

          case CellSpanningDirection.Column:
            m_columnSpanningFragmentInfos.Add( fragmentInfo );
            break;

          case CellSpanningDirection.Both:
            m_rowSpanningFragmentInfos.Add( fragmentInfo );
            m_columnSpanningFragmentInfos.Add( fragmentInfo );
            break;

          default:
            System.Diagnostics.Debug.Assert( false );
            throw new NotSupportedException();

          case CellSpanningDirection.None:
            break;
        }
      }

      /// <summary>
      /// Each pending row-spanning fragment is walked upward, then downward. Neighbours absorbed on
      /// the way leave the pending set, so each vertical run is walked once. The column pass runs
      /// after the row pass, so vertical groups already exist when horizontal ones form.
      /// </summary>
      internal override void Merge()
      {
        while( m_rowSpanningFragmentInfos.Count > 0 )
        {
          var fragmentInfo = m_rowSpanningFragmentInfos.First();
          m_rowSpanningFragmentInfos.Remove( fragmentInfo );

          this.MergeRows( fragmentInfo, item => base.Owner.GetTopNeighborFragment( item ) );
          this.MergeRows( fragmentInfo, item => base.Owner.GetBottomNeighborFragment( item ) );
        }

        while( m_columnSpanningFragmentInfos.Count > 0 )
        {
          var fragmentInfo = m_columnSpanningFragmentInfos.First();
          m_columnSpanningFragmentInfos.Remove( fragmentInfo );

          this.MergeColumns( fragmentInfo, item => base.Owner.GetLeftNeighborFragment( item ) );
          this.MergeColumns( fragmentInfo, item => base.Owner.GetRightNeighborFragment( item ) );
        }
      }

      /// <summary>
      /// Walks the chain while adjacent fragments may merge. Rows win here: when next belongs to a
      /// group that cannot join current's, that group is broken and next is pulled in. When current
      /// is grouped and next is lone, a failed check ends the walk instead.
      /// </summary>
      private void MergeRows( FragmentInfo startAt, Func<FragmentInfo, FragmentInfo> getNeighbor )
      {
        var current = startAt;

        for( var next = getNeighbor( startAt ); next != null; next = getNeighbor( next ) )
        {
          if( !base.Owner.CanMerge( current, next ) )
            break;

          if( ( current.CellInfo != null ) || ( next.CellInfo != null ) )
          {
            if( ( current.CellInfo != null ) && ( next.CellInfo != null ) )
            {
              if( current.CellInfo != next.CellInfo )
              {
                if( base.Owner.CanMerge( current.CellInfo, next.CellInfo ) )
                {
                  base.Owner.MergeFragments( current.CellInfo, next.CellInfo );
                }
                else
                {
                  base.Owner.BreakCell( next.CellInfo );
                  base.Owner.MergeFragments( next, current.CellInfo );
                }
              }
            }
            else if( current.CellInfo != null )
            {
              if( !base.Owner.CanMerge( next, current.CellInfo ) )
                break;

              base.Owner.MergeFragments( next, current.CellInfo );
            }
            else
            {
              if( base.Owner.CanMerge( current, next.CellInfo ) )
              {
                base.Owner.MergeFragments( current, next.CellInfo );
              }
              else
              {
                base.Owner.BreakCell( next.CellInfo );
                base.Owner.MergeFragments( current, next );
              }
            }
          }
          else
          {
            base.Owner.MergeFragments( current, next );
          }

          // The absorbed neighbour is dropped from the dirty set and from the pending set so
          // neither pass starts from it again.
          base.Owner.MarkClean( next );
          m_rowSpanningFragmentInfos.Remove( next );

          current = next;
        }
      }

      /// <summary>
      /// Secondary direction: it never breaks an existing group and stops at the first conflict, so
      /// groups built by the row pass survive.
      /// </summary>
      private void MergeColumns( FragmentInfo startAt, Func<FragmentInfo, FragmentInfo> getNeighbor )
      {
        var current = startAt;

        for( var next = getNeighbor( startAt ); next != null; next = getNeighbor( next ) )
        {
          if( !base.Owner.CanMerge( current, next ) )
            break;

          if( ( current.CellInfo != null ) || ( next.CellInfo != null ) )
          {
            if( ( current.CellInfo != null ) && ( next.CellInfo != null ) )
            {
              if( current.CellInfo != next.CellInfo )
              {
                if( !base.Owner.CanMerge( current.CellInfo, next.CellInfo ) )
                  break;

                base.Owner.MergeFragments( current.CellInfo, next.CellInfo );
              }
            }
            else
            {
              FragmentInfo fragmentInfo;
              CellInfo cellInfo;

              if( current.CellInfo != null )
              {
                fragmentInfo = next;
                cellInfo = current.CellInfo;
              }
              else
              {
                fragmentInfo = current;
                cellInfo = next.CellInfo;
              }

              if( !base.Owner.CanMerge( fragmentInfo, cellInfo ) )
                break;

              base.Owner.MergeFragments( fragmentInfo, cellInfo );
            }
          }
          else
          {
            base.Owner.MergeFragments( current, next );
          }

          m_columnSpanningFragmentInfos.Remove( next );

          current = next;
        }
      }

      private readonly HashSet<FragmentInfo> m_rowSpanningFragmentInfos = new HashSet<FragmentInfo>();
      private readonly HashSet<FragmentInfo> m_columnSpanningFragmentInfos = new HashSet<FragmentInfo>();
    }

    /// <summary>
    /// Mirror image of RowFirstStrategy: columns are merged first and may break groups, while rows
    /// only extend groups and stop at a conflict.
    /// </summary>
    private sealed class ColumnFirstStrategy : MergeStrategy
    {
      internal ColumnFirstStrategy( TableViewSpannedCellManager owner )
        : base( owner )
      {
      }

      internal override void AddFragment( FragmentInfo fragmentInfo )
      {
        switch( fragmentInfo.Direction )
        {
          case CellSpanningDirection.Row:
            m_rowSpanningFragmentInfos.Add( fragmentInfo );
            break;

          case CellSpanningDirection.Column:
            m_columnSpanningFragmentInfos.Add( fragmentInfo );
            break;

          case CellSpanningDirection.Both:
            m_rowSpanningFragmentInfos.Add( fragmentInfo );
            m_columnSpanningFragmentInfos.Add( fragmentInfo );
            break;

          default:
            System.Diagnostics.Debug.Assert( false );
            throw new NotSupportedException();

          case CellSpanningDirection.None:
            break;
        }
      }

      /// <summary>
      /// Column runs are walked left, then right, before any vertical merging.
      /// </summary>
      internal override void Merge()
      {
        while( m_columnSpanningFragmentInfos.Count > 0 )
        {
          var fragmentInfo = m_columnSpanningFragmentInfos.First();
          m_columnSpanningFragmentInfos.Remove( fragmentInfo );

          this.MergeColumns( fragmentInfo, item => base.Owner.GetLeftNeighborFragment( item ) );
          this.MergeColumns( fragmentInfo, item => base.Owner.GetRightNeighborFragment( item ) );
        }

        while( m_rowSpanningFragmentInfos.Count > 0 )
        {
          var fragmentInfo = m_rowSpanningFragmentInfos.First();
          m_rowSpanningFragmentInfos.Remove( fragmentInfo );

          this.MergeRows( fragmentInfo, item => base.Owner.GetTopNeighborFragment( item ) );
          this.MergeRows( fragmentInfo, item => base.Owner.GetBottomNeighborFragment( item ) );
        }
      }

      /// <summary>
      /// Secondary pass: it never breaks a group and stops at the first conflict, so horizontal
      /// groups built first survive.
      /// </summary>
      private void MergeRows( FragmentInfo startAt, Func<FragmentInfo, FragmentInfo> getNeighbor )
      {
        var current = startAt;

        for( var next = getNeighbor( startAt ); next != null; next = getNeighbor( next ) )
        {
          if( !base.Owner.CanMerge( current, next ) )
            break;

          if( ( current.CellInfo != null ) || ( next.CellInfo != null ) )
          {
            if( ( current.CellInfo != null ) && ( next.CellInfo != null ) )
            {
              if( current.CellInfo != next.CellInfo )
              {
                if( !base.Owner.CanMerge( current.CellInfo, next.CellInfo ) )
                  break;

                base.Owner.MergeFragments( current.CellInfo, next.CellInfo );
              }
            }
            else
            {
              FragmentInfo fragmentInfo;
              CellInfo cellInfo;

              if( current.CellInfo != null )
              {
                fragmentInfo = next;
                cellInfo = current.CellInfo;
              }
              else
              {
                fragmentInfo = current;
                cellInfo = next.CellInfo;
              }

              if( !base.Owner.CanMerge( fragmentInfo, cellInfo ) )
                break;

              base.Owner.MergeFragments( fragmentInfo, cellInfo );
            }
          }
          else
          {
            base.Owner.MergeFragments( current, next );
          }

          m_rowSpanningFragmentInfos.Remove( next );

          current = next;
        }
      }

      /// <summary>
      /// Primary pass: a neighbour in a conflicting group has that group broken and joins current's
      /// group, as rows do in RowFirstStrategy.
      /// </summary>
      private void MergeColumns( FragmentInfo startAt, Func<FragmentInfo, FragmentInfo> getNeighbor )
      {
        var current = startAt;

        for( var next = getNeighbor( startAt ); next != null; next = getNeighbor( next ) )
        {
          if( !base.Owner.CanMerge( current, next ) )
            break;

          if( ( current.CellInfo != null ) || ( next.CellInfo != null ) )
          {
            if( ( current.CellInfo != null ) && ( next.CellInfo != null ) )
            {
              if( current.CellInfo != next.CellInfo )
              {
                if( base.Owner.CanMerge( current.CellInfo, next.CellInfo ) )
                {
                  base.Owner.MergeFragments( current.CellInfo, next.CellInfo );
                }
                else
                {
                  base.Owner.BreakCell( next.CellInfo );
                  base.Owner.MergeFragments( next, current.CellInfo );
                }
              }
            }
            else if( current.CellInfo != null )
            {
              if( !base.Owner.CanMerge( next, current.CellInfo ) )
                break;

              base.Owner.MergeFragments( next, current.CellInfo );
            }
            else
            {
              if( base.Owner.CanMerge( current, next.CellInfo ) )
              {
                base.Owner.MergeFragments( current, next.CellInfo );
              }
              else
              {
                base.Owner.BreakCell( next.CellInfo );
                base.Owner.MergeFragments( current, next );
              }
            }
          }
          else
          {
            base.Owner.MergeFragments( current, next );
          }

          // The absorbed neighbour leaves the dirty and pending sets so it is not walked again.
          base.Owner.MarkClean( next );
          m_columnSpanningFragmentInfos.Remove( next );

          current = next;
        }
      }

      private readonly HashSet<FragmentInfo> m_rowSpanningFragmentInfos = new HashSet<FragmentInfo>();
      private readonly HashSet<FragmentInfo> m_columnSpanningFragmentInfos = new HashSet<FragmentInfo>();
    }

    /// <summary>
    /// Set to null by Dispose, which IsDisposed reads as the disposed state.
    /// </summary>
    private TableView m_view;
    private CustomItemContainerGenerator m_itemContainerGenerator;
    /// <summary>
    /// Keyed by the registering fragment; UnregisterFragment removes an entry, and Dispose and
    /// Clear walk all of them.
    /// </summary>
    private readonly Dictionary<ISpannedCellFragment, FragmentInfo> m_fragments = new Dictionary<ISpannedCellFragment, FragmentInfo>();
    /// <summary>
    /// Every live group, including groups emptied by a merge until UpdateDirtyCells unregisters
    /// them.
    /// </summary>
    private readonly List<CellInfo> m_cells = new List<CellInfo>();
    private ISpannedCellHost m_host;
    /// <summary>
    /// True between a host ScheduleUpdate call and the host's UpdateCells callback.
    /// </summary>
    private bool m_updateScheduled;
    /// <summary>
    /// Fragments that need locating and regrouping at the next update.
    /// </summary>
    private readonly HashSet<FragmentInfo> m_dirtyFragments = new HashSet<FragmentInfo>();
    /// <summary>
    /// Groups whose visual must be created, reconfigured or released at the next update.
    /// </summary>
    private readonly HashSet<CellInfo> m_dirtyCells = new HashSet<CellInfo>();
    /// <summary>
    /// Spatial index of located fragments that the neighbour lookups read;
    /// UpdateDirtyFragmentsLocation keeps it in step with FragmentInfo.Location.
    /// </summary>
    private readonly RSTree2D<FragmentInfo> m_area = new RSTree2D<FragmentInfo>(); // NOTE: I name it 'Area', but can be thought as a sparse array containing the reference to all FragmentInfo sorted out by their location.
  }
}
