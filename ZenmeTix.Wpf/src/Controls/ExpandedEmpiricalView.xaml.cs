/*
 * Displays descriptive statistics for an empirical distribution held by an EmpiricalViewModel, and
 * supplies an editor for it as popout content. The constructor requires the view model and merges
 * the two edit-button clicks into one popout trigger. It defers every binding to activation, so
 * all of them are disposed together when the view deactivates. While active, the statistics panel
 * and the large edit button swap visibility depending on whether any probabilities exist. Each
 * statistic becomes text through the caller's conversion hint and converter override.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ExpandedEmpiricalView.xaml
    /// </summary>
    public partial class ExpandedEmpiricalView : ExpandedEmpiricalViewBase, IDistributionParameterView, IDistributionParameterViewWithPopoutContent
    {
        /// <summary>
        /// Initializes a new instance of the class
        /// using the supplied (and required) viewModel.
        /// </summary>
        public ExpandedEmpiricalView
            ( EmpiricalViewModel viewModel
            , IObservable<Unit>? propagateToSourceSignal = null
            , IObservable<bool>? blockViewUpdatesSignal = null
            , object? conversionHint = null
            , IBindingTypeConverter? vmToViewConverterOverride = null
            , IBindingTypeConverter? viewToVmConverterOverride = null
            , Validator<Double>? validator = null )
        {
            InitializeComponent();

            // The view model is assigned before activation so the bindings registered inside
            // WhenActivated have a source; a null argument throws immediately.
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            // Clicks on either edit button emit a Unit on the same stream, so a subscriber opens
            // the popout from both buttons without knowing which one fired.
            AlternatePopoutTrigger = Observable.Merge(EditDistributionSmallButton.Events().Click.ToUnit(), EditDistributionBigButton.Events().Click.ToUnit());

            this.WhenActivated(
                disposables =>
                {
                    // DataContext tracks ViewModel so XAML bindings resolve against the same
                    // object the code-behind bindings use.
                    this.WhenAnyValue(view => view.ViewModel)
                        .BindTo(this, view => view.DataContext)
                        .DisposeWith(disposables);

                    // This runs on every activation and right-aligns the floating hints of all
                    // text boxes in this view.
                    Workarounds.ForceAlignAllTextBoxFloatingHints(this, HorizontalAlignment.Right);

                    // This binding and the next are exact inverses. With null or zero
                    // probabilities the statistics panel collapses and the large edit button
                    // appears; once at least one probability exists, the panel shows and the
                    // button collapses.
                    this.OneWayBind(
                            ViewModel,
                            vm => vm.DistributionParameters.Probabilities,
                            view => view.DescriptiveStatisticsPanel.Visibility,
                            x => x.IsNullOrEmpty() ? Visibility.Collapsed : Visibility.Visible)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.DistributionParameters.Probabilities,
                            view => view.EditDistributionBigButton.Visibility,
                            x => x.IsNullOrEmpty() ? Visibility.Visible : Visibility.Collapsed)
                        .DisposeWith(disposables);

                    // When vmToViewConverterOverride is null, ReactiveUI falls back to its
                    // registered converters, guided by conversionHint. The same pair formats every
                    // statistic below.
                    this.OneWayBind(
                            ViewModel,
                            vm => vm.DistributionViewModel.Statistics.Minimum,
                            view => view.MinimumOutput.Text,
                            conversionHint, vmToViewConverterOverride)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.DistributionViewModel.Statistics.P99,
                            view => view.P99Output.Text,
                            conversionHint, vmToViewConverterOverride)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.DistributionViewModel.Statistics.P90,
                            view => view.P90Output.Text,
                            conversionHint, vmToViewConverterOverride)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.DistributionViewModel.Statistics.Mean,
                            view => view.MeanOutput.Text,
                            conversionHint, vmToViewConverterOverride)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.DistributionViewModel.Statistics.P50,
                            view => view.MedianOutput.Text,
                            conversionHint, vmToViewConverterOverride)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.DistributionViewModel.Statistics.P10,
                            view => view.P10Output.Text,
                            conversionHint, vmToViewConverterOverride)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.DistributionViewModel.Statistics.P01,
                            view => view.P01Output.Text,
                            conversionHint, vmToViewConverterOverride)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                            ViewModel,
                            vm => vm.DistributionViewModel.Statistics.Maximum,
                            view => view.MaximumOutput.Text,
                            conversionHint, vmToViewConverterOverride)
                        .DisposeWith(disposables);

                    // The whole Statistics object is bound rather than a single value, because
                    // PercentileRatioConverter needs more than one figure to produce the ratio.
                    // The text refreshes when the Statistics reference changes. The caller's
                    // converter override is deliberately not used here.
                    this.OneWayBind(
                            ViewModel,
                            vm => vm.DistributionViewModel.Statistics,
                            view => view.RatioOutput.Text,
                            conversionHint: null, PercentileRatioConverter.Instance)
                        .DisposeWith(disposables);

                    // Every activation builds a fresh editor over the same view model, replacing
                    // the previous one, and the editor uses the same conversion hint and
                    // validator.
                    PopoutContent = new EmpiricalEditView(ViewModel, conversionHint, validator);
                });
        }

        /// <summary>
        /// Gets the content to display in the popout.
        /// </summary>
        public Object? PopoutContent
        {
            // This stays null until the view has been activated at least once.
            get;
            private set;
        }

        /// <summary>
        /// Gets the icon badge.
        /// </summary>
        public Object? IconBadge { get; }

        /// <inheritdoc/>
        public IObservable<Unit> AlternatePopoutTrigger { get; private set; }
    }
}
