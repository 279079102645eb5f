/*
 * Runs one Monte Carlo trial of a prospect per call and keeps count of the trials. NumberOfTrials
 * fills a pool of pseudo trial numbers, and each CalculateProspect call removes one at random. It
 * then asks ChanceCalculator for the zone success combination of CurrentTrial, writes random rolls
 * from the generator factories onto each valid, active zone, and summarizes zone and prospect
 * results through ProspectCalculator. Calculate wraps this by running the Setup hook first and
 * storing the result on the prospect. TrialNumberRnd and the pool must be set before the first
 * trial.
 */
namespace ZenmeTix.Volumetrics
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using ZenmeTix.Extensions;
    using ZenmeTix.Helpers;
    using ZenmeTix.MonteCarlo;
    using ZenmeTix.Random;
    using ZenmeTix.Utility;
    using ZenmeTix.Volumetrics.Models;
    using Volume = ZenmeTix.Volumetrics.Models.Volume;
    using Newtonsoft.Json;
    using Serilog;

    public class Calculator : INotifyPropertyChanged
    {
        /// <summary>The _prospect field.</summary>
        private IProspect _Prospect;

        /// <summary>
        /// Built eagerly, so a new Calculator has a chance calculator before any assignment; the
        /// setter hands RaisePropertyChanged to MutateAndNotify for change notification.
        /// </summary>
        private ChanceCalculator _ChanceCalculator = new ChanceCalculator();

        public ChanceCalculator ChanceCalculator
        {
            get
            {
                return _ChanceCalculator;
            }

            set
            {
                this.MutateAndNotify(ref _ChanceCalculator, value, RaisePropertyChanged, nameof(ChanceCalculator));
            }
        }

        /// <summary>
        /// Backing field for NumberOfTrials; writing it directly skips the rebuild of TrialNumbers,
        /// so the two can then disagree.
        /// </summary>
        public int _NumberOfTrials;

        /// <summary>
        /// Picks which entry of TrialNumbers each trial takes; it has no default, so it must be
        /// assigned before CalculateProspect runs.
        /// </summary>
        public Random TrialNumberRnd;

        public Func<IZone, Random> SharedChanceGeneratorFactory { get; set; }

        public Func<IZone, Random> ComplexTrapChanceGeneratorFactory { get; set; }

        public Func<IZone, Random> OverlappingContactsGeneratorFactory { get; set; }

        public Func<IZone, Random> ZoneChanceGeneratorFactory { get; set; }

        public JsonSerializerSettings SerializerSettings { get; set; }

        public IProspect Prospect
        {
            get
            {
                return _Prospect;
            }

            set
            {
                // Assigning a prospect also swaps Products to that prospect's product list,
                // keeping the two in step; CalculateProspect relies on this when it is handed a
                // prospect.
                _Prospect = value;
                Products = _Prospect.Data.Products;
            }
        }

        public IProductList Products { get; set; }

        public int CurrentTrial { get; set; }

        public int NumberOfSuccessfulTrials { get; set; }

        public int NumberOfTrials
        {
            get
            {
                return _NumberOfTrials;
            }

            set
            {
                _NumberOfTrials = value;
                // Rebuilds the pool as 1 through value: setting 3 gives [1, 2, 3], and a value of
                // 0 or less leaves it empty. Clearing first drops any numbers left over from an
                // earlier run.
                TrialNumbers.Clear();
                for (int i = 1; i < value + 1; ++i)
                {
                    TrialNumbers.Add(i);
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Each read returns a delegate that raises PropertyChanged with this as sender, looking up
        /// subscribers when it is invoked rather than when the delegate is read.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged =>
            args => PropertyChanged?.Invoke(this, args);

        public Action<Calculator>? Setup { get; set; }

        public Action<Calculator>? Finish { get; set; }

        public IProspect Calculate()
        {
            // Setup runs before the null check, so a Setup hook may be the one that assigns
            // Prospect.
            Setup?.Invoke(this);
            Ensure.ArgumentNotNull(Prospect, nameof(Prospect));
            // The summary returned by CalculateProspect is stored on the prospect, and that same
            // prospect object is returned.
            Prospect.Results = CalculateProspect(Prospect);

            return Prospect;
        }

        /// <summary>
        /// Pool of pseudo trial numbers not yet handed out; the NumberOfTrials setter fills it, and
        /// each CalculateProspect call takes out one entry.
        /// </summary>
        public List<int> TrialNumbers = new();

        public ProspectResult CalculateProspect(IProspect? prospect = null)
        {
            // A prospect passed in replaces the current one through the setter, so Products
            // follows it; otherwise the stored prospect is used.
            if (prospect is not null)
            {
                Prospect = prospect;
            }
            else
            {
                Ensure.ArgumentNotNull(Prospect, nameof(Prospect));
                prospect = Prospect;
            }

            var result = new ProspectResult(Prospect);
            var rndMax = TrialNumbers.Count;
            // Random.Next has an exclusive upper bound, so this gives an index from 0 to Count-1.
            // With pool [1, 2, 3] and offset 1, this trial gets number 2 and the pool becomes [1,
            // 3], so numbers are drawn without repeats. An empty pool gives Next(0, 0) = 0, and
            // the index lookup then throws.
            int offset = TrialNumberRnd.Next(0, rndMax);
            var pseudoTrialNo = TrialNumbers[offset];
            TrialNumbers.RemoveAt(offset);

            result.PseudoTrialNumber = pseudoTrialNo;
            // The number is taken before validation, so a failing prospect still uses one up. In
            // that case CurrentTrial is not advanced, and the result comes back without zone
            // results or a summary.
            var validationResults = prospect.Data.Validate();
            if (validationResults == ValidationResult.Failure)
            {
                return result;
            }

            // The combination for the current trial counter decides both the prospect-wide
            // geologic outcome and, inside SetupZoneCalculations, each zone's own outcome.
            var zoneCombination = ChanceCalculator.GetNext(CurrentTrial);
            result.ZoneCombination = zoneCombination;
            result.GeologicOutcome.IsSuccessful = zoneCombination.IsSharedSuccess;
            // Only zones that are both valid and active produce results; the others get no
            // ZoneResult.
            foreach (var zone in prospect.Data.Zones.Where(z => z.IsValid && z.IsActive))
            {
                var zoneResult =
                    ProspectCalculator.CalculateZoneSummaryResults(
                        SetupZoneCalculations(
                            zone,
                            ComplexTrapChanceGeneratorFactory,
                            OverlappingContactsGeneratorFactory,
                            ZoneChanceGeneratorFactory,
                            zoneCombination),
                        prospect.Config);
                // Every zone result of this trial carries the same pseudo trial number as the
                // prospect result.
                zoneResult.PseudoTrialNumber = result.PseudoTrialNumber;
                result.ZoneResults.Add(zoneResult);
            }

            // Advanced only after a trial that passed validation.
            CurrentTrial++;

            return ProspectCalculator.CalculateProspectSummary(result, prospect);
        }

        public ZoneResult SetupZoneCalculations(
            IZone zone,
            Func<IZone, Random> complexTrapChanceGeneratorFactory,
            Func<IZone, Random> overlappingContactsChanceFactory,
            Func<IZone, Random> zoneChanceFactory,
            ZoneCombination zoneCombination)
        {
            var result = new ZoneResult(zone);

            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AreaXNet)
            {
                // Ceiling rounds a fractional pay-zone count up, so 2.3 pay zones gives arrays of
                // length 3, one slot per pay zone.
                var paycount =
                    ZenmeTixConvert.ToInt(Math.Ceiling(zone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesLarge), int.MinValue);

                result.ProductiveAreaArray = new double[paycount];
                result.PercentFillArray = new double[paycount];
                result.ClosedAreaArray = new double[paycount];
                result.ColumnHeightArray = new double[paycount];
                result.GrossIntervalArray = new double[paycount];
                result.NetToGrossArray = new double[paycount];
                result.CrestalDepthArray = new double[paycount];
                result.NetPayArray = new double[paycount];
                result.MaximumSpillPointArray = new double[paycount];
                result.GeometricCorrectionFactorArray = new double[paycount];
                result.AverageNetThicknessArray = new double[paycount];
                result.GrossPayArray = new double[paycount];
                result.AvgGrossPayArray = new double[paycount];
                result.OilWaterContactArray = new double[paycount];
                result.GasWaterContactArray = new double[paycount];
                result.GasOilContactArray = new double[paycount];
                result.GrossReservoirArray = new double[paycount];
                result.NetToGrossArray = new double[paycount];
            }

            // One shared generator stands in for any factory passed as null, so the calls below
            // can use the factories without null checks.
            var complexTrapChance = new ConstantValue(1);
            complexTrapChanceGeneratorFactory = complexTrapChanceGeneratorFactory ?? (x => complexTrapChance);
            overlappingContactsChanceFactory = overlappingContactsChanceFactory ?? (x => complexTrapChance);
            zoneChanceFactory = zoneChanceFactory ?? (x => complexTrapChance);

            // The zone is matched to its entry in the combination by Uid, and that entry's success
            // flag becomes the zone's geologic outcome.
            var zoneProb = zoneCombination.ZoneChances.Where(x => x.Uid == zone.Uid).FirstOrDefault();
            result.GeologicOutcome = new ChanceResult() { IsSuccessful = zoneProb.isSuccesful };

            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.NetRockVolume)
            {
                // Only the branch matching the zone's evaluation method sets a roll. The rolls are
                // written onto the zone's volume model, not onto the result, so the zone object
                // itself carries this trial's rolls, and each trial overwrites them.
                zone.Volume.NetRockVolume.ComplexTrap.ComplexTrapChanceRoll =
                    complexTrapChanceGeneratorFactory(zone).NextDouble();
            }

            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AreaXNet)
            {
                zone.Volume.AreaXNetPayRockVolume.ComplexTrap.ComplexTrapChanceRoll =
                    complexTrapChanceGeneratorFactory(zone).NextDouble();
            }

            // The AvD methods receive the complex-trap and overlapping-contacts rolls.
            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopDepth
                 || zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopAndBaseDepth
                 || zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDGRV)
            {
                zone.Volume.AvDRockVolume.ComplexTrap.ComplexTrapChanceRoll =
                    complexTrapChanceGeneratorFactory(zone).NextDouble();
                zone.Volume.AvDRockVolume.OverlappingContactsRoll =
                    overlappingContactsChanceFactory(zone).NextDouble();
            }

            // The result carries the geologic outcome and, for AreaXNet, arrays that are sized but
            // not filled here.
            return result;
        }
    }
}
