/*
 * Binds the CO2 porosity input to the zone's yield porosity sample while the view is active,
 * showing it as a percentage limited to 0–100% and validating that range. Whenever the zone
 * changes, the correlation view models are rebuilt and every correlation pair involving the
 * porosity sample is disabled. Whenever the CO2 yield's porosity sample changes, the CO2 yield is
 * recalculated on the dispatcher, unless VolumetricsUiHelpers.Is_MC_Running is set.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using ZenmeTixApp = ZenmeTix.Wpf.ZenmeTixApp;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield
{
    public partial class CO2ReservoirParametersView
    {
        public CO2ReservoirParametersView ()
        {
            InitializeComponent ();

            this.WhenActivated (disposables =>
            {
                this.WhenAnyValue (v => v.ViewModel)
                    .BindTo (this , v => v.DataContext)
                    .DisposeWith (disposables);

                // Values are stored as fractions and shown through PercentageConverter in both
                // directions with the P1 format, so 0.253 displays as about 25.3%; the validator
                // rejects anything outside 0 to 1.
                this.BindProbabilisticInput(
                    "CO2.Porosity",
                    ViewModel,
                    vm => vm.Zone.Yield.PorositySample,
                    v => v.CO2PorosityInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To<double>(zone, z => z.Yield.PorositySample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P1",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    null, 
                    null,
                    null,
                    x => x.Initialize().IsGreaterThanOrEqualTo(0, "Must be ≥ 0%").IsLessThanOrEqualTo(1, "Must be ≤ 100%").Validate()
                ).DisposeWith(disposables);

                // These limits match the validator range of 0 to 1, that is 0% to 100%, and
                // correlation detail is hidden for this input.
                CO2PorosityInput.SetLimits(0, 1);
                CO2PorosityInput.ShouldShowCorrelationDetail = false;

                this.WhenAnyValue(x => x.ViewModel.Zone)
                    .WhereNotNull()
                    .Do(_ =>
                    {
                        CorrelationService.Current.RebuildViewModels(null);
                    })
                    .Do(zone =>
                    {
                        // (re)set the correlation when the case view is built/rebuilt
                        CorrelationService.Current.GetPairsFor(
                                DataPathHelper.To<double>(zone, z => z.Yield.PorositySample),
                                CorrelatedPairDataPathCardinality.Either
                            )
                            .ForEach(x => { x.IsEnabled = false; });
                    })
                    .Subscribe()
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.PorositySample)
                    .ObserveOnDispatcher()
                    .Do(_ => 
                    {
                        // Skips the recalculation while Is_MC_Running is set.
                        if(!VolumetricsUiHelpers.Is_MC_Running){
                            ViewModel.Zone.Yield.CO2Yield.Calculate();
                        }
                    })
                    .Subscribe()
                    .DisposeWith(disposables);
            });
        }
    }
}
