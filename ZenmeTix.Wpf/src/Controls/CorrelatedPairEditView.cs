/*
 * Hosts the editor for one correlation coefficient (rho) between two parameters: a text box and a
 * slider both edit the view model's Rho, a scatter chart previews it, and a grid shows the matrix.
 * Everything is wired inside WhenActivated, so bindings live only while the view is active. After
 * Rho settles for the input delay, two throttled streams run: one rebuilds the chart series, and
 * one runs StartEditing. StartEditing returns a result and a correlation; if the solver changed
 * the requested value, CheckIfMadeAdjustment writes the adjusted rho back and shows a warning.
 * _previousAdjustedRho carries that adjusted value so the next throttled pass can tell its own
 * write-back from a real user change.
 */
namespace ZenmeTix.Wpf.Controls
{
    using ZenmeTix.Extensions;
    using ZenmeTix.Utility;
    using ZenmeTix.Wpf.Converters;
    using ReactiveUI;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public partial class CorrelatedPairEditView : CorrelatedPairEditViewBase
    {
        /// <summary>
        /// Holds the rho last written back by CheckIfMadeAdjustment, or NaN when no adjustment
        /// warning is pending.
        /// </summary>
        private double _previousAdjustedRho = double.NaN;

        /// <summary>
        /// Throws ArgumentNullException for a null view model.
        /// </summary>
        public CorrelatedPairEditView(CorrelatedPairViewModel viewModel)
        {
            this.InitializeComponent();
            this.ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            // Created here, before activation, because later bindings write axis titles straight
            // into this chart view model.
            this.TheChart.ViewModel = new Charting.ScatterChartViewModel(null);

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                Workarounds.ForceAlignAllTextBoxFloatingHints(this, HorizontalAlignment.Right);

                // Names the secondary parameter first, matching the Y axis, then the primary,
                // matching the X axis.
                this.WhenAnyValue(x => x.ViewModel)
                    .WhereNotNull()
                    .Select(x => $"{x.SecondaryParameterInfo.ShortDisplayName} & {x.PrimaryParameterInfo.ShortDisplayName}")
                    .BindTo(this, x => x.VariableTitle.Text)
                    .DisposeWith(disposables);

                // Disable slider if we are read-only
                this.OneWayBind(this.ViewModel, vm => vm.IsReadOnly, v => v.RhoSlider.IsEnabled, x => !x)
                    .DisposeWith(disposables);


                // Typed text is validated against the view model's range, falling back to -1..1
                // while ViewModel is null.
                this.BindTextInput(
                    this.ViewModel,
                    vm => vm.Rho,
                    view => view.RhoInput.Text,
                    conversionHint: "0.00###",
                    viewToVmConverterOverride: NumericConverter.Instance,
                    vmToViewConverterOverride: NumericConverter.Instance,
                    validator: (x)
                        => ValidationHelper
                        .Initialize(x)
                        .IsGreaterThanOrEqualTo(this.ViewModel?.MinimumRho ?? -1d)
                        .IsLessThanOrEqualTo(this.ViewModel?.MaximumRho ?? 1d)
                        .Validate())
                        .DisposeWith(disposables);

                // Bind the min/max values of the slider
                this.OneWayBind(this.ViewModel, vm => vm.MinimumRho, view => view.RhoSlider.Minimum)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.MaximumRho, view => view.RhoSlider.Maximum)
                    .DisposeWith(disposables);

                // And the slider's value
                this.Bind(this.ViewModel, vm => vm.Rho, view => view.RhoSlider.Value, x => x, x => x).DisposeWith(disposables);

                // Bind Button click to Commit
                this.BindCommand(this.ViewModel, vm => vm.Commit, view => view.CommitButton).DisposeWith(disposables);

                // Each new ViewModel's handler registration replaces the previous one, disposing
                // it, so only the current view model's ConfirmCommit is answered; Finally disposes
                // the last registration when the subscription ends.
                var confirmCommitInteractionDisposable = new SerialDisposable();
                this.WhenAnyValue(x => x.ViewModel)
                    .WhereNotNull()
                    .Do(vm =>
                    {
                        confirmCommitInteractionDisposable.Disposable =
                            vm.ConfirmCommit.RegisterHandler(context =>
                            {
                                // Decides from the raw text rather than from Rho, since throttled
                                // input may not have reached Rho yet; with a range of -1..1, "1.2"
                                // or "abc" answer false, and "0.4" sets Rho to 0.4 before
                                // answering true.
                                if (float.TryParse(this.RhoInput.Text, out var rho))
                                {
                                    if (rho < this.ViewModel.MinimumRho || rho > this.ViewModel.MaximumRho)
                                    {
                                        context.SetOutput(false);
                                    }
                                    else
                                    {
                                        this.ViewModel.Rho = rho;
                                        context.SetOutput(true);
                                    }
                                }
                                else
                                {
                                    context.SetOutput(false);
                                }
                            });
                    })
                    .Finally(confirmCommitInteractionDisposable.Dispose)
                    .Subscribe()
                    .DisposeWith(disposables);

                // disable the button if read-only
                this.OneWayBind(this.ViewModel, vm => vm.IsReadOnly, v => v.CommitButton.IsEnabled, x => !x)
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel, vm => vm.Cancel, view => view.CancelButton)
                    .DisposeWith(disposables);

