/*
 * Controls auto-scrolling for a print table view over either a DataGridVirtualizingPanel or a
 * PrintTableViewItemsHost, depending on which constructor built it; the other field stays null.
 * The private helpers pick the DataGridContext, the scroll information and the laid-out containers
 * from whichever source is set. CanScrollRight refuses to scroll right when the fixed-column part
 * of the first laid-out row is wider than the viewport, and otherwise defers to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid.Print
{
  internal class PrintTableViewAutoScroller : AutoScroller
  {
    private readonly DataGridVirtualizingPanel m_itemsPanel;
    private readonly PrintTableViewItemsHost m_itemsHost;

    internal PrintTableViewAutoScroller( ScrollViewer scrollViewer, DataGridVirtualizingPanel printVirtualizingStackPanel )
      : base( scrollViewer )
    {
      m_itemsPanel = printVirtualizingStackPanel;
    }

    internal PrintTableViewAutoScroller( ScrollViewer scrollViewer, PrintTableViewItemsHost itemsHost )
    : base( scrollViewer )
    {
      m_itemsHost = itemsHost;
    }

    /// <summary>
    /// Example: a viewport 600 wide and a first row whose fixed cells are 700 wide returns false;
    /// with fixed width 500 the base check decides.
    /// </summary>
    public override bool CanScrollRight()
    {
      DataGridContext dataGridContext = GetDataGridContext();
      DataGridControl dataGridControl = ( dataGridContext != null ) ? dataGridContext.DataGridControl : null;

      PrintTableView printTableView = dataGridControl?.GetView() as PrintTableView;

      if( printTableView == null )
        return false;

      //In the case of no fixed columns, we can scroll right if there's anything non-visible
      if( printTableView.FixedColumnCount == 0 )
        return base.CanScrollRight();

      IScrollInfo scrollInfo = this.GetScrollInfo();
      if( scrollInfo == null )
        return false;

      double viewPortWidth = scrollInfo.ViewportWidth;

      //Check if the fixed part of the first row is wider than the viewport.
      foreach( UIElement uiElement in this.GetLayoutedContainers() )
      {
        Row row = Row.FromContainer( uiElement );

        if( row != null )
        {
          FixedCellPanel fixedCellPanel = row.CellsHostPanel as FixedCellPanel;

          if( fixedCellPanel == null )
            break;

          double fixedWidth = fixedCellPanel.GetFixedWidth();

          if( fixedWidth <= viewPortWidth )
            break;

          return false;
        }
      }

      return base.CanScrollRight();
    }

    private DataGridContext GetDataGridContext()
    {
      if( m_itemsHost != null )
        return DataGridControl.GetDataGridContext( m_itemsHost );

      if( m_itemsPanel != null )
        return DataGridControl.GetDataGridContext( m_itemsPanel );

      return null;
    }


    private IScrollInfo GetScrollInfo()
    {
      if( m_itemsHost != null )
        return m_itemsHost;

      // A panel that does not implement IScrollInfo yields null, which makes CanScrollRight return
      // false when columns are fixed.
      if( m_itemsPanel != null )
        return m_itemsPanel as IScrollInfo;

      return null;
    }

    private IEnumerable<UIElement> GetLayoutedContainers()
    {
      if( m_itemsHost != null )
        return m_itemsHost.GetLayoutedContainers();

      if( m_itemsPanel != null )
        return m_itemsPanel.Children.Cast<UIElement>();

      return Enumerable.Empty<UIElement>();
    }
  }
}
