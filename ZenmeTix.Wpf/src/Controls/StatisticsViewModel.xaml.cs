using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ReactiveUI;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// The view model for <see cref="StatisticsView"/>.
    /// </summary>
    public class StatisticsViewModel : ReactiveObject
    {
        private MathNet.Numerics.Distributions.IContinuousDistribution _Distribution;
        private readonly ObservableAsPropertyHelper<DistributionStatistics> _DistributionStatistics;


        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public StatisticsViewModel()
        {
            // Null distributions are filtered out, so clearing Distribution leaves the last
            // computed statistics in place rather than resetting them.
            this.WhenAnyValue(x => x.Distribution)
                    .WhereNotNull()
                    .Select(x => x.GetStatistics())
                    .ToProperty(
                            this,
                            x => x.DistributionStatistics,
                            out _DistributionStatistics);
        }

        /// <summary>
        /// The probability distribution.
        /// </summary>
        public MathNet.Numerics.Distributions.IContinuousDistribution Distribution
        {
            get => _Distribution;
            // Raises a change notification only when the reference differs, so assigning the same
            // distribution again does not recompute statistics.
            set => this.RaiseAndSetIfChanged(ref _Distribution, value);
        }

        /// <summary>
        /// The statistics of the probability distribution.
        /// </summary>
        public DistributionStatistics DistributionStatistics => _DistributionStatistics.Value;
    }
}
