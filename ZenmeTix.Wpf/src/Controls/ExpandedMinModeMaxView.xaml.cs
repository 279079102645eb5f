/*
 * Builds the expanded editor for a distribution described by minimum, likeliest and maximum
 * values. It binds three text inputs to the view model's distribution parameters and six read-only
 * outputs to the statistics computed by its DistributionViewModel. All bindings are created on
 * activation and disposed on deactivation. The optional constructor arguments are passed unchanged
 * to every input binding, and the conversion hint and view-model-to-view converter also go to five
 * of the output bindings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Base class for the MinModeMax input view.
    /// </summary>
    public class ExpandedMinModeMaxViewBase: ReactiveUserControl<WithMinModeMaxViewModel>
    {}

    public partial class ExpandedMinModeMaxView: IDistributionParameterView
    {
        // * //
        // * Constructors
        // * //

        public ExpandedMinModeMaxView
        (
            WithMinModeMaxViewModel viewModel,
            IObservable<Unit> propagateToSourceSignal = null,
            IObservable<bool> blockViewUpdatesSignal = null,
            object conversionHint = null,
            IBindingTypeConverter vmToViewConverterOverride = null,
            IBindingTypeConverter viewToVmConverterOverride = null,
            Validator<double> validator = null
        )
        {
            // Must run first so that the named input and output elements exist before any binding
            // refers to them.
            InitializeComponent();

            // Assigned before WhenActivated so the activation block can read ViewModel and its
            // parameters; a null view model throws ArgumentNullException.
            ViewModel = viewModel
                     ?? throw new ArgumentNullException(nameof(viewModel));

            this.WhenActivated
            (
                disposables =>
                {
                    // Keeps DataContext pointing at the current view model, so XAML bindings see
                    // the same object as the code bindings.
                    this.WhenAnyValue(v => v.ViewModel)
                        .BindTo(this, v => v.DataContext)
                        .DisposeWith(disposables);

                    // Runs again on each activation, together with the bindings below.
                    this.ForceAlignAllTextBoxFloatingHints(HorizontalAlignment.Right);

                    // AbsoluteMinimum is read once here, when the view activates, so later changes
                    // to it reach this validator only after the view is reactivated.
                    this.BindTextInput
                    (
                        ViewModel,
                        vm => vm.DistributionParameters.Minimum,
                        view => view.MinimumInput.Text,
                        propagateToSourceSignal,
                        blockViewUpdatesSignal,
                        conversionHint,
                        vmToViewConverterOverride,
                        viewToVmConverterOverride,
                        validator
                                .ReplaceNanWith
                                (
                                    ViewModel.DistributionParameters.AbsoluteMinimum
                                )
                    )
                    .DisposeWith(disposables);

                    // Each output path goes through DistributionViewModel.Statistics, so these
                    // fields refresh whenever a new statistics object is published. Before that
                    // they show the fields of DistributionStatistics.NaN.
                    this
                        .OneWayBind
                        (ViewModel,
                            vm => vm.DistributionViewModel.Statistics.P99,
                            view => view.P99Output.Text,
                            conversionHint,
                            vmToViewConverterOverride
                        )
                        .DisposeWith(disposables);

                    // Statistics.P90 is shown in LowerValueOutput here, and P10 is shown in
                    // HigherValueOutput below.
                    this
                        .OneWayBind
                        (ViewModel,
                            vm => vm.DistributionViewModel.Statistics.P90,
                            view => view.LowerValueOutput.Text,
                            conversionHint,
                            vmToViewConverterOverride
                        )
                        .DisposeWith(disposables);

                    this
                        .OneWayBind
                        (ViewModel,
                            vm => vm.DistributionViewModel.Statistics.Mean,
                            view => view.MeanOutput.Text,
                            conversionHint,
                            vmToViewConverterOverride
                        )
                        .DisposeWith(disposables);

                    // Likeliest gets the caller's validator unchanged, unlike the minimum and
                    // maximum inputs, which wrap it with ReplaceNanWith.
                    this.BindTextInput
                    (
                        ViewModel,
                        vm => vm.DistributionParameters.Likeliest,
                        view => view.LikeliestInput.Text,
                        propagateToSourceSignal,
                        blockViewUpdatesSignal,
                        conversionHint,
                        vmToViewConverterOverride,
                        viewToVmConverterOverride,
                        validator
                    )
                    .DisposeWith(disposables);

                    this
                        .OneWayBind
                        (ViewModel,
                            vm => vm.DistributionViewModel.Statistics.P10,
                            view => view.HigherValueOutput.Text,
                            conversionHint,
                            vmToViewConverterOverride
                        )
                        .DisposeWith(disposables);

                    this
                        .OneWayBind
                        (ViewModel,
                            vm => vm.DistributionViewModel.Statistics.P01,
                            view => view.P01Output.Text,
                            conversionHint,
                            vmToViewConverterOverride
                        )
                        .DisposeWith(disposables);

                    // Mirrors the minimum input, using AbsoluteMaximum, which is likewise captured
                    // once at activation.
                    this.BindTextInput
                    (
                        ViewModel,
                        vm => vm.DistributionParameters.Maximum,
                        view => view.MaximumInput.Text,
                        propagateToSourceSignal,
                        blockViewUpdatesSignal,
                        conversionHint,
                        vmToViewConverterOverride,
                        viewToVmConverterOverride,
                        validator
                                .ReplaceNanWith
                                (
                                    ViewModel.DistributionParameters.AbsoluteMaximum
                                )
                    )
                    .DisposeWith(disposables);

                    // Binds the whole statistics object rather than a single field, so
                    // PercentileRatioConverter can derive the ratio from it. The caller's
                    // conversion hint and converter override are not used for this output.
                    this
                        .OneWayBind
                        (ViewModel,
                            vm => vm.DistributionViewModel.Statistics,
                            view => view.RatioOutput.Text,
                            null,
                            PercentileRatioConverter.Instance
                        )
                        .DisposeWith(disposables);
                }
            );
        }
    }
}
