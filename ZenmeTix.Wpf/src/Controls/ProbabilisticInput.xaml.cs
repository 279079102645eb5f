/*
 * A WPF user control for entering a value that is either a single deterministic number or a
 * probability distribution, built as a ReactiveUI view over its ViewModel. A host calls
 * InitializeWithSettings before the control is activated, because the activation block reads the
 * signals, converters and validator that call stores. On activation, the constructor wires these
 * parts to the view model: the current-value text box, the distribution combo box, the
 * deterministic check box, the per-distribution parameter view, the correlation controls and an
 * error callout. All of these bindings belong to the activation disposables. Changed merges
 * view-model changes into one event stream for hosts, and SetLimits stores limits so a view model
 * assigned later receives them too.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Charting;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Validator = ZenmeTix.Utility.Validator<double>;


namespace ZenmeTix.Wpf.Controls
{
    public partial class ProbabilisticInput : ProbabilisticInputBase
    {
        /// <summary>
        /// Looks up a brush by resource key across the application's resources. When the key is
        /// missing or the resource is not a Brush, the given fallback is returned instead.
        /// </summary>
        internal static Brush FindBrushOrDefault(string name, Brush defaultBrush) => (Application.Current.TryFindResource(name) as Brush) ?? defaultBrush;

        /// <summary>
        /// The default is a one-value stream yielding Condensed. The value is an observable rather
        /// than a plain enum, so the activation block can rebuild the parameter view whenever the
        /// stream emits, through its Switch.
        /// </summary>
        public static readonly DependencyProperty ViewTypeSignalProperty =
            DependencyProperty.Register(nameof(ViewTypeSignal), typeof(IObservable<DistributionParameterViewType>), 
                typeof(ProbabilisticInput), new PropertyMetadata(Observable.Return(DistributionParameterViewType.Condensed)));

        /// <summary>
        /// Feeds the parameter view built in CreateDistributionParameterView. The default stream
        /// emits one option and completes.
        /// </summary>
        public static readonly DependencyProperty LimitsAutoCalculationOptionProperty =
            DependencyProperty.Register(nameof(LimitsAutoCalculationOption), typeof(IObservable<DistributionLimitOptions>), 
                typeof(ProbabilisticInput), 
                new PropertyMetadata(Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00)));

        /// <summary>
        /// Drives whether the current input snaps to the mean when distribution statistics change;
        /// the pipeline near the end of the activation block reads it.
        /// </summary>
        public static readonly DependencyProperty CurrentInputAutoUpdateOptionProperty =
            DependencyProperty.Register(nameof(CurrentInputAutoUpdateOption), typeof(IObservable<CurrentInputAutoUpdateOptions>), 
                typeof(ProbabilisticInput), 
                new PropertyMetadata(Observable.Return(CurrentInputAutoUpdateOptions.UpdateToMeanOnStatisticsChange)));

        public static readonly DependencyProperty CurrentInputVisibilityProperty =
            DependencyProperty.Register(nameof(CurrentInputVisibility), typeof(Visibility),
                typeof(ProbabilisticInput),
                new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register(nameof(LabelText), typeof(string),
                typeof(ProbabilisticInput),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty UnitTextProperty =
            DependencyProperty.Register(nameof(UnitText), typeof(string),
                typeof(ProbabilisticInput),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Written only by the control itself, since the setter is private. It is true when the
        /// input is probabilistic and the view model's validation failed.
        /// </summary>
        public static readonly DependencyProperty ShouldShowValidationErrorProperty =
            DependencyProperty.Register(nameof(ShouldShowValidationError), typeof(bool), 
                typeof(ProbabilisticInput), 
                new PropertyMetadata(false));

        public static readonly DependencyProperty ToolTipHistogramBoundsRoundingMethodProperty =
            DependencyProperty.Register(nameof(ToolTipHistogramBoundsRoundingMethod), typeof(HistogramBoundsRoundingMethod),
                typeof(ProbabilisticInput),
                new PropertyMetadata(HistogramBoundsRoundingMethod.NearestDecade));

        /// <summary>
        /// When false, this hides both the correlation list and the add-correlation button
        /// container.
        /// </summary>
        public static readonly DependencyProperty ShouldShowCorrelationDetailProperty =
            DependencyProperty.Register(nameof(ShouldShowCorrelationDetail), typeof(bool), 
                typeof(ProbabilisticInput), 
                new PropertyMetadata(true));

        /// <summary>
        /// Null means no override. A true or false value forces the mapping's IsEnabled to its
        /// negation and hides the deterministic check box.
        /// </summary>
        public static readonly DependencyProperty IsDeterministicOverrideProperty =
            DependencyProperty.Register(nameof(IsDeterministicOverride), typeof(bool?), 
                typeof(ProbabilisticInput), 
                new PropertyMetadata(null));

        /// <summary>
        /// Merged with the override stream to decide the check box visibility. Whichever of the two
        /// emits last wins.
        /// </summary>
        public static readonly DependencyProperty DeterministicToggleVisibilityProperty =
            DependencyProperty.Register(nameof(DeterministicToggleVisibility), typeof(Visibility),
                typeof(ProbabilisticInput),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Assigned inside the activation block, so it stays null until the control is activated.
        /// Subscribers must read it after activation.
        /// </summary>
        public IObservable<ProbabilisticInputChangedEventAgs> Changed { get; private set; }

        /// <summary>
        /// Builds one merged stream from three sources: the view model's current value, its
        /// deterministic flag, and the parameter changes of whichever parameter view model is
        /// current.
        /// </summary>
        private IObservable<ProbabilisticInputChangedEventAgs> calculateChangedSignal()
        {
            // WhenAnyValue emits the present value on subscription, so a subscriber also receives
            // an initial CurrentValueChanged event, not only later edits.
            var c1 = this.WhenAnyValue(x => x.ViewModel.CurrentValue)
                .Select(current => new ProbabilisticInputChangedEventAgs(
                    ProbabilisticInputChangedEventType.CurrentValueChanged,
                    ProbabilisticInputChangeSource.Indeterminate,
                    current, ViewModel.IsDeterministic, nameof(ViewModel.CurrentValue)));
            // Carries NaN as the value, because only the deterministic flag changed.
            var c2 = this.WhenAnyValue(x => x.ViewModel.IsDeterministic)
                .Select(isDet => new ProbabilisticInputChangedEventAgs(
                    ProbabilisticInputChangedEventType.IsDeterministicChanged,
                    ProbabilisticInputChangeSource.Indeterminate,
                    double.NaN, isDet, nameof(ViewModel.IsDeterministic)));
            // Switch drops the previous parameter view model's events once a new one is assigned,
            // so only the current distribution's parameter edits are reported. Each event carries
            // the changed property's name.
            var c3 = this.WhenAnyValue(x => x.ViewModel.DistributionParametersViewModel)
                .WhereNotNull()
                .Select(x => x.ParametersChanged)
                .Switch()
                .Select(x => new ProbabilisticInputChangedEventAgs(
                    ProbabilisticInputChangedEventType.ParameterValueChanged,
                    ProbabilisticInputChangeSource.Indeterminate,
                    0d, ViewModel.IsDeterministic, x.EventArgs.PropertyName));

            // Merge interleaves the three streams in arrival order; the event type field tells
            // them apart.
            var allEvents = new[] { c1, c2, c3 }.Merge();
            return allEvents;
        }


        /// <summary>
        /// All wiring happens inside WhenActivated, so the bindings live only while the control is
        /// activated and are disposed when it deactivates. The fields set by InitializeWithSettings
        /// must be filled before this point.
        /// </summary>
        public ProbabilisticInput()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Sets DataContext to the view model, so bindings declared in the markup see the
                // same object as the ReactiveUI bindings.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                Workarounds.ForceAlignAllTextBoxFloatingHints(this, HorizontalAlignment.Right);

                // Two-way text binding for the current value. It uses the propagation signal,
                // blocking signal, converters and validator captured by InitializeWithSettings,
                // and passes null for any that were never set.
                this.BindTextInput(this.ViewModel, vm => vm.CurrentValue, view => view.Current.Text,
                    _propagateToSourceSignal, _blockViewUpdatesSignal, _conversionHint,
                    _vmToViewConverterOverride, _viewToVmConverterOverride, _validator).DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.SetCurrentToMean, view => view.SetToMeanMenuItem)
                    .DisposeWith(disposables);
                
                // Blank text is filtered out here, so the text block keeps its last non-blank text
                // while the visibility binding below collapses it. The label pair works the same
                // way.
                this.WhenAnyValue(x => x.UnitText)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .BindTo(this, x => x.UnitTextBlock.Text)
                    .DisposeWith(disposables);
                this.WhenAnyValue(x => x.UnitText)
                    .Select(x => !string.IsNullOrWhiteSpace(x) ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.UnitTextBlock.Visibility)
                    .DisposeWith(disposables);
                this.WhenAnyValue(x => x.LabelText)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .BindTo(this, x => x.LabelTextBlock.Text)
                    .DisposeWith(disposables);
                this.WhenAnyValue(x => x.LabelText)
                    .Select(x => !string.IsNullOrWhiteSpace(x) ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.LabelTextBlock.Visibility)
                    .DisposeWith(disposables);

                // The check box reads as checked when the mapping is disabled. Going back to the
                // view model, only an unchecked box (false) enables the mapping; checked (true)
                // and indeterminate (null, where HasValue is false) both set IsEnabled to false.
                this.Bind(this.ViewModel, vm => vm.SelectedDistributionInfo.Mapping.IsEnabled,
                        view => view.IsDeterministicCheckBox.IsChecked,
                        x => new bool?(!x), x => (x.GetValueOrDefault() == false) && x.HasValue)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.AllowedDistributionInfos,
                        view => view.DistributionList.ItemsSource)
                    .DisposeWith(disposables);

                // Each override value forces IsEnabled to its negation and maps to Hidden. A null
                // override emits nothing here, which leaves visibility to
                // DeterministicToggleVisibility.
                var opposite = this.WhenAnyValue(x => x.IsDeterministicOverride)
                    .Where(x => x.HasValue)
                    .Do((bool? theOverride) =>
                    {
                        // Skips the write while the view model, its selection or the mapping is
                        // not available yet.
                        if (this.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                            this.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = !theOverride.Value;
                    })
                    .Select(x => Visibility.Hidden);
                var shouldShow = this.WhenAnyValue(x => x.DeterministicToggleVisibility);
                // The last emission from either stream sets the visibility, so a later
                // DeterministicToggleVisibility change can show the box again even while an
                // override is set.
                Observable.Merge(opposite, shouldShow)
                    .BindTo(this, x => x.IsDeterministicCheckBox.Visibility)
                    .DisposeWith(disposables);

                // With exactly one allowed distribution, the combo box gives way to the
                // single-item list; the next binding is its mirror image.
                this.OneWayBind(this.ViewModel, vm => vm.AllowedDistributionInfos,
                    view => view.DistributionList.Visibility, x => x.Count == 1 ? Visibility.Collapsed : Visibility.Visible)
                        .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.AllowedDistributionInfos,
                    view => view.DistributionSingleItemList.Visibility, x => x.Count == 1 ? Visibility.Visible : Visibility.Collapsed)
                        .DisposeWith(disposables);
                // Dims the single-item list while the input is deterministic.
                this.OneWayBind(this.ViewModel, vm => vm.IsDeterministic,
                    view => view.DistributionSingleItemList.Opacity, x => x ? 0.42 : 1.0)
                        .DisposeWith(disposables);

                // Selection flows one way from the view model here; user picks go back through
                // ChangeDistributionSelection instead.
                this.OneWayBind(this.ViewModel, vm => vm.SelectedDistributionInfo,
                        view => view.DistributionList.SelectedItem)
                    .DisposeWith(disposables);
                // Fires when the input is probabilistic (check box unchecked, or override
                // explicitly false) but no distribution is selected. It picks the first allowed
                // distribution that has data, or else the first allowed one. It then sets the
                // toggle flag, selects the pick in the combo box and runs
                // ChangeDistributionSelection with no old selection.
                this.WhenAnyValue(view => view.IsDeterministicCheckBox.IsChecked, v => v.IsDeterministicOverride,
                    view => view.ViewModel.SelectedDistributionInfo,
                    (isDeterministic, isDeterministicOverride, info) => (!isDeterministic.Value || (isDeterministicOverride.HasValue && (isDeterministicOverride == false))) && (info == null))
                        .Where(x => x)
                        .Select(_ => (ViewModel.AllowedDistributionInfos.Any(x => x.HasData) ? ViewModel.AllowedDistributionInfos.FirstOrDefault(x => x.HasData) : ViewModel.AllowedDistributionInfos.FirstOrDefault()))
                        .Do(_ => _userDeselectedIsDeterministicToggle = true)
                        .Do(newInfo => this.DistributionList.SelectedItem = newInfo)
                        .Select(newInfo => new DistributionSelectionInfoChangeEventArgs(null, newInfo))
                        .InvokeCommand(this, view => view.ViewModel.ChangeDistributionSelection)
                        .DisposeWith(disposables);

                // User-driven combo box changes also go through ChangeDistributionSelection, but
                // only once per settled choice; see
                // DistributionSelectionChangedAfterUserInteraction.
                this.DistributionSelectionChangedAfterUserInteraction(this.DistributionList)
                    .InvokeCommand(this, view => view.ViewModel.ChangeDistributionSelection)
                    .DisposeWith(disposables);

                // Reapplies the limits stored by SetLimits to each newly assigned view model, so
                // limits set before the view model existed still take effect.
                this.WhenAnyValue(v => v.ViewModel)
                    .Do(x =>
                    {
                        if (_limitsOverride.HasValue)
                            x?.SetLimits(_limitsOverride.Value.Item1, _limitsOverride.Value.Item2);
                    })
                    .Subscribe()
                    .DisposeWith(disposables);

                // Switch follows whichever stream is currently assigned to ViewTypeSignal, so
                // replacing the signal, as InitializeWithSettings does, takes effect without
                // rewiring.
                var viewTypes = this.WhenAnyValue(x => x.ViewTypeSignal).Switch();
                // CombineLatest rebuilds the parameter view when either the parameter view model
                // or the view type changes. A null result from the factory leaves the presenter's
                // existing content in place.
                this.WhenAnyValue(x => x.ViewModel.DistributionParametersViewModel)
                    .CombineLatest(viewTypes, (vm, viewType) => new { vm, viewType })
                    .Select(x => CreateDistributionParameterView(x.vm, x.viewType))
                    .WhereNotNull()
                    .BindTo(this, x => x.DistributionParametersPresenter.Content)
                    .DisposeWith(disposables);

                // Wired only when a blocking signal exists. While that signal is true, the combo
                // box and the check box stop taking clicks and focus.
                if (_blockViewUpdatesSignal != null)
                {
                    _blockViewUpdatesSignal.Select(x => !x)
                        .BindTo(this, x => x.DistributionList.IsHitTestVisible)
                        .DisposeWith(disposables);
                    _blockViewUpdatesSignal.Select(x => !x)
                        .BindTo(this, x => x.DistributionList.Focusable)
                        .DisposeWith(disposables);
                    _blockViewUpdatesSignal.Select(x => !x)
                        .BindTo(this, x => x.IsDeterministicCheckBox.Focusable)
                        .DisposeWith(disposables);
                    _blockViewUpdatesSignal.Select(x => !x)
                        .BindTo(this, x => x.IsDeterministicCheckBox.IsHitTestVisible)
                        .DisposeWith(disposables);
                }

                this.OneWayBind(this.ViewModel, vm => vm.Description, v => v.DistributionInformationButton_Tooltip.Text).DisposeWith(disposables);
                // The information button is hidden when validation failed or the input is
                // deterministic. A null validation result counts as success.
                this.WhenAnyValue(x => x.ViewModel.ValidationResult, x => x.ViewModel.IsDeterministic,
                        (val, isDet) => !(val?.Success ?? true) | isDet)
                    .Select(x => x ? Visibility.Collapsed : Visibility.Visible)
                    .BindTo(this, x => x.DistributionInformationButton.Visibility)
                    .DisposeWith(disposables);
                // In deterministic mode the description moves to a small icon, which is shown only
                // when the description has visible text.
                this.WhenAnyValue(x => x.ViewModel.IsDeterministic, x => x.ViewModel.Description,
                        (isDet, desc) => isDet && !string.IsNullOrWhiteSpace(desc))
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.DeterministicInfoIcon.Visibility)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.Description, v => v.DeterministicInfoIcon.ToolTip).DisposeWith(disposables);

                // Only parameter views offering popout content supply a badge; other views leave
                // the badge as it was.
                this.WhenAnyValue(x => x.DistributionParametersPresenter.Content)
                    .WhereNotNull()
                    .OfType<IDistributionParameterViewWithPopoutContent>()
                    .Select(x => x.IconBadge)
                    .BindTo(this, x => x.DistributionInformationBadge.Badge)
                    .DisposeWith(disposables);
                // The details window opens from the information button or from the current
                // parameter view's own trigger. Switch keeps only the current view's trigger
                // subscribed.
                this.WhenAnyValue(x => x.DistributionParametersPresenter.Content)
                    .WhereNotNull()
                    .OfType<IDistributionParameterViewWithPopoutContent>()
                    .Select(x => x.AlternatePopoutTrigger)
                    .Switch()
                    .Merge(this.DistributionInformationButton.Events().Click.ToUnit())
                    .Do(ShowDistributionDetails)
                    .Subscribe()
                    .DisposeWith(disposables);

                // A validation error is flagged only when the check box is unchecked and the view
                // model's validation failed.
                this.WhenAnyValue(x => x.IsDeterministicCheckBox.IsChecked, x => x.ViewModel.ValidationResult.Success,
                        (a, b) => !a.Value && !b)
                    .BindTo(this, v => v.ShouldShowValidationError);
                this.WhenAnyValue(x => x.IsDeterministicCheckBox.IsChecked, x => x.ViewModel.ValidationResult.Success,
                        (a, b) => !a.Value && !b)
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, v => v.ValidationAlert.Visibility);
                this.OneWayBind(this.ViewModel, vm => vm.ValidationResult.Message, view => view.ValidationAlert.ToolTip);

                // Adding a correlation is two dialogs in sequence: choose a pair, then edit it. A
                // null result from the first step stops the flow before the editor opens.
                // Publish/RefCount shares the chosen pair, and both steps are observed on the main
                // thread.
                this.WhenAnyObservable(x => x.ViewModel.AddCorrelation)
                    .SelectMany(_ => PromptForCorrelationAsync())
                    .WhereNotNull()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Publish()
                    .RefCount()
                    .SelectMany(correlPairVm => EditCorrelationAsync(correlPairVm))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .SubscribeOn(RxApp.MainThreadScheduler)
                    .Subscribe()
                    .DisposeWith(disposables);

                // Looks up or creates the correlation view model for this variable whenever the
                // variable name, property path or portfolio changes, or the correlation service
                // resets. Publish/RefCount lets the pipelines below share one lookup per change.
                var correlations = this.WhenAnyValue(x => x.ViewModel.VariableName, x => x.ViewModel.PropertyPath, x => x.ViewModel.Portfolio)
                    .WhereNotNull()
                    .CombineLatest(CorrelationService.Current.Reset,
                        (tuple, svc) => new { path = tuple.Item2, codeName = tuple.Item1, svc, portfolio = tuple.Item3 })
                    .Select(x =>
                    {
                        CorrelationViewModel correlation = null;
                        // The lookup runs inside a SuspendNotifications scope, and the using block
                        // ends that scope even if the lookup throws.
                        using (x.svc.SuspendNotifications(false))
                        {
                            correlation = x.svc.GetOrCreateCorrelationViewModelFor(x.codeName, x.path, x.portfolio);
                        }
                        return new { x.path, correlation, x.svc, x.portfolio };
                    })
                    .Publish()
                    .RefCount();

                // Lists enabled pairs that touch this data path in either role, leaving out pairs
                // whose primary side is this variable itself.
                correlations
                    .Where(x => x.correlation != null)
                    .Select(x => x.correlation.GetPairs(x.path, CorrelatedPairDataPathCardinality.Either)
                        .Where(pair => pair.PrimaryParameterInfo.CodeName != this.ViewModel?.VariableName && pair.IsEnabled))
                    .BindTo(this, x => x.CorrelationList.ItemsSource)
                    .DisposeWith(disposables);

                // Editable pairs are enabled, writable and tied to this property path on either
                // side. They are recomputed each time the correlation's UpdatePairs emits, and
                // Switch drops the stream of a replaced correlation.
                var editablePairs = correlations
                    .Where(x => x.correlation != null)
                    .Select(tuple => tuple.correlation.UpdatePairs)
                    .Switch()
                    .Select(pairVms => pairVms.Where(x => x.IsEnabled && !x.IsReadOnly && (x.PrimaryDataPath == this.ViewModel.PropertyPath || x.SecondaryDataPath == this.ViewModel.PropertyPath)))
                    .Publish()
                    .RefCount();

                // The add-correlation tooltip lists the editable pairs and is rebuilt each time
                // they change.
                editablePairs
                    .Select(pairs => this.buildCorrelationTooltip(pairs))
                    .BindTo(this, x => x.AddCorrelationButtonTooltip.Text)
                    .DisposeWith(disposables);

                // A coefficient within 1e-09 of zero counts as zero. An empty pair set also counts
                // as all zero, because All is true when there are no elements.
                var allRhosZero = editablePairs
                    .Select(pairVms => pairVms.All(x => MoreMath.AlmostEquals(x.Rho, 0d, 1e-09)))
                    .Publish()
                    .RefCount();

                // Light grey when nothing is actually correlated; otherwise the themed brush, with
                // black as the fallback.
                allRhosZero
                    .Select(allZero =>
                    {
                        if (allZero)
                            return Brushes.LightGray;
                        return FindBrushOrDefault("ZenmeTixProbabilisticInputAddCorrelationButtonForegroundBrush", Brushes.Black);
                    })
                    .BindTo(this, x => x.AddCorrelationButton.Background)
                    .DisposeWith(disposables);
                allRhosZero
                    .Select(allZero => Brushes.Transparent)
                    .BindTo(this, x => x.AddCorrelationButtonContainerBorder.Stroke)
                    .DisposeWith(disposables);
                // The icon fill follows the same rule: grey when all coefficients are zero,
                // otherwise the themed brush with white as the fallback.
                allRhosZero
                    .Select(allZero =>
                    {
                        if (allZero)
                            return Brushes.Gray;
                        return FindBrushOrDefault("ZenmeTixProbabilisticInputAddCorrelationButtonhasCorrelationBrush", Brushes.White);
                    })
                    .BindTo(this, x => x.CorrelationInfoIcon.Fill)
                    .DisposeWith(disposables);

                // Same filter as editablePairs, reduced to whether any such pair exists.
                var hasEditablePairs = correlations
                    .Where(x => x.correlation != null)
                    .Select(tuple => tuple.correlation.UpdatePairs)
                    .Switch()
                    .Select(pairVms => pairVms.Any(x => x.IsEnabled && !x.IsReadOnly && (x.PrimaryDataPath == this.ViewModel.PropertyPath || x.SecondaryDataPath == this.ViewModel.PropertyPath)));
                // Asks the service whether this input is primary in any pair, by property path or
                // by variable name.
                var hasPrimaryPairs = correlations
                    .Select(tuple => tuple.svc.GetPairsFor(this.ViewModel.PropertyPath, CorrelatedPairDataPathCardinality.AsPrimary, null).Any() || tuple.svc.GetPairsFor(this.ViewModel.VariableName, CorrelatedPairDataPathCardinality.AsPrimary, null).Any());

                // StartWith(false) lets CombineLatest emit before either source has produced a
                // value. The container therefore starts hidden and appears only when editable or
                // primary pairs exist and correlation detail is enabled.
                Observable.CombineLatest(hasEditablePairs.StartWith(false), hasPrimaryPairs.StartWith(false), (e, p) => e | p)
                    .CombineLatest(this.WhenAnyValue(x => x.ShouldShowCorrelationDetail), (a, b) => b & a)
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .StartWith(Visibility.Collapsed)
                    .BindTo(this, x => x.AddCorrelationButtonContainer.Visibility)
                    .DisposeWith(disposables);
                this.WhenAnyValue(x => x.ShouldShowCorrelationDetail)
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.CorrelationList.Visibility)
                    .DisposeWith(disposables);

                // Replaced on every activation; subscriptions made to it are not part of the
                // activation disposables.
                Changed = calculateChangedSignal();

                // Decides when to snap the current value to the mean. This never happens while
                // deterministic and never for NaN statistics. UpdateToMeanOnStatisticsChange snaps
                // on every statistics change; UpdateToMeanOnFirstStatisticsChange snaps only while
                // the toggle flag is still set. For example, with the first-change option,
                // unchecking the box sets the flag, the next statistics value sets the mean, and
                // the throttle below clears the flag so later changes leave the value alone.
                this.WhenAnyValue(x => x.CurrentInputAutoUpdateOption)
                    .WhereNotNull()
                    .DistinctUntilChanged()
                    .Switch()
                    .CombineLatest(this.WhenAnyValue(x => x.ViewModel.DistributionViewModel.Statistics), (opt, stats) => new { opt, stats })
                    .CombineLatest(this.WhenAnyValue(x => x.ViewModel.IsDeterministic), (x, isDet) => new { x.opt, x.stats, isDet })
                    .Where(x => x.stats != DistributionStatistics.NaN)
                    .Select(x =>
                    {
                        if (x.isDet)
                            return false;
                        if (x.opt == CurrentInputAutoUpdateOptions.UpdateToMeanOnStatisticsChange)
                            return true;
                        return (x.opt == CurrentInputAutoUpdateOptions.UpdateToMeanOnFirstStatisticsChange) &&
                               _userDeselectedIsDeterministicToggle;
                    })
                    .WhereTrue()
                    .ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.SetCurrentToMean)
                    .DisposeWith(disposables);

                // After a switch to probabilistic mode, snapping to the mean also forces the
                // distribution limits to be recalculated.
                this.WhenAnyObservable(x => x.ViewModel.SetCurrentToMean)
                    .Where(_ => _userDeselectedIsDeterministicToggle)
                    .ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.DistributionViewModel.ForceUpdateLimits)
                    .DisposeWith(disposables);

                // Clears the flag once statistics have stopped changing for 100 ms. The mean and
                // limit rules above therefore apply to a single burst of changes after the toggle.
                this.WhenAnyValue(x => x.ViewModel.DistributionViewModel.Statistics)
                    .Where(_ => _userDeselectedIsDeterministicToggle)
                    .Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                    .Do(_ => _userDeselectedIsDeterministicToggle = false)
                    .Subscribe()
                    .DisposeWith(disposables);

                // Shared stream of exceptions from ChangeDistributionSelection. It feeds the
                // message, the callout visibility and the copied error text.
                var changeDistributionErrors = this.WhenAnyObservable(x => x.ViewModel.ChangeDistributionSelection.ThrownExceptions)
                    .Publish()
                    .RefCount();

                // Every such exception shows the same fixed message; the exception details reach
                // only the clipboard.
                changeDistributionErrors
                    .WhereNotNull()
                    .Select(x => new { generalEx = (Exception)null, distribVmEx = (Exception)null, changeDistribEx = x })
                    .Select(x => "An error occurred.Please try again.")
                    .BindTo(this, x => x.ErrorsTextBlock.Text)
                    .DisposeWith(disposables);
                // The callout appears when a distribution-change exception arrives and hides after
                // CopyError runs, because that path emits null.
                Observable.Merge(changeDistributionErrors, this.WhenAnyObservable(x => x.ViewModel.CopyError).Select(_ => (Exception)null))
                    .Select(x => new { generalEx = (Exception)null, distribVmEx = (Exception)null, changeDistribEx = x })
                    .Select(x => x.generalEx != null || x.distribVmEx != null || x.changeDistribEx != null)
                    .Select(shouldBeVisible => shouldBeVisible ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.ErrorCallout.Visibility)
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel, vm => vm.CopyError, view => view.CopyErrorButton).DisposeWith(disposables);
                // Copying pairs the command with the most recent distribution-change exception.
                // WithLatestFrom emits nothing until at least one exception has arrived.
                this.WhenAnyObservable(x => x.ViewModel.CopyError)
                    .WithLatestFrom(changeDistributionErrors, (_, x) => x)
                    .Select(x => new { generalEx = (Exception)null, distribVmEx = (Exception)null, changeDistribEx = x })
                    .Subscribe(x => Clipboard.SetText(craftErrorText(x.generalEx, x.distribVmEx, x.changeDistribEx)))
                    .DisposeWith(disposables);
            });
        }

        public IObservable<DistributionParameterViewType> ViewTypeSignal
        {
            get => (IObservable<DistributionParameterViewType>)this.GetValue(ViewTypeSignalProperty);
            set => this.SetValue(ViewTypeSignalProperty, value);
        }

        public IObservable<DistributionLimitOptions> LimitsAutoCalculationOption
        {
            get => (IObservable<DistributionLimitOptions>)this.GetValue(LimitsAutoCalculationOptionProperty);
            set => this.SetValue(LimitsAutoCalculationOptionProperty, value);
        }

        public IObservable<CurrentInputAutoUpdateOptions> CurrentInputAutoUpdateOption
        {
            get => (IObservable<CurrentInputAutoUpdateOptions>)this.GetValue(CurrentInputAutoUpdateOptionProperty);
            set => this.SetValue(CurrentInputAutoUpdateOptionProperty, value);
        }

        public Visibility CurrentInputVisibility
        {
            get => (Visibility)this.GetValue(CurrentInputVisibilityProperty);
            set => this.SetValue(CurrentInputVisibilityProperty, value);
        }

        public string LabelText
        {
            get => (string)this.GetValue(LabelTextProperty);
            set => this.SetValue(LabelTextProperty, value);
        }

        public string UnitText
        {
            get => (string)this.GetValue(UnitTextProperty);
            set => this.SetValue(UnitTextProperty, value);
        }

        public bool ShouldShowValidationError
        {
            get => (bool)this.GetValue(ShouldShowValidationErrorProperty);
            private set => this.SetValue(ShouldShowValidationErrorProperty, value);
        }

        public HistogramBoundsRoundingMethod ToolTipHistogramBoundsRoundingMethod
        {
            get => (HistogramBoundsRoundingMethod)this.GetValue(ToolTipHistogramBoundsRoundingMethodProperty);
            set => this.SetValue(ToolTipHistogramBoundsRoundingMethodProperty, value);
        }

        public bool ShouldShowCorrelationDetail
        {
            get => (bool)this.GetValue(ShouldShowCorrelationDetailProperty);
            set => this.SetValue(ShouldShowCorrelationDetailProperty, value);
        }

        public bool? IsDeterministicOverride
        {
            get => (bool?)this.GetValue(IsDeterministicOverrideProperty);
            set => this.SetValue(IsDeterministicOverrideProperty, value);
        }

        public Visibility DeterministicToggleVisibility
        {
            get => (Visibility)this.GetValue(DeterministicToggleVisibilityProperty);
            set => this.SetValue(DeterministicToggleVisibilityProperty, value);
        }

        /// <summary>
        /// Set when the control itself moves from deterministic to a probabilistic selection. The
        /// mean and limit pipelines read it, and it is cleared after the statistics settle.
        /// </summary>
        private bool _userDeselectedIsDeterministicToggle = false;

        /// <summary>
        /// These settings come from InitializeWithSettings and are forwarded to the current-value
        /// text binding and to every parameter view that gets created.
        /// </summary>
        private IObservable<Unit> _propagateToSourceSignal;
        private IObservable<bool> _blockViewUpdatesSignal;
        private object _conversionHint;

        private IBindingTypeConverter _vmToViewConverterOverride;
        private IBindingTypeConverter _viewToVmConverterOverride;

        private Validator _validator;
        /// <summary>
        /// Null until SetLimits runs; after that it holds the minimum and maximum to reapply to
        /// each new view model.
        /// </summary>
        private (double, double)? _limitsOverride;

        /// <summary>
        /// Stores the limits before applying them, so a view model assigned later still receives
        /// them through the activation pipeline. With no view model yet, only the stored copy is
        /// kept.
        /// </summary>
        public void SetLimits(double newAbsoluteMinimum, double newAbsoluteMaximum)
        {
            _limitsOverride = (newAbsoluteMinimum, newAbsoluteMaximum);
            ViewModel?.SetLimits(newAbsoluteMinimum, newAbsoluteMaximum);
        }

        /// <summary>
        /// Must run before activation, because the activation block reads these fields when it
        /// wires bindings. The propagation signal's value type is ignored, since it is reduced to
        /// Unit. Each option signal falls back to the app-wide UI configuration stream and, when
        /// that is null, to a one-value stream with the dependency property's default.
        /// </summary>
        public void InitializeWithSettings<TDontCare>(IObservable<TDontCare> propagateToSourceSignal,
            IObservable<bool> blockViewUpdatesSignal = null, object conversionHint = null,
            IBindingTypeConverter vmToViewConverterOverride = null,
            IBindingTypeConverter viewToVmConverterOverride = null,
            IObservable<DistributionParameterViewType> viewTypeSignal = null,
            IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null,
            IObservable<CurrentInputAutoUpdateOptions> currentInputAutoUpdateOptionSignal = null,
            Validator validator = null)
        {
            this._propagateToSourceSignal = propagateToSourceSignal.ToUnit();
            // A null blocking signal falls back to the app-wide signal.
            this._blockViewUpdatesSignal = blockViewUpdatesSignal ?? ZenmeTixApp.ShouldBlockProbabilisticInputUpdates;
            this._conversionHint = conversionHint;
            this._vmToViewConverterOverride = vmToViewConverterOverride;
            this._viewToVmConverterOverride = viewToVmConverterOverride;
            this.ViewTypeSignal = viewTypeSignal ?? ZenmeTixApp.UiConfig?.Changed(x => x.DistributionParameterViewType) ?? Observable.Return(DistributionParameterViewType.Condensed);
            this.LimitsAutoCalculationOption = limitAutoCalculationOptionSignal ?? ZenmeTixApp.UiConfig?.Changed(x => x.DistributionLimitsAutoCalculationOption) ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00);
            this.CurrentInputAutoUpdateOption = currentInputAutoUpdateOptionSignal ?? ZenmeTixApp.UiConfig?.Changed(x => x.CurrentInputAutoUpdateOption) ?? Observable.Return(CurrentInputAutoUpdateOptions.UpdateToMeanOnStatisticsChange);
            this._validator = validator;
        }

        /// <summary>
        /// Turns combo box selection changes into one event per user decision, rather than one per
        /// intermediate item.
        /// </summary>
        private IObservable<DistributionSelectionInfoChangeEventArgs> DistributionSelectionChangedAfterUserInteraction(ComboBox cbo)
        {
            // Each focus loss, mouse up, or up or down arrow key opens a new window of selection
            // events.
            var windowBecomeSignal = new[]
            {
                cbo.Events().LostFocus, /*Sub focus lost (e.g. click combo popup)*/
                cbo.Events().MouseUp,   /*Combo closed*/
                cbo.Events().KeyUp.Where(x => x.Key == Key.Up || x.Key == Key.Down) /*Up or down arrows used to browse*/
            }.Merge();
            // Each window closes at the next selection change. LastAsync takes the final event of
            // each window, and DistinctUntilChanged drops a repeat of the same event object.
            var selectionChanged = cbo.Events().SelectionChanged
                .Window(windowBecomeSignal, _ => cbo.Events().SelectionChanged) /*Stream stops at until window becomes signal*/
                .SelectMany(x => x.LastAsync())  /*We want the last event value*/
                .DistinctUntilChanged()
                .Select(args =>
                {
                    // The old selection is recorded only when the event both removes and adds an
                    // item; an event that only adds an item leaves it null.
                    DistributionSelectionInfo oldSelection = null;
                    DistributionSelectionInfo newSelection = null;
                    if ((args.RemovedItems.Count > 0) && (args.AddedItems.Count > 0))
                        oldSelection = args.RemovedItems[0] as DistributionSelectionInfo;
                    // Only the first added item is used, since a combo box selects one item at a
                    // time.
                    if (args.AddedItems.Count > 0)
                        newSelection = args.AddedItems[0] as DistributionSelectionInfo;
                    return new DistributionSelectionInfoChangeEventArgs(oldSelection, newSelection);
                });

            return selectionChanged;
        }

        /// <summary>
        /// Produces a header line, one line per pair, a blank line, then a fixed tip. For example,
        /// variable Cost with one pair to Price at rho 0.5 gives "Cost is correlated to…", then
        /// "Price, r = 0.50", then a blank line and the tip.
        /// </summary>
        private string buildCorrelationTooltip(IEnumerable<CorrelatedPairViewModel> pairs)
        {
            var sb = new StringBuilder();
            sb.AppendLine(this.ViewModel.VariableName + " is correlated to…");
            sb.Append(string.Join(Environment.NewLine, pairs.Select(pair => this.buildCorrelationTooltipLine(pair))));
            sb.AppendLine();
            sb.AppendLine();
            sb.Append("Tip: To change the correlation, click the oval beneath the dependent variable.");
            return sb.ToString();
        }

        /// <summary>
        /// Shows the other side of the pair: the secondary if it is not this variable, otherwise
        /// the primary. The format keeps two to six decimals, so 0.5 prints as 0.50 and 0.1234567
        /// as 0.123457.
        /// </summary>
        private string buildCorrelationTooltipLine(CorrelatedPairViewModel pair)
        {
            if (pair.SecondaryParameterInfo.CodeName != this.ViewModel.VariableName)
                return $"{pair.SecondaryParameterInfo.ShortDisplayName}, r = {pair.Rho:0.00####}";
            else
                return $"{pair.PrimaryParameterInfo.ShortDisplayName}, r = {pair.Rho:0.00####}";
        }

        /// <summary>
        /// Appends a heading plus the full ToString text, stack trace included, for each non-null
        /// exception. With all three null it returns an empty string.
        /// </summary>
        private string craftErrorText(Exception generalException, Exception distributionVmException, Exception changeDistributionException)
        {
            var sb = new StringBuilder();
            if (generalException != null)
            {
                sb.AppendLine("Error. Try Again.");
                sb.AppendLine(generalException.ToString());
            }
            if (distributionVmException != null)
            {
                sb.AppendLine("Error. Try Again.");
                sb.AppendLine(distributionVmException.ToString());
            }
            if (changeDistributionException != null)
            {
                sb.AppendLine("Error. Try Again.");
                sb.AppendLine(changeDistributionException.ToString());
            }


            return sb.ToString();

        }

        /// <summary>
        /// Passes the same host settings that the current-value binding gets, plus the live
        /// LimitsAutoCalculationOption stream, so the parameter view follows later option changes.
        /// </summary>
        private IDistributionParameterView CreateDistributionParameterView(IDistributionParameterViewModel vm, DistributionParameterViewType viewType) =>
            DistributionParameterView.CreateFromViewModel(vm, viewType, _propagateToSourceSignal,
                _blockViewUpdatesSignal, _conversionHint, _vmToViewConverterOverride, _viewToVmConverterOverride,
                this.WhenAnyValue(y => y.LimitsAutoCalculationOption).Switch(), _validator);

        /// <summary>
        /// Opens the distribution details window. A parameter view that supplies popout content has
        /// it added as extra content; any other view gets the window without it. The rounding
        /// method, description and unit are read as they stand at the moment of opening.
        /// </summary>
        private void ShowDistributionDetails(Unit a)
        {
            var distributionPopoutViewModel = new DistributionPopoutViewModel(this.ViewModel.DistributionViewModel,
                this._conversionHint, this._vmToViewConverterOverride, this.ToolTipHistogramBoundsRoundingMethod,
                this.ViewModel.Description, this.UnitText);

            var isProbabilisticView = this.DistributionParametersPresenter.Content as IDistributionParameterViewWithPopoutContent;
            if (isProbabilisticView != null)
            {
                DialogHelpers.ShowViewInNewWindow(this, new DistributionPopoutView(distributionPopoutViewModel, this.LabelText, this._conversionHint, this._vmToViewConverterOverride, DistributionService.ConvertKeyToTitle(this.ViewModel.DistributionParametersViewModel.DistributionParameters))
                {
                    ExtraContent = isProbabilisticView.PopoutContent
                }, "Distribution Details");
            }
            else
            {
                DialogHelpers.ShowViewInNewWindow(this, new DistributionPopoutView(distributionPopoutViewModel, this.LabelText, this._conversionHint, this._vmToViewConverterOverride, DistributionService.ConvertKeyToTitle(this.ViewModel.DistributionParametersViewModel.DistributionParameters))
                {
                }, "Distribution Details");
            }
        }
        
        /// <summary>
        /// With exactly one allowed pair, the pair is created directly with no dialog. Otherwise a
        /// modal lets the user choose, with Commit and Cancel passed as the two command selectors.
        /// </summary>
        private async Task<CorrelatedPairViewModel> PromptForCorrelationAsync()
        {
            var dialogViewModel = new AddCorrelationDialogViewModel(this.ViewModel, null);
            if (dialogViewModel.AllowedPairs.Count == 1)
            {
                dialogViewModel.Selection = 0;
                return await Observable.Return(dialogViewModel.CreateCorrelatedPair());
            }
            else
            {
                return await DialogHelpers.ShowViewInModal<AddCorrelationDialogViewModel, CorrelatedPairViewModel>(
                    this,
                    new AddCorrelationDialogView(dialogViewModel),
                    DialogHelpers.DialogIdentifierSearchStrategy.LowestLevel,
                    x => x.Commit,
                    x => x.Cancel
                );
            }
        }

        /// <summary>
        /// Opens the pair editor as a modal for the chosen pair. The activation pipeline subscribes
        /// only to run it and does not use its result.
        /// </summary>
        private async Task<CorrelatedPairViewModel> EditCorrelationAsync(CorrelatedPairViewModel correlPairVm)
        {
            return await DialogHelpers.ShowViewInModal<CorrelatedPairViewModel, CorrelatedPairViewModel>(
                this,
                new CorrelatedPairEditView(correlPairVm),
                DialogHelpers.DialogIdentifierSearchStrategy.LowestLevel,
                x => x.Cancel,
                x => x.Commit
            );
        }
    }
}
