/*
 * Lays out a cell's content presenter and an optional label presenter, side by side or with the
 * label collapsed. Placement, spacing and the label flag reach the panel through one-way bindings
 * to the templated parent's StatCell properties, attached in EndInit. GetChildrenTemplateParts
 * must run before layout so the two named presenters are cached; until then measure returns the
 * current DesiredSize and arrange returns finalSize untouched. Changes to placement or spacing
 * invalidate measure. Arrange reuses the children's DesiredSize from the last measure pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.DataGrid.Converters;


namespace Xceed.Wpf.DataGrid
{
  [TemplatePart( Name = "PART_CellLabelPresenter", Type = typeof( ContentPresenter ) )]
  [TemplatePart( Name = "PART_LabeledCellContentPresenter", Type = typeof( ContentPresenter ) )]
  public class LabeledCellPanel : Panel
  {
    #region HasLabel Property

    /// <summary>
    /// Bound in EndInit to StatCell.Label through NullToBooleanConverter. Within this panel it only
    /// decides whether LabelSpacing is counted; whether a label is laid out at all depends on
    /// m_hasLabelPresenter.
    /// </summary>
    public static readonly DependencyProperty HasLabelProperty = 
      DependencyProperty.Register( 
      "HasLabel", 
      typeof( bool ), 
      typeof( LabeledCellPanel ), 
      new PropertyMetadata( false ) );

    public bool HasLabel
    {
      get
      {
        return ( bool )this.GetValue( LabeledCellPanel.HasLabelProperty );
      }
      set
      {
        this.SetValue( LabeledCellPanel.HasLabelProperty, value );
      }
    }

    #endregion HasLabel Property

    #region LabelPlacement Property

    public static readonly DependencyProperty LabelPlacementProperty =
      DependencyProperty.Register(
      "LabelPlacement",
      typeof( CellLabelPlacement ),
      typeof( LabeledCellPanel ),
      new PropertyMetadata( CellLabelPlacement.Left, OnLabelPlacementChanged ) );

    public CellLabelPlacement LabelPlacement
    {
      get
      {
        return ( CellLabelPlacement )this.GetValue( LabeledCellPanel.LabelPlacementProperty );
      }
      set
      {
        this.SetValue( LabeledCellPanel.LabelPlacementProperty, value );
      }
    }

    /// <summary>
    /// Placement decides which child is measured first and how width is split, so a new measure
    /// pass is needed.
    /// </summary>
    private static void OnLabelPlacementChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      LabeledCellPanel lcp = sender as LabeledCellPanel;
      if( lcp == null )
        return;

      lcp.InvalidateMeasure();
    }

    #endregion LabelPlacement Property

    #region LabelSpacing Property

    public static readonly DependencyProperty LabelSpacingProperty =
      DependencyProperty.Register(
      "LabelSpacing",
      typeof( double ),
      typeof( LabeledCellPanel ),
      new PropertyMetadata( 2.0, OnLabelSpacingChanged ) );

    public double LabelSpacing
    {
      get
      {
        return ( double )this.GetValue( LabeledCellPanel.LabelSpacingProperty );
      }
      set
      {
        this.SetValue( LabeledCellPanel.LabelSpacingProperty, value );
      }
    }

    /// <summary>
    /// Spacing enters both the measured and the arranged widths, so the panel is measured again.
    /// </summary>
    private static void OnLabelSpacingChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      LabeledCellPanel lcp = sender as LabeledCellPanel;
      if( lcp == null )
        return;

      lcp.InvalidateMeasure();
    }

    #endregion LabelSpacing Property

    #region PRIVATE STATIC BINDING PROPERTIES

    /// <summary>
    /// These bindings are created once and shared by every panel, which attaches them in EndInit.
    /// </summary>
    private static Binding m_sHasLabelBinding;
    private static Binding m_sLabelPlacementBinding;
    private static Binding m_sLabelSpacingBinding;

    #endregion

    /// <summary>
    /// All three bindings use TemplatedParent, so they resolve only when the panel sits inside a
    /// control template whose owner exposes the StatCell label properties.
    /// </summary>
    static LabeledCellPanel()
    {
      m_sHasLabelBinding = new Binding();
      m_sHasLabelBinding.RelativeSource = RelativeSource.TemplatedParent ;
      m_sHasLabelBinding.Mode = BindingMode.OneWay;
      m_sHasLabelBinding.Converter = new NullToBooleanConverter();
      m_sHasLabelBinding.ConverterParameter = false ;
      m_sHasLabelBinding.Path = new PropertyPath( StatCell.LabelProperty );

      m_sLabelPlacementBinding = new Binding();
      m_sLabelPlacementBinding.RelativeSource = RelativeSource.TemplatedParent;
      m_sLabelPlacementBinding.Mode = BindingMode.OneWay;
      m_sLabelPlacementBinding.Path = new PropertyPath( StatCell.LabelPlacementProperty );

      m_sLabelSpacingBinding = new Binding();
      m_sLabelSpacingBinding.RelativeSource = RelativeSource.TemplatedParent;
      m_sLabelSpacingBinding.Mode = BindingMode.OneWay;
      m_sLabelSpacingBinding.Path = new PropertyPath( StatCell.LabelSpacingProperty );
    }


    #region PRIVATE MEMBERS

    private System.Windows.Controls.ContentPresenter m_cellLabelPresenter;
    private System.Windows.Controls.ContentPresenter m_cellContentPresenter;
    /// <summary>
    /// Cached result of finding the label part. When false, placement is ignored and the content
    /// takes the whole panel.
    /// </summary>
    private bool m_hasLabelPresenter;
    #endregion

    #region Public Methods

    /// <summary>
    /// The bindings are attached only here, so a panel created without the BeginInit/EndInit
    /// sequence keeps the local defaults: no label, Left, spacing 2.
    /// </summary>
    public override void EndInit()
    {
      base.EndInit();

      BindingOperations.SetBinding( this, LabeledCellPanel.HasLabelProperty, m_sHasLabelBinding );
      BindingOperations.SetBinding( this, LabeledCellPanel.LabelPlacementProperty, m_sLabelPlacementBinding );
      BindingOperations.SetBinding( this, LabeledCellPanel.LabelSpacingProperty, m_sLabelSpacingBinding );
    }

    #endregion

    #region METHOD OVERRIDES

    protected override Size MeasureOverride( Size availableSize )
    {
      // Without the content part, for example before GetChildrenTemplateParts runs, no child is
      // measured.
      if( m_cellContentPresenter == null )
        return this.DesiredSize;

      double width = 0;
      double height = 0;

      if( m_hasLabelPresenter )
      {
        switch( this.LabelPlacement )
        {
          case CellLabelPlacement.Left:
          {
            //Measure the label
            m_cellLabelPresenter.Measure( availableSize );
            width = m_cellLabelPresenter.DesiredSize.Width;
            height = m_cellLabelPresenter.DesiredSize.Height;

            //Measure the cell content with what remaining space
            //there is after deducting the label's and spacing's width (if any).
            var labelSpacing = this.HasLabel ? LabelSpacing : 0;
            // Left: the label is measured first with the full space, and the content gets the
            // remainder. With 200 available, a label 50 wide and spacing 2, the content is
            // measured against 148, clamped to 0 when negative.
            var contentWidth = Math.Max( 0, availableSize.Width - width - labelSpacing );
            m_cellContentPresenter.Measure( new Size( contentWidth, availableSize.Height ) );

            // Continuing the example, content wanting 100 gives min(200, 50 + 100 + 2) = 152. With
            // infinite available width, the plain sum is returned.
            width = Math.Min( availableSize.Width, width + m_cellContentPresenter.DesiredSize.Width + labelSpacing );
            height = Math.Max( height, m_cellContentPresenter.DesiredSize.Height );
            break;
          }
          case CellLabelPlacement.Right:
          {
            //Measure the cell content
            m_cellContentPresenter.Measure( availableSize );
            width = m_cellContentPresenter.DesiredSize.Width;
            height = m_cellContentPresenter.DesiredSize.Height;

            //Then measure the label with what remaining space
            //there is after deducting the content's and spacing's width (if any).
            var labelSpacing = this.HasLabel ? LabelSpacing : 0;
            // Right mirrors Left: the content takes its size first, and the label is measured
            // against what is left after the spacing.
            var contentWidth = Math.Max( 0, availableSize.Width - width - labelSpacing );
            m_cellLabelPresenter.Measure( new Size( contentWidth, availableSize.Height ) );

            width = Math.Min( availableSize.Width, width + m_cellLabelPresenter.DesiredSize.Width + labelSpacing );
            height = Math.Max( height, m_cellLabelPresenter.DesiredSize.Height );
            break;
          }
          // The label is measured at zero size, so the panel's size comes from the content alone.
          case CellLabelPlacement.PreviousCell:
          case CellLabelPlacement.FollowingCell:
          {
            //Do not measure the label...
            m_cellLabelPresenter.Measure( new Size( 0, 0 ) );

            //Measure the cell content
            m_cellContentPresenter.Measure( availableSize );
            width = m_cellContentPresenter.DesiredSize.Width;
            height = m_cellContentPresenter.DesiredSize.Height;
            break;
          }
        }
      }
      else
      {
        m_cellContentPresenter.Measure( availableSize );
        width = m_cellContentPresenter.DesiredSize.Width;
        height = m_cellContentPresenter.DesiredSize.Height;
      }

      return new Size( width, height );
    }

    protected override Size ArrangeOverride( Size finalSize )
    {
      if( m_cellContentPresenter == null )
        return finalSize;

      // The name notwithstanding, this is the content presenter's desired size.
      Size headerDesiredSize = m_cellContentPresenter.DesiredSize;

      if( m_hasLabelPresenter )
      {
        Size labelDesiredSize = m_cellLabelPresenter.DesiredSize;
        // Both children get the full height, which is never less than finalSize.Height or either
        // child's desired height.
        double maxHeight = Math.Max( finalSize.Height, Math.Max( labelDesiredSize.Height, headerDesiredSize.Height ) );
        double labelSpacing = this.HasLabel ? LabelSpacing : 0;

        switch( this.LabelPlacement )
        {
          case CellLabelPlacement.Left:
          {
            //Arrange the label
            Rect rct = new Rect( new Size( labelDesiredSize.Width, maxHeight ) );
            m_cellLabelPresenter.Arrange( rct );

            //Arrange the cell content
            rct.X = rct.Width + labelSpacing;
            // The content starts after the label and the spacing and fills the rest, but never
            // gets less than its desired width. With finalSize 152, label 50 and spacing 2, X = 52
            // and the width is max(100, 100) = 100.
            rct.Width = Math.Max( headerDesiredSize.Width, finalSize.Width - rct.X );
            m_cellContentPresenter.Arrange( rct );

            break;
          }
          case CellLabelPlacement.Right:
          {
            // A zero-width label is laid out as absent: the content gets the whole width and no
            // spacing is inserted.
            if( labelDesiredSize.Width > 0 )
            {
              //Arrange the cell content
              Rect rctCHP = new Rect( new Size( headerDesiredSize.Width, maxHeight ) );
              m_cellContentPresenter.Arrange( rctCHP );

              //Arrange the label
              rctCHP.X = rctCHP.Width + labelSpacing;
              // The label fills whatever width remains past the content and the spacing, but never
              // less than its own desired width.
              rctCHP.Width = Math.Max( labelDesiredSize.Width, finalSize.Width - rctCHP.X );
              m_cellLabelPresenter.Arrange( rctCHP );
            }
            else
            {
              //Do not arrange the label
              Rect rctZeroLabel = new Rect( new Size( 0, maxHeight ) );
              m_cellLabelPresenter.Arrange( rctZeroLabel );

              //Arrange the cell content
              rctZeroLabel.Width = Math.Max( headerDesiredSize.Width, finalSize.Width );
              m_cellContentPresenter.Arrange( rctZeroLabel );
            }
            break;
          }
          case CellLabelPlacement.PreviousCell:
          case CellLabelPlacement.FollowingCell:
          {
            //Do not arrange the label
            Rect rctZeroLabel = new Rect( new Size( 0, maxHeight ) );
            // The label is arranged with zero width, so it is collapsed in place.
            m_cellLabelPresenter.Arrange( rctZeroLabel );

            //Arrange the cell content
            rctZeroLabel.Width = Math.Max( headerDesiredSize.Width, finalSize.Width );
            m_cellContentPresenter.Arrange( rctZeroLabel );
            break;
          }
        }
      }
      else
      {
        // With no label part, the content gets the whole area, enlarged to its desired size if
        // that is bigger.
        Rect rct = new Rect( new Size( Math.Max( finalSize.Width, headerDesiredSize.Width ), Math.Max( finalSize.Height, headerDesiredSize.Height ) ) );
        m_cellContentPresenter.Arrange( rct );
      }

      // The panel reports finalSize even when a child was arranged wider than it.
      return finalSize;
    }

    #endregion 

    /// <summary>
    /// FindName searches the panel's name scope. When the label part is missing, the panel lays out
    /// the content alone, and when the content part is missing, layout does nothing.
    /// </summary>
    internal void GetChildrenTemplateParts()
    {
      m_cellLabelPresenter = this.FindName( "PART_CellLabelPresenter" ) as ContentPresenter;
      m_cellContentPresenter = this.FindName( "PART_LabeledCellContentPresenter" ) as ContentPresenter;
      m_hasLabelPresenter = m_cellLabelPresenter != null;
    } 
  }
}
