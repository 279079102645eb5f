/*
 * Computes success probabilities for a prospect's active zones by enumerating every
 * success/failure combination of the zones whose geologic chance is not 1. Each combination is
 * weighted by the zone chances and, outside FullyIndependent mode, by a shared chance derived from
 * component dependence values. CreateZoneCombinations connects a published observable whose
 * subscription runs BuildTruthTable. That build recalculates the dependence-adjusted zone chances,
 * fills ZoneCombinationProbabilities, writes aggregate chances onto stratigraphic levels, segments
 * and wells, and sets the prospect aggregate chance from AnalyticPg. Progress counts go both to
 * the connected observer and to StateChanged, and UpdateTrialList then expands the sorted
 * combinations into the per-trial list that GetNext reads.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using System.Collections.ObjectModel;
using ZenmeTix.Volumetrics.Models;
using static ZenmeTix.Volumetrics.Models.Options.ProductTypes;
using ZenmeTix.Extensions;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive;
using ZenmeTix.Wpf;
using ZenmeTix.Volumetrics.Models.Options;
using System.Reactive.Disposables;
using System.IO;

namespace ZenmeTix.Volumetrics
{
    /// <summary>
    /// Holds one prospect's combination state between calls; Prospect must be set before any build,
    /// since every calculation reads Prospect.Data.
    /// </summary>
    public class ChanceCalculator : INotifyPropertyChanged
    {
        private IProspect _Prospect;
        private bool _IsInitialized;
        private long _ZonesCompleted;
        /// <summary>
        /// Each combination that is not a gambler's ruin is repeated about
        /// NormalizedCombinationProbability times the trial count, so index t selects the
        /// combination for trial t; only UpdateTrialList fills it.
        /// </summary>
        private List<ZoneCombination> TrialCombinations = new List<ZoneCombination>();
        /// <summary>
        /// Kept in descending order of NormalizedCombinationProbability by
        /// InsertZoneCombinationSorted; after a build, the last entry is the zone-less combination
        /// carrying the remaining failure probability, appended outside that order.
        /// </summary>
        public ObservableCollection<ZoneCombination> ZoneCombinationProbabilities = new ObservableCollection<ZoneCombination>();
        /// <summary>
        /// Connection from the last build; it starts as Disposable.Empty, so the first Dispose in
        /// createZoneCombinations does nothing.
        /// </summary>
        private IDisposable observableDisposable = Disposable.Empty;
        /// <summary>
        /// Published in the constructor; each Connect subscribes the source once, which runs
        /// BuildTruthTable with the publishing subject as its observer.
        /// </summary>
        private readonly IConnectableObservable<long> _SimulationState;

        /// <summary>
        /// Created on first use; as a BehaviorSubject seeded with 0, it hands late subscribers of
        /// StateChanged the latest progress count.
        /// </summary>
        protected Lazy<ISubject<long>> _StateChanged = new Lazy<ISubject<long>>(() => new BehaviorSubject<long>(0));

        public ChanceCalculator() {
            this._SimulationState = Observable.Create<long>(
                       observer => this.BuildTruthTable(observer)
                    ).Publish();

        }

        #region Public methods
        /// <summary>
        /// Public wrapper that always returns true.
        /// </summary>
        public bool CreateZoneCombinations()
        {
            return this.createZoneCombinations();
        }

        private bool createZoneCombinations()
        {
            // Ending the previous connection before reconnecting keeps a single live connection;
            // the build runs during Connect, and IsInitialized turns true only after that.
            this.observableDisposable.Dispose();
            this.observableDisposable = this._SimulationState.Connect();
            this.IsInitialized = true;
            return true;
        }

        /// <summary>
        /// Serves as the subscribe function of _SimulationState. The observer may be null because
        /// progress is pushed with a null-conditional call. No OnCompleted is sent, and the
        /// returned Disposable.Empty leaves nothing for disposal to cancel.
        /// </summary>
        public IDisposable BuildTruthTable(IObserver<long> o = null) {
            this.IsInitialized = false;
            // Must run before the enumeration: it refreshes ComponentImpliedSharedChance,
            // ComponentDependenceResults and each zone's ZoneVariableChanceDependence, which the
            // combination scoring and AnalyticPg read.
            ChanceCalculator.RecalculateComponentImpliedChances(this.Prospect);
            this._buildTruthTable(o);
            return Disposable.Empty;
        }

        private void _buildTruthTable(IObserver<long> o)
        {
            this.GenerateCombinations(o);
            // AnalyticPg is read after GenerateCombinations, so it sees the zone dependence values
            // that GetAggregatePg rewrote.
            this.Prospect.Data.ProspectAggregateChance =  this.AnalyticPg;

        }

        public ZoneCombination GetNext(int trial)
        {
            // Throws ArgumentOutOfRangeException unless UpdateTrialList has produced more than
            // trial entries; the list may hold more entries than the number of trials requested.
            return TrialCombinations[trial];
        }

        /// <summary>
        /// Rebuilds TrialCombinations in up to three passes so it holds at least numberOfTrials
        /// entries. With no combinations it returns early and leaves any earlier list in place.
        /// </summary>
        public void UpdateTrialList(int numberOfTrials)
        {
            if (ZoneCombinationProbabilities.Count == 0) return;
            TrialCombinations.Clear();

            foreach (ZoneCombination z in ZoneCombinationProbabilities)
            {
                // Gambler's-ruin combinations never get trial slots.
                if (!z.IsGamblersRuin)
                {
                    // Math.Round defaults to banker's rounding here, so 2.5 becomes 2 and 0.5
                    // becomes 0.
                    int count = (int)Math.Round(z.NormalizedCombinationProbability * numberOfTrials, 0);

                    for (int i = 0; i < count; i++)
                    {
                        TrialCombinations.Add(z);
                    }
                }
            }

            // This second pass runs when rounding left the list short, and rounds up fractions
            // above 0.4. With 4 trials and normalized chances 0.625, 0.125 and 0.25, the first
            // pass gives 2 + 0 + 1 = 3 and this pass gives 3 + 1 + 1 = 5, so the list can end
            // longer than the trial count.
            if (TrialCombinations.Count < numberOfTrials)
            {
                TrialCombinations.Clear();
                foreach (ZoneCombination z in ZoneCombinationProbabilities)
                {
                    if (!z.IsGamblersRuin)
                    {
                        double cut = z.NormalizedCombinationProbability * numberOfTrials;

                        int count = 0;
                        if ((cut - Math.Truncate(cut)) > .4)
                        {
                            count = (int)Math.Ceiling(z.NormalizedCombinationProbability * numberOfTrials);
                        }
                        else
                        {
                            count = (int)Math.Round(z.NormalizedCombinationProbability * numberOfTrials, 0);
                        }

                        for (int i = 0; i < count; i++)
                        {
                            TrialCombinations.Add(z);
                        }
                    }
                }
            }

            // Any remaining shortfall is filled by repeating the first entry, which is the
            // highest-ranked combination that received a nonzero count.
            if (TrialCombinations.Count < numberOfTrials)
            {
                int buffer = numberOfTrials - TrialCombinations.Count;

                for (int i = 0; i < buffer; i++)
                {
                    // An empty list stays empty, leaving GetNext nothing to return.
                    if (TrialCombinations.Count > 0)
                    {
                        TrialCombinations.Add(TrialCombinations[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Closed-form prospect chance: one minus the chance that every active zone fails, times
        /// the shared chance outside FullyIndependent mode. Two independent zones at 0.5 and 0.2
        /// give 1 − 0.5 × 0.8 = 0.6.
        /// </summary>
        public double AnalyticPg
        {
            get
            {
                try
                {
                    // True in FullyIndependent mode, which selects raw geologic chances (1 when
                    // absent) and a shared factor of 1; the other modes use each zone's
                    // dependence-adjusted chance and ComponentImpliedSharedChance.
                    bool doDependence = (Prospect.Data.ProspectChanceDependence == ChanceDependence.FullyIndependent);

                    double independencePgFailure = 1;
                    var ZoneList = Prospect.Data.Zones.Where(x => x.IsActive);
                    foreach (IZone o in ZoneList)
                    {
                        double ZoneChance = 0;
                        if (doDependence)
                        {
                            ZoneChance = o.Chances.GeologicChance?.Chance ?? 1;
                        }
                        else
                        {
                            ZoneChance = o.Chances.ZoneVariableChanceDependence;
                        }
                        // With no active zones the product stays 1, and the result is 0.
                        independencePgFailure *= 1 - ZoneChance;
                    }
                    double sharedChance = doDependence ? 1 : Prospect.Data.ComponentImpliedSharedChance;

                    return sharedChance * (1 - independencePgFailure);
                }
                catch
                {
                    // Any exception during the calculation yields 1 instead of propagating.
                    return 1;
                }
            }
        }

        /// <summary>
        /// The extra trials needed for numOfTrials to be the AnalyticPg share of the total: 60
        /// trials at 0.6 give 100 − 60 = 40. The cast truncates any fraction.
        /// </summary>
        public int GetAnalyticNumberOfGamblersRuin(int numOfTrials)
        {
            return (int)((numOfTrials / AnalyticPg) - numOfTrials);
        }
        /// <summary>
        /// Set by GenerateCombinations to one minus the sum of all enumerated combination
        /// probabilities.
        /// </summary>
        public double SharedFailurePercent { get; set; }
        #endregion

        #region Public properties
        public IProspect Prospect

        {
            get { return _Prospect; }
            set
            {
                _Prospect = value;
            }
        }

        /// <summary>
        /// Enumerates all 2^k subsets of the k uncertain active zones. It reads
        /// GeologicChance.Chance directly, so every active zone needs a geologic chance here.
        /// </summary>
        public void GenerateCombinations(IObserver<long> observer)
        {
            this.ZoneCombinationProbabilities.Clear();
            this.ZonesCombosCompleted = 0;
            var ZoneList = Prospect.Data.Zones.Where(z => z.IsActive).ToList();

            // Zones which have only 100% chance, these Zones are in every combination.
            var LargerProbablityZones = ZoneList.Where(x => x.IsActive).Where(z => (z.Chances.GeologicChance.Chance == 1.0)).ToList();
            // Zones are split on exact equality with 1.0; only the uncertain ones are enumerated,
            // and each one doubles the work.
            var uncertainZones = ZoneList.Where(x => x.IsActive).Where(z => !(z.Chances.GeologicChance.Chance == 1.0)).ToList();

            // The list of the Zones which will be in every combination
            var zonesInEveryCombination = new List<Guid>(LargerProbablityZones.Where(z => true)
                                                        .Select(z => z.Uid));


            // The complete truth table
            var truthTable = new List<List<Guid>>();
            // A clear bit j of i means uncertain zone j succeeds, so i = 0 is all-success and the
            // last i is all-failure. With uncertain zones A and B: 0 gives {A, B}, 1 gives {B}, 2
            // gives {A} and 3 gives {}.
            for (int i = 0; i < (1 << uncertainZones.Count); i++)
            {
                var combination = new List<Guid>();

                // Which Zones are going to be in this combination
                for (int j = 0; j < uncertainZones.Count(); j++)
                {
                    if ((i & (1 << j)) == 0)
                    {
                        combination.Add(uncertainZones[j].Uid);
                    }
                }

                // Add the Zones which will be in every combination
                combination.AddRange(zonesInEveryCombination);

                // Scores the combination and stores it in the sorted collection; the bare Guid
                // list is kept in truthTable for the aggregate passes below.
                CalculateAndInsertZoneCombination(combination);
                truthTable.Add(combination);
                this.ZonesCombosCompleted++;
                // Progress is sent every 500 combinations rather than after each one.
                if (this.ZonesCombosCompleted % 500 == 0)
                {
                    this.MutateStateAndNotify(observer, this.ZonesCombosCompleted);
                }
            }

            // In FullyIndependent mode the certain zones contribute a factor of 1 and every
            // outcome of the uncertain zones is enumerated, so the sum is 1 up to rounding and
            // this value is near zero; in the other modes it carries the shared failure.
            var combinationsFailureChance = 1 - ZoneCombinationProbabilities.Sum(x => x.CombinationProbability);
            SharedFailurePercent = combinationsFailureChance;

            // Appended at the end, outside the sorted order, as a combination with no zones.
            this.ZoneCombinationProbabilities.Add(new ZoneCombination(new List<ZoneAndChance>(), combinationsFailureChance, 0, false));
            // The final reported count is one less than the number of enumerated combinations.
            this.ZonesCombosCompleted--;
            this.MutateStateAndNotify(observer, this.ZonesCombosCompleted);

            // Each aggregate reuses the same truth table. GetAggregatePg writes its result to the
            // model's AggregateChance and, in the dependent modes, also rewrites zone dependence
            // values.
            foreach (var level in Prospect.Data.StratigraphicLevels)
            {
                this.GetAggregatePg(level, truthTable);
            }
            

            foreach (var seg in Prospect.Data.ProspectSegments)
            {
                this.GetAggregatePg(seg, truthTable);
            }

            foreach (var well in Prospect.Data.Wells)
            {
                this.GetAggregatePg(well, truthTable);
            }
        }

        /// <summary>
        /// Scores one combination: the shared chance times, for every active zone, its chance when
        /// the zone is in the combination or one minus its chance when it is not. With shared
        /// chance 0.9 and zones A at 0.5 and B at 0.2, {A} scores 0.9 × 0.5 × 0.8 = 0.36.
        /// </summary>
        public void CalculateAndInsertZoneCombination(List<Guid> combination)
        {
            List<ZoneAndChance> zoneChances = new List<ZoneAndChance>();
            double chance = Prospect.Data.ProspectChanceDependence == ChanceDependence.FullyIndependent ? 1.0 : Prospect.Data.ComponentImpliedSharedChance;
            // Captured before the zero check below, so SharedSuccessProbability records the value
            // as first read even when the shared chance is then rebuilt.
            double SharedChanceValue = chance;

                // A zero shared chance is rebuilt as the product of ComponentDependenceResults and
                // written back to the prospect. This never happens in FullyIndependent mode, which
                // starts at 1.0. A null results list leaves the value at 1 because the lifted
                // comparison is false.
                if (chance == 0.0)
                {
                    this.Prospect.Data.ComponentImpliedSharedChance = 1;
                    for (int i = 0; i < this.Prospect.Data.ComponentDependenceResults?.Count; i++)
                    {
                        this.Prospect.Data.ComponentImpliedSharedChance = Prospect.Data.ComponentImpliedSharedChance * this.Prospect.Data.ComponentDependenceResults[i];
                    }
                    chance = this.Prospect.Data.ComponentImpliedSharedChance;
                }

                // Calculate the combination chance of this current combination
                foreach (IZone z in Prospect.Data.Zones.Where(x => x.IsActive))
                {
                ZoneAndChance zoneChance = new ZoneAndChance();
                    double geochance = 0.0;
                    if (Prospect.Data.ProspectChanceDependence == ChanceDependence.FullyIndependent)
                    {
                        geochance = z.Chances.GeologicChance?.Chance ?? 1;
                    }
                    else
                    { 
                        geochance = z.Chances.ZoneVariableChanceDependence;
                    }


                    if (combination.Contains(z.Uid))
                    {
                        chance *= geochance;
                        zoneChance.Uid = z.Uid;
                        zoneChance.isSuccesful = true;
                        zoneChance.GeologicChance = geochance;
                    }
                    else
                    {
                        chance *= 1 - geochance;
                        zoneChance.Uid = z.Uid;
                        zoneChance.isSuccesful = false;
                        zoneChance.GeologicChance = 1 - geochance;
                    }
                zoneChances.Add(zoneChance);
            }
                var zoneCombination = new ZoneCombination(zoneChances, chance, 0.0, true);
                zoneCombination.SharedSuccessProbability = SharedChanceValue;
                // Divides by AnalyticPg, which is evaluated again for each combination, so
                // normalized values are shares of the prospect success chance.
                zoneCombination.NormalizedCombinationProbability = zoneCombination.CombinationProbability / AnalyticPg;
                this.InsertZoneCombinationSorted(zoneCombination);
        }

        /// <summary>
        /// Scans linearly and inserts before the first entry with a strictly lower normalized
        /// value, so the collection stays in descending order and equal values keep their arrival
        /// order. Each insert is O(n), which makes a full build quadratic in the number of
        /// combinations.
        /// </summary>
        private void InsertZoneCombinationSorted(ZoneCombination zc)
        {
            for (int i = 0; i < ZoneCombinationProbabilities.Count(); i++) {
                if (zc.NormalizedCombinationProbability > ZoneCombinationProbabilities[i].NormalizedCombinationProbability)
                {
                    ZoneCombinationProbabilities.Insert(i, zc);
                    return;
                }
            }
            ZoneCombinationProbabilities.Add(zc);
        }

        public bool IsInitialized
        {
            get { return _IsInitialized; }
            // Notifies through RaisePropertyChanged; it is false during a build and true after
            // createZoneCombinations connects.
            set { this.MutateAndNotify(ref this._IsInitialized, value, RaisePropertyChanged); }
        }

        /// <summary>
        /// Two to the power of one more than the number of active zones with chance below 1: three
        /// such zones give 16.
        /// </summary>
        public long NumberOfCombinations
        {
            get
            {
                return (long)(System.Math.Pow(2, (Prospect.Data.Zones.Where(x => x.IsActive)
                                           .Where(x => x.Chances.GeologicChance.Chance < 1).Count()) + 1));
            }
        }

        /// <summary>
        /// Two to the power of the number of active zones with chance below 1, minus one: three
        /// such zones give 7.
        /// </summary>
        public long NumberOfCombinationsWithoutSharedFailure
        {
            get
            {
                return (long)(System.Math.Pow(2, ((Prospect.Data.Zones.Where(x => x.IsActive)
                                           .Where(x => x.Chances.GeologicChance.Chance < 1).Count()))) - 1);
            }
        }

        /// <summary>
        /// Progress counter for the current build, reset to 0 at its start and updated through
        /// MutateAndNotify.
        /// </summary>
        public long ZonesCombosCompleted
        {
            get { return _ZonesCompleted; }
            set
            {
                this.MutateAndNotify(ref this._ZonesCompleted, value, this.RaisePropertyChanged);
            }
        }

        /// <summary>
        /// Read-only view over the lazily created subject; subscribing forces its creation.
        /// </summary>
        public IObservable<long> StateChanged { get { return this._StateChanged.Value.AsObservable(); } }
        #endregion

        #region Private methods
        /// <summary>
        /// Sends a progress count to the build's observer, if there is one, and to the StateChanged
        /// subject; derived classes can override it to add their own reporting.
        /// </summary>
        protected virtual void MutateStateAndNotify(IObserver<long> observer, long l)
        {
            observer?.OnNext(l);
            this._StateChanged.LazyOnNext(l);
        }

        #endregion

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds a new delegate on each access that raises PropertyChanged with this instance as
        /// sender, for use by the MutateAndNotify helpers.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            get
            {
                return args => {
                    this.PropertyChanged?.Invoke(this, args);
                };
            }
        }
        #endregion


        /// <summary>
        /// Chance that at least one member zone of the aggregate succeeds, found by rescoring every
        /// truth-table combination and summing those with a successful member. Every zone's factor
        /// stays in each probability, so non-members are summed out. With members {A} and
        /// independent zones A at 0.5 and B at 0.2, {A, B} at 0.1 plus {A} at 0.4 gives 0.5.
        /// </summary>
        private double GetAggregatePg(IAggregateZoneModel aggregateModel, List<List<Guid>> zonesCombinations)
        {
            var zoneMemberCombinations = new List<ZoneCombination>();

            //We iterate through the Zone Combinations and calculate the chance of each
            foreach (List<Guid> combination in zonesCombinations)
            {
                var zoneChances = new List<ZoneAndChance>();
                // Starts from the same shared chance as CalculateAndInsertZoneCombination, but
                // without its rebuild of a zero value.
                double chance = Prospect.Data.ProspectChanceDependence == ChanceDependence.FullyIndependent ? 1.0 : Prospect.Data.ComponentImpliedSharedChance;
                // Calculate the combination chance of this current combination
                foreach (IZone z in Prospect.Data.Zones.Where(x => x.IsActive))
                {
                    ZoneAndChance zoneChance = new ZoneAndChance();
                    double geochance = 0.0;
                    if (Prospect.Data.ProspectChanceDependence == ChanceDependence.FullyIndependent){
                        geochance = z.Chances.GeologicChance?.Chance ?? 1;
                    }
                    else
                    {
                        double denominator = 0;
                        double SharedSuccess = 1;
                        double SharedFailure = 0;
                        // For each component i, the adjusted chance is the zone's component chance
                        // times the shared success chance, divided by 1 −
                        // ComponentDependenceValues[i] × (1 − the highest component-i chance among
                        // active zones). DependenceValue is overwritten on each pass, so the last
                        // component's value remains.
                        if (Prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.VariableConditionalZone)
                        {
                            for (int i = 0; i < z.Chances.GeologicChance.Components.Count; ++i)
                            {
                                denominator = Prospect.Data
                                                        .Zones
                                                        .Where(x => x.IsActive)
                                                        .Select(m => m.Chances.GeologicChance.Components[i].Chance).Max();

                                SharedFailure = 1 - Prospect.Data.ComponentDependenceValues[i] * (1 - denominator);
                                // ExcludeSharedChance replaces the Universal template's component
                                // i chance with 1.
                                SharedSuccess = App.Current.Config.ExcludeSharedChance ? 1 : App.Current.Config.SharedChanceTemplates["Universal"].Components[i].Chance;
                                z.Chances.GeologicChance.Components[i].VariableChanceDependence = (z.Chances.GeologicChance.Components[i].Chance*SharedSuccess) / (SharedFailure);
                                z.Chances.DependenceValue = (z.Chances.GeologicChance.Components[i].Chance * SharedSuccess) / SharedFailure;
                            }
                            // The zone's chance becomes the product of its components' adjusted
                            // chances, assigned only when it differs from the stored value.
                            double zoneChanceVariableChanceDependenceMultiple = 1.0;
                            foreach (AggregateChance<SimpleChance> zoneChanceComponent in z.Chances.GeologicChance.Components)
                            {
                                zoneChanceVariableChanceDependenceMultiple = zoneChanceVariableChanceDependenceMultiple * zoneChanceComponent.VariableChanceDependence;
                            }
                            if (z.Chances.ZoneVariableChanceDependence != zoneChanceVariableChanceDependenceMultiple)
                            {
                                z.Chances.ZoneVariableChanceDependence = zoneChanceVariableChanceDependenceMultiple;
                            }
                        }
                        else if (Prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.VariableConditionalProspect)
                        {
                            // Prospect-level version, using a single denominator built from the
                            // highest zone chance and the prospect DependenceValue. With highest
                            // chance 0.6, DependenceValue 0.5, zone chance 0.3 and shared success
                            // 0.9: 1 − 0.5 × 0.4 = 0.8, and 0.27 / 0.8 = 0.3375.
                            denominator = Prospect.Data
                                                    .Zones
                                                    .Where(x => x.IsActive)
                                                    .Select(m => m.Chances.GeologicChance.Chance)
                                                    .Max();
                            SharedSuccess = App.Current.Config.ExcludeSharedChance ? 1 : App.Current.Config.SharedChanceTemplates["Universal"].Chance;
                            SharedFailure = 1 - Prospect.Data.DependenceValue * (1 - denominator);
                            z.Chances.ZoneVariableChanceDependence = (z.Chances.GeologicChance.Chance*SharedSuccess) / SharedFailure;
                            z.Chances.DependenceValue = SharedFailure;
                        }
                        // In any other dependence mode, the stored ZoneVariableChanceDependence is
                        // used unchanged.
                        geochance = z.Chances.ZoneVariableChanceDependence;
                    }
                    if (combination.Contains(z.Uid))
                    {
                        chance *= geochance;
                        zoneChance.Uid = z.Uid;
                        zoneChance.isSuccesful = true;
                        zoneChance.GeologicChance = geochance;
                    }
                    else
                    {
                        chance *= 1 - geochance;
                        zoneChance.Uid = z.Uid;
                        zoneChance.isSuccesful = false;
                        zoneChance.GeologicChance = 1 - geochance;
                    }

                    //exclude from P(G) calc if zone not member of aggregateModel
                    if (!aggregateModel.ZoneMembers.Contains(z.Guid))
                    {
                        // Only the recorded per-zone factor becomes neutral; the combination's
                        // chance already includes this zone's factor.
                        zoneChance.GeologicChance = 1;
                    }
                    zoneChances.Add(zoneChance);
                }

                // Rounded to five decimals before summing, so very small combination chances can
                // drop to 0.
                chance = Math.Round(chance, 5);
                zoneMemberCombinations.Add(new ZoneCombination(zoneChances, chance, 0, true));
            }

            double chanceSuccess = 0;
            foreach (ZoneCombination combination in zoneMemberCombinations)
            {
                // A combination counts when at least one member zone succeeded in it.
                int successCount = combination.ZoneChances.Where(x => x.isSuccesful && aggregateModel.ZoneMembers.Contains(x.Uid)).Count();
                if (successCount >= 1)
                {
                    chanceSuccess += combination.CombinationProbability;
                }
            }

            // Written to the model as well as returned; the calls in GenerateCombinations use only
            // the written value.
            aggregateModel.AggregateChance = chanceSuccess;

            return chanceSuccess;
        }

        /// <summary>
        /// Recomputes dependence-adjusted zone chances and the prospect's
        /// ComponentImpliedSharedChance from the component dependence values, leaving
        /// FullyIndependent prospects untouched. It writes only through the prospect passed in, and
        /// reads the Universal shared-chance template from the application config.
        /// </summary>
        public static void RecalculateComponentImpliedChances(IProspect prospect)
        {
            //Do not reassign ComponentDependentValues unless the prospect chance dependence is VCP or VCZ
            if (prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.FullyIndependent)
            {
                return;
            }
            // Reset so the component loop below can build the product of the per-component
            // denominators.
            prospect.Data.ComponentImpliedSharedChance = 1;
            bool excludeShared = App.Current.Config.ExcludeSharedChance;
            var SingleParamUniSharedChance = App.Current.Config.SharedChanceTemplates["Universal"];
            if (prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.VariableConditionalZone)
            {
                // Indexes each active zone's components, the template's components and
                // ComponentDependenceResults by i, so each needs at least
                // ComponentDependenceValues.Count entries.
                for (int i = 0; i < prospect.Data.ComponentDependenceValues.Count; i++)
                {
                    double params1 = excludeShared ? 1 : SingleParamUniSharedChance.Components[i].Chance;
                    double denominator1 = 0;
                    double denominator2 = 0;
                    denominator1 = prospect.Data
                                            .Zones
                                            .Where(x => x.IsActive)
                                            .Select(m => m.Chances.GeologicChance.Components[i].Chance).Max();
                    //Compute 1 - DependenceValue_i * (1 - max_zoneMember)
                    denominator2 = 1 - prospect.Data.ComponentDependenceValues[i] * (1 - denominator1);

                    foreach (IZone z in prospect.Data.Zones.Where(x => x.IsActive)){
                        double numerator = 0;
                        if (prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.VariableConditionalZone)
                        {
                            numerator = z.Chances.GeologicChance.Components[i].Chance;
                            // Zone component chance times the shared success chance, divided by
                            // the component denominator; DependenceValue ends up holding the last
                            // component's value.
                            z.Chances.GeologicChance.Components[i].VariableChanceDependence = (numerator * params1) / denominator2;
                            z.Chances.DependenceValue = (numerator * params1) / denominator2;
                        }
                        else if (prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.VariableConditionalProspect)
                        {
                            numerator = z.Chances.GeologicChance.Chance;
                            z.Chances.ZoneVariableChanceDependence = (numerator * params1) / denominator2;
                            z.Chances.DependenceValue = denominator2;
                        }
                    }

                    if (prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.VariableConditionalZone)
                    {
                        // Cached for CalculateAndInsertZoneCombination, which rebuilds a zero
                        // shared chance from these results.
                        prospect.Data.ComponentDependenceResults[i] = denominator2;
                    }

                    // Two components with denominators 0.8 and 0.9 leave a shared chance of 0.72.
                    prospect.Data.ComponentImpliedSharedChance *= denominator2;
                }

                // Once all components are done, each zone's chance becomes the product of its
                // adjusted component chances.
                foreach (IZone z in prospect.Data.Zones.Where(x => x.IsActive))
                {
                    double zoneMultiple = 1.0;
                    foreach (AggregateChance<SimpleChance> zoneChanceComponent in z.Chances.GeologicChance.Components)
                    {
                        zoneMultiple = zoneMultiple * zoneChanceComponent.VariableChanceDependence;
                    }
                    z.Chances.ZoneVariableChanceDependence = zoneMultiple;
                }
            }
            if (prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.VariableConditionalProspect)
            {
                double denominator1 = 0;
                double denominator2 = 0;
                double SharedSuccess = 1;

                denominator1 = prospect.Data
                                            .Zones
                                            .Where(x => x.IsActive)
                                            .Select(m => m.Chances.GeologicChance.Chance)
                                            .Max();
                //Compute 1 - DependenceValue * (1 - max_zoneMember)
                denominator2 = 1 - prospect.Data.DependenceValue * (1 - denominator1);

                // ExcludeSharedChance replaces the template chance with 1.
                SharedSuccess = excludeShared ? 1 : SingleParamUniSharedChance.Chance;

                foreach (IZone z in prospect.Data.Zones.Where(x => x.IsActive))
                {
                    double numerator = 0;
                    numerator = z.Chances.GeologicChance.Chance;
                    // Same formula as the zone-level mode, applied at prospect level; every zone
                    // stores the common denominator as its DependenceValue.
                    z.Chances.ZoneVariableChanceDependence = (numerator * SharedSuccess) / denominator2;
                    z.Chances.DependenceValue = denominator2;

                }
                // This is the simplest case of the component implied chance, but it has to be set after the ZoneChDep
                prospect.Data.ComponentImpliedSharedChance = denominator2;
            }
        }
    }
}
