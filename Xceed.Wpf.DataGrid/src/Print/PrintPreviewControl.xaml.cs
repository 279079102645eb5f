/*
 * Shows a print preview of a DataGridControl and lets the user choose a printer, a paper size and
 * an orientation before printing. Preview pages are built one at a time. A one-second WeakTimer
 * and Background-priority dispatcher calls drive GenerateNextPage, which asks the grid's
 * DataGridPaginator for the next page, renders it as a bitmap and appends it to the FixedDocument
 * exposed as Document. The printer, paper-size and orientation handlers update the PrintDialog's
 * ticket and set m_shouldRefreshDocument; the next tick then discards the paginator and the
 * document, and the ticks after that rebuild them. InitializePrintPreviewControl must supply the
 * grid before the control loads, because Loaded starts generation at once.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Xceed.Utils.Wpf;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace Xceed.Wpf.DataGrid.Print
{
  public partial class PrintPreviewControl : UserControl, IDisposable
  {
    /// <summary>
    /// Interval of m_generatorTimer. After a settings change the preview is discarded on a tick,
    /// and generation resumes on a later tick.
    /// </summary>
    private static readonly TimeSpan UserInputTimeSpanBeforeRefresh = TimeSpan.FromSeconds( 1d );
    private DataGridControl m_dataGridControl;
    private PrintDialog m_printDialog;
    private PrintQueueCollection m_printers;
    /// <summary>
    /// Drives both page generation and the delayed refresh. Its Tick handler is attached on Loaded
    /// and detached on Unloaded and in Dispose.
    /// </summary>
    private readonly WeakTimer m_generatorTimer;
    private EventHandler<ProgressEventArgs> m_userProgressCallback;
    private string m_documentTitle;
    /// <summary>
    /// Set by the printer, paper-size and orientation handlers. The next timer tick then throws
    /// away the paginator and Document instead of generating, and clears this flag. OnPrint also
    /// clears it, so no refresh is pending while printing.
    /// </summary>
    private bool m_shouldRefreshDocument;
    private bool m_showProgressWindow;
    private bool m_userPageRangeEnabled;
    private bool m_printedSuccessfully;
    /// <summary>
    /// Pending Background-priority call to GenerateNextPage, or null. The timer only dispatches
    /// when this is null, and the refresh path aborts and nulls it.
    /// </summary>
    private DispatcherOperation m_generateNextPageDispatcherOperation;
    /// <summary>
    /// Created on demand from the grid by CreatePaginator and set up for preview. It is disposed
    /// and nulled on refresh or Dispose, so the next dispatch builds a fresh one with the current
    /// page settings.
    /// </summary>
    private DataGridPaginator m_paginator;
    /// <summary>
    /// False when the DefaultPrinting permission demand fails. In that case no PrintDialog is
    /// created, Printers returns null, and the combo and orientation handlers do nothing. Page
    /// settings then come from m_defaultPrintTicket or from the grid's default page size.
    /// </summary>
    private Boolean m_hasPrintingPermission;
    private Boolean m_disposed;
    /// <summary>
    /// Ticket supplied by the caller. At initialization it is merged into the selected printer's
    /// ticket. It supplies page settings for the preview and for printing when no PrintDialog
    /// exists.
    /// </summary>
    private PrintTicket m_defaultPrintTicket;
    /// <summary>
    /// Buttons found in the document viewer's options toolbar on Loaded. They are kept so their
    /// tooltip bindings can be moved when the template produces different button instances.
    /// </summary>
    private Button m_printToolbarButton;
    private Button m_copyToolbarButton;
    private Button m_zoomInToolbarButton;
    private Button m_zoomOutToolbarButton;
    private Button m_actualSizeToolbarButton;
    private Button m_pageWidthToolbarButton;
    private Button m_wholePageToolbarButton;
    private Button m_twoPagesToolbarButton;

    /// <summary>
    /// Caption, label and button texts with English defaults, exposed so callers can replace them.
    /// The constructor makes this control its own DataContext so markup can bind to them.
    /// </summary>
    public static readonly DependencyProperty PrinterSectionTitleProperty = DependencyProperty.Register( "PrinterSectionTitle", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( "Printer" ) );
    public static readonly DependencyProperty PageOrientationSectionTitleProperty = DependencyProperty.Register( "PageOrientationSectionTitle", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( "Page Orientation" ) );
    public static readonly DependencyProperty PrinterNameLabelProperty = DependencyProperty.Register( "PrinterNameLabel", typeof( string ), typeof( PrintPreviewControl ), new UIPropertyMetadata( "Name:" ) );
    public static readonly DependencyProperty PaperSizeLabelProperty = DependencyProperty.Register( "PaperSizeLabel", typeof( string ), typeof( PrintPreviewControl ), new UIPropertyMetadata( "Paper Size:" ) );
    /// <summary>
    /// The underscore marks the next letter as the access key of the content text.
    /// </summary>
    public static readonly DependencyProperty PortraitRadioButtonContentProperty = DependencyProperty.Register( "PortraitRadioButtonContent"
      , typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( "P_ortrait" ) );
    public static readonly DependencyProperty LandscapeRadioButtonContentProperty = DependencyProperty.Register( "LandscapeRadioButtonContent"
      , typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( "L_andscape" ) );
    public static readonly DependencyProperty PrintButtonContentProperty = DependencyProperty.Register( "PrintButtonContent", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( "Print" ) );
    public static readonly DependencyProperty CancelButtonContentProperty = DependencyProperty.Register( "CancelButtonContent", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( "Cancel" ) );
    public static readonly DependencyProperty PortraitRadioButtonToolTipProperty = DependencyProperty.Register( "PortraitRadioButtonToolTip", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( "Select the page orientation." ) );
    public static readonly DependencyProperty LandscapeRadioButtonToolTipProperty = DependencyProperty.Register( "LandscapeRadioButtonToolTip", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( "Select the page orientation." ) );
    /// <summary>
    /// These default to null. While a tooltip property keeps its default,
    /// UpdateToolbarButtonTooltip leaves the viewer button's own tooltip in place. Once the
    /// property is set in any way, the button's ToolTip is bound to it.
    /// </summary>
    public static readonly DependencyProperty PrintToolbarButtonToolTipProperty = DependencyProperty.Register( "PrintToolbarButtonToolTip", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( null, OnPrintToolbarButtonToolTipChanged ) );
    public static readonly DependencyProperty CopyToolbarButtonToolTipProperty = DependencyProperty.Register( "CopyToolbarButtonToolTip", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( null, OnCopyToolbarButtonToolTipChanged ) );
    public static readonly DependencyProperty ZoomInToolbarButtonToolTipProperty = DependencyProperty.Register( "ZoomInToolbarButtonToolTip", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( null, OnZoomInToolbarButtonToolTipChanged ) );
    public static readonly DependencyProperty ZoomOutToolbarButtonToolTipProperty = DependencyProperty.Register( "ZoomOutToolbarButtonToolTip", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( null, OnZoomOutToolbarButtonToolTipChanged ) );
    public static readonly DependencyProperty ActualSizeToolbarButtonToolTipProperty = DependencyProperty.Register( "ActualSizeToolbarButtonToolTip", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( null, OnActualSizeToolbarButtonToolTipChanged ) );
    public static readonly DependencyProperty PageWidthToolbarButtonToolTipProperty = DependencyProperty.Register( "PageWidthToolbarButtonToolTip", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( null, OnPageWidthToolbarButtonToolTipChanged ) );
    public static readonly DependencyProperty WholePageToolbarButtonToolTipProperty = DependencyProperty.Register( "WholePageToolbarButtonToolTip", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( null, OnWholePageToolbarButtonToolTipChanged ) );
    public static readonly DependencyProperty TwoPagesToolbarButtonToolTipProperty = DependencyProperty.Register( "TwoPagesToolbarButtonToolTip", typeof( object ), typeof( PrintPreviewControl ), new UIPropertyMetadata( null, OnTwoPagesToolbarButtonToolTipChanged ) );

    /// <summary>
    /// FixedDocument shown by the preview. GenerateNextPage creates it and appends pages to it, and
    /// a refresh sets it back to null.
    /// </summary>
    public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register( "Document", typeof( FixedDocument ), typeof( PrintPreviewControl ),
      new UIPropertyMetadata( null ) );

    /// <summary>
    /// Every change raises IsPrintingChangedEvent, which bubbles to ancestors. OnPrint sets this
    /// property around the print call.
    /// </summary>
    internal static readonly DependencyProperty IsPrintingProperty = DependencyProperty.Register( "IsPrinting", typeof( bool ), typeof( PrintPreviewControl ),
          new FrameworkPropertyMetadata( false, OnIsPrintingChanged ) );

    internal static readonly RoutedEvent IsPrintingChangedEvent = EventManager.RegisterRoutedEvent( "IsPrintingChanged", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( PrintPreviewControl ) );

    public PrintPreviewControl()
      : base()
    {
      // Checked first, because the configuration panel and the PrintDialog are only set up when
      // printing is permitted.
      m_hasPrintingPermission = PrintPreviewControl.VerifyPrintingPermission();

      // Pointing DataContext at the control itself lets elements in the component markup bind to
      // its caption and label properties.
      this.DataContext = this;
      InitializeComponent();

      if( m_hasPrintingPermission )
      {
        printConfigurationPanel.Visibility = Visibility.Visible;
        InitializeFromPrintDialog();
      }

      // The timer is created here but not started. PrintPreviewControl_Loaded attaches its Tick
      // handler and starts it.
      m_generatorTimer = new WeakTimer( PrintPreviewControl.UserInputTimeSpanBeforeRefresh );

      this.Loaded += new RoutedEventHandler( PrintPreviewControl_Loaded );
      this.Unloaded += new RoutedEventHandler( PrintPreviewControl_Unloaded );
      // ApplicationCommands.Print, whether from the viewer toolbar or a key gesture, is routed to
      // OnPrint.
      this.CommandBindings.Add( new CommandBinding( ApplicationCommands.Print, new ExecutedRoutedEventHandler( this.OnPrint ) ) );
      // Handling the preview CanExecute for Find and Copy with CanExecute false disables those two
      // commands anywhere inside this control, before other handlers see them.
      CommandManager.AddPreviewCanExecuteHandler( this, delegate( object sender, CanExecuteRoutedEventArgs e )
      {
        if( e.Command == ApplicationCommands.Find || e.Command == ApplicationCommands.Copy )
        {
          e.Handled = true;
          e.CanExecute = false;
        }
      } );
    }

    public object PrinterSectionTitle
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.PrinterSectionTitleProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.PrinterSectionTitleProperty, value );
      }
    }

    public object PageOrientationSectionTitle
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.PageOrientationSectionTitleProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.PageOrientationSectionTitleProperty, value );
      }
    }

    public string PrinterNameLabel
    {
      get
      {
        return ( string )GetValue( PrintPreviewControl.PrinterNameLabelProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.PrinterNameLabelProperty, value );
      }
    }

    public string PaperSizeLabel
    {
      get
      {
        return ( string )GetValue( PrintPreviewControl.PaperSizeLabelProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.PaperSizeLabelProperty, value );
      }
    }

    public object PortraitRadioButtonContent
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.PortraitRadioButtonContentProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.PortraitRadioButtonContentProperty, value );
      }
    }

    public object LandscapeRadioButtonContent
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.LandscapeRadioButtonContentProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.LandscapeRadioButtonContentProperty, value );
      }
    }

    public object PrintButtonContent
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.PrintButtonContentProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.PrintButtonContentProperty, value );
      }
    }

    public object CancelButtonContent
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.CancelButtonContentProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.CancelButtonContentProperty, value );
      }
    }

    public object PortraitRadioButtonToolTip
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.PortraitRadioButtonToolTipProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.PortraitRadioButtonToolTipProperty, value );
      }
    }

    public object LandscapeRadioButtonToolTip
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.LandscapeRadioButtonToolTipProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.LandscapeRadioButtonToolTipProperty, value );
      }
    }

    public object PrintToolbarButtonToolTip
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.PrintToolbarButtonToolTipProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.PrintToolbarButtonToolTipProperty, value );
      }
    }

    private static void OnPrintToolbarButtonToolTipChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PrintPreviewControl ppc = sender as PrintPreviewControl;
      if( ppc == null )
        return;

      ppc.UpdateToolbarButtonTooltip( ppc.m_printToolbarButton, PrintPreviewControl.PrintToolbarButtonToolTipProperty );
    }

    public object CopyToolbarButtonToolTip
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.CopyToolbarButtonToolTipProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.CopyToolbarButtonToolTipProperty, value );
      }
    }

    private static void OnCopyToolbarButtonToolTipChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PrintPreviewControl ppc = sender as PrintPreviewControl;
      if( ppc == null )
        return;

      ppc.UpdateToolbarButtonTooltip( ppc.m_copyToolbarButton, PrintPreviewControl.CopyToolbarButtonToolTipProperty );
    }

    public object ZoomInToolbarButtonToolTip
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.ZoomInToolbarButtonToolTipProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.ZoomInToolbarButtonToolTipProperty, value );
      }
    }

    private static void OnZoomInToolbarButtonToolTipChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PrintPreviewControl ppc = sender as PrintPreviewControl;
      if( ppc == null )
        return;

      ppc.UpdateToolbarButtonTooltip( ppc.m_zoomInToolbarButton, PrintPreviewControl.ZoomInToolbarButtonToolTipProperty );
    }

    public object ZoomOutToolbarButtonToolTip
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.ZoomOutToolbarButtonToolTipProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.ZoomOutToolbarButtonToolTipProperty, value );
      }
    }

    private static void OnZoomOutToolbarButtonToolTipChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PrintPreviewControl ppc = sender as PrintPreviewControl;
      if( ppc == null )
        return;

      ppc.UpdateToolbarButtonTooltip( ppc.m_zoomOutToolbarButton, PrintPreviewControl.ZoomOutToolbarButtonToolTipProperty );
    }

    public object ActualSizeToolbarButtonToolTip
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.ActualSizeToolbarButtonToolTipProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.ActualSizeToolbarButtonToolTipProperty, value );
      }
    }

    private static void OnActualSizeToolbarButtonToolTipChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PrintPreviewControl ppc = sender as PrintPreviewControl;
      if( ppc == null )
        return;

      ppc.UpdateToolbarButtonTooltip( ppc.m_actualSizeToolbarButton, PrintPreviewControl.ActualSizeToolbarButtonToolTipProperty );
    }

    public object PageWidthToolbarButtonToolTip
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.PageWidthToolbarButtonToolTipProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.PageWidthToolbarButtonToolTipProperty, value );
      }
    }

    private static void OnPageWidthToolbarButtonToolTipChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PrintPreviewControl ppc = sender as PrintPreviewControl;
      if( ppc == null )
        return;

      ppc.UpdateToolbarButtonTooltip( ppc.m_pageWidthToolbarButton, PrintPreviewControl.PageWidthToolbarButtonToolTipProperty );
    }

    public object WholePageToolbarButtonToolTip
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.WholePageToolbarButtonToolTipProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.WholePageToolbarButtonToolTipProperty, value );
      }
    }

    private static void OnWholePageToolbarButtonToolTipChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PrintPreviewControl ppc = sender as PrintPreviewControl;
      if( ppc == null )
        return;

      ppc.UpdateToolbarButtonTooltip( ppc.m_wholePageToolbarButton, PrintPreviewControl.WholePageToolbarButtonToolTipProperty );
    }

    public object TwoPagesToolbarButtonToolTip
    {
      get
      {
        return ( object )GetValue( PrintPreviewControl.TwoPagesToolbarButtonToolTipProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.TwoPagesToolbarButtonToolTipProperty, value );
      }
    }

    private static void OnTwoPagesToolbarButtonToolTipChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PrintPreviewControl ppc = sender as PrintPreviewControl;
      if( ppc == null )
        return;

      ppc.UpdateToolbarButtonTooltip( ppc.m_twoPagesToolbarButton, PrintPreviewControl.TwoPagesToolbarButtonToolTipProperty );
    }

    public FixedDocument Document
    {
      get
      {
        return ( FixedDocument )GetValue( PrintPreviewControl.DocumentProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.DocumentProperty, value );
      }
    }

    /// <summary>
    /// Returns null when printing is not permitted. Otherwise the queue list is fetched on first
    /// access and reused until Dispose clears it.
    /// </summary>
    public PrintQueueCollection Printers
    {
      get
      {
        if( !m_hasPrintingPermission )
          return null;

        if( m_printers == null )
        {
          // Lists both local queues and connected queues.
          m_printers = new PrintServer().GetPrintQueues( new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections } );
        }

        return m_printers;
      }
    }

    internal bool IsPrinting
    {
      get
      {
        return ( bool )GetValue( PrintPreviewControl.IsPrintingProperty );
      }
      set
      {
        SetValue( PrintPreviewControl.IsPrintingProperty, value );
      }
    }

    /// <summary>
    /// Raises the bubbling IsPrintingChanged routed event from the control on each change of
    /// IsPrinting, whatever the new value is.
    /// </summary>
    internal static void OnIsPrintingChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
    {
      var ppc = o as PrintPreviewControl;

      if( ppc == null )
        return;

      ppc.RaiseEvent( new RoutedEventArgs( PrintPreviewControl.IsPrintingChangedEvent ) );
    }

    internal event RoutedEventHandler IsPrintingChanged
    {
      add
      {
        this.AddHandler( PrintPreviewControl.IsPrintingChangedEvent, value );
      }
      remove
      {
        this.RemoveHandler( PrintPreviewControl.IsPrintingChangedEvent, value );
      }
    }

    /// <summary>
    /// Holds the result of the last print that OnPrint carried out. It is not changed when the user
    /// cancels the dialog, or when Print returns false in the path without a dialog.
    /// </summary>
    internal bool PrintedSuccessfully
    {
      get
      {
        return m_printedSuccessfully;
      }
    }

    private Boolean IsDisposed
    {
      get
      {
        return m_disposed;
      }
    }

    /// <summary>
    /// Stores the grid and the print options that CreatePaginator and OnPrint use; it must run
    /// before the control is loaded. When a PrintDialog exists and a default ticket was given, the
    /// default ticket is merged into the selected printer's current ticket, or into its default
    /// ticket when it has none. The printer, orientation and paper-size controls are re-read only
    /// when PrintHelper.MergePrintTicket returns true.
    /// </summary>
    internal void InitializePrintPreviewControl( DataGridControl dataGridControl, string documentTitle, bool userPageRangeEnabled, EventHandler<ProgressEventArgs> progressCallback, bool showProgressWindow, PrintTicket defaultPrintTicket )
    {
      m_dataGridControl = dataGridControl;
      m_documentTitle = documentTitle;
      m_userPageRangeEnabled = userPageRangeEnabled;
      m_userProgressCallback = progressCallback;
      m_showProgressWindow = showProgressWindow;
      m_defaultPrintTicket = defaultPrintTicket;

      if( ( m_printDialog != null ) && ( m_defaultPrintTicket != null ) )
      {
        PrintQueue queue = PrintHelper.GetPrintQueue( m_printDialog );
        PrintTicket sourcePrintTicket = PrintHelper.GetPrintTicket( queue ) ?? PrintHelper.GetDefaultPrintTicket( queue );
        if( PrintHelper.MergePrintTicket( queue, sourcePrintTicket, m_defaultPrintTicket ) )
        {
          this.RefreshContent();
        }
      }
    }

    /// <summary>
    /// Demands the DefaultPrinting permission. Only a SecurityException from the demand turns into
    /// false; any other exception propagates to the constructor.
    /// </summary>
    private static Boolean VerifyPrintingPermission()
    {
      try
      {
        new System.Drawing.Printing.PrintingPermission( System.Drawing.Printing.PrintingPermissionLevel.DefaultPrinting ).Demand();
      }
      catch( System.Security.SecurityException )
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Creates the dialog with all pages selected, then fills the printer, orientation and
    /// paper-size controls from its queue and ticket.
    /// </summary>
    private void InitializeFromPrintDialog()
    {
      m_printDialog = new PrintDialog();
      m_printDialog.PageRangeSelection = PageRangeSelection.AllPages;

      this.RefreshContent();
    }

    /// <summary>
    /// Brings the printer combo, the landscape check box and the paper-size combo in line with the
    /// dialog's queue and ticket, then writes the ticket back to the dialog.
    /// </summary>
    private void RefreshContent()
    {
      // If the print dialog is not created, there is nothing to refresh.
      if( m_printDialog == null )
        return;

      // The selection handlers are detached while the combos are changed in code. Otherwise each
      // programmatic selection would rewrite the ticket and schedule a preview rebuild.
      this.printersCombo.SelectionChanged -= this.OnPrintersComboSelectionChanged;
      this.pageSizeCombo.SelectionChanged -= this.OnPageSizeComboSelectionChanged;

      PrintQueue queue = PrintHelper.GetPrintQueue( m_printDialog );

      if( queue != null )
      {
        // Set the current printer.
        for( int i = 0; i < printersCombo.Items.Count; i++ )
        {
          PrintQueue printQueue = printersCombo.Items.GetItemAt( i ) as PrintQueue;
          // Printers are matched by FullName, ignoring case, because the dialog's queue and the
          // combo items are separate objects. If none matches, the combo selection is left as it
          // is.
          if( ( printQueue != null ) && ( string.Compare( queue.FullName, printQueue.FullName, /*ignoreCase=*/true ) == 0 ) )
          {
            printersCombo.SelectedIndex = i;
            break;
          }
        }

        PrintTicket ticket = PrintHelper.GetPrintTicket( queue );

        // Set the page orientation.
        if( ticket != null )
        {
          PageOrientation? Orientation = ticket.PageOrientation;
          if( Orientation != null )
          {
            var orientation = Orientation.Value;
            // Either landscape variant checks the landscape box. A portrait ticket does not
            // uncheck it here.
            if( ( orientation == PageOrientation.Landscape ) || ( orientation == PageOrientation.ReverseLandscape ) )
            {
              this.chkOrientationLandscape.IsChecked = true;
            }
          }
        }

        // Refresh the page size available for the current printer.
        PrintCapabilities capabilities = PrintHelper.GetPrintCapabilities( queue, ticket );
        PageMediaSize selection = ticket != null ? ticket.PageMediaSize : null;

        // Select the paper size to use.
        bool pageMediaSizeFound = false;

        if( capabilities != null )
        {
          // The combo lists the sizes the printer reports for this ticket. A null capability
          // result leaves the previous list in place.
          pageSizeCombo.ItemsSource = capabilities.PageMediaSizeCapability;

          if( selection != null )
          {
            foreach( PageMediaSize item in pageSizeCombo.Items )
            {
              // Sizes are compared by PageMediaSizeName rather than by reference, since the
              // ticket's size and the capability entries are separate objects.
              if( item.PageMediaSizeName == selection.PageMediaSizeName )
              {
                pageSizeCombo.SelectedItem = item;
                pageMediaSizeFound = true;
                break;
              }
            }
          }
        }

        // Select a default paper size if the previously selected one isn't available.
        if( ( !pageMediaSizeFound ) && ( pageSizeCombo.Items.Count > 0 ) )
        {
          // The size is chosen in this order: the ticket's size, then the printer's default ticket
          // size, then the first listed size. For example, a ticket asking for a size this printer
          // lacks ends on the default size if that is listed, and otherwise on item 0.
          PrintTicket defaultPrintTicket = PrintHelper.GetDefaultPrintTicket( queue );
          PageMediaSize defaultPageMediaSize = ( defaultPrintTicket != null ) ? defaultPrintTicket.PageMediaSize : null;

          bool defaultPageMediaSizeFound = false;
          if( defaultPageMediaSize != null )
          {
            foreach( PageMediaSize item in pageSizeCombo.Items )
            {
              if( defaultPageMediaSize.PageMediaSizeName == item.PageMediaSizeName )
              {
                // this is the page media size to use.
                pageSizeCombo.SelectedItem = item;
                defaultPageMediaSizeFound = true;
                break;
              }
            }
          }

          if( !defaultPageMediaSizeFound )
          {
            pageSizeCombo.SelectedIndex = 0;
          }
        }

        // Stores the ticket that was read back into the dialog, so printing uses the settings now
        // shown.
        m_printDialog.PrintTicket = ticket;
      }

      // Reattached only after every programmatic selection is done.
      this.printersCombo.SelectionChanged += this.OnPrintersComboSelectionChanged;
      this.pageSizeCombo.SelectionChanged += this.OnPageSizeComboSelectionChanged;
    }

    /// <summary>
    /// Each tick does one of three things. With a refresh pending, it aborts any queued step,
    /// disposes the paginator, clears Document and returns, so the rebuild starts on the following
    /// tick. Once the paginator's page count is valid, all pages exist and the timer stops.
    /// Otherwise it queues a step if none is queued, which restarts the chain after a refresh or
    /// after OnPrint.
    /// </summary>
    private void GeneratorTimerTick( object sender, EventArgs e )
    {
      if( m_shouldRefreshDocument )
      {
        if( m_generateNextPageDispatcherOperation != null )
        {
          // Aborting keeps a step queued against the old paginator from running after that
          // paginator is disposed.
          m_generateNextPageDispatcherOperation.Abort();
          m_generateNextPageDispatcherOperation = null;
        }
        if( m_paginator != null )
        {
          ( ( IDisposable )m_paginator ).Dispose();
          m_paginator = null;
        }

        this.Document = null;
        m_shouldRefreshDocument = false;

        return;
      }

      if( ( m_paginator != null ) && m_paginator.IsPageCountValid )
      {
        m_generatorTimer.Stop();
        return;
      }

      if( m_generateNextPageDispatcherOperation == null )
      {
        this.DispatchGenerateNextPage();
      }
    }

    /// <summary>
    /// Queues one GenerateNextPage call at Background priority, so pages are built while the
    /// dispatcher has no higher-priority work and input stays responsive. After a refresh, the
    /// first call here creates the new paginator. Once the control is disposed, nothing is queued.
    /// </summary>
    private void DispatchGenerateNextPage()
    {
      if( IsDisposed )
        return;

      if( m_paginator == null )
      {
        m_paginator = this.CreatePaginator();
      }

      m_generateNextPageDispatcherOperation = this.Dispatcher.BeginInvoke( new Action( this.GenerateNextPage ), DispatcherPriority.Background );
    }

    /// <summary>
    /// Takes the paginator the grid exposes through IDocumentPaginatorSource and sets its page
    /// geometry for preview. Printer values are used when printing is permitted and both the page
    /// size and the imageable area are non-empty. Otherwise the default ticket's media size is used
    /// when it has both width and height, or else DataGridControl.DefaultPrintPageSize, with the
    /// ticket's orientation or Portrait.
    /// </summary>
    private DataGridPaginator CreatePaginator()
    {
      DataGridPaginator paginator = ( ( System.Windows.Documents.IDocumentPaginatorSource )m_dataGridControl ).DocumentPaginator as DataGridPaginator;

      Size pageSize = new Size();
      Rect imageableArea = new Rect();
      PageOrientation pageOrientation = PageOrientation.Unknown;

      if( !m_hasPrintingPermission || !TryGetPageSizeFromPrinter( out pageSize, out imageableArea, out pageOrientation ) )
      {
        if( m_defaultPrintTicket != null )
        {
          PageMediaSize defaultPrintPageSize = m_defaultPrintTicket.PageMediaSize;
          if( ( defaultPrintPageSize == null ) || !defaultPrintPageSize.Width.HasValue || !defaultPrintPageSize.Height.HasValue )
          {
            pageSize = DataGridControl.DefaultPrintPageSize;
          }
          else
          {
            pageSize = new Size( defaultPrintPageSize.Width.Value, defaultPrintPageSize.Height.Value );
          }

          pageOrientation = m_defaultPrintTicket.PageOrientation.HasValue ? m_defaultPrintTicket.PageOrientation.Value : PageOrientation.Portrait;
        }
        else
        {
          pageSize = DataGridControl.DefaultPrintPageSize;
          pageOrientation = PageOrientation.Portrait;
        }

        // Lets suppose that the imageable area is the same as the page size.
        imageableArea = new Rect( new Point(), pageSize );
      }

      paginator.PageSize = pageSize;
      paginator.ImageableArea = imageableArea;
      paginator.PageOrientation = pageOrientation;
      // Preview mode is set on every paginator this method returns.
      paginator.IsPrintPreview = true;

      return paginator;
    }

    /// <summary>
    /// Reads the size, imageable area and orientation from the dialog's current queue and ticket.
    /// It returns false when either the size or the area is empty, which sends CreatePaginator to
    /// its fallback values; the out values it wrote are then overwritten.
    /// </summary>
    bool TryGetPageSizeFromPrinter( out Size pageSize, out Rect imageableArea, out PageOrientation pageOrientation )
    {
      PrintQueue queue = PrintHelper.GetPrintQueue( m_printDialog );
      PrintTicket ticket = PrintHelper.GetPrintTicket( queue );
      pageSize = PrintHelper.GetPageSize( ticket );
      imageableArea = PrintHelper.GetImageableArea( queue, ticket );
      pageOrientation = PrintHelper.GetPageOrientation( ticket );

      return !pageSize.IsEmpty && !imageableArea.IsEmpty;
    }

    /// <summary>
    /// Builds one preview page and then queues the next call, so the document grows by one page per
    /// dispatcher pass until the paginator's page count is valid. It stops without queuing when the
    /// control is disposed, when a refresh is pending, or when the paginator is missing or
    /// complete. In those cases it clears the pending-operation field so the timer can dispatch
    /// again.
    /// </summary>
    private void GenerateNextPage()
    {
      if( IsDisposed || m_shouldRefreshDocument || ( m_paginator == null ) || m_paginator.IsPageCountValid )
      {
        m_generateNextPageDispatcherOperation = null;
        return;
      }

      // The busy cursor shows while a page renders. The finally block restores it even if
      // rendering throws.
      this.Cursor = Cursors.AppStarting;

      try
      {
        if( this.Document == null )
        {
          this.Document = new FixedDocument();
        }

        // The next page index equals the number of pages already added. For example, with 3 pages
        // in Document, page index 3 (the fourth page) is requested.
        int pageNumber = this.Document.Pages.Count;
        DocumentPage document = m_paginator.GetPage( pageNumber );

        if( ( document != null ) && ( document != DocumentPage.Missing ) )
        {
          var img = new Image();
          img.Source = m_paginator.GetPageBitmap( pageNumber );

          var fp = new FixedPage();
          // The fixed page takes the paginator's oriented size and is measured and arranged at
          // that size before it is added to the document.
          Size pageSize = m_paginator.GetOrientedPageSize();
          fp.Width = pageSize.Width;
          fp.Height = pageSize.Height;
          fp.Children.Add( img );
          fp.Measure( pageSize );
          fp.Arrange( new Rect( pageSize ) );
          fp.UpdateLayout();

          var pageContent = new PageContent();
          ( ( IAddChild )pageContent ).AddChild( fp );

          this.Document.Pages.Add( pageContent );
        }
      }
      finally
      {
        this.Cursor = Cursors.Arrow;
        // Cleared before the next step is queued, because DispatchGenerateNextPage stores the new
        // operation in this same field.
        m_generateNextPageDispatcherOperation = null;
      }

      // Reached only when no exception escaped. An exception ends this chain, and the timer starts
      // a new one on a later tick.
      this.DispatchGenerateNextPage();
    }

    /// <summary>
    /// Binds the button's ToolTip one-way to sourceProperty on this control, but only while that
    /// property has a value other than its default. With the default value, it removes a binding
    /// this control had set, so the template's own tooltip stays. A null target or property does
    /// nothing.
    /// </summary>
    private void UpdateToolbarButtonTooltip( DependencyObject target, DependencyProperty sourceProperty )
    {
      if( ( target == null ) || ( sourceProperty == null ) )
        return;

      // BaseValueSource.Default means the property was never set locally, by a style or by a
      // binding.
      if( DependencyPropertyHelper.GetValueSource( this, sourceProperty ).BaseValueSource == BaseValueSource.Default )
      {
        Binding b = BindingOperations.GetBinding( target, Button.ToolTipProperty );
        if( ( b != null ) && ( b.Source == this ) )
        {
          BindingOperations.ClearBinding( target, Button.ToolTipProperty );
        }

        return;
      }

      Binding tooltipBinding = BindingOperations.GetBinding( target, Button.ToolTipProperty );
      if( tooltipBinding != null && tooltipBinding.Source == this )
      {
        PropertyPath path = tooltipBinding.Path;
        // A binding that already points at this exact property through a single path parameter is
        // kept as it is.
        if( path != null && path.PathParameters != null && path.PathParameters.Count == 1 && path.PathParameters[ 0 ] == sourceProperty )
          return;
      }

      tooltipBinding = new Binding();
      tooltipBinding.Path = new PropertyPath( sourceProperty );
      tooltipBinding.Mode = BindingMode.OneWay;
      tooltipBinding.Source = this;

      BindingOperations.SetBinding( target, Button.ToolTipProperty, tooltipBinding );
    }

    /// <summary>
    /// Removes the ToolTip binding only when this control is its source, so bindings that others
    /// set on the button remain.
    /// </summary>
    private void ClearToolbarButtonTooltip( DependencyObject target )
    {
      if( target == null )
        return;

      Binding b = BindingOperations.GetBinding( target, Button.ToolTipProperty );
      if( ( b == null ) || ( b.Source != this ) )
        return;

      BindingOperations.ClearBinding( target, Button.ToolTipProperty );
    }

    /// <summary>
    /// Returns the find toolbar host named in the document viewer's template. It returns null when
    /// no template is applied or the part is absent.
    /// </summary>
    private UIElement GetFindToolBarHost()
    {
      ControlTemplate template = documentViewer.Template;

      if( template == null )
        return null;

      return template.FindName( "PART_FindToolBarHost", documentViewer ) as UIElement;
    }

    /// <summary>
    /// Walks the viewer's descendants depth first with TreeHelper, using two predicates: one
    /// matches unnamed controls whose exact type is ContentControl, and the other tests whether the
    /// templated parent is the viewer. Among the matches, one whose only visual child is a ToolBar
    /// supplies the result; the first such ToolBar is returned, or null. The search needs the
    /// viewer's template to be applied.
    /// </summary>
    private ToolBar GetOptionsToolBar()
    {
      var toolbar = from cc in TreeHelper.GetDescendants<ContentControl>( new DepthFirstSearchTreeTraversalStrategy(), documentViewer, ctrl => ( typeof( ContentControl ) == ctrl.GetType() ) && ( string.IsNullOrEmpty( ctrl.Name ) ), ctrl => ( ctrl is FrameworkElement ) && ( ( ( FrameworkElement )ctrl ).TemplatedParent == documentViewer ) )
                    where VisualTreeHelper.GetChildrenCount( cc ) == 1
                    let tb = VisualTreeHelper.GetChild( cc, 0 ) as ToolBar
                    where tb != null
                    select tb;

      return toolbar.FirstOrDefault();
    }

    /// <summary>
    /// Writes the new orientation into the printer's ticket and schedules a preview rebuild. It
    /// does nothing without permission or without a dialog.
    /// </summary>
    private void OnSelectedOrientationChanged( object sender, RoutedEventArgs e )
    {
      if( !m_hasPrintingPermission || ( m_printDialog == null ) )
        return;

      this.SetPrintTicketPageOrientation();

      // The timer is restarted because it may have stopped once the previous preview was complete,
      // and ticks are needed to discard the preview and rebuild it.
      m_generatorTimer.Stop();
      m_shouldRefreshDocument = true;
      m_generatorTimer.Start();
    }

    /// <summary>
    /// Sets Landscape when the box is checked, and Portrait when it is unchecked or indeterminate.
    /// When the queue has no ticket, nothing changes.
    /// </summary>
    private void SetPrintTicketPageOrientation()
    {
      PrintQueue queue = PrintHelper.GetPrintQueue( m_printDialog );
      PrintTicket ticket = PrintHelper.GetPrintTicket( queue );

      if( ticket == null )
        return;

      ticket.PageOrientation = ( this.chkOrientationLandscape.IsChecked == true ) ? PageOrientation.Landscape : PageOrientation.Portrait;
      m_printDialog.PrintTicket = ticket;
    }

    private void OnPrint( object sender, RoutedEventArgs e )
    {
      e.Handled = true;

      // Generation is paused and any pending refresh is dropped during printing, so the preview is
      // not rebuilt in the middle of a print.
      m_generatorTimer.Stop();
      m_shouldRefreshDocument = false;

      using( PrintManager printManager = new PrintManager() )
      {
        this.IsPrinting = true;
        try
        {
          // With a dialog, the user confirms the printer and the range in it first. Without
          // permission there is no dialog, and the print manager prints directly with the default
          // ticket.
          if( m_printDialog != null )
          {
            // Page range selection is offered only if InitializePrintPreviewControl enabled it.
            m_printDialog.UserPageRangeEnabled = m_userPageRangeEnabled;

            if( m_printDialog.ShowDialog() == true )
            {
              m_printedSuccessfully = printManager.PrintFromPreview( m_dataGridControl, m_printDialog, m_documentTitle, m_userPageRangeEnabled, m_userProgressCallback, m_showProgressWindow );
              // IsPrinting is cleared before Close runs, so listeners see printing end before the
              // close command. The finally block also clears it when an exception escapes.
              this.IsPrinting = false;
              // Runs once the user has confirmed the dialog, whatever PrintFromPreview returned.
              // The grid is the command parameter and this control is the target.
              ApplicationCommands.Close.Execute( m_dataGridControl, this );
            }
            else
            {
              this.IsPrinting = false;
            }
          }
          else
          {
            if( printManager.Print( m_dataGridControl, m_documentTitle, m_userPageRangeEnabled, m_userProgressCallback, m_showProgressWindow, m_defaultPrintTicket ) )
            {
              m_printedSuccessfully = true;
              this.IsPrinting = false;
              ApplicationCommands.Close.Execute( m_dataGridControl, this );
            }
            else
            {
              this.IsPrinting = false;
            }
          }
        }
        finally
        {
          this.IsPrinting = false;
        }

        // Runs after either printing or a cancel. Generation resumes only if the preview was not
        // yet complete.
        if( ( m_paginator == null ) || ( m_paginator.IsPageCountValid == false ) )
        {
          m_generatorTimer.Start();
        }
      }
    }

    /// <summary>
    /// Switches the dialog to the newly selected printer and carries over the previous settings.
    /// The old ticket is merged into the new queue's ticket at document scope, and the validated
    /// result becomes the queue's UserPrintTicket and is read back. The paper-size list is then
    /// rebuilt from the new printer's capabilities, using the same fallback order as
    /// RefreshContent, and a preview rebuild is scheduled.
    /// </summary>
    private void OnPrintersComboSelectionChanged( object sender, SelectionChangedEventArgs e )
    {
      if( !m_hasPrintingPermission )
        return;

      PrintQueue queue = PrintHelper.GetPrintQueue( m_printDialog );

      PrintTicket sourceTicket = PrintHelper.GetPrintTicket( queue );
      PageMediaSize selection = ( sourceTicket != null ) ? sourceTicket.PageMediaSize : null;
      // The previous queue and ticket must be read before the dialog's queue is replaced, because
      // later reads return the new printer's values.
      queue = ( PrintQueue )printersCombo.SelectedValue;
      m_printDialog.PrintQueue = queue;

      PrintTicket ticket = PrintHelper.GetPrintTicket( queue );
      if( ticket != null )
      {
        // Validation adjusts or drops settings the new printer does not support, so the resulting
        // ticket can differ from the old one.
        queue.UserPrintTicket = queue.MergeAndValidatePrintTicket( ticket, sourceTicket, PrintTicketScope.DocumentScope ).ValidatedPrintTicket;
        ticket = PrintHelper.GetPrintTicket( queue );
      }
      PrintCapabilities capabilities = PrintHelper.GetPrintCapabilities( queue, ticket );

      if( capabilities != null )
      {
        pageSizeCombo.ItemsSource = capabilities.PageMediaSizeCapability;
        PageMediaSize pageSelection = ticket != null ? ticket.PageMediaSize : null;

        bool pageMediaSizeFound = false;
        if( pageSelection != null )
        {
          foreach( PageMediaSize item in pageSizeCombo.Items )
          {
            if( item.PageMediaSizeName == pageSelection.PageMediaSizeName )
            {
              pageSizeCombo.SelectedItem = item;
              pageMediaSizeFound = true;
              break;
            }
          }
        }

        if( ( !pageMediaSizeFound ) && ( pageSizeCombo.Items.Count > 0 ) )
        {
          PrintTicket defaultPrintTicket = PrintHelper.GetDefaultPrintTicket( queue );
          PageMediaSize defaultPageMediaSize = ( defaultPrintTicket != null ) ? defaultPrintTicket.PageMediaSize : null;

          bool defaultPageMediaSizeFound = false;
          if( defaultPageMediaSize != null )
          {
            foreach( PageMediaSize item in pageSizeCombo.Items )
            {
              if( defaultPageMediaSize.PageMediaSizeName == item.PageMediaSizeName )
              {
                // this is the page media size to use.
                pageSizeCombo.SelectedItem = item;
                defaultPageMediaSizeFound = true;
                break;
              }
            }
          }

          if( !defaultPageMediaSizeFound )
          {
            pageSizeCombo.SelectedIndex = 0;
          }
        }
      }
      else
      {
        // Without capabilities, the paper-size list is emptied.
        pageSizeCombo.ItemsSource = null;
      }

      m_printDialog.PrintTicket = ticket;

      m_generatorTimer.Stop();
      m_shouldRefreshDocument = true;
      m_generatorTimer.Start();

      // Marked handled so the selection change does not bubble further.
      e.Handled = true;
    }

    /// <summary>
    /// Handled is set first, so the event stops here even when the method returns early. The
    /// selected size goes into the queue's ticket and a rebuild is scheduled. An empty list,
    /// missing permission or a missing ticket leaves everything unchanged.
    /// </summary>
    private void OnPageSizeComboSelectionChanged( object sender, SelectionChangedEventArgs e )
    {
      e.Handled = true;

      if( !m_hasPrintingPermission || ( pageSizeCombo.Items.Count <= 0 ) )
        return;

      PrintQueue queue = PrintHelper.GetPrintQueue( m_printDialog );
      PrintTicket ticket = PrintHelper.GetPrintTicket( queue );
      if( ticket == null )
        return;

      ticket.PageMediaSize = pageSizeCombo.SelectedItem as PageMediaSize;
      m_printDialog.PrintTicket = ticket;

      m_generatorTimer.Stop();
      m_shouldRefreshDocument = true;
      m_generatorTimer.Start();
    }

    /// <summary>
    /// Stops generation and detaches the tick handler. Loaded attaches it again, so a control that
    /// is unloaded and then reloaded keeps one handler.
    /// </summary>
    void PrintPreviewControl_Unloaded( object sender, RoutedEventArgs e )
    {
      m_generatorTimer.Stop();
      m_generatorTimer.Tick -= GeneratorTimerTick;
    }

    /// <summary>
    /// Hides the viewer's find toolbar, rebinds the toolbar tooltips, then starts generation: the
    /// first page is queued at once and the timer continues the chain.
    /// </summary>
    void PrintPreviewControl_Loaded( object sender, RoutedEventArgs e )
    {
      UIElement findToolBarHost = GetFindToolBarHost();
      if( findToolBarHost != null )
      {
        findToolBarHost.Visibility = Visibility.Collapsed;
      }

      ToolBar optionsToolbar = GetOptionsToolBar();

      Button printButton = ( optionsToolbar != null ) ? optionsToolbar.FindName( @"PrintButton" ) as Button : null;
      // Buttons are compared by reference, because a template applied again can create new
      // instances; the binding then moves from the old button to the new one. The same step
      // repeats for each toolbar button below.
      if( !object.ReferenceEquals( printButton, m_printToolbarButton ) )
      {
        ClearToolbarButtonTooltip( m_printToolbarButton );
        UpdateToolbarButtonTooltip( printButton, PrintPreviewControl.PrintToolbarButtonToolTipProperty );
        m_printToolbarButton = printButton;
      }

      Button copyButton = ( optionsToolbar != null ) ? optionsToolbar.FindName( @"CopyButton" ) as Button : null;
      if( !Object.ReferenceEquals( copyButton, m_copyToolbarButton ) )
      {
        ClearToolbarButtonTooltip( m_copyToolbarButton );
        UpdateToolbarButtonTooltip( copyButton, PrintPreviewControl.CopyToolbarButtonToolTipProperty );
        m_copyToolbarButton = copyButton;
      }

      Button zoomInButton = ( optionsToolbar != null ) ? optionsToolbar.FindName( @"ZoomInButton" ) as Button : null;
      if( !Object.ReferenceEquals( zoomInButton, m_zoomInToolbarButton ) )
      {
        ClearToolbarButtonTooltip( m_zoomInToolbarButton );
        UpdateToolbarButtonTooltip( zoomInButton, PrintPreviewControl.ZoomInToolbarButtonToolTipProperty );
        m_zoomInToolbarButton = zoomInButton;
      }

      Button zoomOutButton = ( optionsToolbar != null ) ? optionsToolbar.FindName( @"ZoomOutButton" ) as Button : null;
      if( !Object.ReferenceEquals( zoomOutButton, m_zoomOutToolbarButton ) )
      {
        ClearToolbarButtonTooltip( m_zoomOutToolbarButton );
        UpdateToolbarButtonTooltip( zoomOutButton, PrintPreviewControl.ZoomOutToolbarButtonToolTipProperty );
        m_zoomOutToolbarButton = zoomOutButton;
      }

      Button actualSizeButton = ( optionsToolbar != null ) ? optionsToolbar.FindName( @"ActualSizeButton" ) as Button : null;
      if( !Object.ReferenceEquals( actualSizeButton, m_actualSizeToolbarButton ) )
      {
        ClearToolbarButtonTooltip( m_actualSizeToolbarButton );
        UpdateToolbarButtonTooltip( actualSizeButton, PrintPreviewControl.ActualSizeToolbarButtonToolTipProperty );
        m_actualSizeToolbarButton = actualSizeButton;
      }

      Button pageWidthButton = ( optionsToolbar != null ) ? optionsToolbar.FindName( @"PageWidthButton" ) as Button : null;
      if( !Object.ReferenceEquals( pageWidthButton, m_pageWidthToolbarButton ) )
      {
        ClearToolbarButtonTooltip( m_pageWidthToolbarButton );
        UpdateToolbarButtonTooltip( pageWidthButton, PrintPreviewControl.PageWidthToolbarButtonToolTipProperty );
        m_pageWidthToolbarButton = pageWidthButton;
      }

      Button wholePageButton = ( optionsToolbar != null ) ? optionsToolbar.FindName( @"WholePageButton" ) as Button : null;
      if( !Object.ReferenceEquals( wholePageButton, m_wholePageToolbarButton ) )
      {
        ClearToolbarButtonTooltip( m_wholePageToolbarButton );
        UpdateToolbarButtonTooltip( wholePageButton, PrintPreviewControl.WholePageToolbarButtonToolTipProperty );
        m_wholePageToolbarButton = wholePageButton;
      }

      Button twoPagesButton = ( optionsToolbar != null ) ? optionsToolbar.FindName( @"TwoPagesButton" ) as Button : null;
      if( !Object.ReferenceEquals( twoPagesButton, m_twoPagesToolbarButton ) )
      {
        ClearToolbarButtonTooltip( m_twoPagesToolbarButton );
        UpdateToolbarButtonTooltip( twoPagesButton, PrintPreviewControl.TwoPagesToolbarButtonToolTipProperty );
        m_twoPagesToolbarButton = twoPagesButton;
      }

      // Queues the first page right away instead of waiting a full timer interval.
      DispatchGenerateNextPage();

      m_generatorTimer.Tick += GeneratorTimerTick;
      m_generatorTimer.Start();
    }

    /// <summary>
    /// Runs only once; later calls return at once. It stops the timer, detaches its handler, drops
    /// the references to the grid, dialog and printer list, and disposes the paginator. A
    /// GenerateNextPage call already queued then sees IsDisposed and returns.
    /// </summary>
    public void Dispose()
    {
      if( m_disposed )
        return;
      m_disposed = true;

      m_generatorTimer.Stop();
      m_generatorTimer.Tick -= GeneratorTimerTick;

      if( m_dataGridControl != null )
        m_dataGridControl = null;
      if( m_printDialog != null )
        m_printDialog = null;
      if( m_printers != null )
        m_printers = null;
      if( m_paginator != null )
      {
        ( ( IDisposable )m_paginator ).Dispose();
        m_paginator = null;
      }
    }

  }
}
