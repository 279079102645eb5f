/*
 * Binds a WPF editor for a distribution given by a minimum, two percentile values and a maximum to
 * a WithPercentilesViewModel, building every binding anew each time the view activates. The
 * caller's propagation and blocking signals, converter overrides and validator pass straight into
 * each BindTextInput call. A DistributionLimitOptions stream, defaulting to
 * ReadWriteMinMaxAndLimitToP100andP00, drives the limit logic. It chooses which percentile
 * commands set the minimum and maximum, and fires them on ForceUpdateLimits (at most once per
 * activation), on non-NaN statistics, or when the value becomes newly probabilistic. Together with
 * NaN statistics, the same stream also makes the minimum and maximum inputs read-only.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary> 
    /// Interaction logic for CondensedPercentilesView.xaml 
    /// </summary> 
    public partial class CondensedPercentilesView : CondensedPercentilesViewBase, IDistributionParameterView
    {
        /// <summary> 
        /// Creates a new <see cref="CondensedPercentilesView" /> instance. 
        /// </summary> 
        /// <param name="viewModel">The view model for this view.</param> 
        public CondensedPercentilesView(
            WithPercentilesViewModel viewModel,
            IObservable<Unit> propagateToSourceSignal = null,
            IObservable<bool> blockViewUpdatesSignal = null,
            object conversionHint = null,
            IBindingTypeConverter vmToViewConverterOverride = null,
            IBindingTypeConverter viewToVmConverterOverride = null,
            IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null,
            Utility.Validator<double> validator = null)
        {
            // Must run first, because it creates the named XAML controls such as MinimumInput,
            // Value1Input and the menu items that the bindings below refer to.
            InitializeComponent();

            // Set before activation because the activation block reads
            // ViewModel.DistributionParameters directly to build the NaN replacements for the
            // minimum and maximum validators. A null view model would throw a
            // NullReferenceException there once the view activates.
            ViewModel = viewModel;

            // With no option signal, the option falls back to ReadWriteMinMaxAndLimitToP100andP00.
            limitAutoCalculationOptionSignal = limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00);

            // Everything inside runs on each activation, and each subscription is added to
            // disposables so it is torn down on deactivation. A later activation rebuilds all of
            // them against whatever ViewModel is current then.
            this.WhenActivated(disposables =>
            {
                // Making the view model the DataContext lets plain XAML bindings in the markup
                // resolve against it, and the binding follows any later replacement of ViewModel.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Called on every activation, after the XAML controls exist, with this view and
                // right alignment.
                Workarounds.ForceAlignAllTextBoxFloatingHints(this, HorizontalAlignment.Right);


                // Auto Binding

                this.BindTextInput(ViewModel,
                                        vm => vm.DistributionParameters.Minimum,
                                        view => view.MinimumInput.Text,
                                        propagateToSourceSignal,
                                        blockViewUpdatesSignal,
                                        conversionHint,
                                        vmToViewConverterOverride,
                                        viewToVmConverterOverride,
                                        validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMinimum))
                                        .DisposeWith(disposables);

                // The Minimum binding above differs from Value1 and Value2 because it wraps the
                // validator with ReplaceNanWith(AbsoluteMinimum). That double is read once, at
                // activation, so a later change of AbsoluteMinimum only takes effect on the next
                // activation. This menu item runs SetMinimumToP99 on demand, whatever the
                // auto-limiting option is.
                this.BindCommand(ViewModel,
                                        vm => vm.SetMinimumToP99,
                                        view => view.SetToP99MenuItem)
                                        .DisposeWith(disposables);

                // Value1 and Value2 use the caller's validator unchanged, with no NaN replacement,
                // but share the same propagation, blocking and converter arguments as the limits.
                this.BindTextInput(ViewModel,
                                        vm => vm.BaseParameters.Value1,
                                        view => view.Value1Input.Text,
                                        propagateToSourceSignal,
                                        blockViewUpdatesSignal,
                                        conversionHint,
                                        vmToViewConverterOverride,
                                        viewToVmConverterOverride,
                                        validator)
                                        .DisposeWith(disposables);

                // Tag carries a label built from Percentile1 by UnitService.GetPercentileString
                // with the "00" pattern. The binding is one-way, so the percentile itself is never
                // changed from this view.
                this.OneWayBind(ViewModel,
                                        vm => vm.BaseParameters.Percentile1,
                                        view => view.Value1Input.Tag,
                                x => UnitService.GetPercentileString(x, "00"))
                                .DisposeWith(disposables);

                // Same two-way text binding as Value1, for the second percentile value.
                this.BindTextInput(ViewModel,
                                        vm => vm.BaseParameters.Value2,
                                        view => view.Value2Input.Text,
                                        propagateToSourceSignal,
                                        blockViewUpdatesSignal,
                                        conversionHint,
                                        vmToViewConverterOverride,
                                        viewToVmConverterOverride,
                                        validator)
                                        .DisposeWith(disposables);

                // Labels Value2Input with Percentile2 the same way Value1Input gets Percentile1.
                this.OneWayBind(ViewModel,
                                        vm => vm.BaseParameters.Percentile2,
                                        view => view.Value2Input.Tag,
                                x => UnitService.GetPercentileString(x, "00"))
                                .DisposeWith(disposables);

                // Maximum mirrors Minimum: the validator's NaN is replaced with AbsoluteMaximum,
                // which is captured when the view activates.
                this.BindTextInput(ViewModel,
                                        vm => vm.DistributionParameters.Maximum,
                                        view => view.MaximumInput.Text,
                                        propagateToSourceSignal,
                                        blockViewUpdatesSignal,
                                        conversionHint,
                                        vmToViewConverterOverride,
                                        viewToVmConverterOverride,
                                        validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMaximum))
                                        .DisposeWith(disposables);

                // Menu entry that runs SetMaximumToP01 on demand, independent of the auto-limiting
                // option.
                this.BindCommand(ViewModel,
                                        vm => vm.SetMaximumToP01,
                                        view => view.SetToP01MenuItem)
                                        .DisposeWith(disposables);

                // Third maximum menu entry, bound to SetMaximumToInfinity; none of the pipelines
                // below invoke it. In the ForceUpdateLimits pipelines that follow, each forced
                // update is paired with the latest option and the latest valid statistics and then
                // filtered by option. FirstAsync lets only the first match per activation invoke
                // the combined command. The later gated pipelines use CombineLatest instead. They
                // therefore re-run their commands on every option emission or new non-NaN
                // statistics while the option still matches.
                this.BindCommand(ViewModel,
                                        vm => vm.SetMaximumToInfinity,
                                        view => view.SetToInfinityMenuItem)
                                        .DisposeWith(disposables);


                // Auto Limiting

                // Min 99 and Max 01

                // Force update if the DistributionLimitOptions intended for the currently displayed distribution type
                this.WhenAnyObservable(x => x.ViewModel.DistributionViewModel.ForceUpdateLimits)
                    .WithLatestFromFixed(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (_, x) => x) // if limitAutoCalculationOptionSignal is null then make it NDL
                    .WithLatestFromFixed(this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                                             .Where(x => x != DistributionStatistics.NaN)
                                             .DistinctUntilChanged()
                                             .ToUnit(),
                                         (x, __) => x) // combine "limitAutoCalculationOptionSignal" and "valid statistics"
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 ||
                                x == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01)
                    .ToUnit()
                    .FirstAsync()
                    .InvokeCommand(this, view => view.ViewModel.SetMinToP99AndMaxToP01)
                    .DisposeWith(disposables);


                // Min 90 and Max 10
                this.WhenAnyObservable(x => x.ViewModel.DistributionViewModel.ForceUpdateLimits)
                    .WithLatestFromFixed(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (_, x) => x) // if limitAutoCalculationOptionSignal is null then make it NDL
                    .WithLatestFromFixed(this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                                             .Where(x => x != DistributionStatistics.NaN)
                                             .DistinctUntilChanged()
                                             .ToUnit(),
                                         (x, __) => x) // combine "limitAutoCalculationOptionSignal" and "valid statistics"
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10)
                    .ToUnit()
                    .FirstAsync()
                    .InvokeCommand(this, view => view.ViewModel.SetMinToP90AndMaxToP10)
                    .DisposeWith(disposables);


                // Emits once for each non-NaN statistics value. Replay(1)/RefCount shares one
                // underlying WhenAnyValue subscription among all the gated pipelines below,
                // instead of creating one per pipeline, and hands each the current value.
                var baseStatsGateSignal = this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                                              .Where(x => x != DistributionStatistics.NaN)
                                              .ToUnit()
                                              .Replay(1)
                                              .RefCount(); // Prevent code from running multiple times

                // "Min 100, Max 00"
                limitAutoCalculationOptionSignal
                    .CombineLatest(baseStatsGateSignal,
                                   (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP100)
                    .DisposeWith(disposables);

                // "Min 100, Max 00"
                limitAutoCalculationOptionSignal
                    .CombineLatest(baseStatsGateSignal,
                                   (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP00)
                    .DisposeWith(disposables);



                // Min 99 and Max 01
                limitAutoCalculationOptionSignal
                    .CombineLatest(baseStatsGateSignal,
                                   (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP99)
                    .DisposeWith(disposables);

                // Min 99 and Max 01
                limitAutoCalculationOptionSignal
                    .CombineLatest(baseStatsGateSignal,
                                   (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP01)
                    .DisposeWith(disposables);


                // Min 90 and Max 10
                limitAutoCalculationOptionSignal
                    .CombineLatest(baseStatsGateSignal,
                                   (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP90)
                    .DisposeWith(disposables);

                // Min 90 and Max 10
                limitAutoCalculationOptionSignal
                    .CombineLatest(baseStatsGateSignal,
                                   (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP10)
                    .DisposeWith(disposables);


                // True while the statistics are NaN or the option is any ReadOnly variant,
                // otherwise false. For example, ReadWriteMinMaxAndLimitToP99andP01 with valid
                // statistics gives false, so the inputs stay editable. The same option with NaN
                // statistics gives true. CombineLatest emits only after both sources have a value.
                // WhenAnyValue supplies one at subscription, and the default option stream emits a
                // single value.
                var isMinAndMaxInputReadonlySignal = this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                                                         .Select(x => x == DistributionStatistics.NaN)
                                                         .CombineLatest(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00),
                                                                        (isNan, opt) => (isNan, opt))
                                                         .Select(x => x.isNan ||
                                                                      x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 ||
                                                                      x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 ||
                                                                      x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10 ||
                                                                      x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndDontChangeLimits
                                                         );

                // The signal is not shared, so this BindTo, the one below and the two
                // CombineLatest pipelines each subscribe to it separately and evaluate it
                // independently.
                isMinAndMaxInputReadonlySignal.BindTo(this, x => x.MinimumInput.IsReadOnly)
                                              .DisposeWith(disposables);

                // The maximum input takes the same flag, so both limits lock and unlock together.
                isMinAndMaxInputReadonlySignal.BindTo(this, x => x.MaximumInput.IsReadOnly)
                                              .DisposeWith(disposables);


                // Applies the P100/P00 defaults when the value has just become probabilistic, the
                // option is ReadWriteMinMaxAndLimitToP100andP00, and the min/max inputs are
                // not read-only, which here happens only while the statistics are valid. The gate
                // stream must also have emitted at least once, so all four sources need a value
                // before anything fires. The gate's value itself is ignored.
                var onStoD100Percentile = limitAutoCalculationOptionSignal
                                              .CombineLatest(isMinAndMaxInputReadonlySignal,
                                                             baseStatsGateSignal,
                                                             this.WhenAnyValue(x => x.ViewModel.IsNewlyProbabilistic),
                                                             (a, b, c, d) => a == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00 &&
                                                                             !b &&
                                                                             d)
                                              .Where(x => x);

                // CombineLatest re-emits whenever any of its four sources changes. The command
                // therefore runs again on each later emission while all conditions still hold, for
                // example when new non-NaN statistics arrive while IsNewlyProbabilistic is still
                // true.
                onStoD100Percentile
                    .ToUnit()
                    .InvokeCommand(this, v => v.ViewModel.SetMinToP100AndMaxToP00)
                    .DisposeWith(disposables);


                // Min 99 and Max 01
                var onStoD99Percentile = limitAutoCalculationOptionSignal
                                              .CombineLatest(isMinAndMaxInputReadonlySignal,
                                                             baseStatsGateSignal,
                                                             this.WhenAnyValue(x => x.ViewModel.IsNewlyProbabilistic),
                                                             (a, b, c, d) => a == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01 &&
                                                                             !b &&
                                                                             d)
                                              .Where(x => x);

                // Same pattern as the P100/P00 case, but keyed on
                // ReadWriteMinMaxAndLimitToP99andP01, so for a given option value at most one of
                // the two read-write pipelines can fire. SetMinToP99AndMaxToP01 is also the
                // command the ForceUpdateLimits pipeline invokes for the P99/P01 options.
                onStoD99Percentile
                    .ToUnit()
                    .InvokeCommand(this, v => v.ViewModel.SetMinToP99AndMaxToP01)
                    .DisposeWith(disposables);
            });
        }
    }
}
