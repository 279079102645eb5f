/*
 * Computes summary statistics over a list of items by projecting each through Selector to a
 * double. CalculateStatistics is enabled only while both Data and Selector are non-null; it runs
 * on the task pool, and its latest result is exposed as Statistics. Empty data yields
 * DistributionStatistics.NaN rather than computed statistics.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Collections.Generic;
using ReactiveUI;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Extensions;

namespace ZenmeTix.Wpf.Controls
{
    public class StatisticsOneLineViewModel<T> : StatisticsOneLineViewModel
    {
        public StatisticsOneLineViewModel(IEnumerable<T> initialContents = null)
        {
            if (initialContents != null) Data = new List<T>(initialContents);
            _canCalculate                   = this.WhenAnyValue(x => x.Data, x => x.Selector, (data, selector) => new { data, selector })
                                                .Select(x => x.data != null && x.selector != null);

            // Reads Data and Selector when the command executes, not at construction, so later
            // assignments to either property are used by the next calculation.
            _dataProvider                   = () => Data.Select(x => Selector(x)).ToArray();

            CalculateStatistics             = ReactiveCommand.CreateFromObservable<DistributionStatistics>(calculateStatisticsAsync, _canCalculate);

            CalculateStatistics.ThrownExceptions.Subscribe(x => { });

            _Statistics                     = CalculateStatistics.ToProperty(this, x => x.Statistics);
        }

        public IEnumerable<T> Data { get { return _Data; } set { this.RaiseAndSetIfChanged(ref _Data, value); } }
        private IEnumerable<T> _Data;

        public Func<T, Double> Selector { get { return _Selector; } set { this.RaiseAndSetIfChanged(ref _Selector, value); } }
        private Func<T, Double> _Selector;

        private readonly Func<double[]> _dataProvider;

        protected readonly ObservableAsPropertyHelper<DistributionStatistics> _Statistics;
        public override DistributionStatistics Statistics => _Statistics.Value;

        protected override IObservable<DistributionStatistics> calculateStatisticsAsync() =>
            Observable.Defer(() => Observable.Return(calculateStatistics(_dataProvider)))
            .SubscribeOn(RxApp.TaskpoolScheduler);

        private DistributionStatistics calculateStatistics(Func<double[]> dataProvider)
        {
            var data = dataProvider();

            // An empty projection, such as an empty Data list, returns the NaN statistics instead
            // of calling GetStatistics.
            if (data.Length == 0) return DistributionStatistics.NaN;

            return data.GetStatistics();
        }
    }
}
