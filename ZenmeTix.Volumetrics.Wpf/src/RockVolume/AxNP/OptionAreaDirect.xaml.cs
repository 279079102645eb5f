/*
 * Code-behind for the view where productive area is entered directly. On each activation it binds
 * the view model as the DataContext and shows area P01, the current GRV and NRV, and their unit
 * labels. It binds the productive-area probabilistic input to ProductiveAreaSample and its sample
 * array and keeps AreaP01 in step with that input. When distribution parameters validate or a
 * mapping is enabled, the view model's SetP01 is called; when the mapping is disabled or absent,
 * the deterministic ProductiveAreaSample is copied instead. It also shows the complex trap panel
 * only for complex trap options and hosts the view model's ComplexTrapVM.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;


namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    /// <summary>
    /// XAML cannot name a generic base type, so this non-generic subclass of ReactiveUserControl
    /// serves as the declared base of the partial class.
    /// </summary>
    public class OptionAreaDirectBase : ReactiveUserControl<OptionAreaDirectViewModel> {}
    
    /// <summary>
    /// Interaction logic for OptionAreaDirect.xaml
    /// </summary>
    public partial class OptionAreaDirect : OptionAreaDirectBase
    {
        public OptionAreaDirect()
        {
            InitializeComponent();
            
            // Everything inside runs on each activation. Subscriptions passed to DisposeWith are
            // torn down on deactivation, so they are not duplicated when the view is shown again.
            this.WhenActivated(disposables =>
            {
                // Bind the VM to the DataContext
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);
                
                // The UI configuration value is read once per activation and wrapped as a
                // single-value observable for BindProbabilisticInput.
                var distributionParameterViewType =
                    Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                
                // Area P01
                this.OneWayBind(
                    ViewModel, 
                    vm => vm.RockVolume.AreaP01, 
                    v => v.AreaP01.Text)
                    .DisposeWith(disposables);
                
                // Rock Volume (GRV/NRV) Update
                this.WhenAnyValue(
                        v => v.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GrossRockVolume, 
                        v => v.ViewModel.Zone.Volume.AreaXNetPayRockVolume.NetRockVolume)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        // GRV is not applicable for calculated areas
                        if (
                            ViewModel.RockVolume.NetPayMethod == NetPayMethods.Direct || 
                            ViewModel.RockVolume.NetPayMethod == NetPayMethods.GCF)
                        {
                            // For the Direct and GCF net pay methods the gross volume is not
                            // shown, and NA appears in its place.
                            CurrentGRV.Text = "NA";
                        }
                        else
                        {
                            // "N0" rounds to a whole number with group separators; for example,
                            // 1234567.8 shows as 1,234,568 under a comma-grouping culture.
                            CurrentGRV.Text = ViewModel.RockVolume.GrossRockVolume.ToString("N0");
                        }

                        CurrentNRV.Text = ViewModel.RockVolume.NetRockVolume.ToString("N0");
                    })
                    .DisposeWith(disposables);
                
                // Area Probabilistic Input
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.ProductiveAreaSample)
                    .Subscribe(_ =>
                    {
                        // The deterministic recalculation runs only while Is_MC_Running is false,
                        // so sample changes made during a Monte Carlo run do not trigger it.
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.Zone.Volume.AreaXNetPayRockVolume.CalculateAsDeteriministic();
                        }
                    })
                    .DisposeWith(disposables);

                // Units
                this.WhenAnyValue(
                    x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.DepthAndThicknessUnits, 
                    x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.AreaUnits,
                    x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.RockVolumeUnits,
                    x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.EquivalentResource)
                    .Subscribe(_ =>
                    {
                        // Any change to depth, area, rock volume or equivalent-resource units
                        // refreshes all unit labels.
                        SetUnits();
                    })
                    .DisposeWith(disposables);

                    // This sets the initial unit text; SetUnits repeats it whenever the units
                    // change. For example, an area units string of "Acres" becomes "(acres)".
                    ProdAreaInput.UnitText = "(" + ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.AreaUnitsString.ToLower() +
                                             ")";
                    ProdAreaInput.LabelText = "Productive Area";
                    // The data path to ProductiveAreaSampleArray is rebuilt whenever Zone changes.
                    // Values are formatted with "N2", and the validator rejects entries below
                    // 0.01.
                    this.BindProbabilisticInput(
                            "RockVolume.AxNP.ProductiveArea",
                            ViewModel,
                            vm => vm.RockVolume.ProductiveAreaSample,
                            v => v.ProdAreaInput,
                            this.WhenAnyValue(v => v.ViewModel.Zone)!
                                .Select(zone =>
                                        DataPathHelper
                                            .To<double[]>(zone, z =>
                                                    z.Volume.AreaXNetPayRockVolume.ProductiveAreaSampleArray)
                                ),
                            ViewModel.DisableProbabalisticInputsUpdate,
                            "N2",
                            NumericConverter.Instance,
                            NumericConverter.Instance,
                            distributionParameterViewType,
                            null,
                            null,
                            x => ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0.01, null, "N2").Validate(),
                            null
                        )
                        .DisposeWith(disposables);
                    
                    // These limits match the validator's lower bound of 0.01, with no upper bound.
                    ProdAreaInput.SetLimits(0.01, double.PositiveInfinity);
                    
                    // get distribution mapping
                    this.WhenAnyValue(x => x.ProdAreaInput.ViewModel.SelectedDistributionInfo)
                        .WhereNotNull()
                        .Subscribe(_ =>
                            ViewModel.ProdAreaMap = ProdAreaInput.ViewModel.SelectedDistributionInfo.Mapping
                        )
                        .DisposeWith(disposables);

                 // This two-way binding keeps the model's isProductiveAreaSampled flag and the
                 // selected mapping's IsEnabled state equal.
                 this.Bind(
                         ViewModel,
                         vm => vm.Zone.Volume.AreaXNetPayRockVolume.isProductiveAreaSampled,
                         v => v.ProdAreaInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled
                         )
                         .DisposeWith(disposables);           
                
                // Area Complex Traps 
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option)
                    .Subscribe(_ =>
                    {
                        // The complex trap panel is shown only for the ComplexTrap1 and ComplexTrap2
                        // options, the same condition the calculated view model uses to build its
                        // complex trap view model.
                        if (ViewModel.Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option ==
                            RockVolumeOption.ComplexTrap1 ||
                            ViewModel.Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option ==
                            RockVolumeOption.ComplexTrap2)
                        {
                            ComplexTrapPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ComplexTrapPanel.Visibility = Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposables);
                
                // The host shows whatever ComplexTrapVM the view model holds; the panel's
                // visibility is set separately above.
                this.OneWayBind(
                    ViewModel,
                    vm => vm.ComplexTrapVM,
                    v => v.ComplexTrapViewHost.ViewModel)
                    .DisposeWith(disposables);
                
                // Set P01
                ProdAreaInput.ViewModel.ValidateDistributionParameters
                    .Subscribe(_ =>
                    {
                        if (ProdAreaInput.ViewModel.ValidationResult.Success)
                        {
                            ViewModel.SetP01();
                        }
                    });
                
                // Skip(1) ignores the value emitted on subscription, so activating the view does
                // not overwrite AreaP01. Later changes switch between copying the deterministic
                // sample, when the mapping is disabled, and recalculating with SetP01, when it is
                // enabled.
                this.WhenAnyValue(x => x.ProdAreaInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(enabled =>
                    {
                        if (!enabled)
                        {
                            ViewModel.RockVolume.AreaP01 = ViewModel.RockVolume.ProductiveAreaSample;
                        }
                        else
                        {
                            ViewModel.SetP01();
                        }
                    })
                    .DisposeWith(disposables);
                
                // With no mapping selected and no Monte Carlo run in progress, AreaP01 follows the
                // deterministic value; for example, a ProductiveAreaSample of 12.5 sets AreaP01 to
                // 12.5. Skip(1) ignores the value emitted on subscription, so activation alone
                // does not write AreaP01.
                this.WhenAnyValue(
                        x => x.ViewModel.RockVolume.ProductiveAreaSample, x => x.ProdAreaInput.ViewModel.SelectedDistributionInfo.Mapping)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running && ProdAreaInput.ViewModel.SelectedDistributionInfo.Mapping == null)
                        {
                            ViewModel.RockVolume.AreaP01 = ViewModel.RockVolume.ProductiveAreaSample;
                        }
                    })
                    .DisposeWith(disposables);


            });
            
        }
        
        /// <summary>
        /// GRV and NRV share the rock volume units string. The area unit is lower-cased and wrapped
        /// in parentheses to match the initial text set during activation.
        /// </summary>
        void SetUnits()
        {
            ProdAreaInput.UnitText = "(" + ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.AreaUnitsString.ToLower() +
                                     ")";
            
            GRVUnit.Text = ViewModel.RockVolume.GlobalOptions.RockVolumeUnitsString;
            NRVUnit.Text = ViewModel.RockVolume.GlobalOptions.RockVolumeUnitsString;
        }
        
        
    }
}
