/*
 * Wraps System.Printing queries on a print dialog, queue and ticket so that a null input or a
 * PrintQueueException yields null, Size.Empty, Rect.Empty, Unknown or false instead of
 * propagating. The helpers chain together: the dialog gives a queue, and the queue gives user or
 * default tickets. The queue plus a ticket give capabilities, whose imageable area is then laid
 * out according to the ticket's orientation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Printing;

namespace Xceed.Wpf.DataGrid.Print
{
  internal static class PrintHelper
  {
    internal static PrintQueue GetPrintQueue( PrintDialog dialog )
    {
      try
      {
        return ( dialog != null ) ? dialog.PrintQueue : null;
      }
      catch( PrintQueueException )
      {
        return null;
      }
    }

    internal static PrintTicket GetPrintTicket( PrintQueue queue )
    {
      try
      {
        return ( queue != null ) ? queue.UserPrintTicket : null;
      }
      catch( PrintQueueException )
      {
        return null;
      }
    }

    internal static PrintTicket GetDefaultPrintTicket( PrintQueue queue )
    {
      try
      {
        return ( queue != null ) ? queue.DefaultPrintTicket : null;
      }
      catch( PrintQueueException )
      {
        return null;
      }
    }

    internal static PrintCapabilities GetPrintCapabilities( PrintQueue queue, PrintTicket ticket )
    {
      if( queue == null )
        return null;

      try
      {
        // With a ticket, the capabilities are computed for that ticket's settings; without one,
        // the parameterless overload is used.
        if( ticket != null )
          return queue.GetPrintCapabilities( ticket );

        return queue.GetPrintCapabilities();
      }
      catch( PrintQueueException )
      {
        return null;
      }
    }

    internal static Size GetPageSize( PrintTicket ticket )
    {
      try
      {
        if( ticket != null )
        {
          PageMediaSize pageMediaSize = ticket.PageMediaSize;
          // A missing width or height becomes 0, so a ticket without media dimensions gives a 0 by
          // 0 Size rather than Size.Empty.
          return new Size( pageMediaSize.Width.GetValueOrDefault(), pageMediaSize.Height.GetValueOrDefault() );
        }
      }
      catch( PrintQueueException )
      { }

      return Size.Empty;
    }

    internal static Rect GetImageableArea( PrintQueue queue, PrintTicket ticket )
    {
      try
      {
        PrintCapabilities capabilities = PrintHelper.GetPrintCapabilities( queue, ticket );
        PageImageableArea imageableArea = ( capabilities != null ) ? capabilities.PageImageableArea : null;

        if( imageableArea != null )
        {
          PageOrientation orientation = PrintHelper.GetPageOrientation( ticket );

          // For either landscape orientation, the horizontal and vertical components are swapped:
          // an origin of (10, 20) with an extent of 500 by 700 becomes a Rect at (20, 10), 700
          // wide and 500 high.
          if( ( orientation == PageOrientation.Landscape )
           || ( orientation == PageOrientation.ReverseLandscape ) )
          {
            return new Rect( imageableArea.OriginHeight, imageableArea.OriginWidth, imageableArea.ExtentHeight, imageableArea.ExtentWidth );
          }

          return new Rect( imageableArea.OriginWidth, imageableArea.OriginHeight, imageableArea.ExtentWidth, imageableArea.ExtentHeight );
        }
      }
      catch( PrintQueueException )
      { }

      return Rect.Empty;
    }

    internal static PageOrientation GetPageOrientation( PrintTicket ticket )
    {
      try
      {
        // A ticket with no orientation reports Unknown, which GetImageableArea lays out like
        // portrait.
        if( ticket != null )
          return ticket.PageOrientation.GetValueOrDefault( PageOrientation.Unknown );
      }
      catch( PrintQueueException )
      { }

      return PageOrientation.Unknown;
    }

    internal static bool MergePrintTicket( PrintQueue queue, PrintTicket baseTicket, PrintTicket deltaTicket )
    {
      if( ( queue == null ) || ( baseTicket == null ) || ( deltaTicket == null ) )
        return false;

      try
      {
        System.Printing.ValidationResult result = queue.MergeAndValidatePrintTicket( baseTicket, deltaTicket );

        // Only NoConflict replaces the queue's user ticket; a resolved conflict or an invalid
        // result leaves the queue unchanged and returns false.
        if( result.ConflictStatus == ConflictStatus.NoConflict )
        {
          queue.UserPrintTicket = result.ValidatedPrintTicket;
          return true;
        }
      }
      catch( PrintQueueException )
      { }

      return false;
    }
  }
}
