// Stand-in for the Xceed grid's columns: they hold what the callers give them (field, title,
// templates, format, validation rules, merged parent).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Xceed.Wpf.DataGrid.ValidationRules;

namespace Xceed.Wpf.DataGrid
{
    /// <summary>What every grid column and merged column holds.</summary>
    public abstract class ColumnBase : FrameworkContentElement
    {
        /// <summary>Name of the field that the column shows; cells and columns are looked up by it.</summary>
        public string FieldName { get; set; }

        public string Description { get; set; }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(object), typeof(ColumnBase));

        /// <summary>What the column's header shows.</summary>
        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public DataTemplate TitleTemplate { get; set; }
    }

    /// <summary>One grid column bound to a field of the items.</summary>
    public class Column : ColumnBase
    {
        public DataGridBindingInfo DisplayMemberBindingInfo { get; set; }

        public bool ReadOnly { get; set; }

        public bool AllowSort { get; set; } = true;

        public TextWrapping TextWrapping { get; set; }

        public string CellContentStringFormat { get; set; }

        public DataTemplate CellContentTemplate { get; set; }

        public MergedColumn ParentMergedColumn { get; set; }

        public Collection<CellValidationRule> CellValidationRules { get; } = new Collection<CellValidationRule>();

        /// <summary>True for a column the grid made itself from the fields of its items.</summary>
        internal bool IsAutoCreated { get; set; }
    }

    /// <summary>A header spanning the child columns listed in it.</summary>
    public class MergedColumn : ColumnBase
    {
        public string ChildColumnNames { get; set; }

        public List<ColumnBase> ChildColumns { get; } = new List<ColumnBase>();
    }

    /// <summary>One row of merged column headers.</summary>
    public class MergedHeader
    {
        public List<MergedColumn> MergedColumns { get; } = new List<MergedColumn>();
    }

    /// <summary>How a column reads its value from an item.</summary>
    public class DataGridBindingInfo
    {
        public PropertyPath Path { get; set; }

        public bool ReadOnly { get; set; }
    }

    /// <summary>The grid's columns, in display order, also reachable by field name.</summary>
    public class ColumnCollection : ObservableCollection<Column>
    {
        /// <summary>The column with this field name, or null.</summary>
        public Column this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
    }
}
