/*
 * Drives the CO2 storage efficiency editor. On activation it mirrors the view model into
 * DataContext, shows the input panels that match the chosen storage efficiency method, and binds
 * seven fraction inputs to the zone's CO2 yield samples. It also reruns the CO2 yield calculation
 * whenever any of those samples changes. Every subscription is registered with the activation's
 * disposables, so it ends on deactivation and is rebuilt on the next activation. ViewModel must
 * already be set when activation runs, because the binding calls read its members directly.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Yield;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public partial class StorageEfficiencyView : StorageEfficiencyViewBase
    {
        public StorageEfficiencyView()
        {
            // Must run first, because the XAML load creates the named panels and inputs that the
            // activation block uses.
            this.InitializeComponent();

            // The block runs again on each activation. Because everything is tied to the
            // disposables, earlier handlers are gone by then and do not stack.
            this.WhenActivated(disposables =>
            {
                // Keeps DataContext equal to ViewModel, so any XAML bindings resolve against the
                // same object that the reactive bindings use.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // WhenAnyValue emits the current method as soon as it is subscribed, so the panels
                // are laid out immediately. They are laid out again on each method change, and
                // whenever an object along the Zone.Yield.CO2Yield path is replaced.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.StorageEfficiencyMethod)
                    .Subscribe(m =>
                    {
                        // All six are collapsed first, so switching methods never leaves an
                        // earlier method's panels showing. A method value other than the three
                        // handled below leaves every one of them collapsed.
                        StorageEfficiencyInputPanel.Visibility = Visibility.Collapsed;
                        VolumetricAndDisplacementEfficiencyInputPanel.Visibility = Visibility.Collapsed;
                        HorizontalDisplacementEfficiencyInputPanel.Visibility = Visibility.Collapsed;
                        AccessibilityInputPanel.Visibility = Visibility.Collapsed;
                        VerticalDisplacementEfficiencyInputPanel.Visibility = Visibility.Collapsed;
                        MicroscopicDisplacementEfficiencyInput.Visibility = Visibility.Collapsed;

                        // Select Inputs
                        if (m == StorageEfficiencyType.oneParameter)
                        {
                            // One parameter shows only the single overall storage efficiency
                            // input.
                            StorageEfficiencyInputPanel.Visibility = Visibility.Visible;
                        }

                        if (m == StorageEfficiencyType.twoParameters)
                        {
                            // Two parameters: the combined volumetric and displacement efficiency,
                            // plus the microscopic displacement efficiency.
                            VolumetricAndDisplacementEfficiencyInputPanel.Visibility = Visibility.Visible;
                            MicroscopicDisplacementEfficiencyInput.Visibility = Visibility.Visible;
                        }

                        if (m == StorageEfficiencyType.fourParameters)
                        {
                            // Four parameters: horizontal and vertical displacement,
                            // accessibility, and the microscopic input. The microscopic input is
                            // shared with the two-parameter layout, so both branches must show it.
                            HorizontalDisplacementEfficiencyInputPanel.Visibility = Visibility.Visible;
                            VerticalDisplacementEfficiencyInputPanel.Visibility = Visibility.Visible;
                            AccessibilityInputPanel.Visibility = Visibility.Visible;
                            MicroscopicDisplacementEfficiencyInput.Visibility = Visibility.Visible;
                        }
                    })
                    .DisposeWith(disposables);

                // ==== Probabilistic Inputs ====
                // StorageEfficiency
                this.BindProbabilisticInput(
                    "CO2.StorageEfficiency",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.StorageEfficiencySample,
                    v => v.StorageEfficiencyInput,
                    // ObservableDataPath
                    this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To<double>(zone, z => z.Yield.CO2Yield.StorageEfficiencySample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P1",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    null,
                    null,
                    null,
                    new Validator<double>(x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0.0, "Must be ≥ 0%", "N0").IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0").Validate()))
                    .DisposeWith(disposables);

                // Sets the same 0 to 1 range that the validator above enforces. Samples are stored
                // as fractions, and the validator reports its bounds as 0% and 100%. "P1" is the
                // standard one-decimal percent format, so a sample of 0.253 displays as 25.3% (the
                // spacing depends on culture). Every fraction input below repeats this
                // bind-then-limit pattern with the same arguments.
                StorageEfficiencyInput.SetLimits(0, 1);

                // VolumetricAndDisplacementEfficiency
                this.BindProbabilisticInput(
                    "CO2.VolumetricAndDisplacementEfficiency",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencySample,
                    v => v.VolumetricAndDisplacementEfficiencyInput,
                    // Observable DataPath
                    this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To<double>(zone, z => z.Yield.CO2Yield.VolumetricAndDisplacementEfficiencySample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P1",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    null,
                    null,
                    null,
                    new Validator<double>(x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0.0, "Must be ≥ 0%", "N0").IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0").Validate()))
                    .DisposeWith(disposables);

                // The data path comes from WhenAnyValue on ViewModel.Zone, so replacing the zone
                // rebuilds the path to the new zone's sample. Without that, the input would stay
                // pointed at the old zone.
                VolumetricAndDisplacementEfficiencyInput.SetLimits(0, 1);

                // HorizontalDisplacementEfficiency
                this.BindProbabilisticInput(
                    "CO2.HorizontalDisplacementEfficiency",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.HorizontalDisplacementEfficiencySample,
                    v => v.HorizontalDisplacementEfficiencyInput,
                    // Observable DataPath
                    this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To<double>(zone, z => z.Yield.CO2Yield.HorizontalDisplacementEfficiencySample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P1",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    null,
                    null,
                    null,
                    new Validator<double>(x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0.0, "Must be ≥ 0%", "N0").IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0").Validate()))
                    .DisposeWith(disposables);

                // ViewModel.DisableProbabalisticInputsUpdate is read once, at activation. If the
                // view model later assigns a different observable, these bindings see it only
                // after the view is activated again.
                HorizontalDisplacementEfficiencyInput.SetLimits(0, 1);

                // VerticalDisplacementEfficiency
                this.BindProbabilisticInput(
                    "CO2.VerticalDisplacementEfficiency",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.VerticalDisplacementEfficiencySample,
                    v => v.VerticalDisplacementEfficiencyInput,
                    // Observable DataPath
                    this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To<double>(zone, z => z.Yield.CO2Yield.VerticalDisplacementEfficiencySample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P1",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    null,
                    null,
                    null,
                    new Validator<double>(x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0.0, "Must be ≥ 0%", "N0").IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0").Validate()))
                    .DisposeWith(disposables);

                // Vertical displacement efficiency belongs to the four-parameter layout, alongside
                // horizontal displacement and accessibility.
                VerticalDisplacementEfficiencyInput.SetLimits(0, 1);

                // Gravity
                this.BindProbabilisticInput(
                    "CO2.Gravity",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.GravitySample,
                    v => v.GravityInput,
                    // Observable DataPath
                    this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To<double>(zone, z => z.Yield.CO2Yield.GravitySample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P1",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    null,
                    null,
                    null,
                    new Validator<double>(x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0.0, "Must be ≥ 0%", "N0").IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0").Validate()))
                    .DisposeWith(disposables);

                // Gravity is bound and limited like the other inputs, but it is not one of the
                // panels that the storage efficiency method switch shows or hides.
                GravityInput.SetLimits(0, 1);

                // Accessibility
                this.BindProbabilisticInput(
                    "CO2.Accessibility",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.AccessibilitySample,
                    v => v.AccessibilityInput,
                    // Observable DataPath
                    this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To<double>(zone, z => z.Yield.CO2Yield.AccessibilitySample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P1",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    null,
                    null,
                    null,
                    new Validator<double>(x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0.0, "Must be ≥ 0%", "N0").IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0").Validate()))
                    .DisposeWith(disposables);

                // Accessibility appears only in the four-parameter layout, but it is bound and
                // limited here regardless of the current method.
                AccessibilityInput.SetLimits(0, 1);

                // MicroscopicDisplacementEfficiency
                this.BindProbabilisticInput(
                    "CO2.MicroscopicDisplacementEfficiency",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.MicroscopicDisplacementEfficiencySample,
                    v => v.MicroscopicDisplacementEfficiencyInput,
                    // Observable DataPath
                    this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To<double>(zone, z => z.Yield.CO2Yield.MicroscopicDisplacementEfficiencySample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P1",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    null,
                    null,
                    null,
                    new Validator<double>(x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0.0, "Must be ≥ 0%", "N0").IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0").Validate()))
                    .DisposeWith(disposables);

                // All limits are set after their bindings, before the recalculation hooks below.
                MicroscopicDisplacementEfficiencyInput.SetLimits(0, 1);

                // Each of the seven samples has its own hook that calls CO2Yield.Calculate when
                // the sample changes. WhenAnyValue emits the current value on subscription, so
                // each hook also fires once at activation. As a result, Calculate can run up to
                // seven times as the view activates.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.StorageEfficiencySample)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        // While the Is_MC_Running flag is set, the change is dropped. This hook
                        // does not replay it later, so it triggers no recalculation.
                        if (VolumetricsUiHelpers.Is_MC_Running)
                            return;

                        // Reached through ViewModel at the moment the change arrives, so it always
                        // acts on the zone that is current then.
                        ViewModel.Zone.Yield.CO2Yield.Calculate();
                    })
                    .DisposeWith(disposables);

                // Same hook for the combined volumetric and displacement sample. Changing any one
                // input recalculates the yield.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencySample)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running)
                            return;

                        ViewModel.Zone.Yield.CO2Yield.Calculate();
                    })
                    .DisposeWith(disposables);

                // Horizontal displacement hook, identical in guard and call to the others.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.HorizontalDisplacementEfficiencySample)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running)
                            return;

                        ViewModel.Zone.Yield.CO2Yield.Calculate();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.VerticalDisplacementEfficiencySample)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running)
                            return;

                        ViewModel.Zone.Yield.CO2Yield.Calculate();
                    })
                    .DisposeWith(disposables);

                // Gravity also triggers a recalculation, even though the method switch does not
                // govern its panel.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.GravitySample)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running)
                            return;

                        ViewModel.Zone.Yield.CO2Yield.Calculate();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.AccessibilitySample)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running)
                            return;

                        ViewModel.Zone.Yield.CO2Yield.Calculate();
                    })
                    .DisposeWith(disposables);

                // Last of the seven identical hooks. A new sample property needs its own hook like
                // these before its changes will recalculate the yield.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.MicroscopicDisplacementEfficiencySample)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running)
                            return;

                        ViewModel.Zone.Yield.CO2Yield.Calculate();
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
