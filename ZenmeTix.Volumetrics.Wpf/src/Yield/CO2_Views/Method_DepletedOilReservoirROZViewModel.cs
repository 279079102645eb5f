/*
 * View model for the depleted oil reservoir residual oil zone CO2 method, holding the zone and its
 * volumetric and displacement efficiency sub-view-model. Whenever Zone holds a non-null value,
 * including the one set in the constructor, it looks up the prospect's correlations that touch
 * this zone in three categories, Yield, ReservoirProperties and CO2, and switches off each one
 * found through the correlation service. The data path handed to the service comes from the first
 * definition's primary parameter pattern filled with the zone's Guid.
 */
using ReactiveUI;
using System;
using ZenmeTix.MonteCarlo;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Extensions;
using System.Reactive;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public class Method_DepletedOilReservoirROZViewModel : ICO2InjectionViewModel
    {
        public Method_DepletedOilReservoirROZViewModel(IZone zone)
        {
            // Zone is assigned before the subscription below, and since WhenAnyValue emits the
            // current value on subscribe, deactivation runs immediately for this zone.
            Zone = zone;

            // Created from the constructor's zone only and not rebuilt when Zone changes.
            VolumetricAndDisplacementEfficiencyVM = new VolumetricAndDisplacementEfficiencyViewModel(zone);

            // Deactivate the correlation families of the zone's inputs
           var whenZoneChanges = this.WhenAnyValue(x => x.Zone)
                .WhereNotNull()             // Only select a zone
                .Subscribe(_ =>
                {
                    // Both filters use substring matches: a correlation qualifies if any
                    // parameter's data path contains the zone's Guid text and any parameter's code
                    // name contains the category word, so one correlation can qualify for more
                    // than one category. The "as" cast gives null for any other type, which skips
                    // its block.
                    var yieldCorrelation = Zone.Prospect.Correlations
                        .Where(y => y.Parameters.Any(dp => dp.DataPath.Contains(Zone.Guid.ToString())))
                        .Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("Yield")))
                        .FirstOrDefault() as Correlation;
                    var reservoirPropertyCorrelation = Zone.Prospect.Correlations
                        .Where(y => y.Parameters.Any(dp => dp.DataPath.Contains(Zone.Guid.ToString())))
                        .Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("ReservoirProperties")))
                        .FirstOrDefault() as Correlation;
                    var co2Correlation = Zone.Prospect.Correlations
                        .Where(y => y.Parameters.Any(dp => dp.DataPath.Contains(Zone.Guid.ToString())))
                        .Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("CO2")))
                        .FirstOrDefault() as Correlation;

                    // The Count check keeps First from throwing on a correlation with no
                    // definitions, and only that first definition's primary parameter decides the
                    // data path.
                    if (yieldCorrelation != null && yieldCorrelation.Definitions.Count > 0)
                    {
                        //get the primary parameter
                        var firstParamInfo = ParameterService.Current.TryGetInfo(yieldCorrelation.Definitions.First().Primary);

                        //form the datapath
                        var dataPath = string.Format(firstParamInfo.Item2.DataPathPattern, Zone.Guid.ToString());
                        // If the pattern holds a {0} placeholder it becomes the zone's Guid text,
                        // so the family is addressed for this zone alone.
                        CorrelationService.Current.DeactivateFamily(dataPath);
                    }

                    // Same steps as the yield block, applied to the reservoir properties
                    // correlation.
                    if (reservoirPropertyCorrelation != null && reservoirPropertyCorrelation.Definitions.Count > 0)
                    {
                        //get the primary parameter
                        var firstParamInfo = ParameterService.Current.TryGetInfo(reservoirPropertyCorrelation.Definitions.First().Primary);

                        //form the datapath
                        var dataPath = string.Format(firstParamInfo.Item2.DataPathPattern, Zone.Guid.ToString());
                        CorrelationService.Current.DeactivateFamily(dataPath);
                    }

                    // Same steps again for the CO2 correlation, which makes at most three
                    // DeactivateFamily calls per zone change.
                    if (co2Correlation != null && co2Correlation.Definitions.Count > 0)
                    {
                        //get the primary parameter
                        var firstParamInfo = ParameterService.Current.TryGetInfo(co2Correlation.Definitions.First().Primary);

                        //form the datapath
                        var dataPath = string.Format(firstParamInfo.Item2.DataPathPattern, Zone.Guid.ToString());
                        CorrelationService.Current.DeactivateFamily(dataPath);
                    }
                });
        }

        /// <summary>
        /// Left unset by this class, so it stays null until assigned from outside.
        /// </summary>
        IObservable<bool> _DisableProbabalisticInputsUpdate;
        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get { return _DisableProbabalisticInputsUpdate; }
            set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
        }

        IZone _Zone = default;
        public IZone Zone
        {
            get { return _Zone; }
            set { this.RaiseAndSetIfChanged(ref _Zone, value); }
        }

        VolumetricAndDisplacementEfficiencyViewModel _VolumetricAndDisplacementEfficiencyVMVM;
        public VolumetricAndDisplacementEfficiencyViewModel VolumetricAndDisplacementEfficiencyVM
        {
            get { return _VolumetricAndDisplacementEfficiencyVMVM; }
            set { this.RaiseAndSetIfChanged(ref _VolumetricAndDisplacementEfficiencyVMVM, value); }
        }
    }
}
