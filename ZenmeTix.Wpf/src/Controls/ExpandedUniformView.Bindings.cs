/*
 * Presents a uniform distribution with editable minimum and maximum bounds next to read-only
 * percentile, mean and ratio outputs. All wiring happens in the activation callback, so every
 * binding and command link is disposed on deactivation and rebuilt on the next activation. Input
 * bindings take optional signals and converter overrides from the caller, while the output
 * bindings reuse the view-model-to-view converter override, except the ratio output, which always
 * uses the percentile ratio converter.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public partial class ExpandedUniformView : ExpandedUniformViewBase, IDistributionParameterView
    {
        /// <summary>
        /// Optional arguments are passed straight through to the text-input and one-way bindings,
        /// so leaving them null keeps the default binding behaviour.
        /// </summary>
        public ExpandedUniformView(
            UniformViewModel viewModel,
            IObservable<Unit>? propagateToSourceSignal = null,
            IObservable<bool>? blockViewUpdatesSignal = null,
            object? conversionHint = null,
            IBindingTypeConverter? vmToViewConverterOverride = null,
            IBindingTypeConverter? viewToVmConverterOverride = null,
            Validator<double>? validator = null)
        {
            InitializeComponent();
            // The null check runs before activation because the activation callback dereferences
            // ViewModel without further checks.
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            // The callback reads ViewModel again on each activation, so the AbsoluteMinimum and
            // AbsoluteMaximum handed to ReplaceNanWith are taken at activation time, not at
            // construction. The floating-hint alignment workaround is also reapplied on every
            // activation.
            this.WhenActivated(disposables =>
            {
                /* Bind the ViewModel object */
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                /* Align all text box floating hints to the right for the purposes of this single case. */
                Workarounds.ForceAlignAllTextBoxFloatingHints(this, HorizontalAlignment.Right);

                /* Bind/command input controls to ViewModel */
                this.BindTextInput(ViewModel, vm => vm.DistributionParameters.Minimum, view => view.MinimumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMinimum)).DisposeWith(disposables);
                // The menu item follows the command's can-execute state, which the view model ties
                // to statistics being available.
                this.BindCommand(ViewModel, vm => vm.SetMinimumToP99, view => view.SetToP99MenuItem).DisposeWith(disposables);

                /* Bind ViewModel parameters to output controls */
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P99, view => view.P99Output.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);
                // Percentiles are mapped in reverse order: P90 feeds the lower-value box and P10
                // the higher-value box, with P99 shown beside the minimum and P01 beside the
                // maximum.
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P90, view => view.LowerValueOutput.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.Mean, view => view.MeanOutput.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P50, view => view.LikeliestOutput.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P10, view => view.HigherValueOutput.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P01, view => view.P01Output.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);

                /* Bind/command input controls to ViewModel */
                this.BindTextInput(ViewModel, vm => vm.DistributionParameters.Maximum, view => view.MaximumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMaximum)).DisposeWith(disposables);
                // Mirrors the minimum pair above: running it copies P01 into Maximum.
                this.BindCommand(ViewModel, vm => vm.SetMaximumToP01, view => view.SetToP01MenuItem).DisposeWith(disposables);

                /* Bind ViewModel parameters to output controls */
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics, view => view.RatioOutput.Text, conversionHint: null, vmToViewConverterOverride: Converters.PercentileRatioConverter.Instance).DisposeWith(disposables);
            });
        }
    }
}
