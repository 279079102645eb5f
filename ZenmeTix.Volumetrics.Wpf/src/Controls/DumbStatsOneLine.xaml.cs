/*
 * Code-behind for a WPF control that shows one row of distribution statistics: percentiles, mean
 * or clipped mean, the P10/P90 ratio, PMean, and input-only cells for shape, min, max and
 * correlations. It is driven by a DumbStatsOneLineViewModel through ReactiveUI bindings. Every
 * binding is made inside WhenActivated and added to the activation's disposables, so it lives only
 * while the view is active. The containing control tunes layout and header rows through five
 * dependency properties. The view model decides which cells are visible, what they show and how
 * they are coloured.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.Controls
{
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ZenmeTix.Extensions;
    using ZenmeTix.Volumetrics.Models.Options;
    using ReactiveUI;

    using V = ZenmeTix.Volumetrics;

    public partial class DumbStatsOneLine : DumbStatsOneLineBase
    {
        #region Dependency Properties

        /// <summary>
        /// Minimum cell width, default 50.0. As a dependency property it can be set or data-bound
        /// from XAML by the containing control.
        /// </summary>
        public static readonly DependencyProperty CellMinWidthProperty = DependencyProperty.Register(
            nameof(CellMinWidth),
            typeof(double),
            typeof(DumbStatsOneLine),
            new PropertyMetadata(50.0));

        /// <summary>
        /// Defaults to Collapsed, so the header row takes no space unless the containing control
        /// switches it on.
        /// </summary>
        public static readonly DependencyProperty HeaderVisibilityProperty = DependencyProperty.Register(
            nameof(HeaderVisibility),
            typeof(Visibility),
            typeof(DumbStatsOneLine),
            new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Defaults to Hidden rather than Collapsed. Hidden keeps the element's layout space, so
        /// columns stay aligned even while the header text is not shown.
        /// </summary>
        public static readonly DependencyProperty HeaderTextVisibilityProperty = DependencyProperty.Register(
            nameof(HeaderTextVisibility),
            typeof(Visibility),
            typeof(DumbStatsOneLine),
            new PropertyMetadata(Visibility.Hidden));

        /// <summary>
        /// Label column width, default 80.0. The constructor binds it to both the label and the
        /// header text block so their columns line up.
        /// </summary>
        public static readonly DependencyProperty LabelWidthProperty = DependencyProperty.Register(
            nameof(LabelWidth),
            typeof(double),
            typeof(DumbStatsOneLine),
            new PropertyMetadata(80.0));

        /// <summary>
        /// Defaults to Collapsed. The constructor binds it to the shape, min-clip, max-clip and
        /// correlation headers, so the container decides whether those input headers appear.
        /// </summary>
        public static readonly DependencyProperty InputHeaderVisibilityProperty = DependencyProperty.Register(
            nameof(InputHeaderVisibility),
            typeof(Visibility),
            typeof(DumbStatsOneLine),
            new PropertyMetadata(Visibility.Collapsed));

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the visual tree, then registers all bindings on activation. None of the bindings
        /// exist before the first activation.
        /// </summary>
        public DumbStatsOneLine()
        {
            // Must run before the bindings below, because they refer to named elements such as
            // LabelTextBlock and P99 that the XAML creates here.
            this.InitializeComponent();

            // Runs on each activation. Everything added to disposables is torn down on
            // deactivation, so the bindings do not outlive the view.
            this.WhenActivated(disposables =>
            {
                // Keeps DataContext pointing at the current ViewModel, so XAML bindings against
                // DataContext see the same instance. It is registered before the fallback below,
                // so a fallback view model also reaches DataContext.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                // Creates a new ViewModel if it is not passed in from the containing control.

                if (this.ViewModel == null)
                {
                    // Only used when no view model was assigned before activation. The constructor
                    // is called with a null argument.
                    this.ViewModel = new DumbStatsOneLineViewModel(null);
                }

                // DistributionMean chooses between the two mean columns. AverageOfAll shows
                // MeanHeader and Mean. AverageBetweenP99_P01 shows ClippedMeanHeader and
                // ClippedMean. Any other value collapses all four elements.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.DistributionMean,
                        v => v.MeanHeader.Visibility,
                        value => value == DistributionMeanType.AverageOfAll ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.DistributionMean,
                        v => v.Mean.Visibility,
                        value => value == DistributionMeanType.AverageOfAll ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.DistributionMean,
                        v => v.ClippedMeanHeader.Visibility,
                        value => value == DistributionMeanType.AverageBetweenP99_P01 ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.DistributionMean,
                        v => v.ClippedMean.Visibility,
                        value => value == DistributionMeanType.AverageBetweenP99_P01 ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                // No selector is given, so ReactiveUI's registered binding converters must turn
                // BackgroundColorHex into the Brush that Background expects.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.BackgroundColorHex,
                        v => v.PercentileValuesPanel.Background)
                    .DisposeWith(disposables);

                // A NaN mean collapses the whole percentile panel. For example, Mean = double.NaN
                // gives Collapsed, and any real number, including 0, gives Visible.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.Mean,
                        v => v.PercentileValuesPanel.Visibility,
                        value => double.IsNaN(value) ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposables);

                // The row label comes from Description. Its tooltip and the header title are bound
                // the same way just below.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.Description,
                        v => v.LabelTextBlock.Text)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.ToolTip,
                        v => v.LabelTextBlock.ToolTip)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.HeaderTitle,
                        v => v.HeaderTextBlock.Text)
                    .DisposeWith(disposables);

                // Both widths follow LabelWidth, so changing the dependency property resizes the
                // label and the header text together.
                this.WhenAnyValue(v => v.LabelWidth)
                    .BindTo(this, v => v.LabelTextBlock.Width)
                    .DisposeWith(disposables);

                this.WhenAnyValue(v => v.LabelWidth)
                    .BindTo(this, v => v.HeaderTextBlock.Width)
                    .DisposeWith(disposables);

                // Percentile text is formatted by the view model's InstanceToViewConversion. The
                // same conversion is used for P90 through P01, Mean, ClippedMean, Min and Max, so
                // all value cells follow one format.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.P99,
                        v => v.P99.Text,
                        x => this.ViewModel.InstanceToViewConversion(x))
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.P90,
                        v => v.P90.Text,
                        x => this.ViewModel.InstanceToViewConversion(x))
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.P50,
                        v => v.P50.Text,
                        x => this.ViewModel.InstanceToViewConversion(x))
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.P10,
                        v => v.P10.Text,
                        x => this.ViewModel.InstanceToViewConversion(x))
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.P01,
                        v => v.P01.Text,
                        x => this.ViewModel.InstanceToViewConversion(x))
                    .DisposeWith(disposables);

                // The Mean text is bound even when the cell is collapsed by DistributionMean, so
                // it is already current when the mean mode changes.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.Mean,
                        v => v.Mean.Text,
                        x => this.ViewModel.InstanceToViewConversion(x))
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.ClippedMean,
                        v => v.ClippedMean.Text,
                        x => this.ViewModel.InstanceToViewConversion(x))
                    .DisposeWith(disposables);

                // N2 gives two decimals with group separators in the current culture. For example,
                // 1234.5 becomes "1,234.50" under en-US.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.P10P90Ratio,
                        v => v.P10P90Ratio.Text,
                        x => x.ToString("N2"))
                    .DisposeWith(disposables);

                // P0 multiplies by 100 and rounds to a whole percentage with the culture's percent
                // symbol. For example, 0.4567 becomes 46 with a percent sign.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PMean,
                        v => v.PMean.Text,
                        x => x.ToString("P0"))
                    .DisposeWith(disposables);

                // IsInput true maps to Visible, false to Collapsed. Replay(1).RefCount() shares
                // one subscription among the four BindTo calls below and replays the latest value
                // to each later subscriber, so every input-only cell gets the current visibility
                // at once.
                var distributionOrInputStatisticsVisible = this.WhenAnyValue(x => x.ViewModel.IsInput).Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .Replay(1).RefCount();

                // The CalcOrInput, Min, Max and Correls cells follow the view model's IsInput.
                // Their headers instead follow the control's InputHeaderVisibility, so a header
                // can be shown while a row's cells are collapsed.
                distributionOrInputStatisticsVisible.BindTo(this, x => x.CalcOrInput.Visibility)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.InputHeaderVisibility).BindTo(this, x => x.ShapeHeader.Visibility)
                    .DisposeWith(disposables);

                distributionOrInputStatisticsVisible.BindTo(this, x => x.Min.Visibility)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.InputHeaderVisibility).BindTo(this, x => x.MinClipHeader.Visibility)
                    .DisposeWith(disposables);

                distributionOrInputStatisticsVisible.BindTo(this, x => x.Max.Visibility)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.InputHeaderVisibility).BindTo(this, x => x.MaxClipHeader.Visibility)
                    .DisposeWith(disposables);

                distributionOrInputStatisticsVisible.BindTo(this, x => x.Correls.Visibility)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.InputHeaderVisibility).BindTo(this, x => x.CorrelsHeader.Visibility)
                    .DisposeWith(disposables);

                // ShowPmean controls the PMean header and cell together, so the column appears or
                // disappears as a pair.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.ShowPmean,
                        v => v.PmeanHeader.Visibility,
                        value => value ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.ShowPmean,
                        v => v.PMean.Visibility,
                        value => value ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.Min,
                        v => v.Min.Text,
                        x => this.ViewModel.InstanceToViewConversion(x))
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.Max,
                        v => v.Max.Text,
                        x => this.ViewModel.InstanceToViewConversion(x))
                    .DisposeWith(disposables);

                // Correlations is bound without a converter, so the value passes to Text through
                // ReactiveUI's default conversion.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.Correlations,
                        v => v.Correls.Text)
                    .DisposeWith(disposables);

                // MeanColorHex colours the mean and clipped-mean cells and their headers. Only the
                // pair selected by DistributionMean is visible, and it always carries this colour.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.MeanColorHex,
                        v => v.Mean.Background)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.MeanColorHex,
                        v => v.ClippedMean.Background)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.MeanColorHex,
                        v => v.MeanHeader.Background)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.MeanColorHex,
                        v => v.ClippedMeanHeader.Background)
                    .DisposeWith(disposables);

                // A PropertyStatus of used paints the text blue; every other status paints it
                // black. The same rule is repeated for each value cell below, so the label and the
                // whole row change colour together.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.LabelTextBlock.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.P99.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.P90.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.P50.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.P10.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.P01.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.Mean.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.ClippedMean.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.P10P90Ratio.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.PMean.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.CalcOrInput.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                // DistributionShape supplies the CalcOrInput text. The cell is visible only when
                // IsInput is true, through the shared visibility stream above.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.DistributionShape,
                        v => v.CalcOrInput.Text)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.Min.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.Max.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);

                // This is the last foreground binding. A new cell added to the row needs its own
                // PropertyStatus binding here to match the row's colouring.
                this
                    .OneWayBind(
                        this.ViewModel,
                        v => v.PropertyStatus,
                        v => v.Correls.Foreground,
                        value => value == V.Models.Zone.PropertyStatus.used ? Brushes.Blue : Brushes.Black)
                    .DisposeWith(disposables);
            });
        }

        #endregion

        #region Properties

        /// <summary>
        /// Wrapper over CellMinWidthProperty. WPF bindings and XAML call GetValue/SetValue
        /// directly, so logic added to these wrapper accessors would be skipped.
        /// </summary>
        public double CellMinWidth
        {
            get => (double)this.GetValue(CellMinWidthProperty);
            set => this.SetValue(CellMinWidthProperty, value);
        }

        /// <summary>
        /// Wrapper over HeaderVisibilityProperty, default Collapsed. This file does not bind it to
        /// any element.
        /// </summary>
        public Visibility HeaderVisibility
        {
            get => (Visibility)this.GetValue(HeaderVisibilityProperty);
            set => this.SetValue(HeaderVisibilityProperty, value);
        }

        /// <summary>
        /// Wrapper over HeaderTextVisibilityProperty. Its Hidden default keeps the header text's
        /// space reserved.
        /// </summary>
        public Visibility HeaderTextVisibility
        {
            get => (Visibility)this.GetValue(HeaderTextVisibilityProperty);
            set => this.SetValue(HeaderTextVisibilityProperty, value);
        }

        /// <summary>
        /// Read through WhenAnyValue in the constructor, so setting it after activation updates
        /// both text block widths.
        /// </summary>
        public double LabelWidth
        {
            get => (double)this.GetValue(LabelWidthProperty);
            set => this.SetValue(LabelWidthProperty, value);
        }

        /// <summary>
        /// Read through WhenAnyValue in the constructor, so setting it after activation immediately
        /// shows or hides the four input headers.
        /// </summary>
        public Visibility InputHeaderVisibility
        {
            get => (Visibility)this.GetValue(InputHeaderVisibilityProperty);
            set => this.SetValue(InputHeaderVisibilityProperty, value);
        }

        #endregion
    }
}
