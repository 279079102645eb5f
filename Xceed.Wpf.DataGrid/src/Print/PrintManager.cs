/*
 * Prints or exports a DataGridControl to XPS through its DataGridPaginator, passing paginator
 * progress to a caller callback. Print shows a PrintDialog, optionally after merging a caller
 * PrintTicket into the queue's ticket, then configures the paginator from the dialog and prints.
 * ExportToXps configures the paginator directly and serializes it asynchronously into an XPS
 * package on the given stream. It optionally shows a modal progress window and pumps the
 * dispatcher until a completion handler sets m_writingCompleted. The handlers record cancellation
 * in m_jobCanceled, whose negation is each operation's result; Dispose resets this shared instance
 * state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Markup;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid.Print
{
  internal partial class PrintManager : IDisposable
  {
    /// <summary>
    /// The dialog has already been shown by the caller, so this goes straight to printing with its
    /// settings.
    /// </summary>
    internal bool PrintFromPreview( DataGridControl dataGridControl, PrintDialog printDialog, string documentTitle, bool userPageRangeEnabled, EventHandler<ProgressEventArgs> progressCallback, bool showProgressWindow )
    {
      return this.Print( dataGridControl, printDialog, documentTitle, userPageRangeEnabled, progressCallback, showProgressWindow );
    }

    internal bool Print( DataGridControl dataGridControl, string documentTitle, bool userPageRangeEnabled, EventHandler<ProgressEventArgs> progressCallback, bool showProgressWindow, PrintTicket printTicket )
    {
      m_writingCompleted = false;
      m_userProgressCallback = progressCallback;

      PrintDialog printDialog = new PrintDialog();
      printDialog.UserPageRangeEnabled = userPageRangeEnabled;

      // The caller's ticket is merged into the queue's current or default ticket, and the merged
      // ticket is given to the dialog only when the merge succeeds.
      if( printTicket != null )
      {
        PrintQueue printQueue = PrintHelper.GetPrintQueue( printDialog );
        PrintTicket originalPrintTicket = ( PrintHelper.GetPrintTicket( printQueue ) ?? PrintHelper.GetDefaultPrintTicket( printQueue ) );

        if( PrintHelper.MergePrintTicket( printQueue, originalPrintTicket, printTicket ) )
        {
          PrintTicket newPrintTicket = PrintHelper.GetPrintTicket( printQueue );
          if( newPrintTicket != null )
            printDialog.PrintTicket = newPrintTicket;
        }
      }

      // A dialog closed without confirming (false or null) prints nothing and reports false.
      bool printComplete = printDialog.ShowDialog().GetValueOrDefault( false );

      if( !printComplete )
        return false;

      this.Print( dataGridControl, printDialog, documentTitle, userPageRangeEnabled, progressCallback, showProgressWindow );

      return !m_jobCanceled;
    }

    private bool Print( DataGridControl dataGridControl, PrintDialog printDialog, string documentTitle, bool userPageRangeEnabled, EventHandler<ProgressEventArgs> progressCallback, bool showProgressWindow )
    {
      m_writingCompleted = false;
      m_userProgressCallback = progressCallback;

      // The using block disposes the paginator even on failure, which clears its pagination state
      // and unfreezes its settings.
      using( DataGridPaginator paginator = ( ( IDocumentPaginatorSource )dataGridControl ).DocumentPaginator as DataGridPaginator )
      {
        paginator.InitializeSettings( printDialog );

        // The dialog's range replaces the paginator's only when the user chose specific pages;
        // otherwise the existing range stays.
        if( printDialog.UserPageRangeEnabled && ( printDialog.PageRangeSelection == PageRangeSelection.UserPages ) )
          paginator.PageRange = printDialog.PageRange;

        paginator.DocumentTitle = documentTitle;

        EventHandler<ProgressEventArgs> progressEventHandler = new EventHandler<ProgressEventArgs>( this.pagination_Progress );

        paginator.Progress += progressEventHandler;

        try
        {
          new System.Security.NamedPermissionSet( "FullTrust" ).Demand();
          PrintWithFullTrust( dataGridControl, paginator, printDialog, userPageRangeEnabled, showProgressWindow );
        }
        catch( System.Security.SecurityException )
        {
          try
          {
            // Without FullTrust, the dialog prints the paginator directly, and a
            // PrintSystemException from this call does not propagate.
            printDialog.PrintDocument( paginator, documentTitle );
          }
          catch( System.Printing.PrintSystemException )
          {
            //eat the "Job Canceled" exception
          }
        }
        finally
        {
          // Detached in finally so the paginator does not keep calling this manager after the job.
          paginator.Progress -= progressEventHandler;
        }
      }

      return !m_jobCanceled;
    }

    private void xpsDocumentWriter_WritingPrintTicketRequired( object sender, WritingPrintTicketRequiredEventArgs e )
    {
      // Gives each print ticket request the ticket held in m_currentPrintTicket, which
      // ClearPrintTicket sets to null.
      e.CurrentPrintTicket = m_currentPrintTicket;
    }

    [SuppressMessage( "Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods" )]
    internal bool ExportToXps( DataGridControl dataGridControl, System.IO.Stream stream, Size pageSize, Rect imageableArea, PageRange pageRange, System.IO.Packaging.CompressionOption compressionOption, EventHandler<ProgressEventArgs> progressCallback, bool showProgressWindow, bool printPreview )
    {
      new System.Security.NamedPermissionSet( "FullTrust" ).Demand();
      m_writingCompleted = false;
      m_userProgressCallback = progressCallback;

      using( DataGridPaginator paginator = ( ( IDocumentPaginatorSource )dataGridControl ).DocumentPaginator as DataGridPaginator )
      {
        paginator.PageSize = pageSize;
        paginator.ImageableArea = imageableArea;
        // Unknown orientation makes the oriented page size and imageable area equal to the values
        // passed in.
        paginator.PageOrientation = PageOrientation.Unknown;
        paginator.PageRange = pageRange;
        paginator.IsPrintPreview = printPreview;

        EventHandler<ProgressEventArgs> progressEventHandler = new EventHandler<ProgressEventArgs>( pagination_Progress );
        paginator.Progress += progressEventHandler;

        try
        {
          using( System.IO.Packaging.Package package = System.IO.Packaging.Package.Open( stream, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite ) )
          {
            using( XpsDocument xpsDocument = new XpsDocument( package, compressionOption ) )
            {
              XpsSerializationManagerAsync xpsSerialization = new XpsSerializationManagerAsync( new XpsPackagingPolicy( xpsDocument ), false );
              // Stored so pagination_Progress can cancel serialization when the caller's callback
              // sets Cancel.
              m_cancelWritingHandler = new CancelWritingHandler( xpsSerialization.CancelAsync );

              xpsSerialization.XpsSerializationCompleted += new XpsSerializationCompletedEventHandler( this.XpsSerializationManagerAsync_XpsSerializationCompleted );

              // We use a window for the time being since ProgressStyle seems to be deprecated.
              m_progressWindow = showProgressWindow ? CreateProgressWindow( paginator.ProgressInfo, dataGridControl ) : null;

              // Starts asynchronous serialization; completion arrives through
              // XpsSerializationCompleted.
              xpsSerialization.SaveAsXaml( paginator );

              if( ( m_progressWindow != null ) && ( !m_writingCompleted ) )
              {
                bool? result = m_progressWindow.ShowDialog();

                // The completion handler closes the window with DialogResult true, so any other
                // close, such as the user closing it, cancels the export.
                if( ( result.GetValueOrDefault() != true ) || !result.HasValue )
                  xpsSerialization.CancelAsync();
              }

              // Pumping the dispatcher lets asynchronous serialization and the progress window
              // run. The package and document are disposed only after the completion handler sets
              // the flag.
              while( !m_writingCompleted )
                Xceed.Utils.Wpf.DispatcherHelper.DoEvents( System.Windows.Threading.DispatcherPriority.Background ); //Renders the application so progress window can actually show.
            }
          }
        }
        finally
        {
          paginator.Progress -= progressEventHandler;
        }
      }

      return !m_jobCanceled;
    }

    private delegate void CancelWritingHandler();
    private CancelWritingHandler m_cancelWritingHandler;

    /// <summary>
    /// Forwards progress only when a callback exists. A Cancel set by the callback reaches the
    /// serializer only if m_cancelWritingHandler is set, which in this code happens only in
    /// ExportToXps.
    /// </summary>
    private void pagination_Progress( object sender, ProgressEventArgs e )
    {
      //Use callback
      if( m_userProgressCallback != null )
      {
        m_userProgressCallback( sender, e );
        if( e.Cancel && m_cancelWritingHandler != null )
          m_cancelWritingHandler();
      }
    }

    private void xpsDocumentWriter_WritingCancelled( object sender, WritingCancelledEventArgs e )
    {
      // Setting completed as well as canceled lets wait loops on m_writingCompleted end.
      m_jobCanceled = true;
      m_writingCompleted = true;
    }

    private void XpsDocumentWriter_WritingCompleted( object sender, WritingCompletedEventArgs e )
    {
      m_jobCanceled = e.Cancelled;

      if( m_progressWindow != null && m_progressWindow.IsVisible )
      {
        // DialogResult true makes the pending ShowDialog return true, so ExportToXps does not
        // issue a second cancel.
        m_progressWindow.DialogResult = true;
        m_progressWindow.Close();
      }

      m_writingCompleted = true;
    }

    private void XpsSerializationManagerAsync_XpsSerializationCompleted( object sender, XpsSerializationCompletedEventArgs e )
    {
      m_jobCanceled = e.Cancelled;

      if( m_progressWindow != null && ( m_progressWindow.IsVisible ) )
      {
        m_progressWindow.DialogResult = true;
        m_progressWindow.Close();
      }

      m_writingCompleted = true;
    }

    /// <summary>
    /// Resets state shared across operations so the manager can be reused.
    /// </summary>
    void IDisposable.Dispose()
    {
      m_writingCompleted = false;
      m_jobCanceled = false;
      m_userProgressCallback = null;

      m_cancelWritingHandler = null;
      m_progressWindow = null;

      if( m_usingPrintTicket )
        this.ClearPrintTicket();

      m_usingPrintTicket = false;
    }

    private void ClearPrintTicket()
    {
      m_currentPrintTicket = null;
    }

    private static System.Windows.Window CreateProgressWindow( object content, DataGridControl dataGridControl )
    {
      PrintViewBase printViewBase = dataGridControl.GetPrintView();

      System.Windows.Window window = new Window();

      Style progressWindowStyle = printViewBase.ProgressWindowStyle;
      if( progressWindowStyle != null )
        window.Style = progressWindowStyle;

      if( printViewBase.ProgressWindowTitle != null )
        window.Title = printViewBase.ProgressWindowTitle;

      // The window shows the ProgressInfo object through the print view's template; style and
      // title are applied only when the view defines them.
      window.Content = content;
      window.ContentTemplate = printViewBase.ProgressWindowContentTemplate;
      window.Owner = Window.GetWindow( dataGridControl );
      window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

      return window;
    }

    private EventHandler<ProgressEventArgs> m_userProgressCallback;

    private Window m_progressWindow;

    private bool m_writingCompleted;
    private bool m_jobCanceled;
    private bool m_usingPrintTicket = false;
    private PrintTicket m_currentPrintTicket;
  }
}
