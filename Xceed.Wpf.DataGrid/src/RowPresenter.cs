/*
 * Hosts at most one Row as both its visual and logical child, and takes its size from that Row by
 * passing measure and arrange straight through. As a container it remembers the last prepare
 * arguments and the last surface configuration, so that a Row assigned later, or swapped in, is
 * prepared and configured with the same values. The outgoing Row is cleared before it is detached.
 * Recycling queries and the recycling-candidate flag are passed on to the hosted Row, and an empty
 * presenter counts as recyclable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.DataGrid
{
  public class RowPresenter : FrameworkElement, IDataGridItemContainer
  {
    private Row m_row;
    /// <summary>
    /// True between PrepareContainer and ClearContainer; the Row setter reads it to decide whether
    /// a newly assigned Row must be prepared with the stored context and item.
    /// </summary>
    private bool m_isPrepared;

    // The ApplySurfaceConfiguration can be called when no UIElement is actually available yet.
    // So, we first save the SurfaceConfiguration and apply it once the actual UIElement has been
    // created.
    private bool m_isSurfaceConfigurationApplied;

    /// <summary>
    /// Context and item from the last PrepareContainer call, replayed onto any Row assigned while
    /// prepared; ClearContainer resets both to null.
    /// </summary>
    private DataGridContext m_preparedDataGridContext;
    private object m_preparedItem;
    /// <summary>
    /// Kept so each newly assigned Row gets the same configuration; unlike the prepare state,
    /// nothing here resets it.
    /// </summary>
    private Xceed.Wpf.DataGrid.Views.Surfaces.SurfaceConfiguration m_appliedSurfaceConfiguration;

    /// <summary>
    /// Yields the hosted Row as the only logical child, or nothing when none is set.
    /// </summary>
    protected override IEnumerator LogicalChildren
    {
      get
      {
        var row = this.Row;
        if( row != null )
        {
          yield return row;
        }
      }
    }

    internal Row Row
    {
      get
      {
        return m_row;
      }
      set
      {
        if( value == m_row )
          return;

        // Runs while m_row still refers to the outgoing Row, so that Row releases its prepared
        // item before it is detached.
        this.ClearChild();

        this.RemoveVisualChild( m_row );
        this.RemoveLogicalChild( m_row );

        m_row = value;

        this.AddLogicalChild( m_row );
        this.AddVisualChild( m_row );

        // Replays the stored context and item, so swapping Rows on a prepared presenter leaves the
        // new Row showing the same item.
        if( m_isPrepared )
        {
          this.PrepareChild();
        }

        if( m_isSurfaceConfigurationApplied )
        {
          this.ApplySurfaceConfiguration();
        }

        // The presenter's desired size is the Row's desired size, so a new Row needs a fresh
        // measure pass.
        this.InvalidateMeasure();
      }
    }

    protected override int VisualChildrenCount
    {
      get
      {
        if( this.Row == null )
          return 0;

        return 1;
      }
    }

    /// <summary>
    /// Only index 0 exists, and only while a Row is set; any other request throws, which matches
    /// VisualChildrenCount.
    /// </summary>
    protected override System.Windows.Media.Visual GetVisualChild( int index )
    {
      Row row = this.Row;

      if( ( row == null ) || ( index != 0 ) )
        throw new ArgumentOutOfRangeException( "index" );

      return row;
    }

    protected override Size ArrangeOverride( Size finalSize )
    {
      Row row = this.Row;

      if( row != null )
      {
        // The Row is placed at the origin and fills the whole final size, and the presenter claims
        // all of that size.
        row.Arrange( new Rect( finalSize ) );
      }

      return finalSize;
    }

    protected override Size MeasureOverride( Size availableSize )
    {
      Row row = this.Row;

      // With no Row the desired size is zero by zero.
      if( row == null )
        return new Size();

      row.Measure( availableSize );
      return row.DesiredSize;
    }

    private void PrepareChild()
    {
      // Row itself implements the interface (see the implicit conversion in CanBeRecycled), so
      // this cast yields null only when no Row is set.
      IDataGridItemContainer dataGridItemContainer = this.Row as IDataGridItemContainer;

      if( dataGridItemContainer == null )
        return;

      dataGridItemContainer.PrepareContainer( m_preparedDataGridContext, m_preparedItem );
    }

    private void ClearChild()
    {
      IDataGridItemContainer dataGridItemContainer = this.Row as IDataGridItemContainer;

      if( dataGridItemContainer == null )
        return;

      dataGridItemContainer.ClearContainer();
    }

    private void ApplySurfaceConfiguration()
    {
      IDataGridItemContainer dataGridItemContainer = this.Row as IDataGridItemContainer;

      if( dataGridItemContainer == null )
        return;

      dataGridItemContainer.ApplySurfaceConfiguration( m_appliedSurfaceConfiguration );
    }

    bool IDataGridItemContainer.CanBeRecycled
    {
      get
      {
        Row row = this.Row;

        // An empty presenter holds nothing that blocks reuse, so it reports itself recyclable.
        if( row == null )
          return true;

        IDataGridItemContainer dataGridItemContainer = row;
        return dataGridItemContainer.CanBeRecycled;
      }
    }

    bool IDataGridItemContainer.IsRecyclingCandidate
    {
      get
      {
        Row row = this.Row;

        if( row == null )
          return true;

        IDataGridItemContainer dataGridItemContainer = row;
        return dataGridItemContainer.IsRecyclingCandidate;
      }
      set
      {
        Row row = this.Row;

        // With no Row the value is dropped; a Row assigned later does not receive it.
        if( row != null )
        {
          IDataGridItemContainer dataGridItemContainer = row;
          dataGridItemContainer.IsRecyclingCandidate = value;
        }
      }
    }

    /// <summary>
    /// Stores the arguments before preparing, so a Row set afterwards through the Row setter is
    /// prepared with them too.
    /// </summary>
    void IDataGridItemContainer.PrepareContainer( DataGridContext dataGridContext, object item )
    {
      m_isPrepared = true;
      m_preparedDataGridContext = dataGridContext;
      m_preparedItem = item;

      this.PrepareChild();
    }

    void IDataGridItemContainer.ClearContainer()
    {
      // Resets the stored state first so a later Row assignment does not prepare the new Row with
      // a stale item.
      m_isPrepared = false;
      m_preparedDataGridContext = null;
      m_preparedItem = null;

      this.ClearChild();
    }

    void IDataGridItemContainer.CleanRecyclingCandidate()
    {
      Row row = this.Row;

      // Nothing to clean when no Row is hosted.
      if( row == null )
        return;

      IDataGridItemContainer dataGridItemContainer = row;
      dataGridItemContainer.CleanRecyclingCandidate();
    }

    void IDataGridItemContainer.ApplySurfaceConfiguration( Xceed.Wpf.DataGrid.Views.Surfaces.SurfaceConfiguration surfaceConfiguration )
    {
      // Setting the flag makes the Row setter reapply this configuration to every later Row.
      m_isSurfaceConfigurationApplied = true;
      m_appliedSurfaceConfiguration = surfaceConfiguration;

      this.ApplySurfaceConfiguration();
    }
  }
}
