/*
 * Builds a compact editor for a distribution given by mean and percentile ratio, with minimum and
 * maximum limits. When the control activates, it wires four text inputs and three menu commands to
 * the view model. The optional limit-option signal decides whether minimum and maximum are
 * editable and whether the view model's percentile commands run on their own. With a P100/P00 or
 * P99/P01 read-only option, each non-NaN statistics update re-invokes the matching minimum and
 * maximum commands. A ForceUpdateLimits signal sets both limits to P99/P01 at most once per
 * activation, and only under a P99/P01 option once statistics are known.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using ZenmeTix.Utility;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for CondensedMeanAndPercentileRatioView.xaml
    /// </summary>
    public partial class CondensedMeanAndPercentileRatioView : CondensedMeanAndPercentileRatioViewBase, IDistributionParameterView
    {
        /// <summary>
        /// Every optional argument may be left null. The signals and converters are then passed on
        /// as null. A null limit signal is replaced below by a single
        /// ReadWriteMinMaxAndLimitToP100andP00 value, and under that value no automatic limit
        /// command runs.
        /// </summary>
        public CondensedMeanAndPercentileRatioView(WithMeanAndPercentileRatioViewModel viewModel,
                                                   IObservable<Unit> propagateToSourceSignal = null,
                                                   IObservable<bool> blockViewUpdatesSignal = null,
                                                   object conversionHint = null,
                                                   IBindingTypeConverter vmToViewConverterOverride = null,
                                                   IBindingTypeConverter viewToVmConverterOverride = null,
                                                   IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null,
                                                   Validator<double> validator = null)
        {
            InitializeComponent();
            // The view model is assigned before activation so the WhenActivated body can read
            // ViewModel and its DistributionParameters directly.
            ViewModel = viewModel;

            // Everything added to disposables is torn down on deactivation and rebuilt on the next
            // activation, so values read here, such as the absolute limits, are read again each
            // time.
            this.WhenActivated(disposables =>
            {
                // DataContext follows ViewModel so bindings declared in XAML resolve against the
                // same object.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext)
                                                   .DisposeWith(disposables);

                Workarounds.ForceAlignAllTextBoxFloatingHints(this, System.Windows.HorizontalAlignment.Right);

                // bind various DistributionParameters controls
                this.BindTextInput(ViewModel, vm => vm.DistributionParameters.Minimum,
                                              view => view.MinimumInput.Text,
                                              propagateToSourceSignal,
                                              blockViewUpdatesSignal,
                                              conversionHint,
                                              vmToViewConverterOverride,
                                              viewToVmConverterOverride,
                                              validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMinimum))
                                              .DisposeWith(disposables);

                // The menu items set a limit once. They do not change whether the input is
                // read-only, which depends only on the statistics and the limit option.
                this.BindCommand(ViewModel,
                                 vm => vm.SetMinimumToP99,
                                 view => view.SetToP99MenuItem)
                                 .DisposeWith(disposables);

                // The mean gets the caller's validator as is. The minimum and maximum inputs wrap
                // it with ReplaceNanWith, using the absolute minimum or maximum read from
                // DistributionParameters at activation time.
                this.BindTextInput(ViewModel, vm => vm.BaseParameters.Mean,
                                              view => view.MeanInput.Text,
                                              propagateToSourceSignal,
                                              blockViewUpdatesSignal,
                                              conversionHint,
                                              vmToViewConverterOverride,
                                              viewToVmConverterOverride,
                                              validator)
                                              .DisposeWith(disposables);

                // The ratio ignores the caller's hint and converter overrides and uses
                // PercentileRatioConverter in both directions. Its own validator rejects infinity
                // and values below 1, with the bound formatted as N0. For example, 0.5 fails,
                // while 1 and 3 pass.
                this.BindTextInput(ViewModel, vm => vm.BaseParameters.PercentileRatio,
                                              view => view.RatioInput.Text,
                                              propagateToSourceSignal,
                                              blockViewUpdatesSignal,
                                              null,
                                              PercentileRatioConverter.Instance,
                                              PercentileRatioConverter.Instance,
                                              new Validator<double>((x) => x.Initialize()
                                              .IsNotInfinity()
                                              .IsGreaterThanOrEqualTo(1, null, "N0")
                                              .Validate()))
                                              .DisposeWith(disposables);

                this.BindTextInput(ViewModel, vm => vm.DistributionParameters.Maximum,
                                              view => view.MaximumInput.Text,
                                              propagateToSourceSignal,
                                              blockViewUpdatesSignal,
                                              conversionHint,
                                              vmToViewConverterOverride,
                                              viewToVmConverterOverride,
                                              validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMaximum))
                                              .DisposeWith(disposables);

                this.BindCommand(ViewModel,
                                 vm => vm.SetMaximumToP01,
                                 view => view.SetToP01MenuItem)
                                 .DisposeWith(disposables);

                this.BindCommand(ViewModel,
                                 vm => vm.SetMaximumToInfinity,
                                 view => view.SetToInfinityMenuItem)
                                 .DisposeWith(disposables);

                // re-evaluate the distribution to update its limits
                //   only re-evaluate for control binding if requested parameter update isn't NaN
                this.WhenAnyObservable(x => x.ViewModel.DistributionViewModel.ForceUpdateLimits)
                    .WithLatestFromFixed(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00),
                                         (_, x) => x)
                    .WithLatestFromFixed(this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                                            .Where(x => x != DistributionStatistics.NaN)
                                            .DistinctUntilChanged()
                                            .ToUnit(),
                                         (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01 ||
                                x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                    .ToUnit()
                    .FirstAsync()
                    .InvokeCommand(this, view => view.ViewModel.SetMinToP99AndMaxToP01)
                    .DisposeWith(disposables);

                // Replay(1) with RefCount shares one statistics subscription among the
                // automatic-limit chains below. It also hands the latest non-NaN value to any
                // chain that subscribes later, so such a chain can still start. NaN statistics
                // never reach these chains.
                IObservable<Unit> baseParameterDistributionUpdated = this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                                                                         .Where(x => x != DistributionStatistics.NaN)
                                                                         .ToUnit()
                                                                         .Replay(1)
                                                                         .RefCount();

                if (limitAutoCalculationOptionSignal != null)
                {
                    // CombineLatest waits until the option and the statistics are known. After
                    // that, each statistics update invokes the command while the option is
                    // P100/P00, not only the change of option.
                    limitAutoCalculationOptionSignal.CombineLatest(baseParameterDistributionUpdated, (x, __) => x)
                                                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                                                    .ToUnit()
                                                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP100)
                                                    .DisposeWith(disposables);

                    // Minimum and maximum each have their own subscription, so under the P100/P00
                    // read-only option both commands run on every statistics update.
                    limitAutoCalculationOptionSignal.CombineLatest(baseParameterDistributionUpdated, (x, __) => x)
                                                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                                                    .ToUnit()
                                                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP00)
                                                    .DisposeWith(disposables);

                    // With ReadOnlyMinMaxAndLimitToP99andP01 selected, a new non-NaN statistics
                    // value invokes SetMinimumToP99 here and SetMaximumToP01 below. Any other
                    // option stops both until this one is selected again.
                    limitAutoCalculationOptionSignal.CombineLatest(baseParameterDistributionUpdated, (x, __) => x)
                                                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                                                    .ToUnit()
                                                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP99)
                                                    .DisposeWith(disposables);

                    limitAutoCalculationOptionSignal.CombineLatest(baseParameterDistributionUpdated, (x, __) => x)
                                                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                                                    .ToUnit()
                                                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP01)
                                                    .DisposeWith(disposables);
                }

                // min and max are read-only while the statistics are NaN or the limits are calculated automatically
                var minAndMaxIsReadOnly = this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                                              .Select(x => x == DistributionStatistics.NaN)
                                              .CombineLatest(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (isNan, opt) => (isNan, opt))
                                              .Select(x => x.isNan ||
                                                           x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 ||
                                                           x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 ||
                                                           x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndDontChangeLimits);

                // minAndMaxIsReadOnly is not shared, so each BindTo and each CombineLatest below
                // subscribes to the statistics and the option separately. Example: NaN statistics
                // with ReadWriteMinMaxAndLimitToP99andP01 give true, so the inputs are read-only;
                // once the statistics are non-NaN the result is false. Without a limit signal the
                // option is a fixed read-write value, so only NaN statistics lock the inputs.
                minAndMaxIsReadOnly.BindTo(this, x => x.MinimumInput.IsReadOnly)
                                   .DisposeWith(disposables);

                minAndMaxIsReadOnly.BindTo(this, x => x.MaximumInput.IsReadOnly)
                                   .DisposeWith(disposables);

                // while min and max are read-only, keep them at the selected percentiles
                if (limitAutoCalculationOptionSignal != null)
                {
                    // Emits whenever the option, the read-only state or the statistics change,
                    // once all three have a value. It invokes the command while the option is
                    // P100/P00 read-only and the inputs are read-only.
                    limitAutoCalculationOptionSignal.CombineLatest(minAndMaxIsReadOnly, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 && ro)
                                                    .CombineLatest(baseParameterDistributionUpdated, (x, __) => x)
                                                    .Where(x => x)
                                                    .ToUnit()
                                                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP100)
                                                    .DisposeWith(disposables);

                    limitAutoCalculationOptionSignal.CombineLatest(minAndMaxIsReadOnly, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 && ro)
                                                    .CombineLatest(baseParameterDistributionUpdated, (x, __) => x)
                                                    .Where(x => x)
                                                    .ToUnit()
                                                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP00)
                                                    .DisposeWith(disposables);

                    // Same pattern for the P99/P01 read-only option, driving the minimum to P99
                    // here and the maximum to P01 below.
                    limitAutoCalculationOptionSignal.CombineLatest(minAndMaxIsReadOnly, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 && ro)
                                                    .CombineLatest(baseParameterDistributionUpdated, (x, __) => x)
                                                    .Where(x => x)
                                                    .ToUnit()
                                                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP99)
                                                    .DisposeWith(disposables);

                    limitAutoCalculationOptionSignal.CombineLatest(minAndMaxIsReadOnly, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 && ro)
                                                    .CombineLatest(baseParameterDistributionUpdated, (x, __) => x)
                                                    .Where(x => x)
                                                    .ToUnit()
                                                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP01)
                                                    .DisposeWith(disposables);
                }
            });
        }
    }
}
