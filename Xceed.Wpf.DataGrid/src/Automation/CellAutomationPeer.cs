/*
 * Exposes a data grid cell to UI Automation as a custom control that answers the GridItem,
 * TableItem and Value patterns itself. Initialize copies the cell's DataGridContext, parent row
 * and parent column into automation properties. Their change callbacks move weak event listeners,
 * recompute the cell's grid area and queue a refresh of the column header items. The area is the
 * column's position among the context's visible columns, unpacked into RowIndex, RowSpan,
 * ColumnIndex and ColumnSpan, which back the GridItem pattern. The header item is the matching
 * cell of the first non-merged column manager row found among the headers and footers, resolved
 * later on the dispatcher. The read-only value is rebuilt on each read from the text elements in
 * the cell's visual tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Utils;
using Xceed.Wpf.Controls;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid.Automation
{
    #region Facade References
    using Automation = System.Windows.Automation;
    #endregion //Facade References

    public class CellAutomationPeer : DataGridElementAutomationPeer, Automation.Provider.IGridItemProvider, Automation.Provider.ITableItemProvider, Automation.Provider.IValueProvider
    {
        #region Constructor

        public CellAutomationPeer( Cell owner )
          : base( owner )
        {
        }

        #endregion

        #region DataGridContext Property

        /// <summary>
        /// The getter calls EnsureInitialized first, so a read made before Initialize has run still
        /// sees the owner cell's context rather than an unset value.
        /// </summary>
        protected DataGridContext DataGridContext
        {
            get
            {
                this.EnsureInitialized();
                return ( DataGridContext )this.GetValue( DataGridContextProperty );
            }

            private set
            {
                this.SetValue( DataGridContextProperty, value );
            }
        }

        /// <summary>
        /// Moves the ColumnsLayoutChanged weak listener from the old column manager to the new one,
        /// so OnReceiveWeakEvent only hears layout changes of the current context. When both
        /// contexts share the same column manager, or both are null, nothing is moved or refreshed.
        /// </summary>
        protected virtual void OnDataGridContextChanged( DataGridContext oldValue, DataGridContext newValue )
        {
            var oldColumnManager = ( oldValue != null ) ? oldValue.ColumnManager : null;
            var newColumnManager = ( newValue != null ) ? newValue.ColumnManager : null;

            if( oldColumnManager != newColumnManager )
            {
                if( oldColumnManager != null )
                {
                    ColumnsLayoutChangedEventManager.RemoveListener( oldColumnManager, this );
                }

                if( newColumnManager != null )
                {
                    ColumnsLayoutChangedEventManager.AddListener( newColumnManager, this );
                }

                this.RefreshArea();
                this.RefreshColumnHeaderItems();
            }
        }

        /// <summary>
        /// Registered with two callbacks: OnDataGridContextChanged updates listeners and geometry,
        /// and OnNotifyDataGridContextChanged raises the ContainingGrid automation property change.
        /// </summary>
        private static readonly DataGridAutomationProperty DataGridContextProperty = DataGridAutomationPropertyManager.Register<DataGridContext>( new DataGridAutomationPropertyMetadata( new DataGridAutomationPropertyMetadataOptions( true, false ), OnDataGridContextChanged, OnNotifyDataGridContextChanged ) );

        private static void OnDataGridContextChanged( AutomationPeer sender, DataGridAutomationPropertyChangedEventArgs e )
        {
            var peer = sender as CellAutomationPeer;

            if( peer == null )
                return;

            peer.OnDataGridContextChanged( ( DataGridContext )e.OldValue, ( DataGridContext )e.NewValue );
        }

        /// <summary>
        /// Maps the old and new contexts to the providers of their context peers, so automation
        /// clients receive a ContainingGrid change carrying provider objects rather than contexts.
        /// A null context maps to a null peer on that side.
        /// </summary>
        private static void OnNotifyDataGridContextChanged( AutomationPeer sender, DataGridAutomationPropertyChangedEventArgs e )
        {
            var peer = sender as CellAutomationPeer;

            if( peer == null )
                return;

            var oldDataGridContext = ( DataGridContext )e.OldValue;
            var newDataGridContext = ( DataGridContext )e.NewValue;

            var oldDataGridContextPeer = ( oldDataGridContext != null ) ? DataGridContextAutomationPeer.CreatePeerForDataGridContext( oldDataGridContext ) : null;
            var newDataGridContextPeer = ( newDataGridContext != null ) ? DataGridContextAutomationPeer.CreatePeerForDataGridContext( newDataGridContext ) : null;

            var oldDataGridContextProvider = peer.ProviderFromPeer( oldDataGridContextPeer );
            var newDataGridContextProvider = peer.ProviderFromPeer( newDataGridContextPeer );

            peer.RaisePropertyChangedEvent( GridItemPatternIdentifiers.ContainingGridProperty, oldDataGridContextProvider, newDataGridContextProvider );
        }

        #endregion

        #region Row Property

        protected Row Row
        {
            get
            {
                this.EnsureInitialized();
                return ( Row )this.GetValue( RowProperty );
            }

            private set
            {
                this.SetValue( RowProperty, value );
            }
        }

        protected virtual void OnRowChanged( Row oldValue, Row newValue )
        {
            this.RefreshArea();
            this.RefreshColumnHeaderItems();
        }

        private static readonly DataGridAutomationProperty RowProperty = DataGridAutomationPropertyManager.Register<Row>( new DataGridAutomationPropertyMetadata( OnRowChanged ) );

        /// <summary>
        /// After the peer has reacted, a property-changed notification is raised under the name
        /// held in RowPropertyName.
        /// </summary>
        private static void OnRowChanged( AutomationPeer sender, DataGridAutomationPropertyChangedEventArgs e )
        {
            var peer = sender as CellAutomationPeer;

            if( peer == null )
                return;

            peer.OnRowChanged( ( Row )e.OldValue, ( Row )e.NewValue );

            peer.OnPropertyChanged( RowPropertyName );
        }

        #endregion

        #region Column Property

        protected ColumnBase Column
        {
            get
            {
                this.EnsureInitialized();
                return ( ColumnBase )this.GetValue( ColumnProperty );
            }

            private set
            {
                this.SetValue( ColumnProperty, value );
            }
        }

        /// <summary>
        /// The Title listener is removed from the old column before the refresh and added to the
        /// new one afterwards. Title changes therefore reach OnReceiveWeakEvent and refresh the
        /// peer's name. The automation id is refreshed because GetAutomationIdOverride derives it
        /// from the column's FieldName.
        /// </summary>
        protected virtual void OnColumnChanged( ColumnBase oldValue, ColumnBase newValue )
        {
            if( oldValue != null )
            {
                PropertyChangedEventManager.RemoveListener( oldValue, this, ColumnBase.TitleProperty.Name );
            }

            this.RefreshAutomationId();
            this.RefreshArea();
            this.RefreshColumnHeaderItems();

            if( newValue != null )
            {
                PropertyChangedEventManager.AddListener( newValue, this, ColumnBase.TitleProperty.Name );
            }
        }

        private static readonly DataGridAutomationProperty ColumnProperty = DataGridAutomationPropertyManager.Register<ColumnBase>( new DataGridAutomationPropertyMetadata( new DataGridAutomationPropertyMetadataOptions( true, false ), OnColumnChanged ) );

        /// <summary>
        /// Same pattern as the row callback: react first, then raise a notification named by
        /// ColumnPropertyName.
        /// </summary>
        private static void OnColumnChanged( AutomationPeer sender, DataGridAutomationPropertyChangedEventArgs e )
        {
            var peer = sender as CellAutomationPeer;

            if( peer == null )
                return;

            peer.OnColumnChanged( ( ColumnBase )e.OldValue, ( ColumnBase )e.NewValue );

            peer.OnPropertyChanged( ColumnPropertyName );
        }

        #endregion

        #region RowIndex Property

        /// <summary>
        /// Backs IGridItemProvider.Row and is tied to GridItemPatternIdentifiers.RowProperty. It
        /// defaults to -1 and is only written by RefreshArea.
        /// </summary>
        private int RowIndex
        {
            get
            {
                return ( int )this.GetValue( RowIndexProperty );
            }

            set
            {
                this.SetValue( RowIndexProperty, value );
            }
        }

        private static readonly DataGridAutomationProperty RowIndexProperty = DataGridAutomationPropertyManager.Register<int>( -1, new DataGridAutomationPropertyMetadata( new DataGridAutomationPropertyMetadataOptions( false, false, GridItemPatternIdentifiers.RowProperty ) ) );

        #endregion

        #region RowSpan Property

        /// <summary>
        /// Backs IGridItemProvider.RowSpan; defaults to 1 and is written by RefreshArea from the
        /// area's height.
        /// </summary>
        private int RowSpan
        {
            get
            {
                return ( int )this.GetValue( RowSpanProperty );
            }

            set
            {
                this.SetValue( RowSpanProperty, value );
            }
        }

        private static readonly DataGridAutomationProperty RowSpanProperty = DataGridAutomationPropertyManager.Register<int>( 1, new DataGridAutomationPropertyMetadata( new DataGridAutomationPropertyMetadataOptions( false, false, GridItemPatternIdentifiers.RowSpanProperty ) ) );

        #endregion

        #region ColumnIndex Property

        /// <summary>
        /// Backs IGridItemProvider.Column and GetItemStatusOverride. It defaults to -1, which is
        /// also the value RefreshArea stores when the column is not among the visible columns.
        /// </summary>
        private int ColumnIndex
        {
            get
            {
                return ( int )this.GetValue( ColumnIndexProperty );
            }

            set
            {
                this.SetValue( ColumnIndexProperty, value );
            }
        }

        private static readonly DataGridAutomationProperty ColumnIndexProperty = DataGridAutomationPropertyManager.Register<int>( -1, new DataGridAutomationPropertyMetadata( new DataGridAutomationPropertyMetadataOptions( true, false, GridItemPatternIdentifiers.ColumnProperty ) ) );

        #endregion

        #region ColumnSpan Property

        private int ColumnSpan
        {
            get
            {
                return ( int )this.GetValue( ColumnSpanProperty );
            }

            set
            {
                this.SetValue( ColumnSpanProperty, value );
            }
        }

        private static readonly DataGridAutomationProperty ColumnSpanProperty = DataGridAutomationPropertyManager.Register<int>( 1, new DataGridAutomationPropertyMetadata( new DataGridAutomationPropertyMetadataOptions( false, false, GridItemPatternIdentifiers.ColumnSpanProperty ) ) );

        #endregion

        #region ColumnHeaderItems Property

        /// <summary>
        /// Stays null until RefreshColumnHeaderItemsWorker first runs; GetColumnHeaderItems
        /// substitutes an empty array for that case.
        /// </summary>
        private Automation.Provider.IRawElementProviderSimple[] ColumnHeaderItems
        {
            get
            {
                return ( Automation.Provider.IRawElementProviderSimple[] )this.GetValue( ColumnHeaderItemsProperty );
            }

            set
            {
                this.SetValue( ColumnHeaderItemsProperty, value );
            }
        }

        private static readonly DataGridAutomationProperty ColumnHeaderItemsProperty = DataGridAutomationPropertyManager.Register( ( Automation.Provider.IRawElementProviderSimple[] )null, new DataGridAutomationPropertyMetadata( new DataGridAutomationPropertyMetadataOptions( TableItemPatternIdentifiers.ColumnHeaderItemsProperty ) ) );

        #endregion

        /// <summary>
        /// The cell peer implements the three interfaces directly, so it returns itself for each of
        /// those patterns and defers all others to the base peer.
        /// </summary>
        protected override object GetPatternOverride( PatternInterface patternInterface )
        {
            switch( patternInterface )
            {
                case PatternInterface.Value:
                case PatternInterface.GridItem:
                case PatternInterface.TableItem:
                    return this;
            }

            return base.GetPatternOverride( patternInterface );
        }

        protected override AutomationControlType GetAutomationControlTypeOverride()
        {
            return AutomationControlType.Custom;
        }

        /// <summary>
        /// Name precedence: an explicit AutomationProperties.Name on the cell, then the column
        /// title formatted with the current culture, then an empty string. The override is sealed,
        /// so subclasses cannot change this order.
        /// </summary>
        protected sealed override string GetNameOverride()
        {
            string name = AutomationProperties.GetName( this.Owner );

            if( !string.IsNullOrEmpty( name ) )
                return name;

            var column = this.Column;
            var title = ( column != null ) ? column.Title : null;

            if( title != null )
                return string.Format( CultureInfo.CurrentCulture, "{0}", title );

            return string.Empty;
        }

        /// <summary>
        /// Falls back to the column index as invariant-culture text. For example, a cell in the
        /// third visible column reports "2", and a cell whose column is not visible reports "-1".
        /// </summary>
        protected override string GetItemStatusOverride()
        {
            string itemStatus = base.GetItemStatusOverride();

            if( !string.IsNullOrEmpty( itemStatus ) )
                return itemStatus;

            return this.ColumnIndex.ToString( CultureInfo.InvariantCulture );
        }

        /// <summary>
        /// Falls back to a name built from the column's field. For example, FieldName "Price" gives
        /// "Cell_Price"; with no column the result is empty.
        /// </summary>
        protected override string GetAutomationIdOverride()
        {
            string automationId = base.GetAutomationIdOverride();

            if( !string.IsNullOrEmpty( automationId ) )
                return automationId;

            var column = this.Column;

            if( column != null )
                return string.Format( "Cell_{0}", column.FieldName );

            return string.Empty;
        }

        /// <summary>
        /// Assigning the three properties fires their change callbacks when the values differ.
        /// RefreshArea and RefreshColumnHeaderItems are then called directly, so the area and
        /// header items are computed whether or not any callback ran.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            var cell = ( Cell )this.Owner;

            this.DataGridContext = DataGridControl.GetDataGridContext( cell );
            this.Row = cell.ParentRow;
            this.Column = cell.ParentColumn;

            this.RefreshArea();
            this.RefreshColumnHeaderItems();
        }

        /// <summary>
        /// An empty or null property name is treated as "everything changed", so all three values
        /// are re-read from the cell in that case.
        /// </summary>
        protected override void OnOwnerPropertyChanged( PropertyChangedEventArgs e )
        {
            base.OnOwnerPropertyChanged( e );

            var cell = ( Cell )this.Owner;

            if( string.IsNullOrEmpty( e.PropertyName ) || e.PropertyName == DataGridControl.DataGridContextProperty.Name )
            {
                this.DataGridContext = DataGridControl.GetDataGridContext( cell );
            }

            if( string.IsNullOrEmpty( e.PropertyName ) || e.PropertyName == Cell.ParentRowProperty.Name )
            {
                this.Row = cell.ParentRow;
            }

            if( string.IsNullOrEmpty( e.PropertyName ) || e.PropertyName == Cell.ParentColumnProperty.Name )
            {
                this.Column = cell.ParentColumn;
            }
        }

        /// <summary>
        /// Returns true for the two manager types handled here, including a PropertyChanged event
        /// from an object that is no longer the current column. Every other manager gets the base
        /// result. A layout change only recomputes the area; the header items are not refreshed by
        /// it.
        /// </summary>
        protected override bool OnReceiveWeakEvent( Type managerType, object sender, EventArgs e )
        {
            var result = base.OnReceiveWeakEvent( managerType, sender, e );

            if( typeof( PropertyChangedEventManager ) == managerType )
            {
                if( sender == this.Column )
                {
                    var propertyName = ( ( PropertyChangedEventArgs )e ).PropertyName;

                    if( string.IsNullOrEmpty( propertyName ) || propertyName == ColumnBase.TitleProperty.Name )
                    {
                        this.RefreshPeer();
                    }
                }
            }
            else if( typeof( ColumnsLayoutChangedEventManager ) == managerType )
            {
                this.RefreshArea();
            }
            else
            {
                return result;
            }

            return true;
        }

        /// <summary>
        /// Names derived from the property expressions; the Row and Column change callbacks pass
        /// them to OnPropertyChanged.
        /// </summary>
        internal static readonly string RowPropertyName = PropertyHelper.GetPropertyName<CellAutomationPeer, Row>( s => s.Row );
        internal static readonly string ColumnPropertyName = PropertyHelper.GetPropertyName<CellAutomationPeer, ColumnBase>( s => s.Column );

        /// <summary>
        /// Non-null while a header refresh is queued on the dispatcher, so repeated requests
        /// collapse into one pending operation.
        /// </summary>
        DispatcherOperation m_refreshColumnHeaderItemsOperation;

        /// <summary>
        /// Only the column position is known here. For example, a column at visible index 3 gives
        /// Rect(3, -1, 1, 1), so the row stays -1. A missing context or column, or a column absent
        /// from VisibleColumns, gives Rect(-1, -1, 1, 1).
        /// </summary>
        internal virtual Rect GetCellArea()
        {
            var dataGridContext = this.DataGridContext;
            var column = this.Column;

            if( dataGridContext != null && column != null )
            {
                var index = dataGridContext.VisibleColumns.IndexOf( column );

                if( index >= 0 )
                {
                    return new Rect( index, -1, 1, 1 );
                }
            }

            return new Rect( -1, -1, 1, 1 );
        }

        /// <summary>
        /// Resolves the header cell through three steps: find the column manager row, take that
        /// row's RowAutomationPeer, and ask the peer for the cell of this column. Any step that
        /// yields null ends with null.
        /// </summary>
        internal virtual ColumnManagerCell GetColumnManagerCell()
        {
            var column = this.Column;

            if( column == null )
                return null;

            var columnManagerRow = this.GetColumnManagerRow( this.DataGridContext );

            if( columnManagerRow == null )
                return null;

            var rowPeer = UIElementAutomationPeer.FromElement( columnManagerRow ) as RowAutomationPeer;

            if( rowPeer == null )
                return null;

            return rowPeer.GetCell( this.Column ) as ColumnManagerCell;
        }

        /// <summary>
        /// Unpacks the rectangle into the four properties: X becomes ColumnIndex, Y becomes
        /// RowIndex, Width becomes ColumnSpan and Height becomes RowSpan.
        /// </summary>
        internal void RefreshArea()
        {
            var area = this.GetCellArea();

            this.RowIndex = ( int )area.Y;
            this.RowSpan = ( int )area.Height;
            this.ColumnIndex = ( int )area.X;
            this.ColumnSpan = ( int )area.Width;
        }

        /// <summary>
        /// Returns early if a refresh is already pending; otherwise it queues the worker at Send
        /// priority and keeps the operation so that later calls are coalesced.
        /// </summary>
        private void RefreshColumnHeaderItems()
        {
            if( m_refreshColumnHeaderItemsOperation != null )
                return;

            m_refreshColumnHeaderItemsOperation = this.Dispatcher.BeginInvoke( ( Action )this.RefreshColumnHeaderItemsWorker, DispatcherPriority.Send );
        }

        /// <summary>
        /// The field is cleared before the lookup, so any request made from here on queues a new
        /// operation. The result is either a one-element array holding the header cell's provider
        /// or an empty array when no header cell or peer exists.
        /// </summary>
        private void RefreshColumnHeaderItemsWorker()
        {
            if( m_refreshColumnHeaderItemsOperation == null )
                return;

            m_refreshColumnHeaderItemsOperation = null;

            var columnManagerCell = this.GetColumnManagerCell();
            var columnManagerCellPeer = ( columnManagerCell != null ) ? UIElementAutomationPeer.CreatePeerForElement( columnManagerCell ) : null;

            this.ColumnHeaderItems = ( columnManagerCellPeer != null ) ? new Automation.Provider.IRawElementProviderSimple[] { this.ProviderFromPeer( columnManagerCellPeer ) } : new Automation.Provider.IRawElementProviderSimple[ 0 ];
        }

        /// <summary>
        /// Search order for the root context, which has no SourceDetailConfiguration: the view's
        /// fixed headers, then its fixed footers, then the context's headers, then its footers.
        /// Detail contexts search only their own headers and footers. The first generated
        /// HeaderFooterItem whose container is a ColumnManagerRow wins.
        /// </summary>
        private ColumnManagerRow GetColumnManagerRow( DataGridContext dataGridContext )
        {
            if( dataGridContext == null )
                return null;

            IEnumerable<DataTemplate> dataTemplates = null;

            if( dataGridContext.SourceDetailConfiguration == null )
            {
                var view = dataGridContext.DataGridControl.View;

                if( view != null )
                {
                    dataTemplates = view.FixedHeaders.Concat( view.FixedFooters );
                }
            }

            dataTemplates = ( dataTemplates != null ) ? dataTemplates.Concat( dataGridContext.Headers ).Concat( dataGridContext.Footers ) : ( dataGridContext.Headers.Concat( dataGridContext.Footers ) );

            // Templates without a generated container, or whose container is not a plain column
            // manager row, are skipped so the search continues with the next template.
            foreach( var dataTemplate in dataTemplates )
            {
                var headerFooterItem = dataGridContext.GetContainerFromItem( dataTemplate ) as HeaderFooterItem;

                if( headerFooterItem == null )
                    continue;

                var columnManagerRow = headerFooterItem.Container as ColumnManagerRow;

                if( columnManagerRow == null )
                    continue;

                //Explicitly ignore MergedColumnManagerRow container
                if( columnManagerRow is MergedColumnManagerRow )
                    continue;

                return columnManagerRow;
            }

            return null;
        }

        /// <summary>
        /// The text is rebuilt on every call by walking the owner cell's visual tree; 32 is only
        /// the initial buffer capacity.
        /// </summary>
        private string GetText()
        {
            StringBuilder sb = new StringBuilder( 32 );

            this.BuildText( this.Owner, sb );

            return sb.ToString();
        }

        /// <summary>
        /// Checks TextBlockLite, then TextBlock, then TextBox. Returning true marks the element as
        /// a text source even when its text is empty, and that stops BuildText from descending into
        /// it.
        /// </summary>
        private bool TryGetText( UIElement element, out string text )
        {
            text = null;

            if( element == null )
                return false;

            var textBlockLite = element as TextBlockLite;

            if( textBlockLite != null )
            {
                text = textBlockLite.Text;

                return true;
            }

            var textBlock = element as TextBlock;

            if( textBlock != null )
            {
                text = textBlock.Text;

                return true;
            }

            var textBox = element as TextBox;

            if( textBox != null )
            {
                text = textBox.Text;

                return true;
            }

            return false;
        }

        /// <summary>
        /// A depth-first walk over visual children in child order. Invisible UIElements are skipped
        /// together with their subtrees. Text elements contribute their text and are not descended
        /// into. All other children, including non-UIElements, are recursed. Non-empty texts are
        /// joined by single spaces; for example, TextBlocks "12" and "USD" give "12 USD".
        /// </summary>
        private void BuildText( DependencyObject element, StringBuilder sb )
        {
            if( element == null )
                return;

            int count = VisualTreeHelper.GetChildrenCount( element );

            for( int i = 0; i < count; i++ )
            {
                DependencyObject child = VisualTreeHelper.GetChild( element, i );

                UIElement childUIElement = child as UIElement;

                if( childUIElement != null )
                {
                    if( !childUIElement.IsVisible )
                        continue;

                    string text;

                    if( this.TryGetText( childUIElement, out text ) )
                    {
                        if( string.IsNullOrEmpty( text ) )
                            continue;

                        if( sb.Length > 0 )
                        {
                            sb.Append( ' ' );
                        }

                        sb.Append( text );

                        continue;
                    }
                }

                this.BuildText( child, sb );
            }
        }

        #region IGridItemProvider

        /// <summary>
        /// Each grid item getter calls EnsureInitialized before reading, so the owner cell's row,
        /// column and area have been loaded.
        /// </summary>
        int Automation.Provider.IGridItemProvider.Column
        {
            get
            {
                this.EnsureInitialized();

                return ( int )this.GetValue( ColumnIndexProperty, true );
            }
        }

        int Automation.Provider.IGridItemProvider.ColumnSpan
        {
            get
            {
                this.EnsureInitialized();

                return ( int )this.GetValue( ColumnSpanProperty, true );
            }
        }

        /// <summary>
        /// Prefers the context peer's EventsSource when one is set, so clients see the peer that
        /// actually raises events. A missing context passes a null peer to ProviderFromPeer.
        /// </summary>
        Automation.Provider.IRawElementProviderSimple Automation.Provider.IGridItemProvider.ContainingGrid
        {
            get
            {
                var dataGridContext = this.DataGridContext;
                var dataGridContextAutomationPeer = ( dataGridContext != null ) ? DataGridContextAutomationPeer.GetPeerForDataGridContext( dataGridContext ) : null;

                AutomationPeer peer = dataGridContextAutomationPeer;

                if( dataGridContextAutomationPeer != null && dataGridContextAutomationPeer.EventsSource != null )
                {
                    peer = dataGridContextAutomationPeer.EventsSource;
                }

                return this.ProviderFromPeer( peer );
            }
        }

        int Automation.Provider.IGridItemProvider.Row
        {
            get
            {
                this.EnsureInitialized();

                return ( int )this.GetValue( RowIndexProperty, true );
            }
        }

        int Automation.Provider.IGridItemProvider.RowSpan
        {
            get
            {
                this.EnsureInitialized();

                return ( int )this.GetValue( RowSpanProperty, true );
            }
        }

        #endregion

        #region ITableItemProvider

        /// <summary>
        /// Before the first queued refresh completes, the property is still null and an empty array
        /// is returned.
        /// </summary>
        Automation.Provider.IRawElementProviderSimple[] Automation.Provider.ITableItemProvider.GetColumnHeaderItems()
        {
            return this.ColumnHeaderItems ?? new Automation.Provider.IRawElementProviderSimple[ 0 ];
        }

        /// <summary>
        /// Cells expose no row headers, so this is always empty.
        /// </summary>
        Automation.Provider.IRawElementProviderSimple[] Automation.Provider.ITableItemProvider.GetRowHeaderItems()
        {
            return new Automation.Provider.IRawElementProviderSimple[ 0 ];
        }

        #endregion

        #region IValueProvider

        /// <summary>
        /// The value is always read-only; SetValue below throws NotSupportedException.
        /// </summary>
        bool Automation.Provider.IValueProvider.IsReadOnly
        {
            get { return true; }
        }

        void Automation.Provider.IValueProvider.SetValue( string value )
        {
            throw new NotSupportedException( "Value is read only." );
        }

        /// <summary>
        /// Computed on each read from the visible text elements in the cell, so it follows template
        /// and content changes without caching.
        /// </summary>
        string Automation.Provider.IValueProvider.Value
        {
            get
            {
                this.EnsureInitialized();

                return this.GetText();
            }
        }

        #endregion
    }
}
