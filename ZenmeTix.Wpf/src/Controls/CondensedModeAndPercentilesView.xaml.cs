/*
 * Edits a distribution's minimum, maximum and two percentile values in a compact WPF view, and
 * keeps the minimum and maximum in step with the distribution's statistics. The constructor stores
 * the view model and the optional signals. All bindings are created inside WhenActivated and torn
 * down through the shared disposables. Text boxes and menu items are two-way bound to the view
 * model. Reactive pipelines then combine the limit option signal, the non-NaN
 * BaseDistributionStatistics stream, ForceUpdateLimits and IsNewlyProbabilistic to pick which Set…
 * command to invoke. They also decide whether the minimum and maximum boxes are read-only.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public partial class CondensedModeAndPercentilesView : CondensedModeAndPercentilesViewBase, IDistributionParameterView
    {
        /// <summary>
        /// The optional signals, conversion hint and converter overrides are passed unchanged to
        /// every BindTextInput call. The limit option signal alone decides which automatic limit
        /// commands run and when the minimum and maximum boxes are read-only.
        /// </summary>
        public CondensedModeAndPercentilesView(ModeAndPercentilesViewModel viewModel,
                   IObservable<Unit> propagateToSourceSignal = null,
                   IObservable<bool> blockViewUpdatesSignal = null,
                   object conversionHint = null,
                   IBindingTypeConverter vmToViewConverterOverride = null,
                   IBindingTypeConverter viewToVmConverterOverride = null,
                   IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null,
                   Validator<double> validator = null)
        {
            // Creates the named XAML elements (MinimumInput, Value1Input, the menu items and
            // others) that every binding below refers to.
            InitializeComponent();

            // A null view model fails here at construction time, not later when the activation
            // block first reads ViewModel.
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            // The fallback Observable.Return yields ReadWriteMinMaxAndLimitToP100andP00 once and
            // completes. Under that default, none of the read-only pipelines below ever fire, and
            // only the IsNewlyProbabilistic P100/P00 pipeline can act.
            limitAutoCalculationOptionSignal = limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00);

            // Everything in this block runs on each activation, and every subscription added to
            // disposables is released on deactivation. One-shot pipelines such as the FirstAsync
            // ones therefore re-arm every time the view is activated again.
            this.WhenActivated(
                disposables =>
                {
                    /*---------- VIEW -> VIEWMODEL -------------------------------------------------------------------------------------------------------------------------------------*/
                    this.WhenAnyValue(v => v.ViewModel)
                        .BindTo(this, v => v.DataContext)
                        .DisposeWith(disposables);

                    // This runs after the DataContext binding is set up and before the text
                    // bindings, on every activation of the view.
                    Workarounds.ForceAlignAllTextBoxFloatingHints(this, HorizontalAlignment.Right);

                    // AbsoluteMinimum is read once, when this activation block runs, and handed to
                    // ReplaceNanWith. A later change to AbsoluteMinimum is not seen by this
                    // binding until the view is activated again.
                    this.BindTextInput(
                            ViewModel,
                            vm => vm.DistributionParameters.Minimum,
                            view => view.MinimumInput.Text,
                            validator: validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMinimum),
                            propagateToSourceSignal: propagateToSourceSignal,
                            blockViewUpdatesSignal: blockViewUpdatesSignal,
                            conversionHint: conversionHint,
                            vmToViewConverterOverride: vmToViewConverterOverride,
                            viewToVmConverterOverride: viewToVmConverterOverride)
                        .DisposeWith(disposables);

                    // The same SetMinimumToP99 command is also invoked automatically by the
                    // read-only P99/P01 pipeline further down, so the menu item and the automatic
                    // path share its CanExecute state.
                    this.BindCommand(
                            ViewModel,
                            vm => vm.SetMinimumToP99,
                            view => view.SetToP99MenuItem)
                        .DisposeWith(disposables);

                    // Unlike the minimum and maximum boxes, the percentile value boxes use the
                    // caller's validator as is, with no NaN replacement.
                    this.BindTextInput(
                            ViewModel,
                            vm => vm.BaseParameters.Value1,
                            view => view.Value1Input.Text,
                            validator: validator,
                            propagateToSourceSignal: propagateToSourceSignal,
                            blockViewUpdatesSignal: blockViewUpdatesSignal,
                            conversionHint: conversionHint,
                            vmToViewConverterOverride: vmToViewConverterOverride,
                            viewToVmConverterOverride: viewToVmConverterOverride)
                        .DisposeWith(disposables);

                    // The binding is one-way, so the percentile itself cannot be edited here. Only
                    // the label stored in the text box's Tag follows Percentile1.
                    this.OneWayBind(
                            ViewModel,
                            vm => vm.BaseParameters.Percentile1,
                            view => view.Value1Input.Tag,
                            x =>
                            {
                                // The "00" argument is passed through to GetPercentileString
                                // unchanged. The same format is used for both percentile labels,
                                // so the two labels stay consistent.
                                return UnitService.GetPercentileString(x, "00");
                            })
                        .DisposeWith(disposables);

                    // This binding is the same as the Value1 binding, but it targets Value2 with
                    // the plain validator.
                    this.BindTextInput(
                            ViewModel,
                            vm => vm.BaseParameters.Value2,
                            view => view.Value2Input.Text,
                            validator: validator,
                            propagateToSourceSignal: propagateToSourceSignal,
                            blockViewUpdatesSignal: blockViewUpdatesSignal,
                            conversionHint: conversionHint,
                            vmToViewConverterOverride: vmToViewConverterOverride,
                            viewToVmConverterOverride: viewToVmConverterOverride)
                        .DisposeWith(disposables);

                    // This mirrors the Percentile1 label binding, driving Value2Input.Tag from
                    // Percentile2.
                    this.OneWayBind(
                            ViewModel,
                            vm => vm.BaseParameters.Percentile2,
                            view => view.Value2Input.Tag,
                            x =>
                            {
                                // This is the same formatting as the first percentile label.
                                return UnitService.GetPercentileString(x, "00");
                            })
                        .DisposeWith(disposables);

                    // AbsoluteMaximum is read once per activation, in the same way as
                    // AbsoluteMinimum for the minimum box.
                    this.BindTextInput(
                            ViewModel,
                            vm => vm.DistributionParameters.Maximum,
                            view => view.MaximumInput.Text,
                            validator: validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMaximum),
                            propagateToSourceSignal: propagateToSourceSignal,
                            blockViewUpdatesSignal: blockViewUpdatesSignal,
                            conversionHint: conversionHint,
                            vmToViewConverterOverride: vmToViewConverterOverride,
                            viewToVmConverterOverride: viewToVmConverterOverride)
                        .DisposeWith(disposables);

                    // The SetMaximumToP01 command is also fired by the read-only P99/P01 pipeline
                    // below.
                    this.BindCommand(
                            ViewModel,
                            vm => vm.SetMaximumToP01,
                            view => view.SetToP01MenuItem)
                        .DisposeWith(disposables);

                    // This is the only command here that sets the maximum to infinity. No
                    // automatic pipeline invokes it.
                    this.BindCommand(
                            ViewModel,
                            vm => vm.SetMaximumToInfinity,
                            view => view.SetToInfinityMenuItem)
                        .DisposeWith(disposables);

                    // On a ForceUpdateLimits emission, the latest limit option is taken. The
                    // second WithLatestFromFixed passes the option through and discards the
                    // statistics value, so it acts only as a gate on statistics having produced a
                    // non-NaN value. Both the read-only and read-write P99/P01 options match.
                    // Because the Where filter sits before FirstAsync, other options do not use up
                    // the single shot, and after one matching emission the pipeline completes for
                    // this activation.
                    this.WhenAnyObservable(x => x.ViewModel.DistributionViewModel.ForceUpdateLimits)
                        .WithLatestFromFixed(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (_, x) => x)
                        .WithLatestFromFixed(
                            this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                                .Where(x => x != DistributionStatistics.NaN)
                                .DistinctUntilChanged()
                                .ToUnit(),
                            (x, __) => x)
                        .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 ||
                                    x == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01)
                        .ToUnit()
                        .FirstAsync()
                        .InvokeCommand(this, view => view.ViewModel.SetMinToP99AndMaxToP01)
                        .DisposeWith(disposables);

                    // This has the same one-shot shape as the pipeline above, but it matches only
                    // ReadOnlyMinMaxAndLimitToP90andP10. For example, with
                    // ReadWriteMinMaxAndLimitToP99andP01 selected, a ForceUpdateLimits emission
                    // fires the pipeline above and passes through this one without consuming its
                    // FirstAsync.
                    this.WhenAnyObservable(x => x.ViewModel.DistributionViewModel.ForceUpdateLimits)
                        .WithLatestFromFixed(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (_, x) => x)
                        .WithLatestFromFixed(
                            this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                                .Where(x => x != DistributionStatistics.NaN)
                                .DistinctUntilChanged()
                                .ToUnit(),
                            (x, __) => x)
                        .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10)
                        .ToUnit()
                        .FirstAsync()
                        .InvokeCommand(this, view => view.ViewModel.SetMinToP90AndMaxToP10)
                        .DisposeWith(disposables);

                    // Replay(1).RefCount() shares a single statistics subscription among the six
                    // auto-update pipelines below and hands each the current value. There is
                    // deliberately no DistinctUntilChanged, so every non-NaN statistics change
                    // re-applies the limits, even if it equals the previous value.
                    var distStatsNumberObservable =
                        this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                            .Where(x => x != DistributionStatistics.NaN)
                            .ToUnit()
                            .Replay(1)
                            .RefCount();

                    /*---------- AUTO-UPDATING MIN & MAX BASED ON AVAILABLE PERCENTILES (BEGIN) ----------------------------------------------*/
                    limitAutoCalculationOptionSignal
                        .CombineLatest(
                            distStatsNumberObservable,
                            (x, __) => x)   // Apply on each distribution statistics change even if it doesn't have limits to percentiles instead of min-max, e.g. PERT
                        .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                        .ToUnit()
                        .InvokeCommand(
                            this,
                            view => view.ViewModel.SetMinimumToP100)
                        .DisposeWith(disposables);

                    // CombineLatest waits until both the option signal and the shared statistics
                    // stream have emitted. After that, any emission from either one re-runs the
                    // filter. The minimum and maximum are set by separate commands, so for
                    // ReadOnlyMinMaxAndLimitToP100andP00 this pipeline and the one above both fire
                    // on each qualifying emission.
                    limitAutoCalculationOptionSignal
                        .CombineLatest(
                            distStatsNumberObservable,
                            (x, __) => x)
                        .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                        .ToUnit()
                        .InvokeCommand(
                            this,
                            view => view.ViewModel.SetMaximumToP00)
                        .DisposeWith(disposables);

                    // For ReadOnlyMinMaxAndLimitToP99andP01, every non-NaN statistics emission
                    // re-invokes SetMinimumToP99. This happens even if the value equals the last
                    // one, because the shared stream has no DistinctUntilChanged.
                    limitAutoCalculationOptionSignal
                        .CombineLatest(
                            distStatsNumberObservable,
                            (x, __) => x)
                        .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                        .ToUnit()
                        .InvokeCommand(
                            this,
                            view => view.ViewModel.SetMinimumToP99)
                        .DisposeWith(disposables);

                    // This is the maximum half of the read-only P99/P01 pair. It depends on the
                    // same option and statistics emissions as the minimum pipeline above.
                    limitAutoCalculationOptionSignal
                        .CombineLatest(
                            distStatsNumberObservable,
                            (x, __) => x)
                        .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                        .ToUnit()
                        .InvokeCommand(
                            this,
                            view => view.ViewModel.SetMaximumToP01)
                        .DisposeWith(disposables);

                    // For ReadOnlyMinMaxAndLimitToP90andP10, the minimum follows P90 on every
                    // statistics or option emission once both sources have a value.
                    limitAutoCalculationOptionSignal
                        .CombineLatest(
                            distStatsNumberObservable,
                            (x, __) => x)
                        .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10)
                        .ToUnit()
                        .InvokeCommand(
                            this,
                            view => view.ViewModel.SetMinimumToP90)
                        .DisposeWith(disposables);

                    // This is the maximum half of the read-only P90/P10 pair. With any other
                    // option, neither half of the pair fires.
                    limitAutoCalculationOptionSignal
                        .CombineLatest(
                            distStatsNumberObservable,
                            (x, __) => x)
                        .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10)
                        .ToUnit()
                        .InvokeCommand(
                            this,
                            view => view.ViewModel.SetMaximumToP10)
                        .DisposeWith(disposables);
                    /*---------- AUTO-UPDATING MIN & MAX BASED ON AVAILABLE PERCENTILES (END) ------------------------------------------------*/

                    /*---------- MAKE MIN & MAX INPUTS VIEW-ONLY BASED ON THE LIMIT-TO-PERCENTILES CONFIGURATION (BEGIN) --------------------*/
                    var limitToAvailablePercentilesAndReadOnlyModeOrdinaryDistSignal =
                        this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                            .Select(x => x == DistributionStatistics.NaN)
                            .CombineLatest(
                                limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00),
                                (x, y) => new {isNan = x, opt = y})
                            .Select(
                                x =>
                                    x.isNan ||
                                    x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 ||
                                    x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 ||
                                    x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10 ||
                                    x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndDontChangeLimits);

                    // The read-only signal does not filter out NaN statistics. It is true whenever
                    // the statistics equal DistributionStatistics.NaN or the option is one of the
                    // four ReadOnly… values. For example, with ReadWriteMinMaxAndLimitToP99andP01
                    // and valid statistics it is false and the box is editable. If the statistics
                    // become NaN, it turns true under the same option.
                    limitToAvailablePercentilesAndReadOnlyModeOrdinaryDistSignal
                        .BindTo(this, x => x.MinimumInput.IsReadOnly)
                        .DisposeWith(disposables);

                    // This signal has no Replay, so each BindTo subscribes to it separately, and
                    // both boxes always receive the same read-only state. The IsNewlyProbabilistic
                    // pipelines below subscribe to it as well.
                    limitToAvailablePercentilesAndReadOnlyModeOrdinaryDistSignal
                        .BindTo(this, x => x.MaximumInput.IsReadOnly)
                        .DisposeWith(disposables);
                    /*---------- MAKE MIN & MAX INPUTS VIEW-ONLY BASED ON THE LIMIT-TO-PERCENTILES CONFIGURATION (END) -----------------------*/

                    /*---------- AUTO-CHANGE DISTRIBUTION DEFAULT MIN & MAX-BOUND TO LIMIT-TO-P100 & P00 IF THE DISTRIBUTION IS NEW (BEGIN) --*/
                    /*---------- Note that here, the action is getting the bounds so that SetMinimumToP100 and SetMaximumToP00 can be successfully executed ----------*/
                    limitAutoCalculationOptionSignal
                        .CombineLatest(
                            limitToAvailablePercentilesAndReadOnlyModeOrdinaryDistSignal,
                            distStatsNumberObservable,
                            this.WhenAnyValue(x => x.ViewModel.IsNewlyProbabilistic),
                            (a, b, c, d) => a == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00 & !b & d)
                        .Where(x => x)
                        .ToUnit()
                        .InvokeCommand(
                            this,
                            view => view.ViewModel.SetMinToP100AndMaxToP00)
                        .DisposeWith(disposables);

                    // The non-short-circuit & requires three things: the matching read-write
                    // option, a false read-only signal (which for a read-write option means the
                    // current statistics are valid), and IsNewlyProbabilistic. The statistics
                    // argument c is ignored. It still has to emit a non-NaN value once before
                    // CombineLatest produces anything, and every later emission re-evaluates the
                    // condition. This pipeline does the P99/P01 work; the pipeline just above
                    // applies P100/P00 in the same way.
                    limitAutoCalculationOptionSignal
                        .CombineLatest(
                            limitToAvailablePercentilesAndReadOnlyModeOrdinaryDistSignal,
                            distStatsNumberObservable,
                            this.WhenAnyValue(x => x.ViewModel.IsNewlyProbabilistic),
                            (a, b, c, d) => a == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01 & !b & d)
                        .Where(x => x)
                        .ToUnit()
                        .InvokeCommand(
                            this,
                            view => view.ViewModel.SetMinToP99AndMaxToP01)
                        .DisposeWith(disposables);
                    /*---------- AUTO-CHANGE DISTRIBUTION DEFAULT MIN & MAX-BOUND TO LIMIT-TO-P100 & P00 IF THE DISTRIBUTION IS NEW (END) ----*/
                });
        }
    }
}
