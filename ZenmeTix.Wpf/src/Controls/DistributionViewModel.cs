/*
 * Wraps an optional Math.NET continuous distribution and turns it, on demand, into an array of
 * samples and a set of estimated statistics, both exposed as read-only properties. Each value
 * produced by Invalidate invokes SampleDistributionAsync, which samples on the task pool scheduler
 * and publishes its result as Samples. Each non-empty Samples value then invokes
 * CalculateStatisticsAsync, whose result becomes Statistics. Sampling can only execute while
 * Distribution is non-null. Exceptions from the object itself and from all four commands are
 * merged into the single ThrownExceptions property, which holds the most recent one.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ZenmeTix.Annotations;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using MathNet.Numerics.Distributions;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Class to represent and encapsulate the logic for a distribution
    /// associated with a variable.
    /// </summary>
    public class DistributionViewModel: ReactiveObject, IDistributionViewModel
    {
        private IContinuousDistribution _Distribution;
        private readonly ObservableAsPropertyHelper<Exception> _ThrownExceptions;
        private readonly ObservableAsPropertyHelper<DistributionStatistics> _Statistics;
        private int _SampleCount;
        private readonly ObservableAsPropertyHelper<double[]> _Samples;

        // * //
        // * Constructors
        // * //

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DistributionViewModel"/> class.
        /// </summary>
        /// <param name="distribution">
        /// A continuous distribution created using Math.NET, which describes
        /// the distribution of this variable's values.
        /// </param>
        public DistributionViewModel
        (
            IContinuousDistribution distribution = null
        )
        {
            // Set before any subscription exists, but WhenAnyValue later replays the current
            // value, so the can-execute gate still reflects a distribution passed in here.
            Distribution = distribution;

            // Used both as the sampler's segment count and as the number of values taken, so the
            // default gives 10000 segments and 10000 samples.
            SampleCount = 10000;

            // Has no work of its own; it matters only as the trigger piped into
            // SampleDistributionAsync at the end of the constructor.
            Invalidate = ReactiveCommand
                        .CreateFromObservable<Unit, Unit>(RxUiHelpers.NoOp);

            // Nothing in this class reacts to this command; only its ThrownExceptions take part in
            // the merged exception stream.
            ForceUpdateLimits = ReactiveCommand
                               .CreateFromObservable<Unit, Unit>
                               (
                                    RxUiHelpers.NoOp
                               );

            // Sample distribution
            IObservable<bool> can_sample_distribution = this
                                                       .WhenAnyValue
                                                       (
                                                            x => x.Distribution
                                                       )
                                                       .Select
                                                       (
                                                            (x) => x != null
                                                       );

            // Gated by can_sample_distribution, so while Distribution is null the command cannot
            // execute and invocations from Invalidate are skipped.
            SampleDistributionAsync = ReactiveCommand
                                     .CreateFromObservable
                                     (
                                         () => sampleDistributionAsync(),
                                         can_sample_distribution
                                     );

            // Samples starts as an empty array, which the reaction below filters out, so no
            // statistics are computed until a real sampling run finishes.
            SampleDistributionAsync
                .ToProperty
                (
                    this,
                    x => x.Samples,
                    out _Samples,
                    Array.Empty<double>()
                );

            // Calculate statistics
            CalculateStatisticsAsync = ReactiveCommand
                                      .CreateFromObservable
                                       (
                                           (double[] x) =>
                                                this.calculateStatistics(x)
                                       );
            // Until the first calculation completes, views bound to Statistics see
            // DistributionStatistics.NaN rather than a null object.
            CalculateStatisticsAsync
               .ToProperty
               (
                    this,
                    x => x.Statistics,
                    out _Statistics,
                    DistributionStatistics.NaN
               );

            // * //
            // * Thrown exceptions
            // * //
            Observable.Merge
            (
                base.ThrownExceptions,
                Invalidate.ThrownExceptions,
                CalculateStatisticsAsync.ThrownExceptions,
                ForceUpdateLimits.ThrownExceptions,
                SampleDistributionAsync.ThrownExceptions
            )
            .ToProperty
            (
                this,
                x => x.ThrownExceptions,
                out _ThrownExceptions
            );

            // * //
            // * Reactions
            // * //

            // Handle recalculate statistics
            this
               .WhenAnyValue(x => x.Samples)
               .Where(x => x != null && x.Length != 0)
               .InvokeCommand(CalculateStatisticsAsync);

            // Wired last, once the Samples-to-statistics reaction already exists, so an Invalidate
            // run carries all the way through to Statistics.
            Invalidate.InvokeCommand(SampleDistributionAsync);
        }

        // * //
        // *  Fields and properties
        // * //

        #region Fields, properties and methods for Distribution

        /// <summary>
        /// A continuous distribution created using Math.NET, which describes
        /// the distribution of this variable's values.
        /// </summary>
        [CanBeNull]
        public IContinuousDistribution Distribution
        {
            get => _Distribution;
            // Changing the distribution re-evaluates whether sampling can execute but does not
            // resample; Invalidate must be executed for new samples.
            set => this.RaiseAndSetIfChanged(ref _Distribution, value);
        }
        #endregion
        /// <summary>
        /// Null until the merged stream produces its first exception.
        /// </summary>
        public Exception ThrownExceptions => _ThrownExceptions.Value;

        public ReactiveCommand<Unit, Unit> Invalidate
        {
            get;
        }
        public virtual ReactiveCommand<Unit, Unit> ForceUpdateLimits
        {
            get;
        }

        #region Fields, properties and methods for Statistics
        /// <summary>
        /// Gets the statistics of the distribution.
        /// </summary>
        public DistributionStatistics Statistics => _Statistics.Value;
        #endregion

        #region Fields, properties and methods for SampleCount
        /// <summary>
        /// Gets or sets the number of samples to be taken when sampling the
        /// distribution.
        /// </summary>
        public int SampleCount
        {
            get => _SampleCount;
            // Read only when sampling runs, so a new count takes effect on the next Invalidate,
            // not immediately.
            set => this.RaiseAndSetIfChanged(ref _SampleCount, value);
        }
        #endregion

        #region Fields, properties and methods for Samples
        /// <summary>
        /// Gets the samples taken from the distribution.
        /// </summary>
        [CanBeNull]
        public double[] Samples => _Samples.Value;
        #endregion

        #region Fields, properties and methods for SampleDistributionAsync
        /// <summary>
        /// Its output feeds the Samples property through ToProperty in the constructor.
        /// </summary>
        public ReactiveCommand<Unit, double[]> SampleDistributionAsync
        {
            get;
        }

        private IObservable<double[]> sampleDistributionAsync()
        {
            // The outer Defer reads Distribution on each execution rather than once. If it is
            // null, an empty array is returned on the calling thread; Samples becomes empty, the
            // non-empty filter blocks it, and Statistics keeps its previous value.
            return Observable
                  .Defer
                   (
                       () =>
                           Distribution == null
                               ? Observable.Return(Array.Empty<double>())
                               : Observable
                                    .Defer
                                     (
                                         () =>
                                         {
                                             // Runs inside the inner Defer, so the sampler is
                                             // built and enumerated at subscription time, on the
                                             // task pool thread chosen by SubscribeOn. With
                                             // SampleCount 500, the sampler gets 500 segments, and
                                             // its first 500 values are copied into the array.
                                             return Observable
                                                   .Return
                                                    (
                                                        new LatinHypercubeSampler(Distribution)
                                                            {
                                                                SegmentCount = SampleCount
                                                            }
                                                           .Sample()
                                                           .Take(SampleCount)
                                                           .ToArray()
                                                    );
                                         }
                                     )
                                    .SubscribeOn(RxApp.TaskpoolScheduler)
                   );
        }
        #endregion

        #region Fields, properties and methods for CalculateStatisticsAsync

        /// <summary>
        /// Gets the command to calculate the distribution's statistics.
        /// </summary>
        public ReactiveCommand<double[], DistributionStatistics> CalculateStatisticsAsync
        {
            // Invoked with each non-empty Samples array, not by views directly.
            get;
        }

        /// <summary>
        /// Estimate the statistics from the given samples.
        /// </summary>
        /// <param name="samples">Samples taken from the distribution.</param>
        /// <returns>The statistics corresponding to the given samples.</returns>
        private IObservable<DistributionStatistics> calculateStatistics
        (
            double[] samples
        )
        {
            // Defer delays GetStatistics until subscription, which SubscribeOn moves to the task
            // pool, keeping the work off the thread that executed the command. The cast fixes
            // which GetStatistics overload receives the null argument.
            return Observable
                  .Defer
                   (
                       () =>
                           Observable
                              .Return
                               (
                                    samples
                                       .GetStatistics
                                        (
                                            (Func<double, double>) null
                                        )
                               )
                   )
                  .SubscribeOn(RxApp.TaskpoolScheduler);
        }
        #endregion
    }
}
