// Stand-in for the Xceed grid's rows and cells: a row holds one cell per grid column; a cell shows
// its item's field and, in an editable column, an editor whose value is validated by the column's
// rules and written back to the item when the edit ends.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.DataGrid.ValidationRules;

namespace Xceed.Wpf.DataGrid
{
    /// <summary>One shown item of the grid.</summary>
    public class DataRow : ContentControl
    {
        internal const double CellWidth = 120;

        private readonly CellCollection _cells = new CellCollection();

        public CellCollection Cells => _cells;

        internal void Build(DataGridControl grid, object item)
        {
            _cells.Clear();
            var panel = new StackPanel { Orientation = Orientation.Horizontal };

            foreach (var column in grid.Columns)
            {
                var editable = !column.ReadOnly && !(column.DisplayMemberBindingInfo?.ReadOnly ?? false);
                var cell = new DataCell(grid, column, item, editable) { Width = CellWidth };
                _cells.Add(cell);
                panel.Children.Add(cell);
            }

            Content = panel;
        }
    }

    /// <summary>The cells of a row, in column order, also reachable by field name.</summary>
    public class CellCollection : IEnumerable<DataCell>
    {
        private readonly List<DataCell> _cells = new List<DataCell>();

        /// <summary>The cell of the column with this field name, or null.</summary>
        public DataCell this[string fieldName] => _cells.FirstOrDefault(c => c.ParentColumn.FieldName == fieldName);

        internal void Add(DataCell cell) => _cells.Add(cell);

        internal void Clear() => _cells.Clear();

        public IEnumerator<DataCell> GetEnumerator() => _cells.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A cell of the grid: its Content is the value of its column's field.</summary>
    public abstract class Cell : ContentControl
    {
        public static readonly RoutedEvent EditEndedEvent =
            EventManager.RegisterRoutedEvent("EditEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Cell));

        /// <summary>Raised, and bubbled to the grid, when an edit of the cell ended with a valid value.</summary>
        public event RoutedEventHandler EditEnded
        {
            add { AddHandler(EditEndedEvent, value); }
            remove { RemoveHandler(EditEndedEvent, value); }
        }

        private readonly DataGridControl _grid;
        private readonly object _item;
        private readonly bool _editable;

        internal Cell(DataGridControl grid, Column column, object item, bool editable)
        {
            _grid = grid;
            _item = item;
            _editable = editable;
            ParentColumn = column;
            Focusable = true;
            Padding = new Thickness(2);

            var path = column.DisplayMemberBindingInfo?.Path
                       ?? new PropertyPath(item is DataRowView ? "[" + column.FieldName + "]" : column.FieldName);

            SetBinding(ContentProperty, new Binding
            {
                Source = item,
                Path = path,
                Mode = editable ? BindingMode.TwoWay : BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit
            });

            ContentStringFormat = column.CellContentStringFormat;
            ContentTemplate = editable ? EditorTemplate : column.CellContentTemplate;
        }

        public Column ParentColumn { get; }

        /// <summary>True from the moment the cell's editor takes the keyboard focus until the edit ends.</summary>
        public bool IsBeingEdited { get; private set; }

        /// <summary>
        /// Ends the edit: the column's rules check the value; a valid value is written to the item and
        /// EditEnded is raised, an invalid one keeps the cell in edit with the rule's message as tooltip.
        /// </summary>
        public void EndEdit()
        {
            if (!IsBeingEdited)
            {
                return;
            }

            foreach (var rule in ParentColumn.CellValidationRules)
            {
                var result = rule.Validate(Content, CultureInfo.CurrentCulture, new CellValidationContext());

                if (!result.IsValid)
                {
                    ToolTip = result.ErrorContent;
                    BorderBrush = Brushes.Red;
                    BorderThickness = new Thickness(1);
                    return;
                }
            }

            ToolTip = null;
            BorderThickness = new Thickness(0);
            GetBindingExpression(ContentProperty)?.UpdateSource();
            IsBeingEdited = false;
            RaiseEvent(new RoutedEventArgs(EditEndedEvent, this));
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            _grid.CurrentItem = _item;
            _grid.CurrentColumnFieldName = ParentColumn.FieldName;

            if (_editable && e.NewFocus is Xceed.Wpf.Controls.NumericTextBox)
            {
                IsBeingEdited = true;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            if (!IsKeyboardFocusWithin)
            {
                EndEdit();
            }
        }

        private static readonly DataTemplate EditorTemplate = CreateEditorTemplate();

        private static DataTemplate CreateEditorTemplate()
        {
            var editor = new FrameworkElementFactory(typeof(Xceed.Wpf.Controls.NumericTextBox));
            editor.SetBinding(TextBox.TextProperty, new Binding("Content")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Cell), 1),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            var template = new DataTemplate { VisualTree = editor };
            template.Seal();
            return template;
        }
    }

    public class DataCell : Cell
    {
        internal DataCell(DataGridControl grid, Column column, object item, bool editable)
            : base(grid, column, item, editable)
        {
        }
    }

    internal static class TreeHelpers
    {
        /// <summary>The nearest element of type T above this one, or null.</summary>
        internal static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var current = child;

            while (current != null && !(current is T))
            {
                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }

            return current as T;
        }
    }
}

namespace Xceed.Wpf.Controls
{
    /// <summary>Stand-in for the grid's number editor: a text box that the grid's editable cells use.</summary>
    public class NumericTextBox : TextBox
    {
    }
}
