/*
 * Shows six statistics of a continuous distribution (1st, 10th, 50th, 90th and 99th percentiles
 * and the mean) as text, and reports the value of any statistic the user clicks. The Distribution
 * dependency property is pushed into a StatisticsViewModel, which turns each non-null distribution
 * into DistributionStatistics. Those statistics are combined with Scalar and PercentageBasis to
 * format the six text blocks, and clicks on the blocks are merged into ValueSelected. Every
 * binding is made inside WhenActivated, so all of them are disposed when the view deactivates and
 * remade when it activates again.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ReactiveUI;
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for StatisticsView.xaml
    /// </summary>
    public partial class StatisticsView : UserControl, ReactiveUI.IViewFor<StatisticsViewModel>
    {
        /// <summary>
        /// Identifies the <see cref="Distribution"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DistributionProperty =
            DependencyProperty.Register(
                    nameof(Distribution),
                    typeof(MathNet.Numerics.Distributions.IContinuousDistribution),
                    typeof(StatisticsView),
                    new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="Scalar"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ScalarProperty =
            DependencyProperty.Register(
                    nameof(Scalar),
                    typeof(double),
                    typeof(StatisticsView),
                    new PropertyMetadata(1d));

        /// <summary>
        /// Identifies the <see cref="PercentageBasis"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PercentageBasisProperty =
            DependencyProperty.Register(
                    nameof(PercentageBasis),
                    typeof(double),
                    typeof(StatisticsView),
                    new PropertyMetadata(1d));

        /// <summary>
        /// Identifies the <see cref="ViewModel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                    nameof(ViewModel),
                    typeof(StatisticsViewModel),
                    typeof(StatisticsView),
                    new PropertyMetadata());


        /// <summary>
        /// Backs ValueSelected. It is a plain Subject, so it replays nothing: a subscriber gets
        /// only the clicks that happen after it subscribes.
        /// </summary>
        private Subject<double> valueSelected = new Subject<double>();


        /// <seealso cref="IViewFor{TViewModel}.ViewModel"/>
        public StatisticsViewModel ViewModel
        {
            get => (StatisticsViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Explicit implementation of the non-generic IViewFor. The cast in the setter throws for
        /// any object that is not a StatisticsViewModel.
        /// </summary>
        object ReactiveUI.IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (StatisticsViewModel)value;
        }

        /// <summary>
        /// The value selected by the user.
        /// </summary>
        public IObservable<double> ValueSelected => valueSelected;

        /// <summary>
        /// The probability distribution to display.
        /// </summary>
        public MathNet.Numerics.Distributions.IContinuousDistribution Distribution
        {
            get => (MathNet.Numerics.Distributions.IContinuousDistribution)GetValue(DistributionProperty);
            set => SetValue(DistributionProperty, value);
        }

        /// <summary>
        /// The scale to apply to the distribution statistics (e.g. to
        /// convert amps to milliamps).
        /// </summary>
        public double Scalar
        {
            // Defaults to 1 through the property metadata, so values are shown unscaled unless a
            // caller sets it.
            get => (double)GetValue(ScalarProperty);
            set => SetValue(ScalarProperty, value);
        }

        /// <summary>
        /// The basis to use for percentage display.
        /// </summary>
        public double PercentageBasis
        {
            // Defaults to 1, which makes the percentage the raw statistic times 100.
            get => (double)GetValue(PercentageBasisProperty);
            set => SetValue(PercentageBasisProperty, value);
        }


        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public StatisticsView()
        {
            InitializeComponent();

            // A view model is created up front so the bindings below, which go through ViewModel,
            // have a target from the start. Assigning ViewModel later replaces it, and the
            // WhenAnyValue chains follow the new instance.
            ViewModel = new StatisticsViewModel();

            this.WhenActivated(d =>
            {
                // Map properties to view model
                d(this.WhenAnyValue(v => v.ViewModel)
                        .BindTo(this, v => v.DataContext));


                // Each new Distribution reaches the view model, which recomputes
                // DistributionStatistics; a null distribution leaves the previous statistics in
                // place.
                d(this.WhenAnyValue(v => v.Distribution)
                        .BindTo(this, v => v.ViewModel.Distribution));


                // CombineLatest emits only once all three sources have a value. WhenAnyValue
                // supplies the current value at once, so this happens on activation. After that it
                // emits again whenever the statistics, the basis or the scalar changes. Null
                // statistics are filtered out, so the text blocks keep their last text until real
                // statistics arrive.
                var statsObservable = this.WhenAnyValue(v => v.ViewModel.DistributionStatistics)
                        .CombineLatest(
                                this.WhenAnyValue(v => v.PercentageBasis),
                                this.WhenAnyValue(v => v.Scalar),
                                (stats, basis, scalar) => new { stats, basis, scalar })
                        .Where(x => x.stats != null);


                d(statsObservable
                        .Select(x => getPercentileString(x.stats, y => y.P01, x.basis, x.scalar))
                        .BindTo(this, x => x.P01.Text));

                d(statsObservable
                        .Select(x => getPercentileString(x.stats, y => y.P10, x.basis, x.scalar))
                        .BindTo(this, x => x.P10.Text));

                d(statsObservable
                        .Select(x => getPercentileString(x.stats, y => y.P50, x.basis, x.scalar))
                        .BindTo(this, x => x.P50.Text));

                d(statsObservable
                        .Select(x => getPercentileString(x.stats, y => y.Mean, x.basis, x.scalar))
                        .BindTo(this, x => x.Mean.Text));

                d(statsObservable
                        .Select(x => getPercentileString(x.stats, y => y.P90, x.basis, x.scalar))
                        .BindTo(this, x => x.P90.Text));

                d(statsObservable
                        .Select(x => getPercentileString(x.stats, y => y.P99, x.basis, x.scalar))
                        .BindTo(this, x => x.P99.Text));

                // Whichever block is clicked, its statistic flows into one stream and on to
                // ValueSelected.
                d(Observable
                    .Merge(
                            getClickedValue(x => x.P01, x => x.P01),
                            getClickedValue(x => x.P10, x => x.P10),
                            getClickedValue(x => x.P50, x => x.P50),
                            getClickedValue(x => x.Mean, x => x.Mean),
                            getClickedValue(x => x.P90, x => x.P90),
                            getClickedValue(x => x.P99, x => x.P99))
                    .Subscribe(x => valueSelected.OnNext(x)));
            });
        }

        /// <summary>
        /// Only the first number is multiplied by scalar. The percentage divides the raw value by
        /// basis, so Scalar never changes it. Example: a value of 0.025 with scalar 1000 and basis
        /// 0.05 shows 25 and, in parentheses, 50 percent, both rounded to whole numbers. A basis of
        /// zero gives an infinite or NaN ratio instead of an exception.
        /// </summary>
        private string getPercentileString(
            DistributionStatistics stats,
            Func<DistributionStatistics, double> percentileSelector,
            double basis,
            double scalar)
        {
            var percentileValue = percentileSelector(stats);
            var percentileDisplayValue = percentileValue * scalar;

            return string.Format("{0:N0} ({1:P0})",
                                 percentileDisplayValue,
                                 percentileValue / basis);
        }

        /// <summary>
        /// The value reported is the raw statistic from the statistics object captured when the
        /// subscription was made. It is not multiplied by Scalar, unlike the number shown in the
        /// block.
        /// </summary>
        private IObservable<double> getClickedValue(
            Func<StatisticsView, TextBlock> textBlockSelector,
            Func<DistributionStatistics, double> statSelector)
        {
            // Switch drops the mouse subscription made for the previous statistics whenever new
            // ones arrive, so a click always reports the latest values. A click before any
            // statistics exist yields no value.
            return this
                .WhenAnyValue(x => x.ViewModel.DistributionStatistics)
                .Where(x => x != null)
                .Select(x => textBlockSelector(this)
                        .Events().MouseLeftButtonUp
                        .Select(_ => statSelector(x)))
                .Switch();
        }
    }
}
