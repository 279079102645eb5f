// Stand-in for Telerik's RadGridView: WPF's own DataGrid (editing, selection, selected cells) with
// the Telerik names the callers use, a row-edit-ended event raised after a row's edit is committed,
// and Paste, which adds one item per tab-separated clipboard line, filling the grid's columns in order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class RadGridView : DataGrid
    {
        public RadGridView()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, (s, e) => PasteRows(), (s, e) => e.CanExecute = !IsReadOnly));
        }

        /// <summary>Raised once a row's edit has been committed to its item.</summary>
        public event EventHandler<GridViewRowEditEndedEventArgs> RowEditEnded;

        /// <summary>The grouping panel; the stand-in shows none, it holds the setting.</summary>
        public bool ShowGroupPanel { get; set; }

        /// <summary>Collapsed hides the row headers.</summary>
        public Visibility RowIndicatorVisibility
        {
            get { return HeadersVisibility.HasFlag(DataGridHeadersVisibility.Row) ? Visibility.Visible : Visibility.Collapsed; }
            set { HeadersVisibility = value == Visibility.Visible ? HeadersVisibility | DataGridHeadersVisibility.Row : HeadersVisibility & ~DataGridHeadersVisibility.Row; }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }

        protected override void OnRowEditEnding(DataGridRowEditEndingEventArgs e)
        {
            base.OnRowEditEnding(e);

            if (!e.Cancel && e.EditAction == DataGridEditAction.Commit)
            {
                // The commit itself follows this event, so the handlers hear of it afterwards.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => RowEditEnded?.Invoke(this, new GridViewRowEditEndedEventArgs())));
            }
        }

        private void PasteRows()
        {
            var source = (ItemsSource as ICollectionView)?.SourceCollection ?? ItemsSource;
            var collectionType = source?.GetType().GetInterfaces()
                                       .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));

            if (collectionType == null || !Clipboard.ContainsText())
            {
                return;
            }

            if ((bool)collectionType.GetProperty(nameof(ICollection<object>.IsReadOnly)).GetValue(source))
            {
                return;
            }

            var itemType = collectionType.GetGenericArguments()[0];
            var add = collectionType.GetMethod(nameof(ICollection<object>.Add));
            var paths = Columns.OrderBy(c => c.DisplayIndex)
                               .Select(c => ((c as DataGridBoundColumn)?.Binding as Binding)?.Path?.Path)
                               .ToList();

            foreach (var line in Clipboard.GetText().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var fields = line.Split('\t');
                var item = Activator.CreateInstance(itemType);

                for (var i = 0; i < fields.Length && i < paths.Count; i++)
                {
                    var property = paths[i] == null ? null : itemType.GetProperty(paths[i], BindingFlags.Public | BindingFlags.Instance);

                    if (property == null || !property.CanWrite)
                    {
                        continue;
                    }

                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(item, Convert.ChangeType(fields[i].Trim(), type, CultureInfo.CurrentCulture));
                }

                add.Invoke(source, new[] { item });
            }
        }
    }

    /// <summary>A grid column showing the value its DataMemberBinding reads, formatted by DataFormatString.</summary>
    public class GridViewDataColumn : DataGridTextColumn
    {
        private string _dataFormatString;

        public Binding DataMemberBinding
        {
            get { return Binding as Binding; }
            set { Binding = value; ApplyFormat(); }
        }

        public string DataFormatString
        {
            get { return _dataFormatString; }
            set { _dataFormatString = value; ApplyFormat(); }
        }

        private void ApplyFormat()
        {
            if (Binding is Binding binding && !string.IsNullOrEmpty(_dataFormatString))
            {
                binding.StringFormat = _dataFormatString.Contains("{") ? _dataFormatString : "{0:" + _dataFormatString + "}";
            }
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest visual parent of type T, or null.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var current = Parent(element);

            while (current != null && !(current is T))
            {
                current = Parent(current);
            }

            return current as T;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }

            return element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>A row of a RadGridView.</summary>
    public class GridViewRow : DataGridRow
    {
    }

    public class GridViewRowEditEndedEventArgs : EventArgs
    {
    }
}
