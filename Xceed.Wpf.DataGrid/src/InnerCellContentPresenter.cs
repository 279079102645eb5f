/*
 * Gives every TextBlock and TextBlockLite shown inside this presenter text trimming and wrapping
 * taken from the column of the cell it belongs to. The static constructor builds two sealed styles
 * once. Each instance then registers those styles as implicit styles in its own resources, so they
 * reach its descendants.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.DataGrid.Converters;
using System.Windows.Markup;
using System.Windows.Automation.Peers;
using Xceed.Wpf.Controls;
using Xceed.Wpf.DataGrid.Automation;

namespace Xceed.Wpf.DataGrid
{
  public class InnerCellContentPresenter : System.Windows.Controls.ContentPresenter
  {
    private static readonly Style m_sTextBlockStyle;
    private static readonly Style m_sTextBlockLiteStyle;
    /// <summary>
    /// Both styles share the same two bindings. RelativeSource Self resolves against each styled
    /// text element, not against this presenter.
    /// </summary>
    static InnerCellContentPresenter()
    {
      Binding textTrimmingBinding = new Binding();
      // The path reads the element's inherited Cell.ParentCell, then that cell's ParentColumn,
      // then the column's TextTrimming.
      textTrimmingBinding.Path = new PropertyPath( "(0).(1).(2)", Cell.ParentCellProperty, Cell.ParentColumnProperty, ColumnBase.TextTrimmingProperty );
      textTrimmingBinding.Mode = BindingMode.OneWay;
      textTrimmingBinding.RelativeSource = new RelativeSource( RelativeSourceMode.Self );

      Binding textWrappingBinding = new Binding();
      textWrappingBinding.Path = new PropertyPath( "(0).(1).(2)", Cell.ParentCellProperty, Cell.ParentColumnProperty, ColumnBase.TextWrappingProperty );
      textWrappingBinding.Mode = BindingMode.OneWay;
      textWrappingBinding.RelativeSource = new RelativeSource( RelativeSourceMode.Self );

      m_sTextBlockStyle = new Style( typeof( TextBlock ) );
      m_sTextBlockStyle.Setters.Add( new Setter( TextBlock.TextTrimmingProperty, textTrimmingBinding ) );
      m_sTextBlockStyle.Setters.Add( new Setter( TextBlock.TextWrappingProperty, textWrappingBinding ) );
      // Sealing freezes the style so one instance can be shared by every presenter.
      m_sTextBlockStyle.Seal();

      m_sTextBlockLiteStyle = new Style( typeof( TextBlockLite ) );
      m_sTextBlockLiteStyle.Setters.Add( new Setter( TextBlockLite.TextTrimmingProperty, textTrimmingBinding ) );
      m_sTextBlockLiteStyle.Setters.Add( new Setter( TextBlockLite.TextWrappingProperty, textWrappingBinding ) );
      m_sTextBlockLiteStyle.Seal();
    }

    public InnerCellContentPresenter()
    {
      // The resource keys are the types themselves, which makes these implicit styles for all
      // matching descendants.
      this.Resources.Add( typeof( TextBlock ), m_sTextBlockStyle );
      this.Resources.Add( typeof( TextBlockLite ), m_sTextBlockLiteStyle );
    }
  }
}
