/*
 * Code-behind for a reactive control that edits a zone's porosity and hydrocarbon saturation
 * samples. It creates its own ReservoirPropertiesViewModel. On activation it mirrors the view
 * model into DataContext and binds both inputs to YieldModel samples as percentages, validated to
 * the 0–1 range. When the zone's products include CO2, it disables correlation pairs for those two
 * sample paths. It collapses the saturation panel for saline-aquifer CO2 storage methods. Every
 * subscription is added to the activation's disposables, so all of them end when the view
 * deactivates.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using static ZenmeTix.Wpf.CorrelationServiceExt;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield
{
    /// <summary>
    /// Closes ReactiveUserControl over ReservoirPropertiesViewModel, giving a non-generic type with
    /// a strongly typed ViewModel.
    /// </summary>
    public class ReservoirPropertiesViewBase : ReactiveUserControl<ReservoirPropertiesViewModel>
    {
    }

    public partial class ReservoirPropertiesView
    {
        public ReservoirPropertiesView ()
        {
            InitializeComponent ();

            // Assigned before WhenActivated, so ViewModel is non-null inside the activation block.
            // Its Zone starts out null.
            ViewModel = new ReservoirPropertiesViewModel ();

            this.WhenActivated (disposables =>
                                {
                                    // Copying ViewModel into DataContext keeps XAML bindings
                                    // pointed at whichever view model is current.
                                    this.WhenAnyValue (v => v.ViewModel)
                                        .BindTo (this, v => v.DataContext)
                                        .DisposeWith (disposables);

                                    // Porosity is stored as a fraction and shown through
                                    // PercentageConverter with format "P1", so 0.25 displays as
                                    // 25.0%. The validator accepts 0.0 through 1.0 inclusive. The
                                    // data path comes from Zone via To("Yield", "PorositySample").
                                    // ViewModel.DisableProbabalisticInputsUpdate is read once
                                    // here, at activation.
                                    this.BindProbabilisticInput ("ReservoirProperties.Porosity", ViewModel, vm => vm.YieldModel.PorositySample,
                                                                 v => v.PorosityInput, this.WhenAnyValue (v => v.ViewModel.Zone, playSegment => playSegment.To ("Yield", "PorositySample")),
                                                                 ViewModel.DisableProbabalisticInputsUpdate, "P1", PercentageConverter.Instance, PercentageConverter.Instance, null, null, null,
                                                                 new Validator<double> (x => x.Initialize ()
                                                                                             .IsGreaterThanOrEqualTo (0.0, "Must be ≥ 0%", "N0")
                                                                                             .IsLessThanOrEqualTo (1.0, "Must be ≤ 100%", "N0")
                                                                                             .Validate ()))
                                        .DisposeWith (disposables);

                                    // These limits match the validator's fraction range on the
                                    // input control itself.
                                    PorosityInput.SetLimits (0, 1);

                                    // Uses the same pattern as porosity for the saturation sample:
                                    // percent display, 0–1 validation and a zone-derived data
                                    // path.
                                    this.BindProbabilisticInput ("ReservoirProperties.HydrocarbonSaturation", ViewModel, vm => vm.YieldModel.SaturationSample,
                                                                 v => v.HydrocarbonSaturationInput, this.WhenAnyValue (v => v.ViewModel.Zone, zone => zone.To ("Yield", "SaturationSample")),
                                                                 ViewModel.DisableProbabalisticInputsUpdate, "P1", PercentageConverter.Instance, PercentageConverter.Instance, null, null, null,
                                                                 new Validator<double> (x => x.Initialize ()
                                                                                             .IsGreaterThanOrEqualTo (0.0, "Must be ≥ 0%", "N0")
                                                                                             .IsLessThanOrEqualTo (1.0, "Must be ≤ 100%", "N0")
                                                                                             .Validate ()))
                                        .DisposeWith (disposables);

                                    HydrocarbonSaturationInput.SetLimits (0, 1);

                                    // Runs on every non-null Zone value. Do carries the side
                                    // effect, and the empty Subscribe starts the pipeline. For
                                    // zones with CO2 products, every correlation pair on the
                                    // saturation and porosity sample paths gets IsEnabled set to
                                    // false. Nothing in this block sets them back to true.
                                    this.WhenAnyValue (x => x.ViewModel.Zone)
                                        .WhereNotNull ()
                                        .Do (zone =>
                                             {
                                                 if (zone.ProductIdentification.Products.HasCO2 ())
                                                 {
                                                     string[] dataPaths = {zone.To (z => z.Yield.SaturationSample), zone.To (z => z.Yield.PorositySample)};

                                                     foreach (string df in dataPaths)
                                                     {
                                                         CorrelationService.Current.GetPairsFor (df)
                                                                           .ForEach (x => x.IsEnabled = false);
                                                     }
                                                 }
                                             })
                                        .Subscribe ()
                                        .DisposeWith (disposables);


                                    // Keyed on ViewModel rather than Zone, so this check runs for
                                    // the view model present at activation and reads that view
                                    // model's Zone at that moment. It dereferences ViewModel.Zone
                                    // directly, so Zone is expected to be set by then.
                                    this.WhenAnyValue (x => x.ViewModel)
                                        .WhereNotNull ()
                                        .Subscribe (_ =>
                                                    {
                                                        if (ViewModel.Zone.ProductIdentification.Products.HasCO2 ())
                                                        {
                                                            // Only the saline aquifer open and closed system
                                                            // methods hide the saturation input. Other CO2
                                                            // methods and non-CO2 zones leave it as it was, and
                                                            // nothing here makes it visible again.
                                                            if (ViewModel.Zone.Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.SalineAquiferOpenSystem ||
                                                                ViewModel.Zone.Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.SalineAquiferClosedSystem)
                                                            {
                                                                HydrocarbonSaturationInputPanel.Visibility = Visibility.Collapsed;
                                                            }
                                                        }
                                                    })
                                        .DisposeWith (disposables);
                                });
        }
    }
}
