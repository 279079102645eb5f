/*
 * Estimates the low-end (P01) productive area of a zone's area-times-net-pay rock volume by Monte
 * Carlo sampling. Closed area and percent fill are each drawn 10,000 times from their distribution
 * mappings; when a mapping is absent, its single deterministic sample is repeated instead. The two
 * series are multiplied pairwise, and the P01 of the products is written to RockVolume.AreaP01.
 * The constructor wires reactive subscriptions, so assigning either mapping recalculates the
 * value, and a change to a complex trap option rebuilds the complex trap view model. Zone is
 * assigned before RockVolume because RockVolume is read from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using static ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes;
using ZenmeTix.Volumetrics.Models.Volume;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    public class OptionAreaCalculatedViewModel : ReactiveObject, IZoneViewModel
    {
        #region Fields
        
        IZone _Zone;
        AreaXNetPayModel _RockVolume;
        ComplexTrapViewModel _ComplexTrapVM;
        IDistributionMapping _ClosedAreaMap;
        IDistributionMapping _PercentFillMap;

        IObservable<bool> _DisableProbabalisticInputsUpdate;
        
        #endregion
        
        #region Constructors

        public OptionAreaCalculatedViewModel(IZone zone)
        {
            Zone = zone;
            // RockVolume is taken from the zone once, at construction. SetAreaP01 reads its
            // fallback samples from this instance and writes AreaP01 back to it.
            RockVolume = Zone.Volume.AreaXNetPayRockVolume;

            // A new complex trap view model is built only for the ComplexTrap1 and ComplexTrap2 options;
            // for any other option the previous one stays in place.
            this.WhenAnyValue(x => x.Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option)
                .Subscribe(_ =>
                {
                    if (
                        Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option ==
                        RockVolumeOption.ComplexTrap1 ||
                        Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option ==
                        RockVolumeOption.ComplexTrap2
                    )
                    {
                        // The data path points at this zone's ClosedAreaSampleArray, so the
                        // complex trap view model operates on the closed-area sample array.
                        ComplexTrapVM =
                            new ComplexTrapViewModel(
                                Zone,
                                DataPathHelper.To(
                                    Zone,
                                    nameof(Zone.Volume),
                                    nameof(Zone.Volume.AreaXNetPayRockVolume),
                                    nameof(Zone.Volume.AreaXNetPayRockVolume.ClosedAreaSampleArray))
                            );
                    }
                });
            
            // WhenAnyValue emits the current value as soon as it is subscribed, and WhereNotNull
            // drops the initial nulls. Nothing is therefore calculated until a mapping is
            // assigned, and each assignment recalculates using whichever maps are present at that
            // moment.
            this.WhenAnyValue(x => x.ClosedAreaMap).WhereNotNull()
                .Subscribe(_ => SetAreaP01());
            
            this.WhenAnyValue(x => x.PercentFillMap).WhereNotNull()
                .Subscribe(_ => SetAreaP01());
        }
        
        #endregion

        /// <summary>
        /// Leaves AreaP01 unchanged when both maps are null or when a distribution cannot be
        /// created. For example, with no closed-area map, a ClosedAreaSample of 500 and a mapped
        /// fill distribution, every product is 500 times a fill sample, so AreaP01 becomes 500
        /// times the fill's P01.
        /// </summary>
        public void SetAreaP01()
        {
            if (ClosedAreaMap == null && PercentFillMap == null)
            {
                return;
            }
            
            // A fixed seed gives identical samples for identical mappings, so repeated
            // recalculation does not make AreaP01 jitter.
            var random = new SystemRandomSource(24601);

            var closedAreaSamples = new double[10_000];
            var percentFillSamples = new double[10_000];

            if (ClosedAreaMap != null)
            {
                var ClosedAreaArrayDistn = ZenmeTix.MonteCarlo.DistributionFactory.Default.CreateDistribution(
                    ClosedAreaMap.Parameters, random);

                // A null distribution from the factory stops the calculation, so the previous
                // AreaP01 is kept.
                if (ClosedAreaArrayDistn == null)
                {
                    return;
                }
                
                (ClosedAreaArrayDistn as IContinuousDistribution).Samples(closedAreaSamples);
            }
            else
            {
                closedAreaSamples = new double[10_000];
                
                // Every slot gets the same deterministic value, so a missing mapping acts as a
                // constant factor in the product loop.
                for (var i = 0; i < 10_000; i++)
                {
                    closedAreaSamples[i] = RockVolume.ClosedAreaSample;
                }
            }
            
            // The generator is reseeded from the current stream so the fill samples are drawn
            // independently of the area samples while staying repeatable between calls.
            random = new SystemRandomSource(random.Next());
            if (PercentFillMap != null)
            {
                var percentFillArrayDistn = ZenmeTix.MonteCarlo.DistributionFactory.Default.CreateDistribution(
                    PercentFillMap.Parameters, random);
                if (percentFillArrayDistn == null)
                {
                    return;
                }
                
                (percentFillArrayDistn as IContinuousDistribution).Samples(percentFillSamples);
            }
            else
            {
                percentFillSamples = new double[10_000];
                
                for (var i = 0; i < 10_000; i++)
                {
                    percentFillSamples[i] = RockVolume.PercentFillSample;
                }
            }
            
            var areaProductSums = new List<double>();

            for (int i = 0; i < 10_000; i++)
            {
                // The i-th area sample is paired with the i-th fill sample. Both arrays hold
                // exactly 10,000 entries, which keeps the indexes in range.
                areaProductSums.Add(closedAreaSamples[i] * percentFillSamples[i]);
            }
                
            var statistics = areaProductSums.ToArray().GetStatistics();

            // Only the P01 statistic of the products is kept; other statistics are discarded.
            RockVolume.AreaP01 = statistics.P01;
        }

        #region Properties

        public IZone Zone
        {
            get => _Zone;
            set => this.RaiseAndSetIfChanged(ref _Zone, value);
        }

        public AreaXNetPayModel RockVolume
        {
            get => _RockVolume;
            set => this.RaiseAndSetIfChanged(ref _RockVolume, value);
        }

        public ComplexTrapViewModel ComplexTrapVM
        {
            get => _ComplexTrapVM;
            set => this.RaiseAndSetIfChanged(ref _ComplexTrapVM, value);
        }
        
        public IDistributionMapping ClosedAreaMap
        {
            get => _ClosedAreaMap;
            set => this.RaiseAndSetIfChanged(ref _ClosedAreaMap, value);
        }
        
        public IDistributionMapping PercentFillMap
        {
            get => _PercentFillMap;
            set => this.RaiseAndSetIfChanged(ref _PercentFillMap, value);
        }

        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get => _DisableProbabalisticInputsUpdate;
            set => this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value);
        }
        
        #endregion
                
    }
}
