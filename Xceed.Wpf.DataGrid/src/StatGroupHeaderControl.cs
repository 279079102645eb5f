/*
 * Group header whose row is a StatRow. It shares the StatRow AutoCreateCells property, which
 * defaults to true here, and binds each created row's AutoCreateCells to the header's own value. A
 * change on the header therefore reaches the row through the binding.
 */
using System.Windows;

namespace Xceed.Wpf.DataGrid
{
  public class StatGroupHeaderControl : RowGroupHeaderControl
  {
    /// <summary>
    /// Reuses the StatRow property through AddOwner, so the header and its row use the same
    /// property with a true default here.
    /// </summary>
    public static readonly DependencyProperty AutoCreateCellsProperty =
      StatRow.AutoCreateCellsProperty.AddOwner( typeof( StatGroupHeaderControl ), new UIPropertyMetadata( true ) );

    public bool AutoCreateCells
    {
      get
      {
        return ( bool )this.GetValue( AutoCreateCellsProperty );
      }
      set
      {
        this.SetValue( AutoCreateCellsProperty, value );
      }
    }

    protected override Row CreateRow()
    {
      return new StatRow();
    }

    protected override void InitializeRow( Row row )
    {
      base.InitializeRow( row );

      StatRow statRow = row as StatRow;

      // Rows of any other type keep their own AutoCreateCells value, because the binding is set
      // only on a StatRow.
      if( statRow != null )
      {
        System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
        binding.Path = new PropertyPath( AutoCreateCellsProperty );
        binding.Source = this;

        System.Windows.Data.BindingOperations.SetBinding( statRow, StatRow.AutoCreateCellsProperty, binding );
      }
    }

    /// <summary>
    /// Looks up the default style under the StatGroupHeaderControl type for the given view.
    /// </summary>
    protected internal override void PrepareDefaultStyleKey( Xceed.Wpf.DataGrid.Views.ViewBase view )
    {
      Xceed.Wpf.DataGrid.Views.ViewBase.SetDefaultStyleKey( this, view, typeof( StatGroupHeaderControl ), FrameworkElement.DefaultStyleKeyProperty );
    }
  }
}
