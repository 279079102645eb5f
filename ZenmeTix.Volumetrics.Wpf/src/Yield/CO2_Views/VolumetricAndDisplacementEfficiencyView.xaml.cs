/*
 * Shows a zone's CO2 efficiency inputs and keeps the CO2 yield recalculated as they change. Which
 * panels are visible follows the zone's efficiency method: the combined efficiency for
 * oneParameter, or horizontal, vertical and accessibility for threeParameters. Each of the four
 * inputs is bound as a probabilistic input to a sample on the zone's CO2 yield, shown with
 * PercentageConverter, validated and limited to 0 through 1. A change to any of those samples
 * reruns Calculate on the dispatcher unless VolumetricsUiHelpers.Is_MC_Running is set. Every
 * subscription is disposed when the view deactivates.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Yield;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using static ZenmeTix.Wpf.ZenmeTixApp;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System;


namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    /// <summary>
    /// Volumetric and displacement options viewbase
    /// </summary>
    public class VolumetricAndDisplacementEfficiencyViewBase : ReactiveUserControl<VolumetricAndDisplacementEfficiencyViewModel> { }

    /// <summary>
    /// Volumetric and displacement options view
    /// </summary>
    public partial class VolumetricAndDisplacementEfficiencyView : VolumetricAndDisplacementEfficiencyViewBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VolumetricAndDisplacementEfficiencyView()
        {

            InitializeComponent();

            this.WhenActivated(disposables =>
            {

                // Pointing DataContext at the view model lets bindings declared in the markup
                // resolve against it as well.
                this.WhenAnyValue(v => v.ViewModel).BindTo(
                    this,
                    view => view.DataContext)
                    .DisposeWith(disposables);

                var parameterView = Observable.Return(UiConfig.DistributionParameterViewType);
                var limitOption = Observable.Return(UiConfig.DistributionLimitsAutoCalculationOption);

                // WhenAnyValue watches the whole ViewModel.Zone.Yield.CO2Yield chain, so switching
                // to another zone also re-evaluates the panels, and it emits the current method at
                // once, setting the initial layout.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod)
                    .Subscribe(m =>
                    {
                        // Collapsing all four first means panels from the previous method never
                        // stay visible after a switch; a method that is neither choice, such as
                        // notUsed, leaves every panel hidden.
                        this.VolumetricAndDisplacementEfficiencyInputPanel.Visibility = System.Windows.Visibility.Collapsed;
                        this.HorizontalDisplacementEfficiencyInputPanel.Visibility = System.Windows.Visibility.Collapsed;
                        this.AccessibilityInputPanel.Visibility = System.Windows.Visibility.Collapsed;
                        this.VerticalDisplacementEfficiencyInputPanel.Visibility = System.Windows.Visibility.Collapsed;

                        if (m == VolumetricAndDisplacementEfficiencyType.oneParameter)
                        {
                            this.VolumetricAndDisplacementEfficiencyInputPanel.Visibility = System.Windows.Visibility.Visible;
                        }
                        // The three component inputs appear together because they make up the
                        // three-parameter method; the combined input stays collapsed.
                        if (m == VolumetricAndDisplacementEfficiencyType.threeParameters)
                        {
                            this.HorizontalDisplacementEfficiencyInputPanel.Visibility = System.Windows.Visibility.Visible;
                            this.VerticalDisplacementEfficiencyInputPanel.Visibility = System.Windows.Visibility.Visible;
                            this.AccessibilityInputPanel.Visibility = System.Windows.Visibility.Visible;
                        }
                    })
                    .DisposeWith(disposables);


                //VolumetricAndDisplacementEfficiency
                this.BindProbabilisticInput(
                        "CO2.VolumetricAndDisplacementEfficiency",
                        ViewModel,
                        vm => vm.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencySample,
                        v => v.VolumetricAndDisplacementEfficiencyInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To(zone, (IZone z) => z.Yield.CO2Yield.VolumetricAndDisplacementEfficiencySample)),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        null,
                        null,
                        null,
                        (double x) => ValidationHelper.IsLessThanOrEqualTo(ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0d, "Must be ≥ 0%", "N0"), 1d, "Must be ≤ 100%", "N0").Validate(),
                        null)
                    .DisposeWith(disposables);

                // The control gets the same 0 to 1 range the validator enforces; the validator's
                // messages treat 1 as 100%, so a stored 0.45 is read as 45%.
                VolumetricAndDisplacementEfficiencyInput.SetLimits(newAbsoluteMinimum: 0, newAbsoluteMaximum: 1);


                //HorizontalDisplacementEfficiency
                this.BindProbabilisticInput(
                        "CO2.HorizontalDisplacementEfficiency",
                        ViewModel,
                        vm => vm.Zone.Yield.CO2Yield.HorizontalDisplacementEfficiencySample,
                        v => v.HorizontalDisplacementEfficiencyInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To(zone, (IZone z) => z.Yield.CO2Yield.HorizontalDisplacementEfficiencySample)),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        null,
                        null,
                        null,
                        (double x) => ValidationHelper.IsLessThanOrEqualTo(ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0d, "Must be ≥ 0%", "N0"), 1d, "Must be ≤ 100%", "N0").Validate(),
                        null)
                    .DisposeWith(disposables);

                // Same 0 to 1 range as the validator above, keeping the horizontal value a
                // fraction.
                HorizontalDisplacementEfficiencyInput.SetLimits(newAbsoluteMinimum: 0, newAbsoluteMaximum: 1);


                //VerticalDisplacementEfficiency
                this.BindProbabilisticInput(
                        "CO2.VerticalDisplacementEfficiency",
                        ViewModel,
                        vm => vm.Zone.Yield.CO2Yield.VerticalDisplacementEfficiencySample,
                        v => v.VerticalDisplacementEfficiencyInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To(zone, (IZone z) => z.Yield.CO2Yield.VerticalDisplacementEfficiencySample)),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        null,
                        null,
                        null,
                        (double x) => ValidationHelper.IsLessThanOrEqualTo(ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0d, "Must be ≥ 0%", "N0"), 1d, "Must be ≤ 100%", "N0").Validate(),
                        null)
                    .DisposeWith(disposables);

                // Same 0 to 1 range as the validator above, keeping the vertical value a fraction.
                VerticalDisplacementEfficiencyInput.SetLimits(newAbsoluteMinimum: 0, newAbsoluteMaximum: 1);


                //Accessibility
                this.BindProbabilisticInput(
                        "CO2.Accessibility",
                        ViewModel,
                        vm => vm.Zone.Yield.CO2Yield.AccessibilitySample,
                        v => v.AccessibilityInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To(zone, (IZone z) => z.Yield.CO2Yield.AccessibilitySample)),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        null,
                        null,
                        null,
                        (double x) => ValidationHelper.IsLessThanOrEqualTo(ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0d, "Must be ≥ 0%", "N0"), 1d, "Must be ≤ 100%", "N0").Validate(),
                        null)
                    .DisposeWith(disposables);

                // Same 0 to 1 range as the validator above, keeping accessibility a fraction.
                AccessibilityInput.SetLimits(newAbsoluteMinimum: 0, newAbsoluteMaximum: 1);


                //Recalculate volumetric and displacement 
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencySample)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        // ObserveOnDispatcher moves Calculate onto the UI thread. While
                        // Is_MC_Running is set, sample changes do not trigger recalculation.
                        // Because WhenAnyValue emits on subscription, activation alone runs
                        // Calculate once per watcher, four times in all.
                        if (!VolumetricsUiHelpers.Is_MC_Running) ViewModel.Zone.Yield.CO2Yield.Calculate();
                    })
                    .DisposeWith(disposables);


                //Calculate horizontal displacement efficiency
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.HorizontalDisplacementEfficiencySample)
                .ObserveOnDispatcher()
                .Subscribe(_ =>
                {
                    // Same guard as above: the horizontal sample triggers Calculate only when
                    // Is_MC_Running is not set.
                    if (!VolumetricsUiHelpers.Is_MC_Running) ViewModel.Zone.Yield.CO2Yield.Calculate();
                })
                .DisposeWith(disposables);


                //Calculate vertical displacement efficiency  
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.VerticalDisplacementEfficiencySample)
                .ObserveOnDispatcher()
                .Subscribe(_ =>
                {
                    // Same guard as above: the vertical sample triggers Calculate only when
                    // Is_MC_Running is not set.
                    if (!VolumetricsUiHelpers.Is_MC_Running) ViewModel.Zone.Yield.CO2Yield.Calculate();
                })
                .DisposeWith(disposables);


                //Calculate Accessibility
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.AccessibilitySample)
                .ObserveOnDispatcher()
                .Subscribe(_ =>
                {
                    // Same guard as above: the accessibility sample triggers Calculate only when
                    // Is_MC_Running is not set.
                    if (!VolumetricsUiHelpers.Is_MC_Running) ViewModel.Zone.Yield.CO2Yield.Calculate();
                })
                .DisposeWith(disposables);

            });

        }
    }

    /// <summary>
    /// VolumetricAndDisplacementEfficiency reactive object
    /// </summary>
    public class VolumetricAndDisplacementEfficiencyViewModel : ReactiveObject
    {

        private IZone _Zone;
        /// <summary>
        /// The view passes this observable into all four probabilistic input bindings. The
        /// constructor leaves it null, so it stays null unless something assigns it through the
        /// property.
        /// </summary>
        private IObservable<bool> _DisableProbabalisticInputsUpdate;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="zone"></param>
        public VolumetricAndDisplacementEfficiencyViewModel(IZone zone)
        {
            //Set zone
            Zone = zone;
        }

        /// <summary>
        /// Gets or sets zone
        /// </summary>
        public IZone Zone
        {
            get => _Zone;
            // Raises a change notification only for a different zone, which re-runs the view's
            // zone-path watchers.
            set => this.RaiseAndSetIfChanged(ref _Zone, value);
        }

        /// <summary>
        /// Disable probablisitc inputs update
        /// </summary>
        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get => _DisableProbabalisticInputsUpdate;
            set => this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value);
        }


    }
}
