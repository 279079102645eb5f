/*
 * Connects a compact editor for a distribution to a WithP01AndPercentileRatioViewModel. The
 * distribution is set by a P01 value, a percentile ratio, and minimum and maximum limits. All
 * bindings and subscriptions are created inside WhenActivated and disposed together when the view
 * deactivates. Text inputs write edits back to the view model, and context-menu items run its
 * limit commands. Reactive pipelines combine the optional limit option signal with
 * BaseDistributionStatistics to lock the limit boxes and to run the same limit commands
 * automatically. The caller's hint, converters and validator apply to the minimum, P01 and maximum
 * inputs but not to the ratio.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;

using ReactiveUI;

using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for CondensedP01AndPercentileRatioView.xaml
    /// </summary>
    public partial class CondensedP01AndPercentileRatioView : CondensedP01AndPercentileRatioViewBase, IDistributionParameterView
    {
        /// <summary>
        /// Only viewModel is dereferenced without a default, and every other argument may be null.
        /// A null limit option signal skips each pattern-matched pipeline below. Where a default is
        /// substituted, a null signal becomes ReadWriteMinMaxAndLimitToP100andP00.
        /// </summary>
        public CondensedP01AndPercentileRatioView(WithP01AndPercentileRatioViewModel viewModel, IObservable<Unit> propagateToSourceSignal = null, IObservable<bool> blockViewUpdatesSignal = null, object conversionHint = null, ReactiveUI.IBindingTypeConverter vmToViewConverterOverride = null, ReactiveUI.IBindingTypeConverter viewToVmConverterOverride = null, IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null, ZenmeTix.Utility.Validator<double> validator = null)
        {
            InitializeComponent();
            // ViewModel must be non-null before activation, because the activation block reads
            // ViewModel.DistributionParameters directly instead of through an observable.
            ViewModel = viewModel;
            
            // Runs on every activation. Deactivation disposes everything added to disposables, and
            // the next activation rebuilds it, which also re-arms the FirstAsync pipeline.
            this.WhenActivated(disposables =>
            {
                // Keeps DataContext in step with ViewModel, including any later replacement of the
                // view model.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(disposables);
                Workarounds.ForceAlignAllTextBoxFloatingHints(this, HorizontalAlignment.Right);

                // AbsoluteMinimum is read once, when this block runs, so the value handed to
                // ReplaceNanWith does not follow later changes until the next activation.
                this.BindTextInput(ViewModel, vm => vm.DistributionParameters.Minimum, view => view.MinimumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMinimum)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.SetMinimumToP99, view => view.SetToP99MenuItem).DisposeWith(disposables);
                
                // Unlike the two limit inputs, the P01 input uses the caller's validator as given,
                // without ReplaceNanWith.
                this.BindTextInput(ViewModel, vm => vm.BaseParameters.Value, view => view.P01Input.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator).DisposeWith(disposables);
                // The ratio uses neither conversionHint nor the caller's converters or validator.
                // PercentileRatioConverter converts in both directions, and the inline validator
                // rejects infinity and anything below 1, formatting the limit with "N0". For
                // example, 0.5 fails while 1 and 3.2 pass.
                this.BindTextInput(ViewModel, vm => vm.BaseParameters.PercentileRatio, view => view.RatioInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, vmToViewConverterOverride: PercentileRatioConverter.Instance, viewToVmConverterOverride: PercentileRatioConverter.Instance, validator: x => x.Initialize().IsNotInfinity(null).IsGreaterThanOrEqualTo(1, null, "N0").Validate()).DisposeWith(disposables);

                // As with the minimum, AbsoluteMaximum is captured once at activation for
                // ReplaceNanWith.
                this.BindTextInput(ViewModel, vm => vm.DistributionParameters.Maximum, view => view.MaximumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMaximum)).DisposeWith(disposables);
                // BindCommand also ties each menu item's enabled state to its command's ability to
                // execute.
                this.BindCommand(ViewModel, vm => vm.SetMaximumToP01, view => view.SetToP01MenuItem).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.SetMaximumToInfinity, view => view.SetToInfinityMenuItem).DisposeWith(disposables);

                // Each ForceUpdateLimits emission becomes the current limit option, and the
                // statistics stream's value is discarded by the second selector. Only the two
                // P99/P01 options pass, and FirstAsync runs SetMinToP99AndMaxToP01 at most once
                // per activation. With no option signal the default option never passes the
                // filter.
                this.WhenAnyObservable(view => view.ViewModel.DistributionViewModel.ForceUpdateLimits)
                    .WithLatestFromFixed(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (_, x) => x)
                    .WithLatestFromFixed(this.WhenAnyValue(vm => vm.ViewModel.BaseDistributionStatistics).Where(x => x != DistributionStatistics.NaN).DistinctUntilChanged().ToUnit(), (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 || x == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01)
                    .ToUnit()
                    .FirstAsync()
                    .InvokeCommand(this, view => view.ViewModel.SetMinToP99AndMaxToP01)
                    .DisposeWith(disposables);

                //common for min and max. Force reasonable limits when using specific options
                var onceDistributionCalculated = this.WhenAnyValue(vm => vm.ViewModel.BaseDistributionStatistics)
                    .Where(x => x != DistributionStatistics.NaN)
                    .ToUnit()
                    .Replay(1)
                    .RefCount();

                // onceDistributionCalculated emits on every non-NaN statistics change and replays
                // the latest value through one shared subscription. Because of the replay, the
                // CombineLatest calls subscribed later still see statistics computed earlier. This
                // pipeline sets the minimum to P100 on each option or statistics emission while
                // the option is ReadOnlyMinMaxAndLimitToP100andP00.
                if (limitAutoCalculationOptionSignal is IObservable<DistributionLimitOptions> opt1)
                    opt1.CombineLatest(onceDistributionCalculated, (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP100)
                    .DisposeWith(disposables);
                // Same trigger and option as above, setting the maximum to P00.
                if (limitAutoCalculationOptionSignal is IObservable<DistributionLimitOptions> opt2)
                    opt2.CombineLatest(onceDistributionCalculated, (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP00)
                    .DisposeWith(disposables);
                // Same trigger for ReadOnlyMinMaxAndLimitToP99andP01, setting the minimum to P99.
                if (limitAutoCalculationOptionSignal is IObservable<DistributionLimitOptions> opt3)
                    opt3.CombineLatest(onceDistributionCalculated, (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP99)
                    .DisposeWith(disposables);
                // Same trigger for ReadOnlyMinMaxAndLimitToP99andP01, setting the maximum to P01.
                if (limitAutoCalculationOptionSignal is IObservable<DistributionLimitOptions> opt4)
                    opt4.CombineLatest(onceDistributionCalculated, (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP01)
                    .DisposeWith(disposables);

                //This part is to react to various conditions
                var readOnly = this.WhenAnyValue(vm => vm.ViewModel.BaseDistributionStatistics)
                    .Select(x => x == DistributionStatistics.NaN)
                    .CombineLatest(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (isNan, opt) => (isNan, opt))
                    .Select(x => x.isNan || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndDontChangeLimits);
                // readOnly is true while statistics are NaN, or whenever the option is one of the
                // three read-only options. For example, with no option signal the default is
                // read-write, so both boxes are locked only while statistics are NaN.
                readOnly.BindTo(this, x => x.MinimumInput.IsReadOnly).DisposeWith(disposables);
                readOnly.BindTo(this, x => x.MaximumInput.IsReadOnly).DisposeWith(disposables);

                
                // Repeats the earlier P100 trigger but also re-fires on every readOnly emission,
                // which includes NaN statistics updates once a non-NaN value has been replayed.
                // With this option readOnly is always true, so the condition reduces to the option
                // check.
                if (limitAutoCalculationOptionSignal is IObservable<DistributionLimitOptions> opt5)
                    opt5.CombineLatest(readOnly, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 && ro)
                    .CombineLatest(onceDistributionCalculated, (x, __) => x)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP100)
                    .DisposeWith(disposables);
                // Same condition as above, setting the maximum to P00.
                if (limitAutoCalculationOptionSignal is IObservable<DistributionLimitOptions> opt6)
                    opt6.CombineLatest(readOnly, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 && ro)
                    .CombineLatest(onceDistributionCalculated, (x, __) => x)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP00)
                    .DisposeWith(disposables);
                // Same pattern for ReadOnlyMinMaxAndLimitToP99andP01, setting the minimum to P99.
                if (limitAutoCalculationOptionSignal is IObservable<DistributionLimitOptions> opt7)
                    opt7.CombineLatest(readOnly, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 && ro)
                    .CombineLatest(onceDistributionCalculated, (x, __) => x)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP99)
                    .DisposeWith(disposables);
                // Same pattern for ReadOnlyMinMaxAndLimitToP99andP01, setting the maximum to P01.
                if (limitAutoCalculationOptionSignal is IObservable<DistributionLimitOptions> opt8)
                    opt8.CombineLatest(readOnly, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 && ro)
                    .CombineLatest(onceDistributionCalculated, (x, __) => x)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP01)
                    .DisposeWith(disposables);
            });
        }
    }
}
