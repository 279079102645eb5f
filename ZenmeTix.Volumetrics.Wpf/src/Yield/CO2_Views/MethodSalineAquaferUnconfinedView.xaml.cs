/*
 * Wires the saline aquifer unconfined CO2 yield view to its view model each time the control is
 * activated, with every subscription disposed on deactivation. It points the DataContext at the
 * view model, labels and binds the probabilistic CO2 density input with a non-negative rule, and
 * hands the storage efficiency view models to their hosts. It then watches seven CO2 yield samples
 * on the zone and recalculates the yield on the UI thread whenever one changes, unless a Monte
 * Carlo run is in progress. The activation code needs ViewModel, its Zone and the prospect's
 * config to be set already.
 */
using System;
using System.Windows;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows.Controls;
using System.Reactive.Linq;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Dialogs;
using ZenmeTix.Wpf.Charting;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using MaterialDesignThemes.Wpf;
using ZenmeTix.Extensions;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    /// <summary>
    /// Interaction logic for MethodSalineAquaferUnconfinedView.xaml
    /// </summary>
    public class MethodSalineAquaferUnconfinedViewBase : ReactiveUserControl<global::ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views.MethodSalineAquaferUnconfinedViewModel>
    {
        public MethodSalineAquaferUnconfinedViewBase()
        {
       
        }
    }

    public partial class MethodSalineAquaferUnconfinedView : MethodSalineAquaferUnconfinedViewBase
    {
        public MethodSalineAquaferUnconfinedView()
        {
            // Must run before WhenActivated so that named controls such as CO2DensityInput exist
            // when the activation code touches them.
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Keeps DataContext in step with ViewModel so XAML bindings resolve against the
                // same object the code-behind uses.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Bind our distribution parameter view and limit options.
                IObservable<DistributionParameterViewType> distParamViewType = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                // Observable.Return emits the config value read at activation once, so a later
                // config change only reaches this view on its next activation.
                IObservable<DistributionLimitOptions> limitOptions = Observable.Return(ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption);

                //update the Unit Text of the Probablistic inputs - CO2 Density
                // appending the unit text to CO2DensityInput.UnitText property
                CO2DensityInput.UnitText = "(" + ((ViewModel.Zone.Prospect as IMonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>).Config as IProspectConfig).ProspectUnits.CO2UnitString_CO2DensityStr + ")";
                // The zone observable supplies a fresh CO2 density sample whenever the view
                // model's Zone is replaced, and values are formatted to two decimals and validated
                // as greater than or equal to zero.
                this.BindProbabilisticInput("CO2.CO2Density", ViewModel, vm => vm.Zone.Yield.CO2Yield.CO2DensitySample, v => v.CO2DensityInput, this.WhenAnyValue(v => v.ViewModel.Zone).Select((zone) => zone.To(z => z.Yield.CO2Yield.CO2DensitySample)), ViewModel.DisableProbabalisticInputsUpdate, "N2", NumericConverter.Instance, NumericConverter.Instance, distParamViewType, null, null, x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0d).Validate())
                    .DisposeWith(disposables);
                // CO2 Density
                CO2DensityInput.SetLimits(0, double.PositiveInfinity);

                //Update the Storage Efficiency in a differnet region. 
                this.WhenAnyValue(x => x.ViewModel.StorageEfficiencyVM)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        // A new combo box view model is built from the current Zone each time
                        // StorageEfficiencyVM turns non-null, so both hosts show the same zone.
                        StorageEfficiencySelectionVMVH.ViewModel = new StorageEfficiencyComboBoxViewModel(ViewModel.Zone);
                        StorageEfficiencyVMVH.ViewModel = ViewModel.StorageEfficiencyVM;
                    })
                    .DisposeWith(disposables);

                // Recalculate the CO2 yield when any of the following inputs changes: 
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.CO2DensitySample, x => x.ViewModel.Zone.Yield.CO2Yield.FinalCO2SaturationSample, x => x.ViewModel.Zone.Yield.CO2Yield.InitialOilSaturationSample, 
                    x => x.ViewModel.Zone.Yield.CO2Yield.OilSwellingFactorSample, x => x.ViewModel.Zone.Yield.CO2Yield.FinalBrineCO2ConcentrationSample, x => x.ViewModel.Zone.Yield.CO2Yield.FinalOilCO2ConcentrationSample, x => x.ViewModel.Zone.Yield.CO2Yield.IncrementalOilRecoveryEfficiencySample)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        // WhenAnyValue emits once on subscribe, so this also calculates at
                        // activation, and ObserveOnDispatcher keeps Calculate on the UI thread.
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.Zone.Yield.CO2Yield.Calculate();
                        }
                    })
                    .DisposeWith(disposables);
            });

        }
    }
}
