/*
 * Displays one row of a chart property chooser, with a name label and four checkboxes covering
 * updip/downdip and geologic/commercial. The row keeps the view model's
 * SelectedResultPropertyItems in step with the boxes by adding or removing the matching
 * ResultPropertyItem whenever a box changes. Every binding and subscription is created when the
 * view activates and is disposed with the activation's disposables. Header rows hide all four
 * boxes and show the name in bold. The commercial boxes are enabled only when their item's
 * IsResource is true. Rows flagged as default get three boxes checked once the subscriptions
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Charts
{
    public class PwellResultPropertyItemViewBase : ReactiveUserControl<PwellResultPropertyItemViewModel> { }
    public partial class PwellResultPropertyItemView : PwellResultPropertyItemViewBase
    {
        public PwellResultPropertyItemView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // Setting DataContext lets any XAML bindings in the control resolve against the
                // same view model.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Name, v => v.Name.Text).DisposeWith(disposables);

                // A header row collapses each checkbox, so only its name shows.
                this.OneWayBind(ViewModel, vm => vm.IsHeader, v => v.IsSelectedUpdipGeologic.Visibility, g => g ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.IsHeader, v => v.IsSelectedDowndipGeologic.Visibility, g => g ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.IsHeader, v => v.IsSelectedUpdipCommercial.Visibility, g => g ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.IsHeader, v => v.IsSelectedDowndipCommercial.Visibility, g => g ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.IsHeader, v => v.Name.FontWeight, g => g ? FontWeights.Bold : FontWeights.Regular).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.IsHeader, v => v.Name.Margin.Left, g => g ? -100 : 0).DisposeWith(disposables);

                // WhenAnyValue emits the current state as soon as it is subscribed. At activation,
                // an unchecked box therefore runs the Remove branch for an item that is not yet in
                // the list.
                this.WhenAnyValue(x => x.IsSelectedUpdipGeologic.IsChecked)
                    .Subscribe(a =>
                    {
                        // IsChecked is a nullable bool, so an indeterminate (null) state takes the
                        // Remove branch just as false does.
                        if (IsSelectedUpdipGeologic.IsChecked == true)
                        {
                            ViewModel.SelectedResultPropertyItems.Add(ViewModel.UpdipGeologic);
                        }
                        else
                        {
                            ViewModel.SelectedResultPropertyItems.Remove(ViewModel.UpdipGeologic);
                        }
                    })
                    .DisposeWith(disposables);
                this.WhenAnyValue(x => x.IsSelectedDowndipGeologic.IsChecked)
                    .Subscribe(a =>
                    {
                        if (IsSelectedDowndipGeologic.IsChecked == true)
                        {
                            ViewModel.SelectedResultPropertyItems.Add(ViewModel.DowndipGeologic);
                        }
                        else
                        {
                            ViewModel.SelectedResultPropertyItems.Remove(ViewModel.DowndipGeologic);
                        }
                    })
                    .DisposeWith(disposables);

                // The commercial box is enabled only when its item is a resource. A geologic box
                // has no such binding and stays enabled.
                this.OneWayBind(ViewModel, vm => vm.UpdipCommercial.IsResource, v => v.IsSelectedUpdipCommercial.IsEnabled).DisposeWith(disposables);
                this.WhenAnyValue(x => x.IsSelectedUpdipCommercial.IsChecked)
                    .Subscribe(a =>
                    {
                        if (IsSelectedUpdipCommercial.IsChecked == true)
                        {
                            ViewModel.SelectedResultPropertyItems.Add(ViewModel.UpdipCommercial);
                        }
                        else
                        {
                            ViewModel.SelectedResultPropertyItems.Remove(ViewModel.UpdipCommercial);
                        }
                    })
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DowndipCommercial.IsResource, v => v.IsSelectedDowndipCommercial.IsEnabled).DisposeWith(disposables);
                this.WhenAnyValue(x => x.IsSelectedDowndipCommercial.IsChecked)
                    .Subscribe(a =>
                    {
                        if (IsSelectedDowndipCommercial.IsChecked == true)
                        {
                            ViewModel.SelectedResultPropertyItems.Add(ViewModel.DowndipCommercial);
                        }
                        else
                        {
                            ViewModel.SelectedResultPropertyItems.Remove(ViewModel.DowndipCommercial);
                        }
                    })
                    .DisposeWith(disposables);

                // This runs after all four subscriptions are in place. Each IsChecked assignment
                // therefore fires its subscription and adds the item, so a default row starts with
                // three selected items. Downdip commercial is left unchecked.
                if (ViewModel.IsDefault)
                {
                    IsSelectedUpdipGeologic.IsChecked = true;
                    IsSelectedDowndipGeologic.IsChecked = true;
                    IsSelectedUpdipCommercial.IsChecked = true;
                }
            });
        }

      


    }
}
