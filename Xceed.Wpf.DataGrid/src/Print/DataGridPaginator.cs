/*
 * Paginates a DataGridControl for printing, XPS export and print preview, producing pages lazily
 * and strictly in order as GetPage is called. Page size, imageable area, page range and
 * orientation are set first; the first GetPage call runs InitializePaginator, which freezes those
 * settings until Dispose. GetPage advances a DataGridPageManager one page at a time through
 * GeneratePage. GeneratePage sets the print view's page flags, refreshes the view and wraps it in
 * a DocumentPage sized for the orientation. Each generated page reports progress through
 * ProgressInfo and the Progress event, and in preview mode is also rendered to a bitmap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Printing;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid.Print
{
  public class DataGridPaginator : DocumentPaginator, IDisposable
  {
    /// <summary>
    /// Kept in step with System.Printing.PageOrientation by the PageOrientation property, which
    /// converts both ways and maps any unmatched value to Unknown.
    /// </summary>
    private enum XceedPageOrientation
    {
      Unknown = 0,
      Landscape = 1,
      Portrait = 2,
      ReverseLandscape = 3,
      ReversePortrait = 4
    }

    private Size m_pageSize;
    private readonly DataGridControl m_dataGridControl;
    private Rect m_imageableArea;
    private PageRange m_pageRange;
    private XceedPageOrientation m_pageOrientation;
    private ProgressInfo m_progressInfo;
    private string m_documentTitle;
    private bool m_isPrintPreview;
    private bool m_disposed;

    /// <summary>
    /// Pages in the order GetPage returned them; index 0 is the first page of the range, not page 1
    /// of the document.
    /// </summary>
    private List<DocumentPage> m_documentPages;
    /// <summary>
    /// Filled only when m_isPrintPreview is set, so its indices match m_documentPages only in
    /// preview mode.
    /// </summary>
    private List<RenderTargetBitmap> m_documentPagesBitmap;

    /// <summary>
    /// Counts every page the page manager has produced, including pages before PageRange.PageFrom
    /// that are generated and then dropped.
    /// </summary>
    private int m_generatedPageCount;
    private bool m_endOfDocumentReached;

    /// <summary>
    /// 1-based document page number of the next page GetPage must return; starts at
    /// PageRange.PageFrom.
    /// </summary>
    private int m_pageNumberToPrint;

    private bool m_paginationInProgress;

    private DataGridPageManager m_pageManager;
    private PrintViewBase m_printViewBase;

    /// <summary>
    /// Estimated page counts per direction for progress; -1 means not yet computed, and
    /// InitializePaginator resets them to -1.
    /// </summary>
    private int m_approxFirstDirectionPageCount;
    private int m_approxSecondDirectionPageCount;
    private double m_lastCompletionPercentage;

    private static readonly Size UnSafePageImageableAreaOrigin = new Size( 36d, 36d );

    internal DataGridPaginator( DataGridControl dataGridControl )
    {
      if( dataGridControl == null )
        throw new ArgumentNullException( "dataGridControl" );
      m_dataGridControl = dataGridControl;

      // Default values
      m_pageRange = new PageRange( 1, 0 ); // ALL Pages
      m_pageOrientation = XceedPageOrientation.Portrait;

      m_printViewBase = m_dataGridControl.GetPrintView();
      m_progressInfo = new ProgressInfo( m_printViewBase.ProgressWindowDescription );

      m_documentTitle = String.Empty;
    }

    /// <summary>
    /// False until the last page has been generated; until then PageCount is only the number of
    /// pages returned so far.
    /// </summary>
    public override bool IsPageCountValid
    {
      get
      {
        return m_endOfDocumentReached;
      }
    }

    public override int PageCount
    {
      get
      {
        return ( m_documentPages == null ) ? 0 : m_documentPages.Count;
      }
    }

    public override Size PageSize
    {
      get
      {
        return m_pageSize;
      }
      set
      {
        // m_paginationInProgress is set by InitializePaginator and cleared only by Dispose, so
        // settings cannot change between pages of one pagination.
        if( m_paginationInProgress )
          throw new InvalidOperationException( "An attempt was made to set the page size while pagination is in progress." );
        if( value.Width <= 0d || value.Height <= 0d )
          throw new ArgumentOutOfRangeException( "PageSize", value.ToString(), "The width and the height of the page size must be greater than zero." );
        m_pageSize = value;
      }
    }

    public override IDocumentPaginatorSource Source
    {
      get
      {
        return m_dataGridControl;
      }
    }

    public Rect ImageableArea
    {
      get
      {
        return m_imageableArea;
      }
      set
      {
        if( m_paginationInProgress )
          throw new InvalidOperationException( "An attempt was made to set the imageable area while pagination is in progress." );
        m_imageableArea = value;
      }
    }

    [SuppressMessage( "Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly" )]
    public PageRange PageRange
    {
      get
      {
        return m_pageRange;
      }
      set
      {
        if( m_paginationInProgress )
          throw new InvalidOperationException( "An attempt was made to set a page range while pagination is in progress." );
        m_pageRange = value;
      }
    }

    public PageOrientation PageOrientation
    {
      get
      {
        switch( m_pageOrientation )
        {
          case XceedPageOrientation.Landscape:
            return PageOrientation.Landscape;

          case XceedPageOrientation.Portrait:
            return PageOrientation.Portrait;

          case XceedPageOrientation.ReverseLandscape:
            return PageOrientation.ReverseLandscape;

          case XceedPageOrientation.ReversePortrait:
            return PageOrientation.ReversePortrait;

          case XceedPageOrientation.Unknown:
          default:
            return PageOrientation.Unknown;
        }
      }
      set
      {
        switch( value )
        {
          case PageOrientation.Landscape:
            m_pageOrientation = XceedPageOrientation.Landscape;
            break;

          case PageOrientation.Portrait:
            m_pageOrientation = XceedPageOrientation.Portrait;
            break;

          case PageOrientation.ReverseLandscape:
            m_pageOrientation = XceedPageOrientation.ReverseLandscape;
            break;

          case PageOrientation.ReversePortrait:
            m_pageOrientation = XceedPageOrientation.ReversePortrait;
            break;

          case PageOrientation.Unknown:
          default:
            m_pageOrientation = XceedPageOrientation.Unknown;
            break;
        }
      }
    }

    public ProgressInfo ProgressInfo
    {
      get
      {
        return m_progressInfo;
      }
    }

    internal string DocumentTitle
    {
      get
      {
        return m_documentTitle;
      }
      set
      {
        m_documentTitle = value;
      }
    }

    internal bool IsPrintPreview
    {
      get
      {
        return m_isPrintPreview;
      }
      set
      {
        m_isPrintPreview = value;
      }
    }

    private bool IsDisposed
    {
      get
      {
        return m_disposed;
      }
    }

    public event EventHandler<ProgressEventArgs> Progress;

    protected void OnProgress( ProgressEventArgs e )
    {
      EventHandler<ProgressEventArgs> handler = this.Progress;
      if( handler != null )
        handler( this, e );
    }

    /// <summary>
    /// Initialize the DataGridPaginator using the PrintDialog settings.
    /// </summary>
    public void InitializeSettings( PrintDialog printDialog )
    {
      // Without FullTrust, the fallback uses only the dialog's printable area, fixed margins and
      // Unknown orientation.
      if( m_paginationInProgress )
        throw new InvalidOperationException( "An attempt was made to initialize the paginator settings while pagination is in progress." );

      // To get the actual printer settings
      // we first need to ensure we have the required permissions.
      try
      {
        new NamedPermissionSet( "FullTrust" ).Demand();
        InitializeSettingsFromDialog( printDialog );
      }
      catch( SecurityException )
      {
        SafeInitializeSettings( printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight );
      }
    }

    public void InitializeSettings( PrintQueue printQueue )
    {
      this.InitializeSettings( printQueue, null );
    }

    public void InitializeSettings( PrintQueue printQueue, PrintTicket printTicket )
    {
      if( m_paginationInProgress )
        throw new InvalidOperationException( "An attempt was made to initialize the paginator settings while pagination is in progress." );
      new NamedPermissionSet( "FullTrust" ).Demand();

      // A caller-supplied ticket wins; otherwise the queue's default ticket is used, and having
      // neither is an error.
      printTicket = ( printTicket ?? PrintHelper.GetDefaultPrintTicket( printQueue ) );
      if( printTicket == null )
        throw new InvalidOperationException( "No PrintTicket available." );

      // Goes through the PageSize setter, so a ticket giving a zero or negative size throws here.
      this.PageSize = PrintHelper.GetPageSize( printTicket );
      this.ImageableArea = PrintHelper.GetImageableArea( printQueue, printTicket );
      this.PageOrientation = PrintHelper.GetPageOrientation( printTicket );
    }

    [SuppressMessage( "Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", MessageId = "0#" )]
    public override DocumentPage GetPage( int pageIndex )
    {
      if( this.IsDisposed )
        return DocumentPage.Missing;

      if( this.PageSize.Width <= 0d || this.PageSize.Height <= 0d )
        throw new InvalidOperationException( "The width and height of the page must be greater than zero." );

      // The first call builds the page manager and freezes the settings.
      if( m_documentPages == null )
        this.InitializePaginator();

      //Make sure after InitializePaginator, that we are not disposed.
      if( this.IsDisposed )
        return DocumentPage.Missing;

      DocumentPage documentPage = null;
      if( pageIndex < m_documentPages.Count )
        return m_documentPages[ pageIndex ];

      // Pages before m_pageNumberToPrint are generated only to move the page manager forward and
      // are dropped; only the last one produced is returned.
      while( ( m_pageNumberToPrint > m_generatedPageCount ) && ( m_endOfDocumentReached == false ) )
      {
        documentPage = this.GeneratePage( m_generatedPageCount + 1 );

        // A Missing page is returned without being stored, and the counters stay unchanged.
        if( documentPage == DocumentPage.Missing )
          return documentPage;

        m_generatedPageCount++;
      }

      // Reached when the range starts past the end of the document, e.g. PageFrom 5 on a 3-page
      // grid.
      if( ( m_endOfDocumentReached == true ) && ( m_pageNumberToPrint > m_generatedPageCount ) )
        throw new InvalidOperationException( "No pages to print were found. This can occur if an invalid page range was specified." );

      m_documentPages.Add( documentPage );

      if( m_isPrintPreview )
      {
        // At 96 DPI one pixel equals one device-independent unit, so the bitmap matches the
        // oriented page size, truncated to whole pixels.
        RenderTargetBitmap rtb = new RenderTargetBitmap( ( int )documentPage.Size.Width, ( int )documentPage.Size.Height, 96d, 96d, PixelFormats.Default );
        rtb.Render( documentPage.Visual );
        m_documentPagesBitmap.Add( rtb );
      }

      m_pageNumberToPrint += 1;

      return documentPage;
    }

    public RenderTargetBitmap GetPageBitmap( int pageIndex )
    {
      // Bitmaps exist only in preview mode; otherwise the list is empty and every index throws.
      if( m_documentPages == null || pageIndex >= m_documentPagesBitmap.Count )
        throw new InvalidOperationException( "No pages to preview were found. This can occur if an invalid page range or index was specified." );
      return m_documentPagesBitmap[ pageIndex ];
    }

    /// <summary>
    /// Returns the DocumentTitle of the current paginator.
    /// </summary>
    /// <returns>The DocumentTitle</returns>
    public override string ToString()
    {
      return m_documentTitle;
    }

    /// <summary>
    /// Gets the size of the current page, applying the PageOrientation if necessary.
    /// </summary>
    /// <returns>The current page size</returns>
    internal Size GetOrientedPageSize()
    {
      // Landscape orientations swap width and height, e.g. 816 x 1056 becomes 1056 x 816.
      Size originatedPageSize = this.PageSize;

      if( m_pageOrientation == XceedPageOrientation.Landscape || m_pageOrientation == XceedPageOrientation.ReverseLandscape )
      {
        return new Size( originatedPageSize.Height, originatedPageSize.Width );
      }

      return originatedPageSize;
    }

    /// <summary>
    /// Gets the ImageableArea, applying the PageOrientation if necessary.
    /// </summary>
    /// <returns>The current imageable area</returns>
    internal Rect GetOrientedImageableArea()
    {
      // Example, page 816 x 1056, area (20, 30, 760, 990). Landscape gives (30, 20, 990, 760).
      // ReverseLandscape then measures from the far edges of the 1056 x 816 oriented page. X
      // becomes 1056 - (30 + 990) = 36, and Y becomes 816 - (20 + 760) = 36.
      Rect originatedImageableArea = this.ImageableArea;
      Rect retVal = originatedImageableArea;

      // In Landscape apply an X<->Y inversion
      if( m_pageOrientation == XceedPageOrientation.Landscape || m_pageOrientation == XceedPageOrientation.ReverseLandscape )
      {
        retVal.X = originatedImageableArea.Y;
        retVal.Y = originatedImageableArea.X;
        retVal.Width = originatedImageableArea.Height;
        retVal.Height = originatedImageableArea.Width;
      }

      // In reverse orientation, Xs and Ys become (PageWidth - ImageableArea.Right) and (PageSize.Height - ImageableArea.Bottom )
      if( m_pageOrientation == XceedPageOrientation.ReverseLandscape || m_pageOrientation == XceedPageOrientation.ReversePortrait )
      {
        Size pageSize = this.GetOrientedPageSize();
        retVal.X = pageSize.Width - ( retVal.X + retVal.Width );
        retVal.Y = pageSize.Height - ( retVal.Y + retVal.Height );
      }

      return retVal;
    }

    /// <summary>
    /// Estimates progress as pages generated over an estimated total. The per-direction totals are
    /// first taken as ceil(extent / viewport) and raised if the page manager's position goes past
    /// them. Example: extents 2500 and 800, viewports 1000 and 800 give 3 x 1 = 3 pages; a linear
    /// position of 2 gives 66.7%. The result is clamped to 100 and never falls below the last
    /// reported value.
    /// </summary>
    private double CalculateCompletion()
    {
      // Once finished, disposed or in error, progress is full, so the page manager is not queried.
      if( m_endOfDocumentReached || this.IsDisposed || m_pageManager.IsInError )
        return 100d;

      // Scroll Extent should remain stable during print preparation.
      double firstDimensionExtentSize = m_pageManager.GetFirstDirectionExtentDimension();
      double firstDimensionViewportSize = m_pageManager.GetFirstDirectionViewportDimension();
      double secondDimensionExtentSize = m_pageManager.GetSecondDirectionExtentDimension();
      double secondDimensionViewportSize = m_pageManager.GetSecondDirectionViewportDimension();

      if( m_approxFirstDirectionPageCount == -1 )
        m_approxFirstDirectionPageCount = Convert.ToInt32( Math.Ceiling( firstDimensionExtentSize / firstDimensionViewportSize ) );

      if( m_approxSecondDirectionPageCount == -1 )
        m_approxSecondDirectionPageCount = Convert.ToInt32( Math.Ceiling( secondDimensionExtentSize / secondDimensionViewportSize ) );

      int firstDimensionPageCount = m_pageManager.GetFirstDirectionPosition() + 1;
      int secondDimensionPageCount = m_pageManager.GetSecondDirectionPosition() + 1;

      m_approxFirstDirectionPageCount = Math.Max( m_approxFirstDirectionPageCount, firstDimensionPageCount );
      m_approxSecondDirectionPageCount = Math.Max( m_approxSecondDirectionPageCount, secondDimensionPageCount );

      //Should be exact, but may be slightly off.
      double totalPageCount = Convert.ToDouble( m_approxFirstDirectionPageCount * m_approxSecondDirectionPageCount );
      if( m_pageRange.PageTo > 0 )
        totalPageCount = Math.Min( totalPageCount, m_pageRange.PageTo );

      double completion = 0d;
      double pageCount = Convert.ToDouble( m_pageManager.GetLinearPosition() );

      if( pageCount > 0 )
      {
        // Equivalent to pageCount / totalPageCount * 100; pageCount is checked above so zero
        // leaves completion at 0.
        completion = ( 1d / ( totalPageCount / pageCount ) ) * 100d;

        if( completion > 100d )
          completion = 100d;
      }

      completion = Math.Max( m_lastCompletionPercentage, completion );
      m_lastCompletionPercentage = completion;

      return completion;
    }

    private void InitializePaginator()
    {
      // From here on the settings setters and InitializeSettings throw until Dispose.
      m_paginationInProgress = true;

      m_documentPages = new List<DocumentPage>();
      m_documentPagesBitmap = new List<RenderTargetBitmap>();

      m_generatedPageCount = 0;
      m_pageNumberToPrint = m_pageRange.PageFrom;

      m_approxFirstDirectionPageCount = -1;
      m_approxSecondDirectionPageCount = -1;
      m_lastCompletionPercentage = 0d;

      m_pageManager = new DataGridPageManager( m_dataGridControl, m_printViewBase, this );

      m_pageManager.Initialize();
    }

    private void SafeInitializeSettings( double printableAreaWidth, double printableAreaHeight )
    {
      this.PageSize = new Size( printableAreaWidth, printableAreaHeight );
      // The page is inset by the fixed 36-unit origin on every side, e.g. printable 816 x 1056
      // gives (36, 36, 744, 984).
      this.ImageableArea = new Rect( UnSafePageImageableAreaOrigin.Width, UnSafePageImageableAreaOrigin.Height, printableAreaWidth - ( UnSafePageImageableAreaOrigin.Width * 2d ), printableAreaHeight - ( UnSafePageImageableAreaOrigin.Height * 2d ) );
      this.PageOrientation = PageOrientation.Unknown;
    }

    /// <summary>
    /// The page manager starts on the first page after Initialize, so only later calls move it
    /// forward. pageNumber is the absolute document page number, which is why it is compared
    /// directly with PageFrom and PageTo.
    /// </summary>
    private DocumentPage GeneratePage( int pageNumber )
    {
      if( this.IsDisposed )
        return DocumentPage.Missing;

      if( m_generatedPageCount > 0 && !m_pageManager.IsInError )
      {
        bool hasMorePage = m_pageManager.MoveNextPage();

        // The end flag is normally set on the previous call when HasMorePage is false, so running
        // out of pages without an error breaks that rule.
        if( !hasMorePage && !m_pageManager.IsInError )
          throw new DataGridInternalException( "The document should have been flagged as complete in the previous pass." );
      }

      if( this.IsDisposed )
        return DocumentPage.Missing;

      // These flags let the print view decide what the page shows, such as content for the first
      // or last page.
      m_printViewBase.CurrentPageNumber = pageNumber;
      m_printViewBase.IsPrintingFirstPage = ( m_pageRange.PageFrom == pageNumber );

      if( ( pageNumber == m_pageRange.PageTo ) || ( !m_pageManager.HasMorePage() ) )
      {
        m_endOfDocumentReached = true;
        m_printViewBase.IsPrintingLastPage = true;
      }
      else
      {
        m_printViewBase.IsPrintingLastPage = false;
      }

      m_pageManager.RefreshView();

      // RefreshView can end in error or disposal; marking the end stops GetPage's generation loop.
      if( this.IsDisposed || m_pageManager.IsInError )
      {
        m_endOfDocumentReached = true;
        return DocumentPage.Missing;
      }

      // The page manager's view is the page visual; the bleed box is left empty, and the oriented
      // imageable area is the content box.
      DocumentPage page = new DocumentPage( m_pageManager.View, this.GetOrientedPageSize(), Rect.Empty, this.GetOrientedImageableArea() );

      double completionPercentage = CalculateCompletion();

      m_progressInfo.SetPercentCompleted( completionPercentage );
      m_progressInfo.SetCurrentPageNumber( pageNumber );

      this.OnProgress( new ProgressEventArgs( m_progressInfo ) );

      return page;
    }

    private void InitializeSettingsFromDialog( PrintDialog printDialog )
    {
      this.InitializeSettings( printDialog.PrintQueue, printDialog.PrintTicket );
    }

    /// <summary>
    /// Marks the paginator disposed, so later GetPage calls return Missing, and releases the page
    /// manager. It resets the print view and progress state, and unfreezes the settings; PageCount
    /// reads 0 afterwards.
    /// </summary>
    void IDisposable.Dispose()
    {
      if( m_disposed )
        return;

      m_disposed = true;

      if( m_pageManager != null )
      {
        m_pageManager.Dispose();
        m_pageManager = null;
      }

      m_documentPages = null;

      if( m_printViewBase != null )
        m_printViewBase.CurrentPageNumber = 0;

      if( m_progressInfo != null )
      {
        m_progressInfo.SetCurrentPageNumber( 0 );
        m_progressInfo.SetPercentCompleted( 0d );
      }

      m_paginationInProgress = false;
    }
  }
}
