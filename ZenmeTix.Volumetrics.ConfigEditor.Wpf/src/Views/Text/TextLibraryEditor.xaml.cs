/*
 * Lets the user edit a two-level text library: pick a region, then a parent entry in it, then add,
 * delete or paste that parent's string items. Choosing a region selects its first parent, which
 * loads that parent's items into Children. The click handlers then change the selected parent's
 * item collection in place.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ZenmeTix.Volumetrics.Models.Options;
using ReactiveUI;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using System.Reactive.Disposables;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Text
{
    public partial class TextLibraryEditor : TextLibraryEditorBase
    {
        public TextLibraryEditor()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // A new view model is created on each activation, and the binding below copies it
                // into DataContext.
                this.ViewModel = new TextLibraryEditorViewModel();

                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.RegionList,
                    v => v.Region.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.SelectedRegion,
                    v => v.Region.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.SelectedRegion.Items,
                    v => v.Parents.ItemsSource)
                    .DisposeWith(disposables);

                // Resetting Parents to its first entry fires the Parents subscription below, which
                // refills Children.
                this.WhenAnyValue(x => x.Region.SelectedItem)
                    .WhereNotNull()
                    .Subscribe(_ => Parents.SelectedIndex = 0)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.Parents.SelectedItem)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        // Clearing ItemsSource first drops the old parent's items before the new
                        // list is attached.
                        Children.ItemsSource = null;
                        Children.ItemsSource = (Parents.SelectedItem as TextInputItemModel).Items;
                    })
                    .DisposeWith(disposables);

            });

        }

        private void AddItem_Click(object sender, RoutedEventArgs e)
        {
            // With five children and index 2 selected, the new item goes to index 3. With nothing
            // selected, or with the last child selected, it goes to index 0.
            int index = 0;
            if (Children.SelectedIndex != -1
                && Children.SelectedIndex != Children.Items.Count - 1)
            {
                index = Children.SelectedIndex + 1;
            }

            (Parents.SelectedItem as TextInputItemModel).Items.Insert(index, new StringItem("New Item"));
        }

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (Children.SelectedItems.Count != 0)
            {
                // Selected items are copied first because each removal also drops the item from
                // SelectedItems, which would change that collection mid-loop.
                var items = new List<StringItem>();
                foreach (StringItem item in Children.SelectedItems)
                    items.Add(item);

                foreach (var item in items)
                    (Parents.SelectedItem as TextInputItemModel).Items.Remove(item);
            }
        }

        private void PasteFromClipboard_Click(object sender, RoutedEventArgs e)
        {
            var text = Clipboard.GetText();
            // Trimming strips the carriage return left by Windows line endings, and blank lines
            // are skipped, so "a\r\n\r\nb" adds "a" and then "b" at the end of the list.
            var items = text.Split('\n');
            foreach (var item in items)
            {
                if (item.Trim() != "")
                {
                    (Parents.SelectedItem as TextInputItemModel).Items.Add(new StringItem(item.Trim()));
                }
            }
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            Children.SelectAll();
        }
    }
}