                // Bind the axis titles
                this.OneWayBind(this.ViewModel, vm => vm.PrimaryParameterInfo.DisplayName, v => v.TheChart.ViewModel.XAxisTitle)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.SecondaryParameterInfo.DisplayName, v => v.TheChart.ViewModel.YAxisTitle)
                    .DisposeWith(disposables);

                // Setup the chart if something changes
                this.WhenAnyValue(x => x.ViewModel.Rho)
                    .Throttle(UiConstants.InputCommitDelay, RxApp.MainThreadScheduler)
                    .DistinctUntilChanged()
                    .ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.BuildScatterSeries)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ChartSeries)
                    .WhereNotNull()
                    .Do(series =>
                    {
                        // Suspending notifications makes Clear and Add reach the chart as one
                        // change instead of an empty series followed by the new one.
                        using (this.TheChart.ViewModel.ZenmeTixSeries.SuspendNotifications())
                        {
                            this.TheChart.ViewModel.ZenmeTixSeries.Clear();
                            this.TheChart.ViewModel.ZenmeTixSeries.Add(series);
                        }
                    })
                    .Subscribe()
                    .DisposeWith(disposables);

                // Hide/show matrix
                this.HideMatrixButton.Events().Click
                    .Select(_ => false)
                    .Merge(this.ShowMatrixButton.Events().Click.Select(_ => true))
                    .Publish()
                    .RefCount()
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.TheMatrix.Visibility)
                    .DisposeWith(disposables);

                // Style the select grid stuff
                this.WhenAnyValue(x => x.ViewModel.WorkingCopy)
                       .InvokeCommand(this, x => x.ViewModel.BuildDataTableAsync)
                       .DisposeWith(disposables);

                // Shows the table's DefaultView, or nothing when DataTable is null.
                this.OneWayBind(this.ViewModel, vm => vm.DataTable, view => view.TheMatrix.ItemsSource, x => x?.DefaultView).DisposeWith(disposables);

                // Runs on the same throttled Rho as the chart: it first clears a stale adjustment
                // warning, then runs StartEditing with the settled value.
                this.WhenAnyValue(x => x.ViewModel.Rho)
                    .Throttle(UiConstants.InputCommitDelay, RxApp.MainThreadScheduler)
                    .DistinctUntilChanged()
                    .Do(SetTextToRhoInput)
                    .ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.StartEditing)
                    .DisposeWith(disposables);

                // When committed, update the corrleation on the correlation VM
                this.WhenAnyObservable(x => x.ViewModel.Commit)
                    .Select(_ => (IEnumerable<CorrelatedPairViewModel>)null)
                    .InvokeCommand(this, x => x.ViewModel.CorrelationVm.UpdatePairs)
                    .DisposeWith(disposables);

                // Item1 is the solver result and Item2 the resulting correlation; when no solution
                // was found, no adjustment check runs.
                this.WhenAnyObservable(x => x.ViewModel.StartEditing)
                    .Where(x => x.Item1 != MonteCarlo.ForceCorrelationConsistencyResult.UnableToFindSolution)
                    .Subscribe(x => CheckIfMadeAdjustment(x.Item2))
                    .DisposeWith(disposables);

                // The error text is visible only for UnableToFindSolution and collapsed for every
                // other result.
                this.OneWayBind(this.ViewModel, vm => vm.ForceResult, view => view.CannotFindSolutionError.Visibility, x => x == MonteCarlo.ForceCorrelationConsistencyResult.UnableToFindSolution ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);
            });
        }
        /// <summary>
        /// Hides the adjustment warning and forgets the stored value once rho differs from it by
        /// more than 1e-9. If the solver adjusted rho to 0.8, the echoed 0.8 keeps the warning; a
        /// later 0.5 hides it and resets the field to NaN.
        /// </summary>
        private void SetTextToRhoInput(double rho)
        {
            if(!MoreMath.AlmostEquals(rho, _previousAdjustedRho, 1E-9))
            {
                _previousAdjustedRho = double.NaN;

                this.HadToAdjustInputWarning.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Reads the matrix cell at [PrimaryIndex, SecondaryIndex]. If it differs from Rho by more
        /// than 1e-9, it writes that value to Rho, stores it and shows the warning. If 0.95 is
        /// requested and the solver returns 0.9, Rho becomes 0.9 and the warning appears. The
        /// throttled streams then see 0.9, which matches the stored value, so the warning stays.
        /// StartEditing runs again with 0.9 and finds no difference, so the loop stops.
        /// </summary>
        private void CheckIfMadeAdjustment(MonteCarlo.ICorrelation corr)
        {
            var adjustedRho = corr.CorrelationMatrix[this.ViewModel.PrimaryIndex, this.ViewModel.SecondaryIndex];

            if(!MoreMath.AlmostEquals(adjustedRho, this.ViewModel.Rho, 1E-9))
            {
                this.ViewModel.Rho = adjustedRho;
                this._previousAdjustedRho = adjustedRho;
                this.HadToAdjustInputWarning.Visibility = Visibility.Visible;
            }
        }
    }
}
