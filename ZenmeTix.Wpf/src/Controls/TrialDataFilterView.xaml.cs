/*
 * Builds a collapsible trial-data filter panel with ReactiveUI and exposes dependency properties
 * that configure it. The constructor loads the XAML and registers ActivateBindings, which wires
 * the view model to named elements each time the view activates and releases everything through
 * the supplied CompositeDisposable on deactivation. Selection events from the property selector
 * drive the header text and the filter label. Viewer change events drive the trial counts and
 * switch between filtered and unfiltered headers. Command bindings connect the buttons, apply a
 * default filter at most once per activation, and collapse the expander after each apply.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public partial class PropertyTreeTrialDataFilterView : PropertyTreeTrialDataFilterViewBase
    {
        //---------------------------------------------------------------------
        // Class Properties
        //---------------------------------------------------------------------
        #region class properties

        //---------------------------------------------------------------------
        public static readonly DependencyProperty ShouldApplyDefaultFilterProperty =
            DependencyProperty
            .Register("ShouldApplyDefaultFilter",
                typeof(bool),
                typeof(PropertyTreeTrialDataFilterView),
                new PropertyMetadata(false));

        //---------------------------------------------------------------------
        public bool ShouldApplyDefaultFilter
        {
            // WPF bindings and styles set the value through SetValue directly and skip this
            // wrapper, so any logic added here would not run for them.
            get { return (bool)GetValue(ShouldApplyDefaultFilterProperty); }
            set { SetValue(ShouldApplyDefaultFilterProperty, value); }
        }


        //---------------------------------------------------------------------
        public static readonly DependencyProperty ExpandDirectionProperty =
            DependencyProperty
            .Register("ExpandDirection",
                typeof(ExpandDirection),
                typeof(PropertyTreeTrialDataFilterView),
                new PropertyMetadata(ExpandDirection.Down));

        //---------------------------------------------------------------------
        public ExpandDirection ExpandDirection
        {
            // Defaults to Down, which leaves the header unrotated in ActivateBindings.
            get { return (ExpandDirection)GetValue(ExpandDirectionProperty); }
            set { SetValue(ExpandDirectionProperty, value); }
        }


        //---------------------------------------------------------------------
        public static readonly DependencyProperty WindowAroundPercentilesIsEnabledProperty =
            DependencyProperty
            .Register("WindowAroundPercentilesIsEnabled",
                typeof(bool),
                typeof(PropertyTreeTrialDataFilterView),
                new PropertyMetadata(true));

        //---------------------------------------------------------------------
        public bool WindowAroundPercentilesIsEnabled
        {
            get { return (bool)GetValue(WindowAroundPercentilesIsEnabledProperty); }
            set { SetValue(WindowAroundPercentilesIsEnabledProperty, value); }
        }


        //---------------------------------------------------------------------
        public static readonly DependencyProperty RangeOfPercentilesIsEnabledProperty =
            DependencyProperty
            .Register("RangeOfPercentilesIsEnabled",
                typeof(bool),
                typeof(PropertyTreeTrialDataFilterView),
                new PropertyMetadata(true));

        //---------------------------------------------------------------------
        public bool RangeOfPercentilesIsEnabled
        {
            get { return (bool)GetValue(RangeOfPercentilesIsEnabledProperty); }
            set { SetValue(RangeOfPercentilesIsEnabledProperty, value); }
        }


        //---------------------------------------------------------------------
        public static readonly DependencyProperty RangeOfValuesIsEnabledProperty =
            DependencyProperty
            .Register("RangeOfValuesIsEnabled",
                typeof(bool),
                typeof(PropertyTreeTrialDataFilterView),
                new PropertyMetadata(true));

        //---------------------------------------------------------------------
        public bool RangeOfValuesIsEnabled
        {
            get { return (bool)GetValue(RangeOfValuesIsEnabledProperty); }
            set { SetValue(RangeOfValuesIsEnabledProperty, value); }
        }


        //---------------------------------------------------------------------
        public static readonly DependencyProperty RemoveButtonVisibilityProperty =
            DependencyProperty
            .Register("RemoveButtonVisibility",
                typeof(Visibility),
                typeof(PropertyTreeTrialDataFilterView),
                new PropertyMetadata(Visibility.Visible));

        //---------------------------------------------------------------------
        public Visibility RemoveButtonVisibility
        {
            // Defaults to Visible.
            get { return (Visibility)GetValue(RemoveButtonVisibilityProperty); }
            set { SetValue(RemoveButtonVisibilityProperty, value); }
        }

        #endregion


        //---------------------------------------------------------------------
        // Class Methods
        //---------------------------------------------------------------------
        #region constructors

        //---------------------------------------------------------------------
        public PropertyTreeTrialDataFilterView()
        {
            // Must run before activation, because the bindings target named elements such as
            // PropertyNameRun and Expander that the XAML creates here.
            InitializeComponent();

            // ReactiveUI calls ActivateBindings on every activation and disposes the collected
            // subscriptions on deactivation, so bindings never pile up across activations.
            this.WhenActivated(ActivateBindings);
        }

        #endregion

        //---------------------------------------------------------------------
        private void
        ActivateBindings(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            //-----------------------------------------------------------------
            // View - ViewModel
            //-----------------------------------------------------------------
            this.WhenAnyValue(v => v.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(disposables);


            // Each selection event yields the path of the selector item that raised it, and null
            // events are dropped.
            var PropertySelectorVmSelectionName =
                this.WhenAnyObservable(x => x.ViewModel.PropertySelectorVm.SelectionChanged)
                .WhereNotNull()
                .Select(x => x.Sender.Path);

            // The first item's path is the starting header text; if the view model, selector or
            // item list is null, the text falls back to an empty string.
            var initial =
                this.ViewModel
                ?.PropertySelectorVm
                ?.ItemVMs?.FirstOrDefault()?.Path ?? string.Empty;

            // StartWith shows text before any selection happens. Each "|" becomes an arrow, so
            // "A|B" displays as "A→B".
            PropertySelectorVmSelectionName
                .StartWith(initial)
                .Select(x => x.Replace("|", "→"))
                .BindTo(this, x => x.PropertyNameRun.Text)
                .DisposeWith(disposables);


            //-----------------------------------------------------------------
            // View
            //-----------------------------------------------------------------
            this.WhenAnyValue(x => x.ExpandDirection)
                .Publish().RefCount()
                .Select(x =>
                {
                    // Vertical directions keep the header at 0 degrees, while Left and Right turn
                    // it a quarter turn counterclockwise.
                    switch (x)
                    {
                        case ExpandDirection.Down: return 0;
                        case ExpandDirection.Up: return 0;
                        case ExpandDirection.Left: return -90;
                        case ExpandDirection.Right: return -90;
                        // Any other enum value is treated like a vertical direction.
                        default: return 0;
                    }
                })
                .BindTo(this, x => x.HeaderRotationTransform.Angle)
                .DisposeWith(disposables);


            // A filter counts as applied only when it removed trials; for example, 800 of 1000
            // gives true, and 1000 of 1000 gives false. ObserveOn moves the events to the UI
            // thread before they touch controls, and Publish().RefCount() lets the four bindings
            // below share one subscription.
            var IsFilterApplied =
                this.WhenAnyObservable(x => x.ViewModel.Viewer.Changed)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => x.FilteredTrialCount < x.UnfilteredTrialCount)
                .Publish().RefCount();


            // The two pairs below are set from the same flag with opposite results, so either the
            // filtered title and info are shown or the unfiltered ones are, never both.
            IsFilterApplied
                .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                .BindTo(this, x => x.FilteredHeaderTitle.Visibility)
                .DisposeWith(disposables);

            IsFilterApplied
                .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                .BindTo(this, x => x.FilteredHeaderInfo.Visibility)
                .DisposeWith(disposables);

            IsFilterApplied
                .Select(x => x ? Visibility.Collapsed : Visibility.Visible)
                .BindTo(this, x => x.UnfilteredHeaderTitle.Visibility)
                .DisposeWith(disposables);

            IsFilterApplied
                .Select(x => x ? Visibility.Collapsed : Visibility.Visible)
                .BindTo(this, x => x.UnfilteredHeaderInfo.Visibility)
                .DisposeWith(disposables);


            // This is a separate subscription to Changed that also moves to the UI thread; BindTo
            // converts the count to text.
            this.WhenAnyObservable(x => x.ViewModel.Viewer.Changed)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => x.FilteredTrialCount)
                .BindTo(this, x => x.FilteredTrialCount.Text)
                .DisposeWith(disposables);

            // The unfiltered count is read from the view model's property path and not from the
            // Changed event.
            this.OneWayBind(this.ViewModel,
                    vm => vm.Viewer.UnfilteredTrialCount,
                    view => view.UnfilteredTrialCount.Text)
                .DisposeWith(disposables);

            // Passes the selector view model down so the child tree view can bind to it.
            this.OneWayBind(this.ViewModel,
                    vm => vm.PropertySelectorVm,
                    view => view.SelectorTree.ViewModel)
                .DisposeWith(disposables);

            // Sets FilterSelector.ViewModel, which the label binding below writes into.
            this.OneWayBind(this.ViewModel,
                    vm => vm.FilterSelectorVm,
                    view => view.FilterSelector.ViewModel)
                .DisposeWith(disposables);


            // Only events whose sender is now selected pass, so a deselection leaves the last
            // label in place.
            this.WhenAnyObservable(x => x.ViewModel.PropertySelectorVm.SelectionChanged)
                .Where(x => x.Sender.IsSelected == true)
                .Select(x => x.Sender.DisplayString)
                .BindTo(this, x => x.FilterSelector.ViewModel.FilteredPropertyLabelString)
                .DisposeWith(disposables);


            //-----------------------------------------------------------------
            // Interactivity
            //-----------------------------------------------------------------
            /// Command bindings
            this.BindCommand(this.ViewModel,
                    vm => vm.ApplyFilter,
                    view => view.ApplyFilterButton)
                .DisposeWith(disposables);

            // Enablement of the remove button follows the RemoveFilter command's CanExecute.
            this.BindCommand(this.ViewModel,
                    vm => vm.RemoveFilter,
                    view => view.RemoveFilterButton)
                .DisposeWith(disposables);


            // FirstAsync completes after the first added selector, so only that one is selected
            // automatically and later additions are left alone.
            this.WhenAnyObservable(x => x.ViewModel.PropertySelectorVm.SelectorAdded)
                .FirstAsync()
                .Do(x => x.IsSelected = true)
                .Subscribe()
                .DisposeWith(disposables);

            // Each CanExecute value is paired with the current ShouldApplyDefaultFilter. The first
            // time both are true, one Unit is emitted and the stream completes, so the default
            // filter is applied at most once per activation.
            var ApplyDefaultFilter =
                this.WhenAnyObservable(x => x.ViewModel.ApplyFilter.CanExecute)
                .WithLatestFromFixed(this.WhenAnyValue(x => x.ShouldApplyDefaultFilter),
                    (canExecute, shouldApply) => shouldApply && canExecute)
                .Where(x => x)
                .FirstAsync()
                .ToUnit();

            // Invokes ApplyFilter with that single Unit as its parameter.
            ApplyDefaultFilter.InvokeCommand(this, x => x.ViewModel.ApplyFilter)
                .DisposeWith(disposables);

            // The command emits its result after each execution, including the automatic default
            // apply, and each result collapses the expander.
            this.WhenAnyObservable(x => x.ViewModel.ApplyFilter)
                .Subscribe(_ => Expander.IsExpanded = false)
                .DisposeWith(disposables);

            // The label reads "Update" while RemoveFilter can execute and "Apply" otherwise.
            this.WhenAnyObservable(x => x.ViewModel.RemoveFilter.CanExecute)
                .Select(x => x ? "Update" : "Apply")
                .BindTo(this, x => x.ApplyButtonLabel.Text)
                .DisposeWith(disposables);
        }
    }
}
