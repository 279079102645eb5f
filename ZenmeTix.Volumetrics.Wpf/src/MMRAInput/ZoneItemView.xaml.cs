/*
 * Code-behind for a reactive WPF control that summarises one imported zone. It shows the source
 * description, the zone name, a label for the rock volume method and the primary product mix, and
 * it hides the quick-look panel unless the view model flags a quick look.
 */
using Humanizer;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public class ZoneItemViewBase : ReactiveUserControl<ZoneItemViewModel> { }

    public partial class ZoneItemView : ZoneItemViewBase
    {
        public ZoneItemView()
        {
            InitializeComponent();

            this.WhenActivated(
                disposables =>
                {
                    this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                    this.OneWayBind(ViewModel, vm => vm.Zone.Description, v => v.FileName.Text).DisposeWith(disposables);
                    this.OneWayBind(ViewModel, vm => vm.Zone.Name, v => v.ZoneName.Text).DisposeWith(disposables);
                    // The converter turns each listed evaluation method into a short label. Any
                    // other value falls through to "NRV".
                    this.OneWayBind(ViewModel, vm => vm.Zone.Volume.RockVolumeEvaluationMethod, v => v.RVMethod.Text, c =>
                    {
                        switch (c)
                        {
                            case ZenmeTix.Volumetrics.Models.Volume.VolumeEvaluationMethod.AreaXNet:
                                return "Area v Net Pay";
                            case ZenmeTix.Volumetrics.Models.Volume.VolumeEvaluationMethod.AvDGRV:
                                return "GRV v Depth";
                            case ZenmeTix.Volumetrics.Models.Volume.VolumeEvaluationMethod.AvDTopAndBaseDepth:
                                return "AvD Top & Base";
                            case ZenmeTix.Volumetrics.Models.Volume.VolumeEvaluationMethod.AvDTopDepth:
                                return "AvD Top";
                        }

                        return "NRV";
                    }).DisposeWith(disposables);

                    // This runs once per activation, so the ViewModel must already be set. Later
                    // changes to the plain IsQuickLook property do not update the visibility.
                    QuickLooks.Visibility = ViewModel.IsQuickLook ? Visibility.Visible : Visibility.Collapsed;

                    // The checks rerun for each new non-null Zone. A later match overwrites an
                    // earlier one, and when none match the text keeps its previous value.
                    this.WhenAnyValue(x => x.ViewModel.Zone).WhereNotNull().Subscribe((y) =>
                        {
                            if (Products.IsPrimaryOilOnly(ViewModel.Zone.ProductIdentification.Products))
                            {
                                PrimaryProduct.Text = "Oil Only";
                            }
                            if (Products.IsPrimaryGasOnly(ViewModel.Zone.ProductIdentification.Products))
                            {
                                PrimaryProduct.Text = "Gas Only";
                            }
                            if (Products.IsPrimaryOilAndGas(ViewModel.Zone.ProductIdentification.Products))
                            {
                                PrimaryProduct.Text = "Oil & Gas";
                            }

                        }).DisposeWith(disposables);
                }
            );
        }
    }
}
