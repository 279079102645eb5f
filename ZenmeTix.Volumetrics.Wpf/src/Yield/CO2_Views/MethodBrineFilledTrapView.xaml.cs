/*
 * Code-behind for the brine-filled trap CO2 method view. On activation it sets the view model as
 * DataContext, binds the CO2 density probabilistic input to the zone's CO2 yield sample, and fills
 * the storage efficiency selector and editor hosts. Any change to the density sample triggers a
 * CO2 yield recalculation on the dispatcher unless VolumetricsUiHelpers.Is_MC_Running is set.
 * Every subscription is tied to the activation's disposables, so all of them are torn down when
 * the view deactivates.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Volumetrics.Models.Yield;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using System.Linq;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Extensions;
using R = ZenmeTix.Volumetrics.Wpf.Properties.Resources;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    /// <summary>
    /// Non-generic base that closes ReactiveUserControl over MethodBrineFilledTrapViewModel, so the
    /// partial XAML class can derive from it.
    /// </summary>
    public class MethodBrineFilledTrapViewBase : ReactiveUserControl<MethodBrineFilledTrapViewModel> { }

    /// <summary>
    /// Interaction logic for MethodBrineFilledTrapView.xaml
    /// </summary>
    public partial class MethodBrineFilledTrapView : MethodBrineFilledTrapViewBase
    {
        public MethodBrineFilledTrapView()
        {
            InitializeComponent();

            // The body reads ViewModel.Zone directly, so a view model with a non-null Zone must be
            // assigned before the view activates.
            this.WhenActivated(disposables =>
            {
                // Bind ViewModel
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Observable.Return emits the config value read at activation only; later config
                // changes reach this view only after it is reactivated.
                var valuePresentation = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                var expectedValuePercentileXPosition = Observable.Return(ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption);

                // Set once per activation from the prospect's units, so a later Zone swap keeps
                // the old unit text until reactivation.
                CO2DensityInput.UnitText = $"({ViewModel.Zone.Prospect.Config.ProspectUnits.CO2UnitString_CO2DensityStr})";
                // The zone stream re-targets the binding whenever ViewModel.Zone changes. Values
                // display with "N2" formatting through NumericConverter in both directions, and
                // the validator accepts only values of 0 or more.
                this
                        .BindProbabilisticInput("CO2.CO2Density",
                                                ViewModel,
                                                vm => vm.Zone.Yield.CO2Yield.CO2DensitySample,
                                                v => v.CO2DensityInput,
                                                this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => zone.To(z => z.Yield.CO2Yield.CO2DensitySample)),
                                                blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                                                conversionHint: "N2",
                                                viewToVmConverterOverride: NumericConverter.Instance,
                                                vmToViewConverterOverride: NumericConverter.Instance,
                                                viewTypeSignal: valuePresentation,
                                                validator: x =>
                                                             x.Initialize()
                                                                .IsGreaterThanOrEqualTo(0)
                                                                .Validate())
                        .DisposeWith(disposables);

                // The lower limit of 0 matches the validator's bound, and the upper limit is left
                // open.
                CO2DensityInput.SetLimits(0, double.PositiveInfinity);

                // Each time StorageEfficiencyVM becomes non-null, a new combo box view model is
                // built for the current Zone. The editor host then gets the same
                // StorageEfficiencyVM instance.
                this.WhenAnyValue(x => x.ViewModel.StorageEfficiencyVM)
                        .WhereNotNull()
                        .Subscribe(_ =>
                        {
                            StorageEfficiencySelectionVMVH.ViewModel = new StorageEfficiencyComboBoxViewModel(ViewModel.Zone);
                            StorageEfficiencyVMVH.ViewModel = ViewModel.StorageEfficiencyVM;
                        }).DisposeWith(disposables);

                // WhenAnyValue emits the current sample on subscription, so a calculation also
                // runs once at activation. ObserveOnDispatcher moves Calculate onto the UI thread.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.CO2DensitySample)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        // Recalculation is skipped while Is_MC_Running is true, so density changes
                        // made during that run do not trigger Calculate here.
                        if (!VolumetricsUiHelpers.Is_MC_Running) ViewModel.Zone.Yield.CO2Yield.Calculate();
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
