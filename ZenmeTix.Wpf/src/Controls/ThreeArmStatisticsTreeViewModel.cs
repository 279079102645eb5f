/*
 * Holds a list of numbers and computes from it three branch statistics and one trunk statistic,
 * exposed as read-only properties for the tree view. DoCalculations is the only source of these
 * values. Each run builds a four-value tuple, and four ToProperty subscriptions copy its items
 * into UpperStat, MiddleStat, LowerStat and TrunkStat. The command can execute only while the list
 * is non-empty. Which statistics get filled depends on BranchCalculationMethod and
 * TrunkCalculationMethod at the moment of each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MathNet.Numerics.Statistics;
using ReactiveUI;
using ReactiveUI.Legacy;
using static ZenmeTix.Extensions.ObservableExtensions;

namespace ZenmeTix.Wpf.Controls
{
    public class ThreeArmStatisticsTreeViewModel : ReactiveObject
    {
        private IReadOnlyReactiveList<double> _Data;

        private ThreeArmBranchStatisticsCalculationMethod _BranchCalculationMethod;

        /// <summary>
        /// Starts at the enum's default value because the constructor never sets it.
        /// </summary>
        ThreeArmTrunkCalculationMethod _TrunkCalculationMethod;

        /// <summary>
        /// These helpers hold 0, the default of double, until DoCalculations first completes.
        /// </summary>
        private readonly ObservableAsPropertyHelper<double> _UpperStat;

        private readonly ObservableAsPropertyHelper<double> _MiddleStat;

        private readonly ObservableAsPropertyHelper<double> _LowerStat;

        private readonly ObservableAsPropertyHelper<double> _TrunkStat;

        public ThreeArmStatisticsTreeViewModel
        (
            IEnumerable<double> data,
            ThreeArmBranchStatisticsCalculationMethod branchCalculationMethod
        )
        {
            BranchCalculationMethod = branchCalculationMethod;

            // A legacy ReactiveList is used as is, so the caller's later changes to it reach
            // Data.Changed. Any other sequence is copied into a new list, so later changes to the
            // source are not seen.
            switch (data)
            {
                case ReactiveUI.Legacy.ReactiveList<double> realData:
                    Data = realData;
                    break;
                default:
                    Data = new ReactiveUI.Legacy.ReactiveList<double>(data);
                    break;
            }

            // Gives the first CanExecute value. With data present it is true at once; with empty
            // data it waits for the first IsEmptyChanged, false on the first add, and negates it.
            var isEmpty =
                Data.IsEmpty
                    ? Data.IsEmptyChanged.FirstAsync().Select(x => !x)
                    : Observable.Return(true);

            // After the first value, CanExecute follows every list change as !Data.IsEmpty. This
            // makes the command executable only while the list holds data, and it is the input the
            // view turns into an automatic run.
            var isEmptyChanged =
                Observable.Concat
                (
                    isEmpty,
                    Data
                        .Changed
                        .Select(_ => !Data.IsEmpty)
                );

            // CreateFromObservable calls doCalculations on each execution, and isEmptyChanged
            // supplies CanExecute.
            DoCalculations =
                ReactiveCommand
                    .CreateFromObservable
                    (
                        doCalculations,
                        isEmptyChanged
                    );
            // Each ToProperty picks one tuple item. Item1 to Item4 are upper, middle, lower and
            // trunk, in the order doCalculations builds the tuple.
            DoCalculations
                .Select(x => x.Item1)
                .ToProperty
                (
                    this,
                    x => x.UpperStat,
                    out _UpperStat
                );

            DoCalculations
                .Select(x => x.Item2)
                .ToProperty
                (
                    this,
                    x => x.MiddleStat,
                    out _MiddleStat
                );

            DoCalculations
                .Select(x => x.Item3)
                .ToProperty
                (
                    this,
                    x => x.LowerStat,
                    out _LowerStat
                );

            DoCalculations
                .Select(x => x.Item4)
                .ToProperty
                (
                    this,
                    x => x.TrunkStat,
                    out _TrunkStat
                );
        }

        public IReadOnlyReactiveList<double> Data
        {
            get => _Data;
            private set => this.RaiseAndSetIfChanged(ref _Data, value);
        }

        public ThreeArmBranchStatisticsCalculationMethod BranchCalculationMethod
        {
            get => _BranchCalculationMethod;
            set => this.RaiseAndSetIfChanged(ref _BranchCalculationMethod, value);
        }

        public ThreeArmTrunkCalculationMethod TrunkCalculationMethod
        {
            get => _TrunkCalculationMethod;
            set => this.RaiseAndSetIfChanged(ref _TrunkCalculationMethod, value);
        }

        public double UpperStat => _UpperStat.Value;

        public double MiddleStat => _MiddleStat.Value;

        public double LowerStat => _LowerStat.Value;

        public double TrunkStat => _TrunkStat.Value;

        public ReactiveCommand<Unit, Tuple<double, double, double, double>> DoCalculations { get; }

        /// <summary>
        /// Statistics left unset stay NaN. With a branch method other than TenFiftyNinety, the
        /// three branch results are NaN, and a Swansons trunk computed from them is NaN too. With a
        /// trunk method other than Swansons, the trunk is NaN. The work is done when the method is
        /// called, and the result is wrapped in a single-value observable.
        /// </summary>
        IObservable<Tuple<double, double, double, double>> doCalculations()
        {
            double upper = double.NaN;
            double middle = double.NaN;
            double lower = double.NaN;
            double trunk = double.NaN;

            switch (BranchCalculationMethod)
            {
                case ThreeArmBranchStatisticsCalculationMethod.TenFiftyNinety:
                    (upper, middle, lower) = getTenFiftyNinety();
                    break;
            }

            switch (TrunkCalculationMethod)
            {
                case ThreeArmTrunkCalculationMethod.Swansons:
                    // Swanson's weighting uses whatever the branch step produced, NaN included.
                    trunk = calculateSwansons(upper, middle, lower);
                    break;
            }

            return Observable
                .Return
                (
                    Tuple.Create
                    (
                        upper,
                        middle,
                        lower,
                        trunk
                    )
                );
        }

        /// <summary>
        /// Copies Data first because the in-place quantile routine reorders the array it is given.
        /// R7 interpolates between sorted values at zero-based position (n−1)p: for data 1 to 10,
        /// the 0.9, 0.5 and 0.1 quantiles are 9.1, 5.5 and 1.9. The 0.9 quantile is returned as
        /// Upper.
        /// </summary>
        private (double Upper, double Middle, double Lower) getTenFiftyNinety()
        {
            var workingData = Data.ToArray();

            var ninety = ArrayStatistics.QuantileCustomInplace(workingData, 0.9, QuantileDefinition.R7);
            var fifty = ArrayStatistics.QuantileCustomInplace(workingData, 0.5, QuantileDefinition.R7);
            var ten = ArrayStatistics.QuantileCustomInplace(workingData, 0.1, QuantileDefinition.R7);

            return (ninety, fifty, ten);
        }

        /// <summary>
        /// The weights 0.3, 0.4 and 0.3 sum to 1, so three equal inputs return that value. With
        /// 9.1, 5.5 and 1.9 the result is 2.73 + 2.2 + 0.57 = 5.5.
        /// </summary>
        private double calculateSwansons(double upper, double middle, double lower)
        {
            return 0.3 * upper + 0.4 * middle + 0.3 * lower;
        }
    }
}
