/*
 * Declares a view model with a description, a command that calculates distribution statistics, and
 * the resulting statistics.
 */
using System.Reactive;
using ZenmeTix.MonteCarlo;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public interface IStatisticsViewModel
    {
        string Description { get; }

        ReactiveCommand<Unit, DistributionStatistics> CalculateStatistics { get; }
        DistributionStatistics Statistics { get; }
    }
}
