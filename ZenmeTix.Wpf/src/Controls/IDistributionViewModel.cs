/*
 * Declares a view model around a settable MathNet continuous distribution, exposing a sample
 * array, statistics, an exception stream, and commands to invalidate and force limit updates.
 */
using System;
using System.Reactive;
using MathNet.Numerics.Distributions;
using ZenmeTix.MonteCarlo;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public interface IDistributionViewModel
    {
        IContinuousDistribution Distribution { get; set; }
        Double[] Samples { get; }
        DistributionStatistics Statistics { get; }
        IObservable<Exception> ThrownExceptions { get; }
        ReactiveCommand<Unit, Unit> Invalidate { get; }
        ReactiveCommand<Unit, Unit> ForceUpdateLimits { get; }
    }
}
