/*
 * Provides an editor that copies a grid's merged-header levels and leaf columns into a tree of
 * data items. The user can reorder, add, remove, rename and show or hide those items, and the
 * result is written back to the grid's column manager when ApplyChanges runs.
 * OnMergedHeadersChanged rebuilds the tree, then the flattened list, then the collection view's
 * per-level properties and then the inner grid's columns, in that order. Commands, drag and drop,
 * and list-box editing all change the tree through InsertItem, RemoveItem and CreateNewItem,
 * recording into a ChangeSet. Update then re-flattens the tree so the grid shows the new order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Utils.Collections;
using Xceed.Utils.Wpf;
using Xceed.Utils.Wpf.DragDrop;
using Xceed.Wpf.DataGrid.Markup;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid
{
  /// <summary>
  /// Each template part is fetched with a type test in OnApplyTemplate, and the Prepare and Clear
  /// helpers return early when a part is missing. Dragging requires PART_MergedColumns, because
  /// OnPreviewMouseMove starts nothing without it.
  /// </summary>
  [TemplatePart( Name = "PART_MergedColumns", Type = typeof( MergedColumnEditorDataGridControl ) )]
  [TemplatePart( Name = "PART_ComboBox", Type = typeof( ComboBox ) )]
  [TemplatePart( Name = "PART_ListBox", Type = typeof( ListBox ) )] 
  public sealed class MergedColumnEditorControl : MergedColumnEditorControlBase 
  {
    /// <summary>
    /// Side of a target item that an InsertionPoint designates; the move locators step through
    /// positions by alternating Before and After on the same item.
    /// </summary>
    private enum RelativeLocation
    {
      Before,
      After
    }

    /// <summary>
    /// Grid commands expand their items into selected clusters with GetSelectedClusters, while the
    /// FromListBox variants act on the items exactly as given. Most take their items from the
    /// command parameter, but RemoveColumn, RemoveColumnFromListBox and RenameColumnFromListBox
    /// read the current selection of the grid or list box instead.
    /// </summary>
    public static readonly RoutedCommand ShowHideColumn;
    public static readonly RoutedCommand AddColumn;
    public static readonly RoutedCommand RemoveColumn;
    public static readonly RoutedCommand RenameColumn;
    public static readonly RoutedCommand MoveColumnUp;
    public static readonly RoutedCommand MoveColumnDown;
    public static readonly RoutedCommand ShowHideColumnFromListBox;
    public static readonly RoutedCommand RemoveColumnFromListBox;
    public static readonly RoutedCommand AddColumnFromListBox;
    public static readonly RoutedCommand RenameColumnFromListBox;
    public static readonly RoutedCommand CancelEditFromListBox;
    /// <summary>
    /// ApplyChanges and CancelChanges both close the editor; only ApplyChanges writes the edited
    /// tree back to the columns.
    /// </summary>
    public static readonly RoutedCommand ApplyChanges;
    public static readonly RoutedCommand CancelChanges;

    /// <summary>
    /// Prefix of the field name and title given to merged columns created by CreateNewItem.
    /// </summary>
    private static readonly string NewMergedColumn = "NewMergedColumn";
    /// <summary>
    /// Shared by every instance and only ever incremented, so generated names keep counting across
    /// editors: the first new merged column is NewMergedColumn1, the next NewMergedColumn2, and so
    /// on.
    /// </summary>
    private static int NewMergedColumnCount;

    /// <summary>
    /// Set around SetFocus so that OnDataGrid_SelectionChanging cancels the selection change that
    /// focusing a cell would cause, keeping the current multi-selection while a rename starts.
    /// </summary>
    private readonly AutoResetFlag m_inhibitSelectionChanged = AutoResetFlagFactory.Create( false );
    /// <summary>
    /// Set in OnDataGrid_SelectionChanged until the dispatched SynchronizeSelectedItems operation
    /// completes, so the selection events raised by that synchronization are ignored instead of
    /// being fed back into UpdateItemsSelectionState.
    /// </summary>
    private readonly AutoResetFlag m_isSynchronizingSelectedItems = AutoResetFlagFactory.Create( false );

    /// <summary>
    /// Top-level container of the item tree; the flattened list, the collection view and the list
    /// boxes all share its item instances.
    /// </summary>
    private readonly MergedColumnEditorTree m_dataItems;
    /// <summary>
    /// Depth-first flattening of m_dataItems that is the collection view's source and the order
    /// ApplyChanges walks; it only changes when Refresh is called.
    /// </summary>
    private readonly DataItemList m_dataItemsList;

    /// <summary>
    /// ItemsSource of the inner grid; its item properties are rebuilt per header level by
    /// PrepareCollectionView.
    /// </summary>
    private readonly DataGridCollectionView m_collectionView;
    private MergedColumnEditorDataGridControl m_dataGridControl;
    /// <summary>
    /// Non-null only while a drag is in progress: created on the first qualifying mouse move and
    /// cleared on drop or lost capture.
    /// </summary>
    private DragSourceManagerBase m_dragSourceManager;

    private ListBox m_listBox;
    private ComboBox m_comboBox;
    /// <summary>
    /// Armed by a left button press and disarmed when the first move finds no movable item, so
    /// sliding off an unmovable row onto a movable one cannot start a drag later in the same press.
    /// </summary>
    private bool m_canDrag;

    /// <summary>
    /// Creates the routed commands, their key gestures and the theme-based default style key once
    /// per type.
    /// </summary>
    static MergedColumnEditorControl()
    {
      MergedColumnEditorControl.ShowHideColumn = new RoutedCommand( "ShowHideColumn", typeof( MergedColumnEditorControl ) );
      MergedColumnEditorControl.AddColumn = new RoutedCommand( "AddColumnColumn", typeof( MergedColumnEditorControl ) );
      MergedColumnEditorControl.RemoveColumn = new RoutedCommand( "RemoveColumn", typeof( MergedColumnEditorControl ) );
      MergedColumnEditorControl.RenameColumn = new RoutedCommand( "RenameColumn", typeof( MergedColumnEditorControl ) );
      MergedColumnEditorControl.MoveColumnUp = new RoutedCommand( "MoveColumnUp", typeof( MergedColumnEditorControl ) );
      MergedColumnEditorControl.MoveColumnDown = new RoutedCommand( "MoveColumnDown", typeof( MergedColumnEditorControl ) );
      MergedColumnEditorControl.ShowHideColumnFromListBox = new RoutedCommand( "ShowHideColumnFromListBox", typeof( MergedColumnEditorControl ) );
      MergedColumnEditorControl.RemoveColumnFromListBox = new RoutedCommand( "RemoveColumnFromListBox", typeof( MergedColumnEditorControl ) );
      MergedColumnEditorControl.AddColumnFromListBox = new RoutedCommand( "AddColumnFromListBox", typeof( MergedColumnEditorControl ) );
      MergedColumnEditorControl.RenameColumnFromListBox = new RoutedCommand( "RenameColumnFromListBox", typeof( MergedColumnEditorControl ) );
      MergedColumnEditorControl.CancelEditFromListBox = new RoutedCommand( "CancelEditFromListBox", typeof( MergedColumnEditorControl ) );
      MergedColumnEditorControl.ApplyChanges = new RoutedCommand( "ApplyChanges", typeof( MergedColumnEditorControl ) );
      MergedColumnEditorControl.CancelChanges = new RoutedCommand( "CancelChanges", typeof( MergedColumnEditorControl ) );

      // The default style is looked up under a theme key built from TableflowView and this control
      // type.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( MergedColumnEditorControl ), new FrameworkPropertyMetadata( new ThemeKey( typeof( TableflowView ), typeof( MergedColumnEditorControl ) ) ) );

      // F2 starts a list-box rename and Escape cancels it. Delete is attached to both removal
      // commands, whose CanExecute handlers read different selections: the grid's and the list
      // box's.
      MergedColumnEditorControl.RenameColumnFromListBox.InputGestures.Add( new KeyGesture( Key.F2, ModifierKeys.None ) );
      MergedColumnEditorControl.CancelEditFromListBox.InputGestures.Add( new KeyGesture( Key.Escape, ModifierKeys.None ) );

      MergedColumnEditorControl.RemoveColumn.InputGestures.Add( new KeyGesture( Key.Delete, ModifierKeys.None ) );
      MergedColumnEditorControl.RemoveColumnFromListBox.InputGestures.Add( new KeyGesture( Key.Delete, ModifierKeys.None ) );
    }
    
    #region AddButtonToolTip Property

    /// <summary>
    /// Tool tip content for the add button; typed object so a template can supply any content,
    /// defaulting to an English sentence.
    /// </summary>
    public static readonly DependencyProperty AddButtonToolTipProperty 
      = DependencyProperty.Register( "AddButtonToolTip", 
      typeof( object ), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( "Add a merged column." ) );

    public object AddButtonToolTip
    {
      get
      {
        return (object)GetValue( AddButtonToolTipProperty );
      }
      set
      {
        SetValue( AddButtonToolTipProperty, value );
      }
    }

    #endregion

    #region CanAddMergedColumns Property

    /// <summary>
    /// Read by OnCanAddColumn and OnCanAddColumnFromListBox; when false, both report that the
    /// command cannot execute, whatever is selected.
    /// </summary>
    public static readonly DependencyProperty CanAddMergedColumnsProperty 
      = DependencyProperty.Register( "CanAddMergedColumns",
      typeof( bool ), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( true ) );

    public bool CanAddMergedColumns
    {
      get
      {
        return (bool)GetValue( CanAddMergedColumnsProperty );
      }
      set
      {
        SetValue( CanAddMergedColumnsProperty, value );
      }
    }

    #endregion

    #region CanRemoveMergedColumns Property

    /// <summary>
    /// Read by both removal CanExecute handlers; false disables deletion regardless of what
    /// RemoveColumnVerifier says.
    /// </summary>
    public static readonly DependencyProperty CanRemoveMergedColumnsProperty 
      = DependencyProperty.Register( "CanRemoveMergedColumns", 
      typeof( bool ), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( true ) );

    public bool CanRemoveMergedColumns
    {
      get
      {
        return (bool)GetValue( CanRemoveMergedColumnsProperty );
      }
      set
      {
        SetValue( CanRemoveMergedColumnsProperty, value );
      }
    }

    #endregion

    #region CanRenameMergedColumns Property

    /// <summary>
    /// Gates both rename commands and the double-click rename in OnListBox_MouseDoubleClick.
    /// </summary>
    public static readonly DependencyProperty CanRenameMergedColumnsProperty 
      = DependencyProperty.Register( "CanRenameMergedColumns", 
      typeof( bool ), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( true ) );

    public bool CanRenameMergedColumns
    {
      get
      {
        return (bool)GetValue( CanRenameMergedColumnsProperty );
      }
      set
      {
        SetValue( CanRenameMergedColumnsProperty, value );
      }
    }

    #endregion

    #region DeleteButtonToolTip Property

    public static readonly DependencyProperty DeleteButtonToolTipProperty 
      = DependencyProperty.Register( "DeleteButtonToolTip", 
      typeof( object ), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( "Delete the selected merged column(s)." ) );

    public object DeleteButtonToolTip
    {
      get
      {
        return (object)GetValue( DeleteButtonToolTipProperty );
      }
      set
      {
        SetValue( DeleteButtonToolTipProperty, value );
      }
    }

    #endregion

    #region MoveDownButtonToolTip Property

    public static readonly DependencyProperty MoveDownButtonToolTipProperty 
      = DependencyProperty.Register( "MoveDownButtonToolTip", 
      typeof( object ), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( "Move the selected merged column(s) or column(s) down by one position." ) );

    public object MoveDownButtonToolTip
    {
      get
      {
        return (object)GetValue( MoveDownButtonToolTipProperty );
      }
      set
      {
        SetValue( MoveDownButtonToolTipProperty, value );
      }
    }

    #endregion

    #region MoveUpButtonToolTip Property

    public static readonly DependencyProperty MoveUpButtonToolTipProperty 
      = DependencyProperty.Register( "MoveUpButtonToolTip", 
      typeof( object ), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( "Move the selected merged column(s) or column(s) up by one position." ) );

    public object MoveUpButtonToolTip
    {
      get
      {
        return (object)GetValue( MoveUpButtonToolTipProperty );
      }
      set
      {
        SetValue( MoveUpButtonToolTipProperty, value );
      }
    }

    #endregion

    #region RemoveMergedColumnsPopupText Property

    /// <summary>
    /// Message text of the Yes/No confirmation that ShowRemovePopup displays before any merged
    /// column is deleted.
    /// </summary>
    public static readonly DependencyProperty RemoveMergedColumnsPopupTextProperty 
      = DependencyProperty.Register( "RemoveMergedColumnsPopupText", 
      typeof( string ), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( "Are you sure you want to remove the selected MergedColumn(s)?" ) );

    public string RemoveMergedColumnsPopupText
    {
      get
      {
        return (string)GetValue( RemoveMergedColumnsPopupTextProperty );
      }
      set
      {
        SetValue( RemoveMergedColumnsPopupTextProperty, value );
      }
    }

    #endregion

    #region RenameButtonToolTip Property

    public static readonly DependencyProperty RenameButtonToolTipProperty 
      = DependencyProperty.Register( "RenameButtonToolTip", 
      typeof( object ), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( "Rename the selected merged column." ) );

    public object RenameButtonToolTip
    {
      get
      {
        return (object)GetValue( RenameButtonToolTipProperty );
      }
      set
      {
        SetValue( RenameButtonToolTipProperty, value );
      }
    }

    #endregion

    #region SearchText Property

    public static readonly DependencyProperty SearchTextProperty
      = DependencyProperty.Register( "SearchText",
      typeof( string), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( "Search" ) );

    public string SearchText
    {
      get
      {
        return (string)GetValue( SearchTextProperty );
      }
      set
      {
        SetValue( SearchTextProperty, value );
      }
    }

    #endregion

    #region VisibleButtonToolTip Property

    public static readonly DependencyProperty VisibleButtonToolTipProperty 
      = DependencyProperty.Register( "VisibleButtonToolTip", 
      typeof( object ), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( "Show or hide the selected merged column(s) or column(s)." ) );

    public object VisibleButtonToolTip
    {
      get
      {
        return (object)GetValue( VisibleButtonToolTipProperty );
      }
      set
      {
        SetValue( VisibleButtonToolTipProperty, value );
      }
    }

    #endregion

    #region OkButtonContent Property

    public static readonly DependencyProperty OkButtonContentProperty = DependencyProperty.Register( 
      "OkButtonContent", typeof( object ), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( "OK" ) );

    public object OkButtonContent
    {
      get
      {
        return this.GetValue( OkButtonContentProperty );
      }
      set
      {
        this.SetValue( OkButtonContentProperty, value );
      }
    }

    #endregion

    #region CancelButtonContent Property

    public static readonly DependencyProperty CancelButtonContentProperty = DependencyProperty.Register( 
      "CancelButtonContent", typeof( object ), typeof( MergedColumnEditorControl ), new UIPropertyMetadata( "Cancel" ) );

    public object CancelButtonContent
    {
      get
      {
        return this.GetValue( CancelButtonContentProperty );
      }
      set
      {
        this.SetValue( CancelButtonContentProperty, value );
      }
    }

    #endregion

    /// <summary>
    /// Binds every command to a handler pair on this instance, so commands raised from anywhere
    /// inside the template route here. It then builds the empty tree, its flattened list and the
    /// collection view over that list; OnMergedHeadersChanged fills the tree later.
    /// </summary>
    public MergedColumnEditorControl()
    {
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.ShowHideColumn, this.OnShowHideColumn, this.OnCanShowHideColumn ) );
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.AddColumn, this.OnAddColumn, this.OnCanAddColumn ) );
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.RemoveColumn, this.OnRemoveColumn, this.OnCanRemoveColumn ) );
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.RenameColumn, this.OnRenameColumn, this.OnCanRenameColumn ) );
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.MoveColumnUp, this.OnMoveColumnUp, this.OnCanMoveColumnUp ) );
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.MoveColumnDown, this.OnMoveColumnDown, this.OnCanMoveColumnDown ) );
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.ShowHideColumnFromListBox, this.OnShowHideColumnFromListBox, this.OnCanShowHideColumnFromListBox ) );
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.RemoveColumnFromListBox, this.OnRemoveColumnFromListBox, this.OnCanRemoveColumnFromListBox ) );
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.AddColumnFromListBox, this.OnAddColumnFromListBox, this.OnCanAddColumnFromListBox ) );
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.RenameColumnFromListBox, this.OnRenameColumnFromListBox, this.OnCanRenameColumnFromListBox ) );
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.CancelEditFromListBox, this.OnCancelEditFromListBox, this.OnCanCancelEditFromListBox ) );
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.ApplyChanges, this.OnApplyChanges, this.OnCanApplyChanges ) );
      this.CommandBindings.Add( new CommandBinding( MergedColumnEditorControl.CancelChanges, this.OnCancelChanges, this.OnCanCancelChanges ) );

      m_dataItems = new MergedColumnEditorTree();
      m_dataItemsList = new DataItemList( m_dataItems );
      // The view is typed to MergedColumnEditorDataItem so that its item properties can be the
      // ContentPropertyDescriptor instances added by PrepareCollectionView.
      m_collectionView = new DataGridCollectionView( m_dataItemsList, typeof( MergedColumnEditorDataItem ), false, false );
    }

    /// <summary>
    /// Detaches handlers from the previous parts before replacing them, so a re-templated control
    /// does not keep reacting to discarded elements. It then binds the new grid to the existing
    /// collection view; the data source and the item properties are not rebuilt here, only in
    /// OnMergedHeadersChanged.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      if( m_dataGridControl != null )
      {
        m_dataGridControl.SelectionChanged -= this.OnDataGrid_SelectionChanged;
        m_dataGridControl.SelectionChanging -= this.OnDataGrid_SelectionChanging;

        this.ClearDataGridControl( m_dataGridControl );
      }

      m_dataGridControl = this.GetTemplateChild( "PART_MergedColumns" ) as MergedColumnEditorDataGridControl;

      if( m_dataGridControl != null )
      {
        m_dataGridControl.SelectionChanged += this.OnDataGrid_SelectionChanged;
        m_dataGridControl.SelectionChanging += this.OnDataGrid_SelectionChanging;
      }

      if( m_comboBox != null )
      {
        this.ClearComboBox( m_comboBox );
      }

      m_comboBox = this.GetTemplateChild( "PART_ComboBox" ) as ComboBox;

      if( m_listBox != null )
      {
        m_listBox.MouseDoubleClick -= this.OnListBox_MouseDoubleClick;
        m_listBox.PreviewMouseDown -= this.OnListBox_PreviewMouseDown;

        this.ClearListBox( m_listBox );
      }

      m_listBox = this.GetTemplateChild( "PART_ListBox" ) as ListBox;

      if( m_listBox != null )
      {
        m_listBox.MouseDoubleClick += this.OnListBox_MouseDoubleClick;
        m_listBox.PreviewMouseDown += this.OnListBox_PreviewMouseDown;
      }

      // The grid is prepared before the combo box because PrepareComboBox lists the grid's
      // VisibleColumns, which exist only once the grid's columns are created.
      this.PrepareDataGridControl( m_dataGridControl, this.MergedHeaders, m_collectionView );
      this.PrepareComboBox( m_comboBox, m_dataGridControl );
      this.PrepareListBox( m_listBox );
    }

    protected override void PrepareDefaultStyleKey( ViewBase view )
    {
      ViewBase.SetDefaultStyleKey( this, view, typeof( MergedColumnEditorControl ), MergedColumnEditorControl.DefaultStyleKeyProperty );
    }

    /// <summary>
    /// Tears everything down before rebuilding it. PrepareCollectionView throws when item
    /// properties remain, and PrepareDataSource inserts into whatever the tree already holds, so
    /// the Clear calls must come first. The rebuild follows the dependencies: data source, then
    /// item properties, then grid columns, then the combo box that lists them.
    /// </summary>
    protected override void OnMergedHeadersChanged( MergedHeaderCollection oldMergedHeaders, MergedHeaderCollection newMergedHeaders )
    {
      base.OnMergedHeadersChanged( oldMergedHeaders, newMergedHeaders );

      this.ClearDataGridControl( m_dataGridControl );
      this.ClearCollectionView( m_collectionView );
      this.ClearDataSource( m_dataItemsList );
      this.ClearComboBox( m_comboBox );

      this.PrepareDataSource( m_dataItemsList, newMergedHeaders );
      this.PrepareCollectionView( m_collectionView, newMergedHeaders );
      this.PrepareDataGridControl( m_dataGridControl, newMergedHeaders, m_collectionView );
      this.PrepareComboBox( m_comboBox, m_dataGridControl );
    }

    protected override void OnPreviewMouseLeftButtonDown( MouseButtonEventArgs e )
    {
      // Arms a possible drag; OnPreviewMouseMove decides on the first move whether something
      // movable was pressed.
      m_canDrag = true;

      base.OnPreviewMouseLeftButtonDown( e );
    }

    /// <summary>
    /// Drives dragging for both the grid and the list box, but only while the left button is held
    /// and the combo box drop-down is closed. An existing drag simply moves; otherwise an armed
    /// press looks for a movable item under the pointer, first among the grid's rows and then among
    /// the list-box items.
    /// </summary>
    protected override void OnPreviewMouseMove( MouseEventArgs e )
    {
      if( ( e.LeftButton == MouseButtonState.Pressed ) && ( m_dataGridControl != null ) )
      {
        if( ( m_comboBox == null ) || !m_comboBox.IsDropDownOpen )
        {
          if( m_dragSourceManager != null )
          {
            m_dragSourceManager.DragMove( e, true );
            e.Handled = true;
          }
          else if( m_canDrag )
          {
            UIElement draggedElement = null;

            if( draggedElement == null && m_dataGridControl != null )
            {
              // Finds the visual under the pointer, then the grid container holding it, then that
              // container's data item; any missing link leaves itemData null and no grid drag
              // starts.
              var container = MergedColumnEditorControl.GetContainerUnderMouse<UIElement>( m_dataGridControl, e.GetPosition );
              var item = container != null ? DataGridControl.GetContainer( container ) : null;
              var itemData = item != null ? m_dataGridControl.GetItemFromContainer( item ) as MergedColumnEditorDataItem : null;

              if( itemData != null && itemData.IsMovable )
              {
                // A row in edit mode is never dragged, so a rename in progress keeps the mouse. A
                // container that is not a Row leaves draggedElement null.
                var row = item as Row;
                if( ( row == null ) || !row.IsBeingEdited )
                {
                  draggedElement = row;
                }
              }
            }

            if( draggedElement == null && m_listBox != null )
            {
              var listItem = MergedColumnEditorControl.GetContainerUnderMouse<ListBoxItem>( m_listBox, e.GetPosition );
              if( listItem != null )
              {
                var itemData = listItem.Content as MergedColumnEditorDataItem;
                // List-box items that are being renamed are excluded for the same reason as edited
                // rows.
                if( ( itemData != null ) && itemData.IsMovable && !itemData.IsEditing )
                {
                  draggedElement = listItem;
                }
              }
            }

            if( draggedElement != null )
            {
              // Capture keeps move and up events arriving at this control after the pointer leaves
              // it; if capture fails, no drag begins. The adorner layer is null when the grid has
              // no drag-drop decorator.
              if( this.CaptureMouse() )
              {
                if( m_dragSourceManager == null )
                {
                  var adorner = ( m_dataGridControl.DragDropAdornerDecorator != null ) ? m_dataGridControl.DragDropAdornerDecorator.AdornerLayer : null;
                  m_dragSourceManager = new DragDropManager( this, draggedElement, adorner, m_dataGridControl );
                }

                m_dragSourceManager.DragStart( e );
                e.Handled = true;
              }
            }
            else
            {
              // Not validly picked up on the first drag event, abort dragging.
              // This is required because since the whole control is moved,
              // all element are considered the same because we are pressed down...
              this.m_canDrag = false;
            }
          }
        }
      }

      base.OnPreviewMouseMove( e );
    }

    /// <summary>
    /// Drops and clears the manager before releasing capture. ReleaseMouseCapture raises
    /// LostMouseCapture, and because m_dragSourceManager is already null, OnLostMouseCapture does
    /// not also cancel the drag that was just dropped.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonUp( MouseButtonEventArgs e )
    {
      if( m_dragSourceManager != null )
      {
        m_dragSourceManager.Drop( e );
        m_dragSourceManager = null;
      }

      if( this.IsMouseCaptured )
      {
        this.ReleaseMouseCapture();
        e.Handled = true;
      }

      base.OnPreviewMouseLeftButtonUp( e );
    }

    /// <summary>
    /// Capture taken away by anything else ends the drag as a cancel, so no move is applied.
    /// </summary>
    protected override void OnLostMouseCapture( MouseEventArgs e )
    {
      if( m_dragSourceManager != null )
      {
        m_dragSourceManager.DragCancel( e );
        m_dragSourceManager = null;
        e.Handled = true;
      }

      base.OnLostMouseCapture( e );
    }

    /// <summary>
    /// Returns a new live list for one level: level 0 and above gives the merged columns of that
    /// depth, and a negative level gives leaf columns. A non-empty criterion keeps only items whose
    /// content contains it, ignoring case. Each list refreshes itself from m_dataItemsList's change
    /// notifications.
    /// </summary>
    internal IList<MergedColumnEditorDataItem> GetDataSourceForLevel( int level, string criterion )
    {
      return new DataItemLevelList( m_dataItemsList, level, criterion );
    }

    /// <summary>
    /// The single naming scheme shared by item field names, collection-view properties and grid
    /// column FieldNames: level 2 gives Level2, and any negative level gives the content property
    /// name used for the leaf column.
    /// </summary>
    private static string GetColumnName( int level )
    {
      if( level < 0 )
        return MergedColumnEditorDataItem.ContentPropertyName;

      return string.Format( "Level{0}", level );
    }

    /// <summary>
    /// Header text for a level column: the grid's title for that level when MergedColumnTitles is
    /// long enough, otherwise a generic one. With two titles, level 3 falls back to "Level 3" with
    /// a space, unlike its field name.
    /// </summary>
    private static object GetColumnTitle( MergedColumnEditorDataGridControl dataGridControl, int level )
    {
      if( level < 0 )
      {
        if( dataGridControl != null )
          return dataGridControl.ColumnTitle;

        return "Column Names";
      }

      if( dataGridControl != null )
      {
        var titles = dataGridControl.MergedColumnTitles;
        if( ( titles != null ) && ( level < titles.Length ) )
          return titles[ level ];
      }

      return string.Format( "Level {0}", level );
    }

    /// <summary>
    /// Rebuilds the tree from the merged headers and columns, level by level. Each merged column
    /// goes under the node of its parent merged column when that parent was placed at an earlier
    /// level, else under the previous level's orphan group, else at the top. Each level then
    /// appends its orphan group inside the previous one, forming a chain, and leaf columns follow
    /// the same rule. Example with two levels: A and B at level 0, C under A and parentless D at
    /// level 1 give A{C}, B, Orphan0{D, Orphan1}.
    /// </summary>
    private void PrepareDataSource( DataItemList collection, MergedHeaderCollection mergedHeaders )
    {
      if( collection == null )
        return;

      var dataItems = collection.Source;

      var itemMapping = new Dictionary<ColumnBase, IMergedColumnEditorTreeNode>();

      IMergedColumnEditorTreeNode lastGroup = null;

      if( mergedHeaders != null )
      {
        for( int i = 0; i < mergedHeaders.Count; i++ )
        {
          var mergedHeader = mergedHeaders[ i ];
          var columnChooserConfiguration = mergedHeader.MergedColumnManagerRowConfiguration;

          // Since format description might not necessarily be loaded,
          // we must query if the property was initially allowed in the grid.
          bool columnReorderAllowed = ( columnChooserConfiguration != null ) && columnChooserConfiguration.AllowColumnReorder;

          // Ordering by VisiblePosition and always appending keeps each container's children in
          // the grid's visible order.
          var mergedColumns = from c in mergedHeader.ColumnChooserMergedColumns orderby c.VisiblePosition select c;

          // Create all merged column to ensure hierarchical relationships.
          var orphanGroup = MergedColumnEditorDataItem.CreateForOrphanGroup( MergedColumnEditorControl.GetColumnName( i ), this.Foreground );
          foreach( var mergedColumn in mergedColumns )
          {
            var parent = mergedColumn.ParentMergedColumn;

            IMergedColumnEditorTreeNode tree = null;
            // A parent that is null, or that was not placed at an earlier level, sends the merged
            // column to the orphan group instead.
            if( ( parent == null ) || !itemMapping.TryGetValue( parent, out tree ) )
            {
              tree = null;
            }

            var container = ( tree != null ) ? tree.Children : ( lastGroup != null ) ? lastGroup.Children : m_dataItems;

            // The last node of the container, found as the rightmost node or else the root alone.
            // Inserting after it appends; an empty container takes a plain Insert.
            var lastKnown = container.Root != null ? container.Root.GetRightmost() ?? container.Root : null;
            var content = MergedColumnEditorControl.GetColumnName( i );
            // The item's field name is its level's name, so its text appears only in that level's
            // grid column.
            var item = MergedColumnEditorDataItem.CreateForMergedColumn( content, mergedColumn, columnReorderAllowed );

            var node = (IMergedColumnEditorTreeNode)( lastKnown != null ? container.InsertAfter( item, lastKnown ) : container.Insert( item ) );

            // Keep a mapping from the original merged column to its associated item
            // so that we can query it later for its persisted column.
            itemMapping.Add( mergedColumn, node );
          }

          // This level's orphan group goes after everything just added to the previous orphan
          // group, or at the end of the top level for level 0, so it is always the last child of
          // its container.
          var group = lastGroup != null ? lastGroup.Children : m_dataItems;

          var lastGroupKnown = group.Root != null ? group.Root.GetRightmost() ?? group.Root : null;
          lastGroup = (IMergedColumnEditorTreeNode)( lastGroupKnown != null ? group.InsertAfter( orphanGroup, lastGroupKnown ) : group.Insert( orphanGroup ) );
        }
      }

      // Without a grid context, the tree holds only merged columns and orphan groups: no leaf
      // columns, tracking branches or visibility updates are added, though the list is still
      // refreshed.
      var dataGridContext = DataGridControl.GetDataGridContext( this );

      if( dataGridContext != null )
      {
        var columnChooserConfiguration = dataGridContext.ColumnManagerRowConfiguration;

        // Format description might not be loaded has we see it,
        // so we must query if the properties were initially allowed in the grid.
        bool columnReorderAllowed = ( columnChooserConfiguration != null ) && columnChooserConfiguration.AllowColumnReorder;

        var columns = from c in dataGridContext.ColumnChooserColumns orderby c.VisiblePosition select c;

        foreach( var column in columns )
        {
          // Position newly added column using last known rule:
          // 1) Must be in the same merged columns as its last known position when on the columnchooser.
          // 2) Column should always be visualized after a merged column and
          //    also after a column in the same merged columns.
          var parent = column.ParentMergedColumn;

          IMergedColumnEditorTreeNode tree;
          if( ( parent == null ) || !itemMapping.TryGetValue( parent, out tree ) )
          {
            tree = null;
          }

          // Same placement rule as for merged columns, with the deepest orphan group as the
          // fallback container.
          var container = ( tree != null ) ? tree.Children : ( lastGroup != null ) ? lastGroup.Children : m_dataItems;

          var lastKnown = container.Root != null ? container.Root.GetRightmost() ?? container.Root : null;
          var content = MergedColumnEditorControl.GetColumnName( -1 );
          var item = MergedColumnEditorDataItem.CreateForColumn( content, column, columnReorderAllowed );

          if( lastKnown != null )
          {
            container.InsertAfter( item, lastKnown );
          }
          else
          {
            container.Insert( item );
          }
        }

        // NOTE:
        // Tree must be preserved while rebuilding the column editor tree.
        // We need to track empty nodes that are in the collection, to allow properly
        // updating column's position when moved, which would otherwise be marked as removed.
        for( int i = 0; ( mergedHeaders != null ) && ( i < mergedHeaders.Count ); i++ )
        {
          var mergedHeader = mergedHeaders[ i ];

          // CreateEmptyBranch returns early for an item that already has children, so only
          // childless merged columns gain a tracking chain here.
          var columnChooser = mergedHeader.ColumnChooserMergedColumns;
          foreach( var column in columnChooser )
          {
            IMergedColumnEditorTreeNode item;
            if( itemMapping.TryGetValue( column, out item ) )
            {
              this.CreateEmptyBranch( item.Value, null );
            }
          }
        }

        // NOTE:
        // HAck used to create tracking node when all column are still visible.
        if( lastGroup != null )
        {
          // The deepest orphan group gets a tracking chain only when no leaf column landed in it,
          // because CreateEmptyBranch skips non-empty containers.
          this.CreateEmptyBranch( lastGroup.Value, null );
        }

        // Each placed merged column recomputes its visibility from its children, and any change
        // propagates to its ancestors.
        foreach( var item in itemMapping.Values )
        {
          this.UpdateVisibility( item.Value );
        }
      }

      // One Refresh after all insertions, so the flattened list raises its changes once per
      // rebuild.
      collection.Refresh();
    }

    /// <summary>
    /// Clears the tree and then refreshes the flattened list, so its observers receive removals for
    /// every item.
    /// </summary>
    private void ClearDataSource( DataItemList collection )
    {
      if( collection == null )
        return;

      collection.Source.Clear();
      collection.Refresh();
    }

    /// <summary>
    /// Adds one item property per header level plus one for the leaf column names, all backed by
    /// ContentPropertyDescriptor. They are added inside a deferred change so the view is notified
    /// once; with two levels the properties are Level0, Level1 and the content property name.
    /// </summary>
    private void PrepareCollectionView( DataGridCollectionView collectionView, MergedHeaderCollection mergedHeaders )
    {
      if( collectionView == null )
        return;

      var properties = collectionView.ItemProperties;
      // Calls must alternate with ClearCollectionView; a second prepare without a clear is
      // rejected rather than duplicating properties.
      if( properties.Count > 0 )
        throw new ArgumentException( "The collection view is already prepared.", "collectionView" );

      using( var propertiesUpdate = properties.DeferCollectionChanged() )
      {
        var count = mergedHeaders != null ? mergedHeaders.Count : 0;
        for( int i = 0; i < count; i++ )
        {
          var name = MergedColumnEditorControl.GetColumnName( i );

          var pd = new ContentPropertyDescriptor( name );
          var property = new DataGridItemProperty( name, pd );
          properties.Add( property );
        }

        {
          var name = MergedColumnEditorControl.GetColumnName( -1 );

          var pd = new ContentPropertyDescriptor( name );
          var property = new DataGridItemProperty( name, pd );
          properties.Add( property );
        }
      }
    }

    private void ClearCollectionView( DataGridCollectionView collectionView )
    {
      if( collectionView == null )
        return;

      collectionView.ItemProperties.Clear();
    }

    /// <summary>
    /// Mirrors the item properties with grid columns: one editable column per level, where merged
    /// columns are renamed in place, then a read-only column for leaf column names. Sorting,
    /// grouping and filtering are disabled so the row order stays the flattened tree order.
    /// </summary>
    private void PrepareDataGridControl( MergedColumnEditorDataGridControl dataGridControl, MergedHeaderCollection mergedHeaders, DataGridCollectionView collectionView )
    {
      if( dataGridControl == null )
        return;

      var columns = dataGridControl.Columns;
      // Existing columns are removed first, which also detaches the ItemsSource before it is set
      // again.
      if( columns.Count > 0 )
      {
        this.ClearDataGridControl( dataGridControl );
      }

      // Set even when the view is null, so a missing view leaves the grid empty instead of bound
      // to a stale source.
      dataGridControl.ItemsSource = collectionView;

      if( collectionView == null )
        return;

      using( var columnUpdate = dataGridControl.DeferColumnsUpdate() )
      {
        var count = mergedHeaders != null ? mergedHeaders.Count : 0;
        for( int i = 0; i < count; i++ )
        {
          var column = new Column();
          column.FieldName = MergedColumnEditorControl.GetColumnName( i );
          column.Title = MergedColumnEditorControl.GetColumnTitle( dataGridControl, i );
          column.AllowSort = false;
          column.AllowGroup = false;
          column.AllowAutoFilter = false;
          column.AllowAdvancedFilter = false;
          column.MinWidth = 100d;
          column.CellVerticalContentAlignment = VerticalAlignment.Center;

          columns.Add( column );
        }

        {
          var column = new Column();
          column.FieldName = MergedColumnEditorControl.GetColumnName( -1 );
          column.Title = MergedColumnEditorControl.GetColumnTitle( dataGridControl, -1 );
          column.ReadOnly = true;
          column.AllowSort = false;
          column.AllowGroup = false;
          column.AllowAutoFilter = false;
          column.AllowAdvancedFilter = false;
          column.MinWidth = 100d;
          column.CellVerticalContentAlignment = VerticalAlignment.Center;
          columns.Add( column );
        }
      }
    }

    private void ClearDataGridControl( MergedColumnEditorDataGridControl dataGridControl )
    {
      if( dataGridControl == null )
        return;

      dataGridControl.Columns.Clear();
      dataGridControl.ItemsSource = null;
    }

    /// <summary>
    /// Lists the grid's visible columns and selects the last one, which after
    /// PrepareDataGridControl is the leaf column-name column when it is visible; an empty list
    /// selects nothing.
    /// </summary>
    private void PrepareComboBox( ComboBox comboBox, DataGridControl dataGridControl )
    {
      if( comboBox == null )
        return;

      if( dataGridControl != null )
      {
        var visibleColumns = dataGridControl.VisibleColumns;

        comboBox.ItemsSource = visibleColumns;
        comboBox.SelectedItem = visibleColumns.LastOrDefault();
      }
      else
      {
        comboBox.ItemsSource = null;
      }
    }

    private void ClearComboBox( ComboBox comboBox )
    {
      if( comboBox == null )
        return;

      comboBox.ItemsSource = null;
    }

    private void PrepareListBox( ListBox listBox )
    {
      // Nothing to do
    }

    private void ClearListBox( ListBox listBox )
    {
      // Nothing to do
    }

    /// <summary>
    /// Queues the synchronization at Send priority and returns the operation, so
    /// OnDataGrid_SelectionChanged can clear its guard flag when it completes.
    /// </summary>
    private DispatcherOperation SynchronizeSelectedItems( IList selectedItems )
    {
      if( selectedItems == null )
        throw new ArgumentNullException( "selectedItems" );

      return this.Dispatcher.BeginInvoke( (Action)( () => this.SynchronizeSelectedItemsWorker( selectedItems ) ), System.Windows.Threading.DispatcherPriority.Send );
    }

    /// <summary>
    /// Brings the grid's selected-items list in line with each item's IsSelected. Each pass finds
    /// the first flattened item whose flag disagrees with its membership, adds or removes that one
    /// item, and rescans from the start, stopping when no item disagrees.
    /// </summary>
    private void SynchronizeSelectedItemsWorker( IList selectedItems )
    {
      if( selectedItems == null )
        throw new ArgumentNullException( "selectedItems" );

      for( ; ; )
      {
        var item = m_dataItemsList.FirstOrDefault( i => i.IsSelected != selectedItems.Contains( i ) );
        if( item == null )
          break;

        if( item.IsSelected )
        {
          selectedItems.Add( item );
        }
        else
        {
          selectedItems.Remove( item );
        }
      }
    }

    /// <summary>
    /// Turns one grid selection change into IsSelected values that follow the tree, so selecting or
    /// unselecting an item carries its whole subtree along. The current item's subtree is decided
    /// first. Added items then join the selection unless already unselected, and removed items join
    /// the unselection unless already selected, so the current item wins conflicts and additions
    /// beat removals. Items in neither set keep the grid's state, and a final pass unselects
    /// parents that have an unselected child.
    /// </summary>
    private void UpdateItemsSelectionState( IEnumerable<MergedColumnEditorDataItem> newSelectedItems, IEnumerable<MergedColumnEditorDataItem> newUnselectedItems, IEnumerable<MergedColumnEditorDataItem> currentSelectedItems, MergedColumnEditorDataItem currentItem )
    {
      var selection = new HashSet<MergedColumnEditorDataItem>();
      var unselection = new HashSet<MergedColumnEditorDataItem>();

      currentSelectedItems = currentSelectedItems ?? Enumerable.Empty<MergedColumnEditorDataItem>();

      if( currentItem != null )
      {
        var stack = new Queue<MergedColumnEditorDataItem>();

        // The set that the current item's subtree joins depends on the grid's selection; for
        // example, clicking merged column A with children C and x puts A, C and x in the selection
        // set.
        var children = currentSelectedItems.Contains( currentItem ) ? selection : unselection;

        stack.Enqueue( currentItem );
        while( stack.Count > 0 )
        {
          var parent = stack.Dequeue();
          // HashSet.Add returning false stops a node from being expanded twice.
          if( children.Add( parent ) )
          {
            foreach( var child in parent.Children )
            {
              stack.Enqueue( child );
            }
          }
        }
      }

      {
        var stack = new Queue<MergedColumnEditorDataItem>( newSelectedItems ?? Enumerable.Empty<MergedColumnEditorDataItem>() );
        while( stack.Count > 0 )
        {
          var parent = stack.Dequeue();
          if( !unselection.Contains( parent ) && selection.Add( parent ) )
          {
            foreach( var child in parent.Children )
            {
              stack.Enqueue( child );
            }
          }
        }

        {
          var stack2 = new Queue<MergedColumnEditorDataItem>( newUnselectedItems ?? Enumerable.Empty<MergedColumnEditorDataItem>() );
          while( stack2.Count > 0 )
          {
            var parent = stack2.Dequeue();
            if( !selection.Contains( parent ) && unselection.Add( parent ) )
            {
              foreach( var child in parent.Children )
              {
                stack2.Enqueue( child );
              }
            }
          }

          foreach( var item in m_dataItemsList )
          {
            if( selection.Contains( item ) )
            {
              item.IsSelected = true;
            }
            else if( unselection.Contains( item ) )
            {
              item.IsSelected = false;
            }
            else
            {
              item.IsSelected = currentSelectedItems.Contains( item );
            }
          }

          UnselectItemOnUnselectedChild();
        }
      }
    }

    /// <summary>
    /// Falls back to a do-nothing disposable so callers can always wrap work in a using block.
    /// </summary>
    private IDisposable DeferRefresh()
    {
      var defer = ( m_collectionView != null ) ? m_collectionView.DeferRefresh() : null;
      return defer ?? new EmptyDisposable();
    }

    /// <summary>
    /// Applies the state to the item's whole subtree, then recomputes the ancestors from their
    /// children, so hiding the last visible child of a merged column also hides that merged column.
    /// </summary>
    private void ToggleVisibility( MergedColumnEditorDataItem item, bool visible )
    {
      if( item == null )
        return;

      this.SetVisibility( item, visible );
      this.UpdateVisibility( item.Parent );
    }

    private void SetVisibility( MergedColumnEditorDataItem item, bool visible )
    {
      if( item == null )
        return;

      // An item already in the requested state stops the descent, so its descendants keep their
      // own values.
      if( item.IsVisible == visible )
        return;

      item.IsVisible = visible;

      foreach( var child in item.Children )
      {
        this.SetVisibility( child, visible );
      }
    }

    /// <summary>
    /// Derives a parent's visibility from its children: it is visible when at least one child is
    /// visible, and hidden otherwise, including when it has no children. Unknown, NoColumn and
    /// NoMergedColumn items are left as they are. The recursion climbs only while the value
    /// changes; for example, hiding C under A, whose other child D is visible, leaves A visible and
    /// stops there.
    /// </summary>
    private void UpdateVisibility( MergedColumnEditorDataItem item )
    {
      if( item == null )
        return;

      switch( item.DataItemType )
      {
        case MergedColumnEditorDataItemType.Unknown:
        case MergedColumnEditorDataItemType.NoColumn:
        case MergedColumnEditorDataItemType.NoMergedColumn:
          return;
      }

      // NOTE:
      // Merged Column should reflect top level hierarchical category.
      // If at least one item is visible, then its parent category must be displayed.
      var isVisible = false;
      foreach( var child in item.Children )
      {
        isVisible = child.IsVisible;
        if( isVisible )
          break;
      }

      if( item.IsVisible == isVisible )
        return;

      item.IsVisible = isVisible;

      var parent = item.Parent;
      if( parent != null )
      {
        this.UpdateVisibility( parent );
      }
    }

    /// <summary>
    /// Visits every top-level item of the tree; each call then recurses through that item's
    /// subtree.
    /// </summary>
    private void UnselectItemOnUnselectedChild()
    {
      foreach( var item in m_dataItems )
      {
        this.UnselectItemOnUnselectedChild( item );
      }
    }

    /// <summary>
    /// Works post-order: children are settled first, then the item is unselected when it has no
    /// children or any child is unselected, so an unselected leaf unselects every ancestor up to
    /// the top. Unknown and NoColumn items are skipped.
    /// </summary>
    private void UnselectItemOnUnselectedChild( MergedColumnEditorDataItem item )
    {
      if( item == null )
        return;

      switch( item.DataItemType )
      {
        case MergedColumnEditorDataItemType.Unknown:
        case MergedColumnEditorDataItemType.NoColumn:
          return;
      }

      // NOTE: Empty category is not selected.
      var unselected = true;

      var children = item.Children;
      if( children != null )
      {
        // Starts true for an empty child list, otherwise false until an unselected child is seen.
        unselected = !children.Any();
        foreach( var child in children )
        {
          this.UnselectItemOnUnselectedChild( child );
          if( !child.IsSelected )
          {
            unselected = true;
          }
        }
      }

      // NOTE: Non empty category is not properly updated by the selection code because of model and usability.
      if( unselected )
      {
        item.IsSelected = false;
      }
    }

    /// <summary>
    /// Refreshes the flattened list only when the change set recorded an item. The refresh runs
    /// inside a deferred refresh of the collection view, so the grid rebuilds once for a whole
    /// batch of moves.
    /// </summary>
    private void Update( ChangeSet changeSet )
    {
      if( ( changeSet == null ) || changeSet.IsEmpty )
        return;

      using( this.DeferRefresh() )
      {
        m_dataItemsList.Refresh();
      }
    }

    /// <summary>
    /// Maps items to realized rows, orders them by row index and brings the first or the last into
    /// view. Items without a realized row or with a negative index are ignored, and an empty result
    /// schedules nothing.
    /// </summary>
    private void ScheduleBringItemIntoView( IEnumerable<MergedColumnEditorDataItem> items, bool first )
    {
      if( ( items == null ) || ( m_dataGridControl == null ) )
        return;

      var rows = items.Select( item => new
      {
        item = item,
        container = m_dataGridControl.GetContainerFromItem( item )
      } )
      .Where( a => a.container != null )
      .Select( a => new
      {
        item = a,
        index = m_dataGridControl.GetIndexFromContainer( a.container )
      } )
      .Where( a => ( a.index >= 0 ) )
      .OrderBy( a => a.index )
      .Select( a => a.item.item );

      this.ScheduleBringItemIntoView( first ? rows.FirstOrDefault() : rows.LastOrDefault() );
    }

    /// <summary>
    /// Scrolls the grid to the item on a later background dispatch; a null item or a missing grid
    /// does nothing.
    /// </summary>
    private void ScheduleBringItemIntoView( MergedColumnEditorDataItem item )
    {
      if( ( item == null ) || ( m_dataGridControl == null ) )
        return;

      // NOTE: Needs an additional dispatch loop for the newly added items to be present in the grid.
      this.Dispatcher.BeginInvoke( (Action)( () =>
      {
        // The grid is checked again inside the callback because the template may have been
        // replaced before the background operation runs.
        if( m_dataGridControl == null )
          return;

        m_dataGridControl.BringItemIntoView( item );
      } ), System.Windows.Threading.DispatcherPriority.Background );
    }

    /// <summary>
    /// Selects and focuses the item in the list box on a background dispatch, after a refresh has
    /// had a chance to generate its container.
    /// </summary>
    private void ScheduleListBoxFocus( MergedColumnEditorDataItem item )
    {
      if( ( item == null ) || ( m_listBox == null ) )
        return;

      this.Dispatcher.BeginInvoke( (Action)( () =>
      {
        if( m_listBox == null )
          return;
        m_listBox.SelectedItem = item;
        m_listBox.Focus();
      } ), System.Windows.Threading.DispatcherPriority.Background );
    }

    /// <summary>
    /// Attaches a detached merged-column item next to a target. Only merged-column or unknown items
    /// are accepted, the item must have no node yet, and the target must be in a tree. When the
    /// target is a tracking item, the branch it marked is now occupied, so that node is removed and
    /// recorded as well. The parent's visibility is then recomputed with its new child.
    /// </summary>
    private void InsertItem( MergedColumnEditorDataItem item, InsertionPoint insertionPoint, ChangeSet changeSet )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      if( insertionPoint == null )
        throw new ArgumentNullException( "insertionPoint" );

      switch( item.DataItemType )
      {
        case MergedColumnEditorDataItemType.Unknown:
        case MergedColumnEditorDataItemType.MergedColumn:
          break;
        default:
          throw new ArgumentException( "The item cannot be added.", "item" );
      }

      var itemNode = item.Node;
      if( itemNode != null )
        throw new ArgumentException( "The item is already within a data structure.", "item" );

      var target = insertionPoint.Target;
      if( target == null )
        throw new ArgumentException( "The item cannot be inserted at the target location.", "insertionPoint" );

      var targetNode = target.Node;
      if( targetNode == null )
        throw new ArgumentException( "The target location is not linked to a node.", "insertionPoint" );

      // NOTE: Permits inserting in tree that's not within a collection.
      var dataItem = targetNode.Tree;
      if( dataItem == null )
        throw new ArgumentException( "The target location is not within the data structure.", "insertionPoint" );

      if( insertionPoint.Location == RelativeLocation.Before )
      {
        dataItem.InsertBefore( item, targetNode );
      }
      else
      {
        dataItem.InsertAfter( item, targetNode );
      }

      if( changeSet != null )
      {
        changeSet.Add( item );
      }

      // NOTE: Tree must be preserved while moving column and thus, moving items.
      // A tracking node at the destination is no longer needed once an item is inserted next to it.
      switch( target.DataItemType )
      {

        case MergedColumnEditorDataItemType.NoColumn:
        case MergedColumnEditorDataItemType.NoMergedColumn:
          {
            // Removing the tracking node drops the chain it marked; if the branch empties again,
            // RemoveItem builds a new one.
            dataItem.Remove( targetNode );

            if( changeSet != null )
            {
              changeSet.Add( target );
            }
          }
          break;
      }

      this.UpdateVisibility( item.Parent );
    }

    /// <summary>
    /// Detaches a merged-column item from its container; the item keeps its own subtree. When the
    /// container becomes empty, a tracking chain is rebuilt under the former parent so the spot
    /// stays a drop target, and the parent's visibility is recomputed. The parent is captured
    /// before Remove detaches the node.
    /// </summary>
    private void RemoveItem( MergedColumnEditorDataItem item, ChangeSet changeSet )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      switch( item.DataItemType )
      {
        case MergedColumnEditorDataItemType.Unknown:
        case MergedColumnEditorDataItemType.MergedColumn:
          break;
        default:
          throw new ArgumentException( "The item cannot be removed.", "item" );
      }

      var itemNode = item.Node;
      if( itemNode == null )
        throw new ArgumentException( "The item is not linked to a node.", "item" );

      var dataItem = itemNode.Tree;
      if( dataItem == null )
        throw new ArgumentException( "The item is not within the data structure.", "item" );

      // NOTE: Tree is intentionnaly preserved while removing merged column.
      var parent = item.Parent;
      dataItem.Remove( itemNode );

      if( changeSet != null )
      {
        changeSet.Add( item );
      }

      if( parent != null )
      {
        if( dataItem.Root == null )
        {
          this.CreateEmptyBranch( parent, changeSet );
        }
        this.UpdateVisibility( parent );
      }
    }

    /// <summary>
    /// Validates both ends before changing anything, so a bad target throws while the item is still
    /// attached. Moving an item onto itself is refused because RemoveItem would detach the target
    /// first.
    /// </summary>
    private void MoveItem( MergedColumnEditorDataItem item, InsertionPoint insertionPoint, ChangeSet changeSet )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      switch( item.DataItemType )
      {
        case MergedColumnEditorDataItemType.Unknown:
        case MergedColumnEditorDataItemType.MergedColumn:
          break;
        default:
          throw new ArgumentException( "The item cannot be moved.", "item" );
      }

      var itemNode = item.Node;
      if( itemNode == null )
        throw new ArgumentException( "The item is not linked to a node.", "item" );

      var dataItem = itemNode.Tree;
      if( dataItem == null )
        throw new ArgumentException( "The item is not within the data structure.", "item" );

      if( insertionPoint == null )
        throw new ArgumentNullException( "insertionPoint" );

      var target = insertionPoint.Target;
      if( target == item )
        throw new ArgumentException( "The target location cannot be the same as the moving item.", "insertionPoint" );

      var targetNode = target.Node;
      if( targetNode == null )
        throw new ArgumentException( "The target location is not linked to a node.", "insertionPoint" );

      // NOTE: Permits inserting in tree that's not within a collection.
      var targetItem = targetNode.Tree;
      if( targetItem == null )
        throw new ArgumentException( "The target location is not within the data structure.", "insertionPoint" );

      // Removes and then inserts, because InsertItem refuses an item that still has a node.
      this.RemoveItem( item, changeSet );
      this.InsertItem( item, insertionPoint, changeSet );
    }

    /// <summary>
    /// Fills an empty child container with tracking items down to the leaf level: one tracking item
    /// per deeper header level, each nested in the previous one, then a tracking item named for the
    /// leaf column at the bottom. With three header levels, an item at depth 0 gets Level1
    /// containing Level2 containing the leaf tracker, while an item at depth 2 gets only the leaf
    /// tracker. A grid context is required for the header count.
    /// </summary>
    private void CreateEmptyBranch( MergedColumnEditorDataItem item, ChangeSet changeSet )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      var dataGridContext = DataGridControl.GetDataGridContext( this );
      if( dataGridContext == null )
        throw new InvalidOperationException( "The current control's context is unknown." );

      var itemNode = item.Node;
      if( itemNode == null )
        throw new ArgumentException( "The item is not linked to a node.", "item" );

      var dataItem = itemNode.Tree;
      if( dataItem == null )
        throw new ArgumentException( "The item is not within the data structure.", "item" );

      // NOTE: Not required but simplifies the resulting data structure.
      switch( item.DataItemType )
      {
        case MergedColumnEditorDataItemType.Unknown:
        case MergedColumnEditorDataItemType.NoColumn:
          return;
      }

      var collection = item.ChildrenTree;
      // A missing or non-empty child container is left untouched, so calling this again on the
      // same item adds nothing.
      if( ( collection == null ) || ( collection.Root != null ) )
        return;

      var mergedHeaders = dataGridContext.MergedHeaders;

      var count = mergedHeaders.Count;
      for( int i = item.Depth + 1; i < count; i++ )
      {
        var tracking = MergedColumnEditorDataItem.CreateForInsertionPoint( MergedColumnEditorControl.GetColumnName( i ), false );
        collection.Insert( tracking );
        if( changeSet != null )
        {
          changeSet.Add( tracking );
        }

        collection = tracking.ChildrenTree;
      }

      // NOTE: Since collection is allways empty here, the insertion point is always the end of the collection.
      var trackingColumn = MergedColumnEditorDataItem.CreateForInsertionPoint( MergedColumnEditorControl.GetColumnName( -1 ), true );
      collection.Insert( trackingColumn );
      if( changeSet != null )
      {
        changeSet.Add( trackingColumn );
      }
    }

    /// <summary>
    /// Creates a merged column named from the shared counter at the target's depth, inserts it
    /// beside the target, and gives it a tracking chain so it can receive dropped children. Returns
    /// null when the target's depth equals or exceeds the number of header levels, since no header
    /// exists for that depth. The new MergedColumn is not yet in any header; ApplyChanges adds it
    /// using the item's depth.
    /// </summary>
    private MergedColumnEditorDataItem CreateNewItem( InsertionPoint insertionPoint, ChangeSet changeSet )
    {
      if( insertionPoint == null )
        throw new ArgumentNullException( "insertionPoint" );

      var target = insertionPoint.Target;

      var targetNode = target.Node;
      if( targetNode == null )
        throw new ArgumentException( "The target location is not linked to a node.", "insertionPoint" );

      // NOTE: Permits inserting in tree that's not within a collection.
      var targetItem = targetNode.Tree;
      if( targetItem == null )
        throw new ArgumentException( "The target location is not within the data structure.", "insertionPoint" );

      var dataGridContext = DataGridControl.GetDataGridContext( this );
      if( dataGridContext == null )
        throw new InvalidOperationException( "The current control's context is unknown." );

      var mergedHeaders = dataGridContext.MergedHeaders;

      var depth = target.Depth;
      var count = mergedHeaders.Count;

      if( depth >= count )
        return null;

      var columnChooserConfiguration = mergedHeaders[ depth ].MergedColumnManagerRowConfiguration;

      // Format description might not be loaded has we see it,
      // so we must query if the properties were initially allowed in the grid.
      bool columnReorderAllowed = ( columnChooserConfiguration != null ) && columnChooserConfiguration.AllowColumnReorder;

      var title = new StringBuilder( MergedColumnEditorControl.NewMergedColumn );
      // The counter is incremented before use, so the first generated name ends in 1.
      title.Append( MergedColumnEditorControl.NewMergedColumnCount += 1 );

      var id = title.ToString();

      var mergedColumn = new MergedColumn() { FieldName = id, Title = id };

      var content = MergedColumnEditorControl.GetColumnName( depth );
      var item = MergedColumnEditorDataItem.CreateForMergedColumn( content, mergedColumn, columnReorderAllowed );

      if( insertionPoint.Location == RelativeLocation.Before )
      {
        targetItem.InsertBefore( item, targetNode );
      }
      else
      {
        targetItem.InsertAfter( item, targetNode );
      }

      if( changeSet != null )
      {
        changeSet.Add( item );
      }

      // NOTE: Tree must be preserved while adding column headers.
      this.CreateEmptyBranch( item, changeSet );

      // Update because the parent was possibly moved from orphan to ordered group.
      this.UpdateVisibility( item );
      return item;
    }

    /// <summary>
    /// Rescues the item's merged-column children before removing it. Each child is moved to the
    /// first draggable position of the orphan group one level deeper, each one after the previous,
    /// so their order is kept. The reinsertion point is found before any move changes the tree, and
    /// children of other types stay in the removed item's subtree.
    /// </summary>
    private void DeleteItem( MergedColumnEditorDataItem item, ChangeSet changeSet )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      var reinsertionPoint = this.GetOrphanInsertionLocation( item.Depth );

      var children = item.Children.ToList();
      if( children.Count > 0 )
      {
        foreach( var child in children )
        {
          switch( child.DataItemType )
          {
            case MergedColumnEditorDataItemType.Unknown:
            case MergedColumnEditorDataItemType.MergedColumn:
              {
                this.MoveItem( child, reinsertionPoint, changeSet );
                reinsertionPoint = new InsertionPoint( child, RelativeLocation.After );
              }
              break;
          }
        }
      }

      this.RemoveItem( item, changeSet );
    }

    /// <summary>
    /// Starts an in-place rename: the item enters edit mode, and the TextBox in the item template
    /// gets focus before the handlers are attached, so that focus change does not end the edit at
    /// once. Enter, Escape or a later focus change ends it.
    /// </summary>
    private void BeginRenameListBoxItem( ListBoxItem listBoxItem )
    {
      if( listBoxItem == null )
        return;

      var item = listBoxItem.Content as MergedColumnEditorDataItem;
      if( item == null )
        return;

      item.BeginEdit();

      var textBox = TreeHelper.FindChild<TextBox>( listBoxItem );
      if( textBox != null )
      {
        textBox.Focus();
      }

      listBoxItem.IsKeyboardFocusWithinChanged += this.ListBoxItem_IsKeyboardFocusWithinChanged;
      listBoxItem.KeyDown += this.ListBoxItem_KeyDown;
    }

    /// <summary>
    /// Detaches both handlers first so a rename is ended only once, then commits the edit;
    /// CancelRenameListBoxItem mirrors this but discards the edit.
    /// </summary>
    private void EndRenameListBoxItem( ListBoxItem listBoxItem )
    {
      if( listBoxItem == null )
        return;

      listBoxItem.IsKeyboardFocusWithinChanged -= this.ListBoxItem_IsKeyboardFocusWithinChanged;
      listBoxItem.KeyDown -= this.ListBoxItem_KeyDown;

      var item = listBoxItem.Content as MergedColumnEditorDataItem;
      if( item == null )
        return;

      item.EndEdit();
    }

    private void CancelRenameListBoxItem( ListBoxItem listBoxItem )
    {
      if( listBoxItem == null )
        return;

      listBoxItem.IsKeyboardFocusWithinChanged -= this.ListBoxItem_IsKeyboardFocusWithinChanged;
      listBoxItem.KeyDown -= this.ListBoxItem_KeyDown;

      var item = listBoxItem.Content as MergedColumnEditorDataItem;
      if( item == null )
        return;

      item.CancelEdit();
    }

    /// <summary>
    /// Finds where a deleted merged column's children should go. Starting at the top, it descends
    /// depth + 1 times into the last child of each container, which must be an orphan group or a
    /// tracking item. In the final container it returns the position before the first draggable
    /// item, or after the last item when all are first-undraggable; for depth 0 it descends once,
    /// into the level-0 orphan group. Returns null when a container is empty or its last child is
    /// an ordinary item.
    /// </summary>
    private InsertionPoint GetOrphanInsertionLocation( int depth )
    {
      // NOTE:
      // This validation method should only be used while deleting an item from the list.
      // The former parent could now be removed from the tree because it was orphaned.
      // Use case is a newly added merged column with right click item Remove.
      MergedColumnEditorTree dataItems = m_dataItems;
      for( int i = depth + 1; i >= 0; i-- )
      {
        var root = dataItems != null ? dataItems.Root : null;
        if( root == null )
          break;

        if( i == 0 )
        {
          // Find root container element.
          // Traverse to the end in search for an orphaned element.
          // Elements within the collection is ordered by depth. Depth '0' element is first within the collection.           
          var node = root.GetLeftmost() ?? root;
          for( ; node.Value.DraggableStatus == ColumnDraggableStatus.FirstUndraggable; node = node.GetNext() )
          {
            var next = node.GetNext();
            if( next == null )
              return new InsertionPoint( node.Value, RelativeLocation.After );
          }

          return new InsertionPoint( node.Value, RelativeLocation.Before );
        }
        else
        {
          var parent = (IMergedColumnEditorTreeNode)( root.GetRightmost() ?? root );
          switch( parent.Value.DataItemType )
          {
            case MergedColumnEditorDataItemType.OrphanGroup:
            case MergedColumnEditorDataItemType.NoColumn:
            case MergedColumnEditorDataItemType.NoMergedColumn:
              break;
            default:
              return null;
          }

          dataItems = parent.Children;
        }
      }

      return null;
    }

    private Row GetDataGridRowForItem( MergedColumnEditorDataItem item )
    {
      if( ( item == null ) || ( m_dataGridControl == null ) )
        return null;

      return m_dataGridControl.GetContainerFromItem( item ) as Row;
    }

    /// <summary>
    /// Finds the cell of the item's own level column, which is the one that displays and edits its
    /// text; returns null when the row is not realized or the item has no field name.
    /// </summary>
    private Cell GetDataGridCellForItem( MergedColumnEditorDataItem item )
    {
      var fieldName = ( item != null ) ? item.FieldName : null;
      if( string.IsNullOrEmpty( fieldName ) )
        return null;

      var row = this.GetDataGridRowForItem( item );
      if( row == null )
        return null;

      return row.CellsInView.FirstOrDefault( cell => cell.FieldName == fieldName );
    }

    /// <summary>
    /// Focusing the cell would normally select its row; the inhibit flag makes
    /// OnDataGrid_SelectionChanging cancel that change.
    /// </summary>
    private void SetFocus( Cell cell )
    {
      if( cell == null )
        return;

      using( this.m_inhibitSelectionChanged.Set() )
      {
        cell.Focus();
      }
    }

    /// <summary>
    /// No is the default result, so dismissing the box without choosing does not confirm a
    /// deletion.
    /// </summary>
    private MessageBoxResult ShowRemovePopup()
    {
      return MessageBox.Show( this.RemoveMergedColumnsPopupText, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.No );
    }

    /// <summary>
    /// A non-null override cursor is the drop-refused signal that IsCannotDropCursorSet later
    /// reads, so OnDrop checks the cursor instead of evaluating the rules again.
    /// </summary>
    private void SetDropCursor( bool canDrop )
    {
      Mouse.OverrideCursor = canDrop ? null : Cursors.No;
    }

    private void ResetDropCursor()
    {
      Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// True for any override cursor, including one set outside this control.
    /// </summary>
    private bool IsCannotDropCursorSet()
    {
      return ( Mouse.OverrideCursor != null );
    }

    /// <summary>
    /// Hit-tests at the pointer and climbs the visual tree to the first ancestor of type T,
    /// stopping at the given element; the hit element itself is returned only when it is that
    /// element. For T = UIElement the result is usually the hit element's parent, which
    /// DataGridControl.GetContainer then resolves to a row.
    /// </summary>
    private static T GetContainerUnderMouse<T>( UIElement element, Func<IInputElement, Point> getPosition ) where T : DependencyObject
    {
      if( element == null )
        return null;

      if( getPosition == null )
        return null;

      // Retrieve container under mouse
      var mouse = getPosition( element );
      var container = element.InputHitTest( mouse ) as DependencyObject;
      while( container != null )
      {
        if( object.Equals( container, element ) )
          break;

        container = VisualTreeHelper.GetParent( container );

        if( container is T )
          break;
      }

      return container as T;
    }

    /// <summary>
    /// Evaluates the selected clusters of the parameter; every cluster must pass, and an empty
    /// parameter leaves the command disabled.
    /// </summary>
    private void OnCanShowHideColumn( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      var visitor = new ToggleVisibilityVerifier();

      bool result = false;
      foreach( var item in GetSelectedClusters( GetDataItems( e.Parameter ) ) )
      {
        result = visitor.CanToggleVisibility( item );
        if( !result )
          break;
      }

      e.CanExecute = result;
    }

    /// <summary>
    /// The first item in parameter order decides the direction, and its opposite state is applied
    /// to all clusters: if that item is visible, every cluster is hidden.
    /// </summary>
    private void OnShowHideColumn( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      var items = GetDataItems( e.Parameter ).ToList();
      var reference = items.FirstOrDefault();
      if( reference == null )
        return;

      var visible = !reference.IsVisible;
      var selection = GetSelectedClusters( items );
      foreach( MergedColumnEditorDataItem item in selection )
      {
        this.ToggleVisibility( item, visible );
      }
    }

    /// <summary>
    /// Same test as OnCanShowHideColumn, but applied to the items exactly as given, without cluster
    /// grouping.
    /// </summary>
    private void OnCanShowHideColumnFromListBox( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      var visitor = new ToggleVisibilityVerifier();

      bool result = false;
      foreach( var item in GetDataItems( e.Parameter ) )
      {
        result = visitor.CanToggleVisibility( item );
        if( !result )
          break;
      }

      e.CanExecute = result;
    }

    /// <summary>
    /// Items are toggled one by one, each recomputing its own ancestors' visibility.
    /// </summary>
    private void OnShowHideColumnFromListBox( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      var items = GetDataItems( e.Parameter ).ToList();
      var reference = items.FirstOrDefault();
      if( reference == null )
        return;

      var visible = !reference.IsVisible;
      foreach( var item in items )
      {
        this.ToggleVisibility( item, visible );
      }
    }

    /// <summary>
    /// Enabled only when CanAddMergedColumns is true and every selected cluster is a merged column
    /// or an orphan group.
    /// </summary>
    private void OnCanAddColumn( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      bool result = false;
      if( this.CanAddMergedColumns )
      {
        var visitor = new AddColumnVerifier();

        foreach( var item in GetSelectedClusters( GetDataItems( e.Parameter ) ) )
        {
          result = visitor.CanAddColumn( item );
          if( !result )
            break;
        }
      }

      e.CanExecute = result;
    }

    /// <summary>
    /// Adds one merged column next to the first cluster: before it when it is an orphan group, so
    /// the new column stays ahead of the orphan chain, and after it otherwise. A null result from
    /// CreateNewItem leaves nothing to bring into view.
    /// </summary>
    private void OnAddColumn( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      var items = GetSelectedClusters( GetDataItems( e.Parameter ) );
      if( ( items == null ) || ( items.Count <= 0 ) )
        return;

      var first = items.First();

      var changeSet = new ChangeSet();

      var insert = first.DataItemType == MergedColumnEditorDataItemType.OrphanGroup;
      var insertionPoint = new InsertionPoint( first, insert ? RelativeLocation.Before : RelativeLocation.After );

      var item = this.CreateNewItem( insertionPoint, changeSet );

      this.Update( changeSet );
      this.ScheduleBringItemIntoView( item );
    }

    /// <summary>
    /// Unlike the grid version, orphan groups are refused, because each item must also be a merged
    /// column or an unknown item.
    /// </summary>
    private void OnCanAddColumnFromListBox( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      bool result = false;
      if( this.CanAddMergedColumns )
      {
        var visitor = new AddColumnVerifier();

        foreach( var item in GetDataItems( e.Parameter ) )
        {
          result = ( ( item.DataItemType == MergedColumnEditorDataItemType.MergedColumn ) || ( item.DataItemType == MergedColumnEditorDataItemType.Unknown ) ) && visitor.CanAddColumn( item );
          if( !result )
            break;
        }
      }

      e.CanExecute = result;
    }

    /// <summary>
    /// Inserts after the first item and focuses the new item in the list box instead of scrolling
    /// the grid.
    /// </summary>
    private void OnAddColumnFromListBox( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      var items = GetDataItems( e.Parameter ).ToList();
      if( ( items == null ) || ( items.Count <= 0 ) )
        return;

      var nextTo = items.First();
      var insertionPoint = new InsertionPoint( nextTo, RelativeLocation.After );

      var changeSet = new ChangeSet();

      var item = this.CreateNewItem( insertionPoint, changeSet );

      this.Update( changeSet );
      this.ScheduleListBoxFocus( item );
    }

    /// <summary>
    /// Reads the grid's own selection rather than the command parameter, so the Delete gesture
    /// works without one.
    /// </summary>
    private void OnCanRemoveColumn( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      bool result = false;
      if( this.CanRemoveMergedColumns )
      {
        if( m_dataGridControl != null )
        {
          var visitor = new RemoveColumnVerifier();

          foreach( var item in GetSelectedClusters( GetDataItems( m_dataGridControl.SelectedItems ) ) )
          {
            result = visitor.CanRemoveColumn( item );
            if( !result )
              break;
          }
        }
      }

      e.CanExecute = result;
    }

    /// <summary>
    /// Every selected cluster is deleted after a single confirmation; a refusal leaves the tree
    /// untouched.
    /// </summary>
    private void OnRemoveColumn( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      var items = GetSelectedClusters( GetDataItems( m_dataGridControl.SelectedItems ) );
      if( items.Count <= 0 )
        return;

      var result = this.ShowRemovePopup();
      if( result != MessageBoxResult.Yes )
        return;

      var changeSet = new ChangeSet();

      foreach( var item in items )
      {
        this.DeleteItem( item, changeSet );
      }

      this.Update( changeSet );
    }

    private void OnCanRemoveColumnFromListBox( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      bool result = false;
      if( this.CanRemoveMergedColumns )
      {
        if( m_listBox != null )
        {
          var visitor = new RemoveColumnVerifier();

          foreach( var item in GetDataItems( m_listBox.SelectedItems ) )
          {
            result = visitor.CanRemoveColumn( item );
            if( !result )
              break;
          }
        }
      }

      e.CanExecute = result;
    }

    /// <summary>
    /// Takes the list box selection as it is, without cluster grouping, and shares the confirmation
    /// and the DeleteItem path with the grid version.
    /// </summary>
    private void OnRemoveColumnFromListBox( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      if( m_listBox == null )
        return;

      var items = GetDataItems( m_listBox.SelectedItems ).ToList();
      if( items.Count <= 0 )
        return;

      var result = this.ShowRemovePopup();
      if( result != MessageBoxResult.Yes )
        return;

      var changeSet = new ChangeSet();

      foreach( var item in items )
      {
        this.DeleteItem( item, changeSet );
      }

      this.Update( changeSet );
    }

    /// <summary>
    /// Enabled only when every selected cluster has a reachable earlier position.
    /// </summary>
    private void OnCanMoveColumnUp( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      bool result = false;
      var locator = new MoveColumnPreviousLocator();
      foreach( var item in GetSelectedClusters( GetDataItems( e.Parameter ) ) )
      {
        result = ( locator.FindInsertionPoint( item ) != null );
        if( !result )
          break;
      }

      e.CanExecute = result;
    }

    /// <summary>
    /// Clusters are moved in ascending flattened order, so the topmost moves first and each later
    /// one steps into space already vacated, keeping the block's order. Each move is a removal
    /// followed by an insertion at the position the locator found.
    /// </summary>
    private void OnMoveColumnUp( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      var items = GetSelectedClusters( GetDataItems( e.Parameter ) ).Select( item => new { item = item, index = m_dataItemsList.IndexOf( item ) } ).OrderBy( a => a.index ).Select( a => a.item ).ToList();
      if( items.Count <= 0 )
        return;

      var locator = new MoveColumnPreviousLocator();
      var changeSet = new ChangeSet();
      foreach( var item in items )
      {
        var insertionPoint = locator.FindInsertionPoint( item );
        if( insertionPoint != null )
        {
          this.RemoveItem( item, changeSet );
          this.InsertItem( item, insertionPoint, changeSet );
        }
      }

      this.Update( changeSet );

      // Scrolls to the topmost selected item among the moved clusters and their descendants.
      this.ScheduleBringItemIntoView( GetSelectedItems( items ), true );
    }

    private void OnCanMoveColumnDown( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      bool result = false;
      var locator = new MoveColumnNextLocator();
      foreach( var item in GetSelectedClusters( GetDataItems( e.Parameter ) ) )
      {
        result = ( locator.FindInsertionPoint( item ) != null );
        if( !result )
          break;
      }

      e.CanExecute = result;
    }

    /// <summary>
    /// Descending order mirrors the up case, so the bottom item moves first; afterwards the
    /// bottom-most selected item is scrolled into view.
    /// </summary>
    private void OnMoveColumnDown( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      var items = GetSelectedClusters( GetDataItems( e.Parameter ) ).Select( item => new { item = item, index = m_dataItemsList.IndexOf( item ) } ).OrderByDescending( a => a.index ).Select( a => a.item ).ToList();
      if( items.Count <= 0 )
        return;

      var locator = new MoveColumnNextLocator();
      var changeSet = new ChangeSet();
      foreach( var item in items )
      {
        var insertionPoint = locator.FindInsertionPoint( item );
        if( insertionPoint != null )
        {
          this.RemoveItem( item, changeSet );
          this.InsertItem( item, insertionPoint, changeSet );
        }
      }

      this.Update( changeSet );

      this.ScheduleBringItemIntoView( GetSelectedItems( items ), false );
    }

    /// <summary>
    /// Requires exactly one selected cluster, and that cluster must be a merged column.
    /// </summary>
    private void OnCanRenameColumn( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      bool result = false;
      if( this.CanRenameMergedColumns )
      {
        var items = GetSelectedClusters( GetDataItems( e.Parameter ) );
        if( items.Count == 1 )
        {
          var visitor = new RenameColumnVerifier();
          result = visitor.CanRenameColumn( items.Single() );
        }
      }

      e.CanExecute = result;
    }

    /// <summary>
    /// Focus is set under the inhibit flag before BeginEdit, so starting the edit does not change
    /// the grid's selection.
    /// </summary>
    private void OnRenameColumn( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      var items = GetSelectedClusters( GetDataItems( e.Parameter ) );
      if( items.Count <= 0 )
        return;

      var cell = this.GetDataGridCellForItem( items.First() );
      if( cell != null )
      {
        this.SetFocus( cell );
        cell.BeginEdit();
      }
    }

    /// <summary>
    /// Uses the list box's single SelectedItem, so with a multi-selection only that item is
    /// considered.
    /// </summary>
    private void OnCanRenameColumnFromListBox( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      bool result = false;
      if( this.CanRenameMergedColumns )
      {
        if( m_listBox != null )
        {
          var items = GetDataItems( m_listBox.SelectedItem ).ToList();
          if( items.Count == 1 )
          {
            var item = items.Single();
            var visitor = new RenameColumnVerifier();
            result = visitor.CanRenameColumn( item );
          }
        }
      }

      e.CanExecute = result;
    }

    /// <summary>
    /// Needs a generated container for the item; when the item has none, nothing happens.
    /// </summary>
    private void OnRenameColumnFromListBox( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      if( m_listBox == null )
        return;

      var items = GetDataItems( m_listBox.SelectedItem ).ToList();
      if( items.Count <= 0 )
        return;

      var item = items.FirstOrDefault();
      var listBoxItem = m_listBox.ItemContainerGenerator.ContainerFromItem( item ) as ListBoxItem;
      if( listBoxItem == null )
        return;

      this.BeginRenameListBoxItem( listBoxItem );
    }

    private void OnCanCancelEditFromListBox( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      e.CanExecute = true;
    }

    /// <summary>
    /// Restores the item's previous text and returns focus to it; nothing happens unless the sender
    /// is a ListBox with a data item selected.
    /// </summary>
    private void OnCancelEditFromListBox( object sender, ExecutedRoutedEventArgs e )
    {
      var listBox = sender as ListBox;
      if( listBox == null )
        return;

      var item = listBox.SelectedItem as MergedColumnEditorDataItem;
      if( item == null )
        return;

      var itemContainer = listBox.ItemContainerGenerator.ContainerFromItem( item ) as ListBoxItem;
      this.CancelRenameListBoxItem( itemContainer );

      this.ScheduleListBoxFocus( item );
    }

    private void OnCanApplyChanges( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      e.CanExecute = true;
    }

    /// <summary>
    /// Writes the edited tree back under one deferred column update. It first collects all columns
    /// currently in the headers and the grid. While walking the flattened list, new merged columns
    /// are added to the header of their depth, existing ones are struck from both sets, and each
    /// column is moved after its previous sibling's column or under its parent's. Columns left in
    /// the chooser set are taken out of their collections. Visibility and titles are copied last,
    /// the fixed column count is restored, and the editor closes.
    /// </summary>
    private void OnApplyChanges( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      var dataGridContext = DataGridControl.GetDataGridContext( this );

      var columnManager = ( dataGridContext != null ) ? dataGridContext.ColumnManager : null;
      if( columnManager == null )
        return;

      using( columnManager.DeferUpdate() )
      {
        // Saved because the moves below can change how many columns are fixed; it is written back
        // before the deferral ends.
        var lockedColumnCount = columnManager.GetFixedColumnCount();
        var mergedHeaders = columnManager.MergedHeaders;

        var currentColumns = new HashSet<ColumnBase>();
        var currentColumnChooserColumns = new HashSet<ColumnBase>();

        for( int i = 0; i < mergedHeaders.Count; i++ )
        {
          var mergedHeader = mergedHeaders[ i ];

          foreach( var column in mergedHeader.MergedColumns )
          {
            currentColumns.Add( column );
          }

          foreach( var column in mergedHeader.ColumnChooserMergedColumns )
          {
            currentColumnChooserColumns.Add( column );
          }
        }

        foreach( var column in dataGridContext.Columns )
        {
          currentColumns.Add( column );
        }

        foreach( var column in dataGridContext.ColumnChooserColumns )
        {
          currentColumnChooserColumns.Add( column );
        }

        // Depth-first order guarantees that a parent and every earlier sibling are positioned
        // before an item refers to them.
        foreach( var item in m_dataItemsList )
        {
          var sourceColumn = item.SourceColumn;
          if( sourceColumn == null )
            continue;

          // A column found in no header and not in the grid belongs to an item created by
          // CreateNewItem.
          if( !currentColumns.Contains( sourceColumn ) )
          {
            // NOTE: Newly added item must be added to the merged columns to have effect in the grid.
            var levelHint = item.Depth;
            // A depth outside the header range means the new column has no header to join, which
            // is treated as an internal error.
            if( ( levelHint < 0 ) || ( levelHint >= mergedHeaders.Count ) )
              throw new DataGridInternalException( "The merged header of a column could not be found.", dataGridContext.DataGridControl );

            var header = mergedHeaders[ levelHint ];
            header.MergedColumns.Add( sourceColumn );
          }
          else
          {
            currentColumns.Remove( sourceColumn );
            currentColumnChooserColumns.Remove( sourceColumn );
          }

          var node = (IMergedColumnEditorTreeNode)item.Node;

          // The first child in a container has no previous node and is placed under its parent's
          // column instead; a first item at the top level is not moved.
          var previous = node.GetPrevious();
          if( previous != null )
          {
            var item2 = previous.Value;

            var newPosition = item2.SourceColumn;
            dataGridContext.MoveColumnAfter( sourceColumn, newPosition );
          }
          else
          {
            var parent = item.Parent;
            if( parent != null )
            {
              dataGridContext.MoveColumnUnder( sourceColumn, parent.SourceColumn );
            }
          }
        }

        // Whatever remains in this set appeared in the chooser but had no item left in the editor
        // tree.
        foreach( var column in currentColumnChooserColumns )
        {
          var columnCollection = column.ContainingCollection;
          if( columnCollection != null )
          {
            columnCollection.Remove( column );
          }
        }

        foreach( var item in m_dataItemsList )
        {
          var column = item.SourceColumn;
          if( column != null )
          {
            // Content is copied as the title, which is how in-place renames reach the columns.
            column.Visible = item.IsVisible;
            column.Title = item.Content;
          }
        }

        columnManager.SetFixedColumnCount( lockedColumnCount );
      }

      this.Close();
    }

    private void OnCanCancelChanges( object sender, CanExecuteRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      e.CanExecute = true;
    }

    private void OnCancelChanges( object sender, ExecutedRoutedEventArgs e )
    {
      if( e.Handled )
        return;

      e.Handled = true;

      this.Close();
    }

    /// <summary>
    /// Sets the refused cursor unless a row is under the pointer and every dragged item meets three
    /// conditions: it is movable, it has the target's depth, and the target's parent is missing, a
    /// merged column or an orphan group. For example, dropping a level-1 item on a level-0 row is
    /// refused.
    /// </summary>
    private void OnDragMove( Func<IInputElement, Point> getPosition, UIElement draggedElement )
    {
      bool canDrop = false;

      var container = ( m_dataGridControl != null ) ? MergedColumnEditorControl.GetContainerUnderMouse<UIElement>( m_dataGridControl, getPosition ) : null;
      var targetItem = ( container != null ) ? DataGridControl.GetContainer( container ) : null;
      var targetItemData = ( targetItem != null ) ? m_dataGridControl.GetItemFromContainer( targetItem ) as MergedColumnEditorDataItem : null;

      if( targetItemData != null )
      {
        // NOTE: Source item could be from datagrid or listbox.
        MergedColumnEditorDataItem reference = null;

        var items = MergedColumnEditorControl.GetDraggedItems( draggedElement, out reference );

        foreach( var item in items )
        {
          canDrop = item.IsMovable && ( item.Depth == targetItemData.Depth )
            && ( ( targetItemData.Parent == null )
              || ( targetItemData.Parent.DataItemType == MergedColumnEditorDataItemType.MergedColumn )
              || ( targetItemData.Parent.DataItemType == MergedColumnEditorDataItemType.OrphanGroup ) );
          if( !canDrop )
            break;
        }
      }

      this.SetDropCursor( canDrop );
    }

    /// <summary>
    /// Drops the dragged items around the target row: a pointer in the upper half of the row means
    /// before it, and one in the lower half means after it.
    /// </summary>
    private void OnDrop( Func<IInputElement, Point> getPosition, UIElement draggedElement )
    {
      if( m_dataGridControl == null )
        return;

      if( this.IsCannotDropCursorSet() )
        return;

      var container = ( m_dataGridControl != null ) ? MergedColumnEditorControl.GetContainerUnderMouse<UIElement>( m_dataGridControl, getPosition ) : null;
      var targetItem = ( container != null ) ? DataGridControl.GetContainer( container ) : null;
      var targetItemData = ( targetItem != null ) ? m_dataGridControl.GetItemFromContainer( targetItem ) as MergedColumnEditorDataItem : null;
      if( targetItemData == null )
        return;

      // NOTE: Source item could be from datagrid or listbox.
      MergedColumnEditorDataItem reference = null;
      var items = MergedColumnEditorControl.GetDraggedItems( draggedElement, out reference );
      if( items.Count <= 0 )
        return;

      if( targetItemData == reference )
        return;

      // Sorting by flattened index lets the loops below preserve the items' relative order.
      var sortedItems = items.Select( item => new { item = item, index = m_dataItemsList.IndexOf( item ) } ).OrderBy( a => a.index ).Select( a => a.item ).ToList();
      if( sortedItems.Count <= 0 )
        return;

      var targetElement = targetItem;
      var inMiddle = getPosition( targetElement );

      var previousInsertionPointLocator = new MoveColumnPreviousLocator();
      var nextInsertionPointLocator = new MoveColumnNextLocator();
      var changeSet = new ChangeSet();

      // Upper half: the dragged items are inserted one by one just before the target, in ascending
      // order. If the target is itself among them, that loop stops there and the later items are
      // inserted just after it, in descending order. Dragging a and b onto t, which is not among
      // them, yields a, b, t.
      if( inMiddle.Y <= ( targetElement.ActualHeight / 2d ) )
      {
        int targetIndex = -1;
        for( int i = 0; i < sortedItems.Count; i++ )
        {
          targetIndex = i;

          var item = sortedItems[ i ];
          if( item == targetItemData )
            break;

          var newPosition = previousInsertionPointLocator.FindInsertionPoint( item, targetItemData );
          if( newPosition != null )
          {
            this.RemoveItem( item, changeSet );
            this.InsertItem( item, newPosition, changeSet );
          }
        }

        for( int j = sortedItems.Count - 1; j > targetIndex; j-- )
        {
          var item = sortedItems[ j ];
          var newPosition = nextInsertionPointLocator.FindInsertionPoint( item, targetItemData );
          if( newPosition != null )
          {
            this.RemoveItem( item, changeSet );
            this.InsertItem( item, newPosition, changeSet );
          }
        }
      }
      else
      {
        // Lower half mirrors this: items from the end go just after the target in descending order
        // until the target is met, then the remaining earlier items go just before it in ascending
        // order.
        int targetIndex = sortedItems.Count;
        for( int i = sortedItems.Count - 1; i >= 0; i-- )
        {
          targetIndex = i;

          var item = sortedItems[ i ];
          if( item == targetItemData )
            break;

          var newPosition = nextInsertionPointLocator.FindInsertionPoint( item, targetItemData );
          if( newPosition != null )
          {
            this.RemoveItem( item, changeSet );
            this.InsertItem( item, newPosition, changeSet );
          }
        }

        for( int j = 0; j < targetIndex; j++ )
        {
          var item = sortedItems[ j ];
          var newPosition = previousInsertionPointLocator.FindInsertionPoint( item, targetItemData );
          if( newPosition != null )
          {
            this.RemoveItem( item, changeSet );
            this.InsertItem( item, newPosition, changeSet );
          }
        }
      }

      // A single refresh covers all the moves.
      this.Update( changeSet );

      // scroll dragged items into view
      this.ScheduleBringItemIntoView( reference );
    }

    /// <summary>
    /// Cancels any selection change while a cell is being focused for a rename.
    /// </summary>
    private void OnDataGrid_SelectionChanging( object sender, DataGridSelectionChangingEventArgs e )
    {
      e.Cancel = this.m_inhibitSelectionChanged.IsSet;
    }

    /// <summary>
    /// Translates grid selection changes into the tree's IsSelected flags, then pushes those flags
    /// back into the grid's SelectedItems. Events raised while that push is pending are ignored,
    /// which is what m_isSynchronizingSelectedItems guards.
    /// </summary>
    private void OnDataGrid_SelectionChanged( object sender, DataGridSelectionChangedEventArgs e )
    {
      var dataGridControl = sender as DataGridControl;
      if( dataGridControl == null )
        return;

      var infos = e.SelectionInfos;
      if( infos == null )
        return;

      if( this.m_isSynchronizingSelectedItems.IsSet )
        return;

      var addedItems = new List<MergedColumnEditorDataItem>();
      var removedItems = new List<MergedColumnEditorDataItem>();

      foreach( var info in infos )
      {
        foreach( var item in info.RemovedItems )
        {
          var itemData = item as MergedColumnEditorDataItem;
          if( itemData != null )
          {
            removedItems.Add( itemData );
          }
        }

        foreach( var item in info.AddedItems )
        {
          var itemData = item as MergedColumnEditorDataItem;
          if( itemData != null )
          {
            addedItems.Add( itemData );
          }
        }
      }

      this.UpdateItemsSelectionState( addedItems, removedItems, new IListWrapper<MergedColumnEditorDataItem>( dataGridControl.SelectedItems ), dataGridControl.CurrentItem as MergedColumnEditorDataItem );

      // The flag stays set until the dispatched operation completes, so the grid events caused by
      // the worker's own adds and removes return early; disposing it resets the flag.
      var deferbale = this.m_isSynchronizingSelectedItems.Set();
      var operation = this.SynchronizeSelectedItems( dataGridControl.SelectedItems );
      operation.Completed += ( s, args ) =>
      {
        if( deferbale != null )
        {
          deferbale.Dispose();
          deferbale = null;
        }
      };
    }

    /// <summary>
    /// Double-clicking a merged column in the list box starts a rename when renaming is allowed;
    /// the verifier refuses other item types.
    /// </summary>
    private void OnListBox_MouseDoubleClick( object sender, MouseButtonEventArgs e )
    {
      var listBox = sender as ListBox;
      if( listBox == null )
        return;

      if( !this.CanRenameMergedColumns )
        return;

      var currentListBoxItem = MergedColumnEditorControl.GetContainerUnderMouse<ListBoxItem>( m_listBox, e.GetPosition );
      if( currentListBoxItem == null )
        return;

      var currentItem = currentListBoxItem.Content as MergedColumnEditorDataItem;

      var visitor = new RenameColumnVerifier();
      if( visitor.CanRenameColumn( currentItem ) )
      {
        this.BeginRenameListBoxItem( currentListBoxItem );
      }
    }

    /// <summary>
    /// A single click on an already selected item without Ctrl is marked handled, so the list box
    /// keeps its multi-selection and the whole selection can be dragged. Clicks during a rename
    /// pass through to the text box, and double clicks pass through so a rename can start.
    /// </summary>
    private void OnListBox_PreviewMouseDown( object sender, MouseButtonEventArgs e )
    {
      var listBox = sender as ListBox;
      if( listBox == null )
        return;

      if( e.ClickCount >= 2 )
        return;

      var container = listBox.InputHitTest( e.GetPosition( listBox ) ) as DependencyObject;
      if( container == null )
        return;

      bool multipleSelection = ( ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control );      
      var selectedContainer = TreeHelper.FindParent<ListBoxItem>( container );

      if( ( selectedContainer != null ) && selectedContainer.IsSelected && !multipleSelection )
      {
        var selectedItem = selectedContainer.Content as MergedColumnEditorDataItem;
        if( ( selectedItem != null ) && !selectedItem.IsEditing )
        {
          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// Any change of keyboard focus within the item, entering or leaving, commits the rename;
    /// BeginRenameListBoxItem moves focus before subscribing, so the initial entry does not count.
    /// </summary>
    private void ListBoxItem_IsKeyboardFocusWithinChanged( object sender, DependencyPropertyChangedEventArgs e )
    {
      this.EndRenameListBoxItem( sender as ListBoxItem );
    }

    /// <summary>
    /// Enter commits and Escape cancels; other keys are left unhandled so typing reaches the text
    /// box.
    /// </summary>
    private void ListBoxItem_KeyDown( object sender, KeyEventArgs e )
    {
      switch( e.Key )
      {
        case Key.Return:
          {
            this.EndRenameListBoxItem( sender as ListBoxItem );
          }
          break;

        case Key.Escape:
          {
            this.CancelRenameListBoxItem( sender as ListBoxItem );
          }
          break;

        default:
          return;
      }

      e.Handled = true;
    }

    /// <summary>
    /// No-op disposable that DeferRefresh returns when there is no collection view.
    /// </summary>
    private sealed class EmptyDisposable : IDisposable
    {
      void IDisposable.Dispose()
      {
      }
    }

    #region Verification Methods

    /// <summary>
    /// A leaf column can always be toggled. A merged column can be toggled only when it has
    /// children and every child can be toggled recursively, so a merged column holding only a
    /// tracking chain, or no children at all, cannot. Other item types are refused.
    /// </summary>
    private sealed class ToggleVisibilityVerifier
    {
      internal bool CanToggleVisibility( MergedColumnEditorDataItem item )
      {
        if( item == null )
          return false;

        switch( item.DataItemType )
        {
          case MergedColumnEditorDataItemType.Column:
            return true;

          case MergedColumnEditorDataItemType.MergedColumn:
            {
              var node = item.Node;
              var dataItem = ( node != null ) ? node.Children : null;

              bool result = false;

              if( dataItem != null )
              {
                foreach( var child in dataItem )
                {
                  result = this.CanToggleVisibility( child );
                  if( !result )
                    break;
                }
              }

              return result;
            }
        }

        return false;
      }
    }

    /// <summary>
    /// Adding is allowed only beside a merged column or an orphan group.
    /// </summary>
    private sealed class AddColumnVerifier
    {
      internal bool CanAddColumn( MergedColumnEditorDataItem item )
      {
        if( item == null )
          return false;

        switch( item.DataItemType )
        {
          case MergedColumnEditorDataItemType.OrphanGroup:
          case MergedColumnEditorDataItemType.MergedColumn:
            return true;
        }

        return false;
      }
    }

    /// <summary>
    /// The starting item must be a merged column, and a merged column with no children can be
    /// removed. Beneath it, leaf columns must be movable, tracking items are accepted, and nested
    /// merged columns are checked the same way. Leaf columns and tracking items cannot be removed
    /// directly.
    /// </summary>
    private sealed class RemoveColumnVerifier
    {
      internal bool CanRemoveColumn( MergedColumnEditorDataItem item )
      {
        return this.CanRemoveColumn( item, true );
      }

      private bool CanRemoveColumn( MergedColumnEditorDataItem item, bool startAtItem )
      {
        if( item == null )
          return false;

        switch( item.DataItemType )
        {
          case MergedColumnEditorDataItemType.Column:
            return !startAtItem && item.IsMovable;

          case MergedColumnEditorDataItemType.MergedColumn:
            {
              var node = item.Node;
              var dataItem = ( node != null ) ? node.Children : null;

              bool result = true;

              if( dataItem != null )
              {
                foreach( var child in dataItem )
                {
                  result = this.CanRemoveColumn( child, false );
                  if( !result )
                    break;
                }
              }

              return result;
            }

          case MergedColumnEditorDataItemType.NoMergedColumn:
          case MergedColumnEditorDataItemType.NoColumn:
            return !startAtItem;
        }

        return false;
      }
    }

    /// <summary>
    /// Only merged columns can be renamed through these commands.
    /// </summary>
    private sealed class RenameColumnVerifier
    {
      internal bool CanRenameColumn( MergedColumnEditorDataItem item )
      {
        return ( item != null ) && ( item.DataItemType == MergedColumnEditorDataItemType.MergedColumn );
      }
    }

    /// <summary>
    /// Finds the nearest earlier position an item may move to. With startAt equal to item the walk
    /// starts before the item, so the first candidate is before its previous sibling; with another
    /// startAt it starts after startAt, so the first candidate is before startAt. Positions whose
    /// target's parent is a NoMergedColumn item are skipped, and so are positions just before a
    /// first-undraggable item or just after a last-undraggable one. Returns null when the walk runs
    /// out.
    /// </summary>
    private sealed class MoveColumnPreviousLocator
    {
      internal InsertionPoint FindInsertionPoint( MergedColumnEditorDataItem item )
      {
        return this.FindInsertionPoint( item, item );
      }

      internal InsertionPoint FindInsertionPoint( MergedColumnEditorDataItem item, MergedColumnEditorDataItem startAt )
      {
        // Unmovable items never get a position, which also disables their move commands.
        if( ( item == null ) || !item.IsMovable )
          return null;

        var start = new InsertionPoint( startAt, item == startAt ? RelativeLocation.Before : RelativeLocation.After );

        for( InsertionPoint previous = GetPreviousInsertionPoint( start ); previous != null; previous = GetPreviousInsertionPoint( previous ) )
        {
          var target = previous.Target;
          if( ( target.Parent != null ) && ( target.Parent.DataItemType == MergedColumnEditorDataItemType.NoMergedColumn ) )
            continue;

          switch( previous.Location )
          {
            case RelativeLocation.After:
              {
                var node = target.Node.GetNext();
                var next = ( node != null ) ? node.Value : null;

                if( ( next != null ) && ( next.DraggableStatus == ColumnDraggableStatus.FirstUndraggable ) || ( target.DraggableStatus == ColumnDraggableStatus.LastUndraggable ) )
                  continue;
              }
              break;

            case RelativeLocation.Before:
              {
                if( target.DraggableStatus == ColumnDraggableStatus.FirstUndraggable )
                  continue;
              }
              break;
          }

          return previous;
        }

        return null;
      }

      /// <summary>
      /// Steps one position backwards: After X becomes Before X, and Before X becomes Before X's
      /// previous sibling. At the first sibling, the walk leaves the container, goes back from its
      /// owner, and takes After the last child of the first earlier item that has children. With
      /// A{c1, c2} and B{c3}, stepping back from Before c3 reaches Before A and yields After c2, so
      /// c3 moves to the end of A.
      /// </summary>
      private static InsertionPoint GetPreviousInsertionPoint( InsertionPoint current )
      {
        var node = current != null ? current.Target.Node : null;
        if( node == null )
          return null;

        if( current.Location == RelativeLocation.After )
        {
          return new InsertionPoint( current.Target, RelativeLocation.Before );
        }

        // Consider sibling item as previous insertion point.
        var previous = node.GetPrevious();
        if( previous != null )
        {
          return new InsertionPoint( previous.Value, RelativeLocation.Before );
        }

        // Consider last item in parents children as previous insertion point.
        var tree = node.Tree as MergedColumnEditorTree;
        var parent = ( tree != null ) ? tree.Owner : null;
        if( parent != null )
        {
          for( InsertionPoint lastKnown = GetPreviousInsertionPoint( new InsertionPoint( parent, RelativeLocation.Before ) ); lastKnown != null; lastKnown = GetPreviousInsertionPoint( lastKnown ) )
          {
            var item = lastKnown.Target;
            var node2 = ( item != null ) ? item.Node : null;
            var children = ( node2 != null ) ? node2.Children : null;
            var root = ( children != null ) ? children.Root : null;

            var value = ( root != null ) ? root.GetRightmost() ?? root : null;
            if( value != null )
            {
              return new InsertionPoint( value.Value, RelativeLocation.After );
            }
          }
        }

        return null;
      }
    }

    /// <summary>
    /// Mirror of MoveColumnPreviousLocator that walks forward: with startAt equal to item, the
    /// first candidate is after the next sibling; with another startAt, it is after startAt.
    /// </summary>
    private sealed class MoveColumnNextLocator
    {
      internal InsertionPoint FindInsertionPoint( MergedColumnEditorDataItem item )
      {
        return this.FindInsertionPoint( item, item );
      }

      internal InsertionPoint FindInsertionPoint( MergedColumnEditorDataItem item, MergedColumnEditorDataItem startAt )
      {
        if( ( item == null ) || !item.IsMovable )
          return null;

        var start = new InsertionPoint( startAt, item == startAt ? RelativeLocation.After : RelativeLocation.Before );

        for( InsertionPoint next = GetNextInsertionPoint( start ); next != null; next = GetNextInsertionPoint( next ) )
        {
          var target = next.Target;
          if( ( target.Parent != null ) && ( target.Parent.DataItemType == MergedColumnEditorDataItemType.NoMergedColumn ) )
            continue;

          switch( next.Location )
          {
            case RelativeLocation.After:
              {
                var node = target.Node.GetNext();
                var next2 = ( node != null ) ? node.Value : null;

                if( ( next2 != null ) && ( next2.DraggableStatus == ColumnDraggableStatus.FirstUndraggable ) || ( target.DraggableStatus == ColumnDraggableStatus.LastUndraggable ) )
                  continue;
              }
              break;

            case RelativeLocation.Before:
              {
                if( target.DraggableStatus == ColumnDraggableStatus.FirstUndraggable )
                  continue;
              }
              break;
          }

          return next;
        }

        return null;
      }

      /// <summary>
      /// Steps one position forward: Before X becomes After X, and After X becomes After X's next
      /// sibling. Past the last sibling, the walk continues forward from the owner and takes Before
      /// the first child of the first later item that has children. With A{c1} and B{c2, c3},
      /// stepping on from After c1 reaches After B and yields Before c2, so c1 moves to the start
      /// of B.
      /// </summary>
      private static InsertionPoint GetNextInsertionPoint( InsertionPoint current )
      {
        var node = ( current != null ) ? current.Target.Node : null;
        if( node == null )
          return null;

        if( current.Location == RelativeLocation.Before )
        {
          return new InsertionPoint( current.Target, RelativeLocation.After );
        }

        // Consider sibling item as next insertion point.
        var next = node.GetNext();
        if( next != null )
        {
          return new InsertionPoint( next.Value, RelativeLocation.After );
        }

        // Consider first item in parents children as next insertion point.
        var tree = node.Tree as MergedColumnEditorTree;
        var parent = ( tree != null ) ? tree.Owner : null;
        if( parent != null )
        {
          for( InsertionPoint lastKnown = GetNextInsertionPoint( new InsertionPoint( parent, RelativeLocation.After ) ); lastKnown != null; lastKnown = GetNextInsertionPoint( lastKnown ) )
          {
            var item = lastKnown.Target;
            var node2 = ( item != null ) ? item.Node : null;
            var children = ( node2 != null ) ? node2.Children : null;
            var root = ( children != null ) ? children.Root : null;

            var value = ( root != null ) ? root.GetLeftmost() ?? root : null;
            if( value != null )
            {
              return new InsertionPoint( value.Value, RelativeLocation.Before );
            }
          }
        }

        return null;
      }
    }

    #endregion

    #region DnD Management

    /// <summary>
    /// Drag source for the editor's rows and list items: it adds edge auto-scrolling over the grid
    /// and forwards move, drop and end to the owner, which applies the drop rules and the tree
    /// changes.
    /// </summary>
    private sealed class DragDropManager : DragSourceManagerBase
    {
      private readonly MergedColumnEditorControl m_owner;
      private AutoScrollManager m_autoScrollManager;

      internal DragDropManager( MergedColumnEditorControl owner, UIElement draggedElement, AdornerLayer adorner, DataGridControl dataGridControl )
        : base( draggedElement, adorner, dataGridControl, false )
      {
        m_owner = owner;
      }

      protected override void OnDragStart( Func<IInputElement, Point> getPosition )
      {
        base.OnDragStart( getPosition );

        m_autoScrollManager = null;

        var dataGridControl = this.Container as DataGridControl;
        if( ( dataGridControl != null ) && ( dataGridControl.ScrollViewer != null ) )
        {
          // The threshold is the width of the band around the viewer's edges, in layout units,
          // that triggers scrolling.
          m_autoScrollManager = new AutoScrollManager( dataGridControl.ScrollViewer );
          m_autoScrollManager.AutoScrollThreshold = 40;
        }
      }

      /// <summary>
      /// Scrolls while the pointer is within the threshold of an edge, on either side of it: inside
      /// the viewer grown by 40 but outside it shrunk by 40. For a viewer 300 high, with X inside
      /// the band limits, Y = 280 or Y = 320 scrolls, while Y = 150 or Y = 400 stops scrolling.
      /// </summary>
      protected override void OnDragMove( Func<IInputElement, Point> getPosition )
      {
        base.OnDragMove( getPosition );

        var scrollViewer = m_autoScrollManager.ScrollViewer;
        var position = getPosition( scrollViewer );

        var threshold = m_autoScrollManager.AutoScrollThreshold;

        var size = scrollViewer.RenderSize;
        var stopped = true;

        var outer = new Rect( new Point( -threshold, -threshold ), new Point( size.Width + threshold, size.Height + threshold ) );
        if( outer.Contains( position ) )
        {
          var inner = new Rect( new Point( threshold, threshold ), new Point( size.Width - threshold, size.Height - threshold ) );
          if( !inner.Contains( position ) )
          {
            m_autoScrollManager.Start();
            m_autoScrollManager.HandleMove( getPosition );
            stopped = false;
          }
        }

        if( stopped )
        {
          m_autoScrollManager.Stop();
        }

        m_owner.OnDragMove( getPosition, this.DraggedElement );
      }

      /// <summary>
      /// Stops scrolling and clears the refused cursor whether or not the drag ended in a drop.
      /// </summary>
      protected override void OnDragEnd( Func<IInputElement, Point> getPosition, bool drop )
      {
        m_autoScrollManager.Stop();
        m_autoScrollManager = null;

        base.OnDragEnd( getPosition, drop );

        m_owner.ResetDropCursor();
      }

      protected override void OnDrop( Func<IInputElement, Point> getPosition )
      {
        base.OnDrop( getPosition );

        m_owner.OnDrop( getPosition, this.DraggedElement );
      }
    }

    /// <summary>
    /// Reduces items to the topmost selected item of each selected chain: from each item it climbs
    /// while ancestors are selected, and drops the item if it meets one already visited. For
    /// selected A with selected children C and D, the input C, D, A yields only A: C climbs to A, D
    /// stops at the already seen A, and A itself was already seen. Unselected items contribute
    /// nothing.
    /// </summary>
    private static ICollection<MergedColumnEditorDataItem> GetSelectedClusters( IEnumerable<MergedColumnEditorDataItem> items )
    {
      var clusters = new List<MergedColumnEditorDataItem>();
      if( items != null )
      {
        var processed = new HashSet<MergedColumnEditorDataItem>();
        foreach( var item in items )
        {
          MergedColumnEditorDataItem candidate = null;
          for( MergedColumnEditorDataItem current = item; current != null; current = current.Parent )
          {
            if( !current.IsSelected )
              break;

            if( !processed.Add( current ) )
            {
              candidate = null;
              break;
            }

            candidate = current;
          }

          if( candidate != null )
          {
            clusters.Add( candidate );
          }
        }
      }

      return clusters;
    }

    /// <summary>
    /// Breadth-first expansion of the items into themselves and all their descendants, keeping only
    /// the selected ones, each once.
    /// </summary>
    private static ICollection<MergedColumnEditorDataItem> GetSelectedItems( IEnumerable<MergedColumnEditorDataItem> items )
    {
      var selected = new List<MergedColumnEditorDataItem>();

      var queue = new Queue<MergedColumnEditorDataItem>( items ?? Enumerable.Empty<MergedColumnEditorDataItem>() );
      var processed = new HashSet<MergedColumnEditorDataItem>();

      while( queue.Count > 0 )
      {
        var item = queue.Dequeue();

        if( processed.Add( item ) )
        {
          if( item.IsSelected )
          {
            selected.Add( item );
          }

          foreach( var child in item.Children )
          {
            queue.Enqueue( child );
          }
        }
      }

      return selected;
    }

    /// <summary>
    /// Gets the item being dragged and all the other items that are also selected.
    /// </summary>
    /// <param name="draggedElement">The element being dragged.</param>
    /// <param name="draggedItem">The item associated with the element being dragged.</param>
    private static ICollection<MergedColumnEditorDataItem> GetDraggedItems( UIElement draggedElement, out MergedColumnEditorDataItem draggedItem )
    {
      var items = new List<MergedColumnEditorDataItem>();
      IEnumerable selectedItems = null;

      // The element is either a list-box item or a grid data row; anything else yields an empty
      // list and a null dragged item.
      var unionListBoxItem = draggedElement as ListBoxItem;
      var typeOne = draggedElement as DataRow;

      if( unionListBoxItem != null )
      {
        draggedItem = unionListBoxItem.Content as MergedColumnEditorDataItem;
        if( draggedItem != null )
        {
          var listBox = TreeHelper.FindParent<ListBox>( unionListBoxItem );
          if( listBox != null )
          {
            selectedItems = listBox.SelectedItems;
          }
        }
      }
      else if( typeOne != null )
      {
        draggedItem = typeOne.DataContext as MergedColumnEditorDataItem;
        if( draggedItem != null )
        {
          var context = DataGridControl.GetDataGridContext( typeOne );
          if( context != null )
          {
            selectedItems = context.SelectedItems;
          }
        }
      }
      else
      {
        draggedItem = null;
      }

      // Keeps only selected items at the dragged item's depth, and includes the dragged item even
      // when it is not selected.
      if( selectedItems != null )
      {
        foreach( var selectedItem in selectedItems )
        {
          var currentItem = selectedItem as MergedColumnEditorDataItem;

          if( ( currentItem != null ) && ( currentItem.Depth == draggedItem.Depth ) )
          {
            items.Add( currentItem );
          }
        }

        if( !items.Contains( draggedItem ) )
        {
          items.Add( draggedItem );
        }
      }

      return items;
    }

    #endregion

    /// <summary>
    /// Accepts a single item or any enumerable and yields only the data items in it; null, or
    /// anything else, yields nothing. The iteration is lazy, so callers materialize it with ToList
    /// or GetSelectedClusters before changing the tree.
    /// </summary>
    private static IEnumerable<MergedColumnEditorDataItem> GetDataItems( object parameter )
    {
      if( parameter != null )
      {
        var item = parameter as MergedColumnEditorDataItem;
        if( item != null )
        {
          yield return item;
        }
        else
        {
          var collection = parameter as IEnumerable;
          if( collection != null )
          {
            foreach( var value in collection )
            {
              var item2 = value as MergedColumnEditorDataItem;
              if( item2 != null )
              {
                yield return item2;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Immutable position next to an item; the target is never null, which the locators rely on
    /// when they read Target.Node.
    /// </summary>
    private sealed class InsertionPoint
    {
      private readonly MergedColumnEditorDataItem m_target;
      private readonly RelativeLocation m_location;

      internal InsertionPoint( MergedColumnEditorDataItem target, RelativeLocation location )
      {
        if( target == null )
          throw new ArgumentNullException( "target" );

        m_target = target;
        m_location = location;
      }

      internal MergedColumnEditorDataItem Target
      {
        get
        {
          return m_target;
        }
      }

      internal RelativeLocation Location
      {
        get
        {
          return m_location;
        }
      }
    }

    /// <summary>
    /// Records only whether any non-null item was added, and Update uses it to skip refreshing when
    /// nothing changed. Add(null) keeps it empty, and once it is non-empty it stays so.
    /// </summary>
    private sealed class ChangeSet
    {
      private bool m_isEmpty = true;

      internal bool IsEmpty
      {
        get
        {
          return m_isEmpty;
        }
      }

      internal void Add( MergedColumnEditorDataItem item )
      {
        m_isEmpty &= ( item == null );
      }
    }

    /// <summary>
    /// Read-only observable list whose contents come from GetItems whenever Refresh runs; every
    /// mutating member throws NotSupportedException. Changes of the inner ObservableCollection are
    /// re-raised with this list as sender, so bound views see incremental adds, removes and moves.
    /// </summary>
    private abstract class DataItemListBase : IList<MergedColumnEditorDataItem>, IList, INotifyCollectionChanged
    {
      private readonly ObservableCollection<MergedColumnEditorDataItem> m_items = new ObservableCollection<MergedColumnEditorDataItem>();

      protected DataItemListBase()
      {
        m_items.CollectionChanged += this.OnItemsCollectionChanged;
      }

      protected abstract IEnumerable<MergedColumnEditorDataItem> GetItems();

      #region IList<MergedColumnEditorDataItem> Members

      public int Count
      {
        get
        {
          return m_items.Count;
        }
      }

      public MergedColumnEditorDataItem this[ int index ]
      {
        get
        {
          return m_items[ index ];
        }
        set
        {
          throw new NotSupportedException();
        }
      }

      public int IndexOf( MergedColumnEditorDataItem item )
      {
        return m_items.IndexOf( item );
      }

      public void Insert( int index, MergedColumnEditorDataItem item )
      {
        throw new NotSupportedException();
      }

      public void RemoveAt( int index )
      {
        throw new NotSupportedException();
      }

      public bool IsReadOnly
      {
        get
        {
          return true;
        }
      }

      public void Add( MergedColumnEditorDataItem item )
      {
        throw new NotSupportedException();
      }

      public void Clear()
      {
        throw new NotSupportedException();
      }

      public bool Contains( MergedColumnEditorDataItem item )
      {
        return m_items.Contains( item );
      }

      public bool Remove( MergedColumnEditorDataItem item )
      {
        throw new NotSupportedException();
      }

      public void CopyTo( MergedColumnEditorDataItem[] array, int index )
      {
        m_items.CopyTo( array, index );
      }

      public IEnumerator<MergedColumnEditorDataItem> GetEnumerator()
      {
        return m_items.GetEnumerator();
      }

      #endregion

      #region INotifyCollectionChanged Members

      public event NotifyCollectionChangedEventHandler CollectionChanged;

      protected virtual void OnCollectionChanged( NotifyCollectionChangedEventArgs e )
      {
        var handler = this.CollectionChanged;
        if( handler == null )
          return;

        handler( this, e );
      }

      #endregion

      /// <summary>
      /// Updates the list in place to match GetItems while raising as few notifications as
      /// possible. Diff sorts items into added, removed and unmodified sets. The first pass walks
      /// both sequences, deleting removed items and inserting added ones at the matching place
      /// while skipping unmodified ones, and a tail loop deletes removed items left at the end.
      /// Example: going from [a, b, c] to [a, c, d] removes b and inserts d after c. The second
      /// pass then moves unmodified items whose relative order changed.
      /// </summary>
      internal void Refresh()
      {
        var added = new HashSet<MergedColumnEditorDataItem>();
        var removed = new HashSet<MergedColumnEditorDataItem>();
        var unmodified = new HashSet<MergedColumnEditorDataItem>();

        var items = this.GetItems().ToList();
        m_items.Diff( items, added, removed, unmodified );

        if( ( added.Count > 0 ) || ( removed.Count > 0 ) )
        {
          var rhs = 0;
          for( int lhs = 0; lhs < items.Count; )
          {
            if( rhs < m_items.Count )
            {
              var item1 = m_items[ rhs ];
              var item2 = items[ lhs ];

              if( removed.Contains( item1 ) )
              {
                m_items.RemoveAt( rhs );
              }
              else if( unmodified.Contains( item1 ) )
              {
                rhs++;
              }
              else if( added.Contains( item2 ) )
              {
                m_items.Insert( rhs, item2 );
                rhs++;
                lhs++;
              }
              else if( unmodified.Contains( item2 ) )
              {
                lhs++;
              }
              else if( !object.Equals( item1, item2 ) )
              {
                // Unsupported state, no diffing algorithm can generate changes that leads to this state.
                throw new DataGridInternalException( "Unexpected item found." );
              }
              else
              {
                rhs++;
                lhs++;
              }
            }
            else
            {
              var item2 = items[ lhs ];
              if( added.Contains( item2 ) )
              {
                m_items.Insert( rhs, item2 );
                rhs++;
              }
              else if( !unmodified.Contains( item2 ) )
              {
                // Unsupported state, no diffing algorithm can generate changes that leads to this state.
                throw new DataGridInternalException( "Unexpected item found." );
              }

              lhs++;
            }
          }

          while( rhs < m_items.Count )
          {
            var item1 = m_items[ rhs ];

            if( removed.Contains( item1 ) )
            {
              m_items.RemoveAt( rhs );
            }
            else if( unmodified.Contains( item1 ) )
            {
              rhs++;
            }
            else
            {
              //Unsupported state, no diffing algorithm can generate changes that leads to this state.
              throw new DataGridInternalException( "Unexpected item found." );
            }
          }
        }

        // Reorders with Move rather than a removal and an insertion, so observers get move
        // notifications. When the expected item is unmodified, it is pulled forward from its later
        // position; an item that is not expected at that position is pushed to the end, to be met
        // again later.
        if( unmodified.Count > 0 )
        {
          var lhs = 0;
          var rhs = 0;

          while( ( lhs < m_items.Count ) && ( rhs < items.Count ) )
          {
            var item1 = m_items[ lhs ];
            var item2 = items[ rhs ];

            if( object.Equals( item1, item2 ) )
            {
              lhs++;
              rhs++;
            }
            else if( unmodified.Contains( item2 ) )
            {
              // Unmodified has been moved, traverse the collection to relocate it.
              var index = m_items.IndexOf( item2 );
              // An unmodified item found at or before the current index would already have been
              // passed, so the state is inconsistent.
              if( index <= lhs )
              {
                // Unexpected index for unmodified item, there seems to be an inconsistency between the collection and the passed in origins and target.
                throw new DataGridInternalException( "The item to move was not detected earlier." );
              }

              m_items.Move( index, lhs );
              lhs++;
              rhs++;
            }
            else
            {
              // Assumes the unmodified item is not part of the current root item nor the target root item.
              // Move the item to the end of the collection but do not yet change its index.
              m_items.Move( lhs, m_items.Count - 1 );
            }
          }
        }
      }

      private void OnItemsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
      {
        this.OnCollectionChanged( e );
      }

      #region Explicit IList Members

      int IList.Add( object value )
      {
        throw new NotSupportedException();
      }

      bool IList.Contains( object value )
      {
        return this.Contains( (MergedColumnEditorDataItem)value );
      }

      int IList.IndexOf( object value )
      {
        return this.IndexOf( (MergedColumnEditorDataItem)value );
      }

      void IList.Insert( int index, object value )
      {
        throw new NotSupportedException();
      }

      bool IList.IsFixedSize
      {
        get
        {
          return false;
        }
      }

      void IList.Remove( object value )
      {
        throw new NotSupportedException();
      }

      object IList.this[ int index ]
      {
        get
        {
          return this[ index ];
        }
        set
        {
          this[ index ] = (MergedColumnEditorDataItem)value;
        }
      }

      #endregion

      #region Explicit ICollection Members

      void ICollection.CopyTo( Array array, int index )
      {
        ( (ICollection)m_items ).CopyTo( array, index );
      }

      object ICollection.SyncRoot
      {
        get
        {
          return ( (ICollection)m_items ).SyncRoot;
        }
      }

      bool ICollection.IsSynchronized
      {
        get
        {
          return false;
        }
      }

      #endregion Members

      #region Explicit IEnumerable Members

      IEnumerator IEnumerable.GetEnumerator()
      {
        return this.GetEnumerator();
      }

      #endregion
    }

    /// <summary>
    /// Flattens the tree in pre-order using an explicit stack of child enumerators: each item is
    /// yielded before its children, so A{C}, B becomes A, C, B. Exhausted enumerators are disposed
    /// as they are popped.
    /// </summary>
    private sealed class DataItemList : DataItemListBase
    {
      private readonly MergedColumnEditorTree m_source;

      internal DataItemList( MergedColumnEditorTree source )
      {
        if( source == null )
          throw new ArgumentNullException( "source" );

        m_source = source;
        // Filled from the source at construction, so a list built over a non-empty tree starts out
        // populated.
        this.Refresh();
      }

      internal MergedColumnEditorTree Source
      {
        get
        {
          return m_source;
        }
      }

      protected override IEnumerable<MergedColumnEditorDataItem> GetItems()
      {
        var stack = new Stack<IEnumerator<MergedColumnEditorDataItem>>();
        stack.Push( m_source.GetEnumerator() );

        for( ; stack.Count > 0; )
        {
          var enumerator = stack.Peek();
          if( enumerator.MoveNext() )
          {
            var current = enumerator.Current;
            yield return current;

            stack.Push( current.Children.GetEnumerator() );
            continue;
          }

          stack.Pop();

          var disposable = enumerator as IDisposable;
          if( disposable != null )
          {
            disposable.Dispose();
          }
        }
      }
    }

    /// <summary>
    /// Per-level view of the flattened list, rebuilt whenever the source list raises
    /// CollectionChanged.
    /// </summary>
    private sealed class DataItemLevelList : DataItemListBase, IWeakEventListener
    {
      private readonly int m_level;
      private readonly string m_criterion;

      private readonly IList<MergedColumnEditorDataItem> m_source;

      internal DataItemLevelList( IList<MergedColumnEditorDataItem> source, int level, string criterion )
      {
        if( source == null )
          throw new ArgumentNullException( "source" );

        m_source = source;
        m_level = level;
        m_criterion = criterion;

        this.Refresh();

        var notifyCollectionChanged = source as INotifyCollectionChanged;
        if( notifyCollectionChanged != null )
        {
          notifyCollectionChanged.CollectionChanged += this.OnSourceCollectionChanged;
        }
      }

      /// <summary>
      /// Only items with string contents qualify. A level of 0 or more keeps merged or unknown
      /// items of that depth, a negative level keeps leaf columns, an optional criterion matches
      /// contents case-insensitively, and the result is ordered by content.
      /// </summary>
      protected override IEnumerable<MergedColumnEditorDataItem> GetItems()
      {
        var items = m_source.Where( item => item.Content is string );

        if( m_level >= 0 )
        {
          items = items.Where( item => ( ( item.DataItemType == MergedColumnEditorDataItemType.MergedColumn )
            || ( item.DataItemType == MergedColumnEditorDataItemType.Unknown ) )
            && ( item.Depth == m_level ) );
        }
        else
        {
          items = items.Where( item => item.DataItemType == MergedColumnEditorDataItemType.Column );
        }

        if( !string.IsNullOrEmpty( m_criterion ) )
        {
          var criterion = m_criterion.ToLowerInvariant();
          items = items.Where( item => ( (string)item.Content ).ToLowerInvariant().Contains( criterion ) );
        }

        return items.OrderBy( item => item.Content );
      }

      private void OnSourceCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
      {
        this.Refresh();
      }

      /// <summary>
      /// Content changes, or a change notice for all properties, refresh the list because they can
      /// change filtering and order; other properties are ignored.
      /// </summary>
      private void OnItemPropertyChanged( object sender, PropertyChangedEventArgs e )
      {
        var item = sender as MergedColumnEditorDataItem;
        if( item == null )
          return;

        // NOTE:
        // Must react to any changes because other properties could affect filtering
        // but we gates for content changes.
        var name = e.PropertyName;
        if( string.IsNullOrEmpty( name ) || ( name == MergedColumnEditorDataItem.ContentPropertyName ) )
        {
          this.Refresh();
        }
      }

      /// <summary>
      /// Handles only PropertyChangedEventManager events and reports any other manager as not
      /// handled.
      /// </summary>
      bool IWeakEventListener.ReceiveWeakEvent( Type managerType, object sender, EventArgs e )
      {
        if( typeof( PropertyChangedEventManager ) == managerType )
        {
          this.OnItemPropertyChanged( sender, (PropertyChangedEventArgs)e );
        }
        else
        {
          return false;
        }

        return true;
      }
    }

    /// <summary>
    /// Exposes an item's Content under a level name: every instance reads the same Content
    /// property, but only for items whose FieldName equals that name. An item at depth 1 returns
    /// its content from the Level1 descriptor and null from the Level0 one, so each row shows its
    /// text in exactly one grid column, and writes from other columns are ignored.
    /// </summary>
    private sealed class ContentPropertyDescriptor : PropertyDescriptor
    {
      private readonly string m_propertyName;
      private readonly PropertyInfo m_propertyInfo;

      internal ContentPropertyDescriptor( string propertyName )
        : base( MergedColumnEditorDataItem.ContentPropertyName, null )
      {
        m_propertyName = propertyName;
        // The PropertyInfo is resolved once by name, and the metadata properties below forward to
        // it.
        m_propertyInfo = typeof( MergedColumnEditorDataItem ).GetProperty( MergedColumnEditorDataItem.ContentPropertyName );
      }

      public override Type ComponentType
      {
        get
        {
          return m_propertyInfo.DeclaringType;
        }
      }

      public override bool IsReadOnly
      {
        get
        {
          // Read-only exactly when Content has no setter.
          return !m_propertyInfo.CanWrite;
        }
      }

      public override Type PropertyType
      {
        get
        {
          return m_propertyInfo.PropertyType;
        }
      }

      public override bool CanResetValue( object component )
      {
        return false;
      }

      public override void ResetValue( object component )
      {
        throw new NotSupportedException();
      }

      public override object GetValue( object component )
      {
        if( !this.IsBound( component ) )
          return null;

        return m_propertyInfo.GetValue( component, null );
      }

      public override void SetValue( object component, object value )
      {
        if( !this.IsBound( component ) )
          return;

        m_propertyInfo.SetValue( component, value, null );
      }

      public override bool ShouldSerializeValue( object component )
      {
        return false;
      }

      private bool IsBound( object component )
      {
        var item = component as MergedColumnEditorDataItem;
        return ( item != null ) && object.Equals( m_propertyName, item.FieldName );
      }
    }
  }
}
