/*
 * Builds a WPF editor for a distribution defined by a mean and a percentile ratio, with optional
 * minimum and maximum limits and read-only percentile outputs. Each binding is made inside
 * WhenActivated and disposed with the activation. Text inputs flow back to the view model through
 * BindTextInput, which takes the caller's propagation, blocking, converter and validator settings.
 * An optional limit-option signal, combined with non-NaN statistics updates, decides when the view
 * model's limit commands fire and whether the minimum and maximum boxes are read-only.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public partial class ExpandedMeanAndPercentileRatioView : ExpandedMeanAndPercentileRatioViewBase, IDistributionParameterView
    {
        /// <summary>
        /// Every parameter except viewModel may be null. When limitAutoCalculationOptionSignal is
        /// null, the limit pipelines below that use ?. are never subscribed. The others fall back
        /// to ReadWriteMinMaxAndLimitToP100andP00.
        /// </summary>
        public ExpandedMeanAndPercentileRatioView(WithMeanAndPercentileRatioViewModel viewModel, IObservable<Unit> propagateToSourceSignal = null, IObservable<Boolean> blockViewUpdatesSignal = null, Object conversionHint = null, IBindingTypeConverter vmToViewConverterOverride = null, IBindingTypeConverter viewToVmConverterOverride = null, IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null, Validator<Double> validator = null)
        {
            InitializeComponent();
            // A null view model is rejected here, before activation, so the activation block can
            // read ViewModel members directly.
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            
            this.WhenActivated(disposables =>
            {
                // Keeps DataContext in step with ViewModel so XAML bindings resolve against the
                // same object as these code bindings.
                this.WhenAnyValue(v => v.ViewModel)
                	.BindTo(this, x => x.DataContext)
                	.DisposeWith(disposables);

                this.ForceAlignAllTextBoxFloatingHints(HorizontalAlignment.Right);

                // The minimum is validated by the caller's validator after ReplaceNanWith is
                // applied with AbsoluteMinimum. AbsoluteMinimum is read once at activation, so
                // later changes to it are not picked up until the view reactivates.
                this.BindTextInput(ViewModel,
                	vm => vm.DistributionParameters.Minimum, view => view.MinimumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMinimum))
                	.DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.SetMinimumToP99, view => view.SetToP99MenuItem)
                	.DisposeWith(disposables);

                // The five outputs map P99, P90, P50, P10 and P01 to P99Output, LowerValueOutput,
                // MedianOutput, HigherValueOutput and P01Output in that order.
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P99, view => view.P99Output.Text, conversionHint, vmToViewConverterOverride)
                	.DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P90, view => view.LowerValueOutput.Text, conversionHint, vmToViewConverterOverride)
                	.DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P50, view => view.MedianOutput.Text, conversionHint, vmToViewConverterOverride)
                	.DisposeWith(disposables);

                // Unlike the limit inputs, the mean uses the caller's validator unchanged.
                this.BindTextInput(ViewModel,
                	vm => vm.BaseParameters.Mean, view => view.MeanInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator)
                	.DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P10, view => view.HigherValueOutput.Text, conversionHint, vmToViewConverterOverride)
                	.DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P01, view => view.P01Output.Text, conversionHint, vmToViewConverterOverride)
                	.DisposeWith(disposables);

                // Mirrors the minimum binding, using AbsoluteMaximum, which is also captured at
                // activation.
                this.BindTextInput(ViewModel,
                	vm => vm.DistributionParameters.Maximum, view => view.MaximumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMaximum))
                	.DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.SetMaximumToP01, view => view.SetToP01MenuItem)
                	.DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.SetMaximumToInfinity, view => view.SetToInfinityMenuItem)
                	.DisposeWith(disposables);

                // The ratio ignores the caller's conversion hint and converters and always uses
                // PercentileRatioConverter both ways. Its validator rejects infinity and anything
                // below 1, and the limit is shown with format "N0".
                this.BindTextInput(ViewModel,
                	vm => vm.BaseParameters.PercentileRatio, view => view.RatioInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, null, PercentileRatioConverter.Instance, PercentileRatioConverter.Instance, x => ValidationHelper.Initialize(x).IsNotInfinity().IsGreaterThanOrEqualTo(1, limitFormat: "N0").Validate())
                	.DisposeWith(disposables);


                // Fires SetMinToP99AndMaxToP01 at most once per activation, because FirstAsync
                // completes after the first pass. That pass needs a ForceUpdateLimits signal, a
                // non-NaN statistics value, and a latest option that is one of the two P99/P01
                // options. With no option signal, the default option fails the Where, so this
                // never fires.
                this.WhenAnyObservable(x => x.ViewModel.DistributionViewModel.ForceUpdateLimits)
                	.WithLatestFromFixed(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (_, x) => x)
                	.WithLatestFromFixed(this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics).Where(x => x != DistributionStatistics.NaN).DistinctUntilChanged().ToUnit(), (x, __) => x)
                	.Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 || x == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01)
                	.ToUnit()
                	.FirstAsync()
                	.InvokeCommand(this, view => view.ViewModel.SetMinToP99AndMaxToP01)
                	.DisposeWith(disposables);

                // Replay(1).RefCount() shares one statistics subscription across the limit
                // pipelines below and hands the current value to each of them. It fires on every
                // non-NaN statistics change, so limits are recalculated whenever the distribution
                // changes.
                var updateLimitSignal = this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics).Where(x => x != DistributionStatistics.NaN).ToUnit().Replay(1).RefCount();
	            // Re-runs on each option change and on each non-NaN statistics change. For
	            // ReadOnlyMinMaxAndLimitToP100andP00, the minimum is set to P100 here and the
	            // maximum to P00 on the next line.
	            limitAutoCalculationOptionSignal?.CombineLatest(updateLimitSignal, (x, __) => x).Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00).ToUnit().InvokeCommand(this, view => view.ViewModel.SetMinimumToP100).DisposeWith(disposables);
				limitAutoCalculationOptionSignal?.CombineLatest(updateLimitSignal, (x, __) => x).Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00).ToUnit().InvokeCommand(this, view => view.ViewModel.SetMaximumToP00).DisposeWith(disposables);
            	// Same as the two lines above for ReadOnlyMinMaxAndLimitToP99andP01: minimum to
            	// P99, maximum to P01. Read-write options and ReadOnlyMinMaxAndDontChangeLimits
            	// invoke none of these four.
            	limitAutoCalculationOptionSignal?.CombineLatest(updateLimitSignal, (x, __) => x).Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01).ToUnit().InvokeCommand(this, view => view.ViewModel.SetMinimumToP99).DisposeWith(disposables);
				limitAutoCalculationOptionSignal?.CombineLatest(updateLimitSignal, (x, __) => x).Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01).ToUnit().InvokeCommand(this, view => view.ViewModel.SetMaximumToP01).DisposeWith(disposables);
	            
                // Read-only is true while statistics are NaN, or when the option is any of the
                // three ReadOnly options. Example: option ReadWriteMinMaxAndLimitToP99andP01 with
                // valid statistics gives false, so both boxes stay editable. This observable is
                // not shared, so each subscriber below subscribes to it on its own.
                var isReadOnlySignal = this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics).Select(x => x == DistributionStatistics.NaN).CombineLatest(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (isNan, opt) => new { isNan, opt }).Select(x => x.isNan || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndDontChangeLimits);
                // Both limit boxes share one read-only rule, so they are never editable
                // independently.
                isReadOnlySignal
	                .BindTo(this, x => x.MinimumInput.IsReadOnly)
	                .DisposeWith(disposables);
				isReadOnlySignal
	                .BindTo(this, x => x.MaximumInput.IsReadOnly)
	                .DisposeWith(disposables);


	            // This repeats the recalculation above, gated on the inputs currently being
	            // read-only. Where(x => x) drops false values, so later statistics updates re-fire
	            // only while the option and the read-only flag still hold.
	            limitAutoCalculationOptionSignal?
		            .CombineLatest(isReadOnlySignal, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 && ro)
		            .CombineLatest(updateLimitSignal, (x, __) => x)
		            .Where(x => x)
		            .ToUnit()
		            .InvokeCommand(this, view => view.ViewModel.SetMinimumToP100)
		            .DisposeWith(disposables);
	            
	            // Gated maximum counterpart of the P100 minimum pipeline above: sets the maximum
	            // to P00 while the ReadOnly P100/P00 option holds and the inputs are read-only.
	            limitAutoCalculationOptionSignal?
		            .CombineLatest(isReadOnlySignal, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 && ro)
		            .CombineLatest(updateLimitSignal, (x, __) => x)
		            .Where(x => x)
		            .ToUnit()
		            .InvokeCommand(this, view => view.ViewModel.SetMaximumToP00)
		            .DisposeWith(disposables);
	            
	            // The same gating applied to ReadOnlyMinMaxAndLimitToP99andP01, setting the
	            // minimum to P99. The next block sets the maximum to P01.
	            limitAutoCalculationOptionSignal?
		            .CombineLatest(isReadOnlySignal, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 && ro)
		            .CombineLatest(updateLimitSignal, (x, __) => x)
		            .Where(x => x)
		            .ToUnit()
		            .InvokeCommand(this, view => view.ViewModel.SetMinimumToP99)
		            .DisposeWith(disposables);
	            
	            // Last of the four gated pipelines. Like the others, it is skipped entirely when
	            // no option signal was supplied.
	            limitAutoCalculationOptionSignal?
		            .CombineLatest(isReadOnlySignal, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 && ro)
		            .CombineLatest(updateLimitSignal, (x, __) => x)
		            .Where(x => x)
		            .ToUnit()
		            .InvokeCommand(this, view => view.ViewModel.SetMaximumToP01)
		            .DisposeWith(disposables);
            });
        }
    }
}
