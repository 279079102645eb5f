/*
 * Displays a distribution's summary figures (percentiles P99 to P01, mean, P10/P90 ratio and
 * standard deviation) in named text elements, reading them from an IDistributionViewModel passed
 * in at construction. Bindings exist only while the control is activated and are disposed with
 * that activation. Four dependency properties hold layout and visibility settings, with defaults
 * of 50, 80 and Collapsed.
 */
using ZenmeTix.Wpf.Helpers;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for DistributionStatisticsView.xaml
    /// </summary>
    public partial class DistributionStatisticsView : DistributionStatisticsViewBase
    {
        /// <summary>
        /// Registered as a dependency property with a default of 50 so markup can set or bind it;
        /// nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty CellMinWidthProperty = DependencyProperty.Register(
            name: nameof(CellMinWidth),
            propertyType: typeof(double),
            ownerType: typeof(DistributionStatisticsView),
            typeMetadata: new PropertyMetadata(50d));
        /// <summary>
        /// Starts as Collapsed; like the other three properties, this class only stores the value.
        /// </summary>
        public static readonly DependencyProperty HeaderVisibilityProperty = DependencyProperty.Register(
            name: nameof(HeaderVisibility),
            propertyType: typeof(Visibility),
            ownerType: typeof(DistributionStatisticsView),
            typeMetadata: new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty LabelWidthProperty = DependencyProperty.Register(
            name: nameof(LabelWidth),
            propertyType: typeof(double),
            ownerType: typeof(DistributionStatisticsView),
            typeMetadata: new PropertyMetadata(80d));
        public static readonly DependencyProperty StDevVisibilityProperty = DependencyProperty.Register(
            name: nameof(StDevVisibility),
            propertyType: typeof(Visibility),
            ownerType: typeof(DistributionStatisticsView),
            typeMetadata: new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// conversionHint and vmToViewConverterOverride reach every statistic binding except the
        /// P10/P90 ratio; leaving both null lets ReactiveUI choose its registered converters.
        /// </summary>
        public DistributionStatisticsView(
            IDistributionViewModel viewModel,
            object conversionHint = null,
            IBindingTypeConverter vmToViewConverterOverride = null)
        {
            InitializeComponent();
            // The view model is assigned before activation, so the bindings have a source from the
            // first activation; a null argument fails here rather than later inside a binding.
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            // Each activation rebuilds the bindings and each deactivation disposes them, so
            // unloading and reloading the control does not stack duplicate subscriptions.
            this.WhenActivated(disposables =>
            {
                // Bindings
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Statistics.P99, view => view.P99.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Statistics.P90, view => view.P90.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Statistics.P50, view => view.P50.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Statistics.Mean, view => view.Mean.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Statistics.P10, view => view.P10.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Statistics.P01, view => view.P01.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);

                // The ratio always uses PercentileRatioConverter and ignores the caller's hint and
                // converter override, so its text format cannot be changed through the
                // constructor.
                this.OneWayBind(ViewModel, vm => vm.Statistics.P10P90Ratio, view => view.P10P90Ratio.Text, vmToViewConverterOverride: Converters.PercentileRatioConverter.Instance).DisposeWith(disposables);

                // Unlike the other figures, standard deviation comes from vm.Distribution, not
                // vm.Statistics.
                this.OneWayBind(ViewModel, vm => vm.Distribution.StdDev, view => view.StDev.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);
            });
        }

        public double CellMinWidth
        {
            get { return (double)GetValue(CellMinWidthProperty); }
            set { SetValue(CellMinWidthProperty, value); }
        }
        public Visibility HeaderVisibility
        {
            get { return (Visibility)GetValue(HeaderVisibilityProperty); }
            set { SetValue(HeaderVisibilityProperty, value); }
        }
        public double LabelWidth
        {
            get { return (double)GetValue(LabelWidthProperty); }
            set { SetValue(LabelWidthProperty, value); }
        }
        public Visibility StDevVisibility
        {
            get { return (Visibility)GetValue(StDevVisibilityProperty); }
            set { SetValue(StDevVisibilityProperty, value); }
        }
    }
}
