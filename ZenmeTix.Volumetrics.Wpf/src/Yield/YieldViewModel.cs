using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Volumetrics.Models.Yield;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using MathNet.Numerics.Distributions;
using ReactiveUI;
using ReactiveUI.Legacy;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;
using ZenmeTix.Volumetrics.Models;
using Xceed.Wpf.DataGrid;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield
{
    /// <summary>
    /// This is the single viewmodel for the view that holds all of the sub yield estimations.
    /// </summary>
    public class YieldViewModel :
        ReactiveObject,
        IZoneViewModel,
        ZenmeTix.Wpf.Controls.IBookDataViewModel
    {
        public ReactiveList<FVFGEFMethodSelectionViewModel> FVFMethods { get; } = new ReactiveList<FVFGEFMethodSelectionViewModel>();
        public ReactiveList<FVFGEFMethodSelectionViewModel> GEFMethods { get; } = new ReactiveList<FVFGEFMethodSelectionViewModel>();

        private IDistributionMapping _OilPropDistribution;
        private IContinuousDistribution _OilPropDistributionParameters;
        private ZenmeTix.Volumetrics.Wpf.Views.Yield.Oil_Views.OilViewModel _OilYield;
        private ZenmeTix.Volumetrics.Wpf.Views.Yield.Gas_Views.GasViewModel _GasYield;
        private ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views.ICO2InjectionViewModel _CO2InjectionVM;
        private ReservoirPropertiesViewModel _ReservoirPropertiesVM;
        private CO2ReservoirParametersViewModel _CO2ReservoirParametersVM;
        /// <summary>
        /// Starts with four zero values so the one-line statistics can be shown before any data
        /// arrives.
        /// </summary>
        private ZenmeTix.Wpf.Controls.StatisticsOneLineViewModel _StatsOneLineVM = StatisticsOneLineViewModel.CreateNew(new List<double>() { 0, 0, 0, 0 }, q => q);
        private ZenmeTix.Volumetrics.Models.IZone _Zone;
        private IRockVolumeModel _RockVolumeModel;
        private Type _RockVolumeModelType;
        private IObservable<bool> _DisableProbabalisticInputsUpdate;

        public YieldViewModel()
        {
            var config = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active?.Config;

           // Each time a non-null zone is assigned, this resets the zone's correlations and
           // rebuilds the child viewmodels for its product mix.
           _ = this.WhenAnyValue(x => x.Zone)
                .Where(x => x != null)
                .Subscribe(_ =>
                {
                    // Remove previous correlations from this zone
                    var correlation_reservoirParameters = Zone.Prospect.Correlations.Where(y => y.Parameters.Any(dp => dp.DataPath.Contains(Zone.Guid.ToString()))).Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("Yield"))).FirstOrDefault() as Correlation;
                    var correlation_co2_reservoirParameters = Zone.Prospect.Correlations.Where(y => y.Parameters.Any(dp => dp.DataPath.Contains(Zone.Guid.ToString()))).Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("ReservoirProperties"))).FirstOrDefault() as Correlation;
                    var correlation_co2 = Zone.Prospect.Correlations.Where(y => y.Parameters.Any(dp => dp.DataPath.Contains(Zone.Guid.ToString()))).Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("CO2"))).FirstOrDefault() as Correlation;

                    // Skipped when no correlation is found or it has no definitions. Otherwise the
                    // family is rebuilt from the first definition's path pattern, formatted with
                    // the zone GUID, and deactivated.
                    if (correlation_reservoirParameters != null && correlation_reservoirParameters.Definitions.Count > 0)
                    {
                        // The pattern is expected to hold a {0} placeholder for the zone GUID.
                        // Item2 is the parameter info returned by TryGetInfo.
                        var targetFamily = String.Format(ZenmeTix.Wpf.ParameterService.Current.TryGetInfo(correlation_reservoirParameters.Definitions.First().Primary).Item2.DataPathPattern, Zone.Guid.ToString());
                        CorrelationService.Current.DeactivateFamily(targetFamily);
                    }
                    if (correlation_co2_reservoirParameters != null && correlation_co2_reservoirParameters.Definitions.Count > 0)
                    {
                        var targetFamily = String.Format(ZenmeTix.Wpf.ParameterService.Current.TryGetInfo(correlation_co2_reservoirParameters.Definitions.First().Primary).Item2.DataPathPattern, Zone.Guid.ToString());
                        CorrelationService.Current.DeactivateFamily(targetFamily);
                    }
                    if(correlation_co2 != null && correlation_co2.Definitions.Count > 0)
                    {
                        var targetFamily = String.Format(ZenmeTix.Wpf.ParameterService.Current.TryGetInfo(correlation_co2.Definitions.First().Primary).Item2.DataPathPattern, Zone.Guid.ToString());
                        CorrelationService.Current.DeactivateFamily(targetFamily);
                    }

                    // Item1 is the rock volume model and Item2 is its type. Setting
                    // RockVolumeModel here also re-evaluates whether the preview command can run.
                    var RVM = Lookup.GetRockVolumeModel(Zone.Guid);
                    RockVolumeModel = RVM.Item1;
                    RockVolumeModelType = RVM.Item2;
                    if (Zone == null) { return; }

                    // Oil and gas yield views are created only when CO₂ is absent. A CO₂ zone gets
                    // the CO₂ views instead.
                    if (Products.HasPrimaryOil(Zone.ProductIdentification.Products) && !Products.HasCO2(Zone.ProductIdentification.Products))
                    {
                        this.OilYieldVM = new Oil_Views.OilViewModel() { Zone = Zone };
                    }
                    if(Products.HasPrimaryGas(Zone.ProductIdentification.Products) && !Products.HasCO2(Zone.ProductIdentification.Products))
                    {
                        this.GasYieldVM = new ZenmeTix.Volumetrics.Wpf.Views.Yield.Gas_Views.GasViewModel() { Zone = Zone };
                    }
                    // A CO₂ zone gets the CO₂ reservoir parameters view plus one injection view
                    // chosen by the storage method. If no listed method matches, the injection
                    // view from the previous zone stays in place.
                    if (Products.HasCO2(Zone.ProductIdentification.Products))
                    {
                        this.CO2ReservoirParametersVM = new CO2ReservoirParametersViewModel(Zone);

                        // If Method is Saline Aquifer, do the following:: Open Saline Aquifer (Unconfined) VM.
                        if (Zone.Yield.CO2Yield.CO2_Method == ZenmeTix.Volumetrics.Models.Options.ProductTypes.CO2InjectionStorageMethod.SalineAquiferOpenSystem)
                        {
                            this.CO2InjectionVM = new ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views.MethodSalineAquaferUnconfinedViewModel(Zone);
                        }

                        // If Method is Brine Filled Trap, do the following:: Open Brine Filled Trap VM.
                        if (Zone.Yield.CO2Yield.CO2_Method == ZenmeTix.Volumetrics.Models.Options.ProductTypes.CO2InjectionStorageMethod.BrineFilledTrap)
                        {
                            this.CO2InjectionVM = new ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views.MethodBrineFilledTrapViewModel(Zone);
                        }

                        // If Method is CO2-EOR, do the following:: Open CO2-EOR VM.
                        if (Zone.Yield.CO2Yield.CO2_Method == ZenmeTix.Volumetrics.Models.Options.ProductTypes.CO2InjectionStorageMethod.CO2EnhancedOilRecovery)
                        {
                            this.CO2InjectionVM = new ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views.Method_CO2EORViewModel(Zone);
                        }

                        // If Method is DepletedOilReservoir, do the following:: Open DepletedOilReservoir VM.
                        if (Zone.Yield.CO2Yield.CO2_Method == ZenmeTix.Volumetrics.Models.Options.ProductTypes.CO2InjectionStorageMethod.DepletedOilReservoirResidualOilZone)
                        {
                            this.CO2InjectionVM = new ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views.Method_DepletedOilReservoirROZViewModel(Zone);
                        }

                        // If Method is DepletedGasReservoirRGZ, do the following:: Open DepletedGasReservoirRGZ VM.
                        if (Zone.Yield.CO2Yield.CO2_Method == ZenmeTix.Volumetrics.Models.Options.ProductTypes.CO2InjectionStorageMethod.DepletedGasReservoirResidualGasZone)
                        {
                            this.CO2InjectionVM = new ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views.Method_DepletedGasReservoirRGZViewModel(Zone);
                        }


                        // If Method is Saline Aquifer Closed, do the following:: Open Saline Aquifer (Closed) VM
                        if (Zone.Yield.CO2Yield.CO2_Method == ZenmeTix.Volumetrics.Models.Options.ProductTypes.CO2InjectionStorageMethod.SalineAquiferClosedSystem)
                        {
                            this.CO2InjectionVM = new ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views.MethodSalineAquiferClosedSystemViewModel(Zone);
                        }
                    }
                    else
                    {
                        // Non-CO₂ zones use this general reservoir properties view. Its CO₂
                        // counterpart is created in the branch above.
                        this.ReservoirPropertiesVM = new ReservoirPropertiesViewModel() { Zone = Zone };
                    }
                });





            // The command can run only while OilProportion is zero or more. A negative value, or
            // NaN since comparisons with NaN are false, disables it.
            CanBuildHCYieldMiniSimViewModel = this.WhenAnyValue(x => x.RockVolumeModel.OilProportion, a => a >= 0)
                                               .ObserveOn(RxApp.MainThreadScheduler);
            BuildHCYieldMiniSim = ReactiveCommand.CreateFromObservable(buildMiniSimVmAsync, CanBuildHCYieldMiniSimViewModel);
            // The property holds the most recent preview built by the command. It is null until
            // the first run completes.
            _HCYieldMiniSimViewModel = BuildHCYieldMiniSim.ToProperty(this, x => x.HCYieldMiniSimViewModel);


            // This updates the axis labels and refreshes the tornado charts as more products are added.
            this.WhenAnyObservable(x => x.HCYieldMiniSimViewModel.ChartVMs.CountChanged)
                .Subscribe(_ =>
                {
                    foreach (var c in HCYieldMiniSimViewModel.ChartVMs)
                    {
                        if (c.ChartType == MiniSimChartType.Tornado)
                        {
                            // Tornado charts are matched by substring in their title. A title
                            // containing more than one of "Oil", "Gas" and "CO2" is configured
                            // once for each match, in this order.
                            if (c.Title.Contains("Oil"))
                            {
                                (c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel).XAxisTitle = "Oil Yield (" + this.Zone.Prospect.Config.ProspectUnits.YieldUnitString_Oil + ")";
                                (c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel).ParentName = "Oil Yield";
                                (c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel).IsNoteVisible = true;
                                (c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel).ShouldUpdateView += 1;
                            }
                            if (c.Title.Contains("Gas"))
                            {
                                (c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel).XAxisTitle = "Recoverable Raw Gas Yield (" + this.Zone.Prospect.Config.ProspectUnits.YieldUnitString_Gas + ")";
                                (c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel).ParentName = "Recoverable Raw Gas Yield";
                                (c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel).IsNoteVisible = true;
                                (c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel).ShouldUpdateView += 1;
                            }
                            if (c.Title.Contains("CO2"))
                            {
                                (c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel).XAxisTitle = "CO₂ Yield (" + this.Zone.Prospect.Config.ProspectUnits.CO2UnitsStringAbrv + ")";
                                (c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel).ParentName = "CO₂ Yield";
                                (c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel).IsNoteVisible = true;
                                (c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel).ShouldUpdateView += 1;
                            }
                        }
                    }
                });

            ShowYieldHelp = ReactiveCommand.Create(() => Unit.Default);
        }

        public ReactiveCommand<Object, Object> ShowMonteCarloControls { get; }

        public IDistributionMapping OilPropDistribution
		{
			get { return _OilPropDistribution; }
			set { this.RaiseAndSetIfChanged(ref _OilPropDistribution, value); }
		}

		public IContinuousDistribution OilPropDistributionParameters
		{
			get { return _OilPropDistributionParameters; }
			set { this.RaiseAndSetIfChanged(ref _OilPropDistributionParameters, value); }
		}

		public ZenmeTix.Wpf.Controls.StatisticsOneLineViewModel StatsOneLineVM
		{
			get { return _StatsOneLineVM; }
			set { this.RaiseAndSetIfChanged(ref _StatsOneLineVM, value); }
        }

        public ZenmeTix.Volumetrics.Wpf.Views.Yield.Oil_Views.OilViewModel OilYieldVM
		{
			get { return _OilYield; }
			set { this.RaiseAndSetIfChanged(ref _OilYield, value); }
		}

        public ZenmeTix.Volumetrics.Wpf.Views.Yield.Gas_Views.GasViewModel GasYieldVM
        {
            get { return _GasYield; }
            set { this.RaiseAndSetIfChanged(ref _GasYield, value); }
        }

        public ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views.ICO2InjectionViewModel CO2InjectionVM
        {
            get { return _CO2InjectionVM; }
            set { this.RaiseAndSetIfChanged(ref _CO2InjectionVM, value); }
        }

        public ReservoirPropertiesViewModel ReservoirPropertiesVM
        {
            get { return _ReservoirPropertiesVM; }
            set { this.RaiseAndSetIfChanged(ref _ReservoirPropertiesVM, value); }
        }

        public CO2ReservoirParametersViewModel CO2ReservoirParametersVM
        {
            get { return _CO2ReservoirParametersVM; }
            set { this.RaiseAndSetIfChanged(ref _CO2ReservoirParametersVM, value); }
        }

        public ZenmeTix.Volumetrics.Models.IZone Zone
		{
			get { return _Zone; }
			// Book is a view of Zone, so its change is raised here as well.
			set { this.RaiseAndSetIfChanged(ref _Zone, value); this.RaisePropertyChanged("Book"); }
		}

        public IBook Book
        {
            get { return Zone; }
            // A book that is not the concrete Zone type sets Zone to null, and the zone
            // subscription then ignores it.
            set { Zone = value as ZenmeTix.Volumetrics.Models.Zone; }
        }

        public IRockVolumeModel RockVolumeModel
        {
            get { return _RockVolumeModel; }
            set { this.RaiseAndSetIfChanged(ref _RockVolumeModel, value); }
        }

        public Type RockVolumeModelType
        {
            get { return _RockVolumeModelType; }
            set { this.RaiseAndSetIfChanged(ref _RockVolumeModelType, value); }
        }

        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get { return _DisableProbabalisticInputsUpdate; }
            set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
        }

        public ReactiveCommand<Unit, MiniSimViewModel> BuildHCYieldMiniSim { get; }
        public IObservable<bool> CanBuildHCYieldMiniSimViewModel { get; }
        public MiniSimViewModel HCYieldMiniSimViewModel => _HCYieldMiniSimViewModel.Value;
        private readonly ObservableAsPropertyHelper<MiniSimViewModel> _HCYieldMiniSimViewModel;
        /// <summary>
        /// Defers building the preview until the command subscribes, and moves the work to the task
        /// pool so the many series setups run off the UI thread.
        /// </summary>
        private IObservable<MiniSimViewModel> buildMiniSimVmAsync() => Observable
            .Defer(() => Observable.Return(buildHCYieldMiniSim()))
            .SubscribeOn(RxApp.TaskpoolScheduler);

        /// <summary>
        /// Wraps the yield model so that distribution paths can address it through "x.V".
        /// </summary>
        public class HCYieldWrapper
        {
            public ZenmeTix.Volumetrics.Models.Yield.YieldModel V { get; set; }
            /// <summary>
            /// Takes one trial's sample as a flat struct. The argument order must follow the
            /// HCYieldOutputs constructor parameter by parameter.
            /// </summary>
            public HCYieldOutputs DumpOutputs()
            {
                return new HCYieldOutputs
                    (V.OilYield.InPlace,
                    V.OilYield.Recoverable,
                    V.GasYield.InPlace,
                    V.GasYield.Recoverable,
                    V.PorositySample,
                    V.SaturationSample,
                    V.WaterSaturation,
                    V.OilYield.RecoveryEfficiencySample,
                    V.GasYield.RecoveryEfficiencySample,
                    V.OilYield.FormationVolumeFactorSample,
                    V.GasYield.GasExpansionFactorSample,
                    V.OilYield.SolutionGasGORSample,
                    V.OilYield.SolutionGasRecoveryEfficiencySample,
                    V.OilYield.CondensateSample,
                    V.GasYield.CondensateSample,
                    V.GasYield.CondensateRecoveryEfficiencySample,
                    V.OilYield.SolutionGasShrinkageSample,
                    V.GasYield.FreeGasShrinkageSample,
                    V.GasYield.SurfaceLossFlaredSample,
                    V.GasYield.SurfaceLossNonHCSample,
                    // CO2
                    V.CO2Yield.PorositySample,
                    V.CO2Yield.CO2DensitySample,
                    V.CO2Yield.MicroscopicDisplacementEfficiencySample,
                    V.CO2Yield.VolumetricAndDisplacementEfficiencySample,
                    V.CO2Yield.VerticalDisplacementEfficiencySample,
                    V.CO2Yield.HorizontalDisplacementEfficiencySample,
                    V.CO2Yield.AccessibilitySample,
                    V.CO2Yield.CO2CompressibilityFactorSample,
                    V.CO2Yield.OriginalGasCompressibilityFactorSample,
                    V.CO2Yield.StorageEfficiency,
                    V.CO2Yield.StorageEfficiencySample,
                    V.CO2Yield.FinalWaterSaturation,
                    V.CO2Yield.FinalGasSaturationSample,
                    V.CO2Yield.InitialOilSaturationSample,
                    V.CO2Yield.OilSwellingFactorSample,
                    V.CO2Yield.IncrementalOilRecoveryEfficiencySample,
                    V.CO2Yield.FinalBrineCO2ConcentrationSample,
                    V.CO2Yield.FinalOilCO2ConcentrationSample,
                    V.CO2Yield.FinalCO2SaturationSample,
                    V.CO2Yield.FinalOilSaturation,
                    V.CO2Yield.CO2TrappedInPores,
                    V.CO2Yield.CO2DissolvedInOil,
                    V.CO2Yield.CO2DissolvedInBrine,
                    V.CO2Yield.TotalTrappedAndDissolvedCO2,
                    V.CO2Yield.WaterCompressibilitySample,
                    V.CO2Yield.BulkRockCompressibilitySample,
                    V.CO2Yield.InitialReservoirPressureSample,
                    V.CO2Yield.FinalReservoirPressureSample,
                    V.CO2Yield.PoreCompressibility,
                    V.CO2Yield.CO2StorageYield
                    );
            }
        }

        /// <summary>
        /// Holds one trial's results. These are the values that CreateSeries selectors read.
        /// </summary>
        public struct HCYieldOutputs
        {
            /// <summary>
            /// Parameters are positional, and the order must match the argument list in
            /// HCYieldWrapper.DumpOutputs exactly. Because every parameter is a double, a swap
            /// still compiles and simply mislabels values.
            /// </summary>
            public HCYieldOutputs(
                double OilInPlace, 
                double OilRecoverable, 
                double GasInPlace, 
                double GasRecoverable,
                double Porosity,
                double HCSaturation,
                double WaterSaturation,
                double OilRecoveryEfficiency, 
                double GasRecoveryEfficiency, 
                double OilFormationFactor, 
                double GasExpansionFactor, 
                double SolutionGasGOR,
                double SolutionGasRecoveryEfficiency, 
                double CondensateFromSolutionGasYield, 
                double CondensateFromFreeGasYield, 
                double CondensateRecoveryEfficiency, 
                double SolutionGasShrinkage,
                double FreeGasShrinkage, 
                double SurfaceLossFuelFlared, 
                double SurfaceLossInerts,
                double CO2Porosity,
                double CO2Density,
                double MicroscopicDisplacementEfficiency,
                double VolumetricAndDisplacementEfficiency,
                double VerticalDisplacementEfficiency,
                double HorizontalDisplacementEfficiency,
                double Accessibility,
                double CO2CompressibilityFactorSample,
                double OriginalGasCompressibilityFactorSample,
                double StorageEfficiency,
                double StorageEfficiencySample,
                double FinalWaterSaturation,
                double FinalGasSaturationSample,
                double InitialOilSaturation,
                double OilSwellingFactor,
                double IncrementalOilRecoveryEfficiency,
                double FinalBrineCO2Concentration,
                double FinalOilCO2Concentration,
                double FinalCO2Saturation,
                double FinalOilSaturation,
                double CO2TrappedInPores,
                double CO2DissolvedInOil,
                double CO2DissolvedInBrine,
                double TotalTrappedAndDissolvedCO2,
                double WaterCompressibilitySample,
                double BulkRockCompressibilitySample,
                double InitialReservoirPressureSample,
                double FinalReservoirPressureSample,
                double PoreCompressibility,
                double CO2StorageYield
                )
            {
                // NaN oil values become 0 so that they do not corrupt the oil series statistics.
                // Gas and every other field are stored unchanged, NaN included.
                this.OilInPlace = double.IsNaN(OilInPlace) ? 0 : OilInPlace;
                this.OilRecoverable = double.IsNaN(OilRecoverable) ? 0 : OilRecoverable;
                this.GasInPlace = GasInPlace;
                this.GasRecoverable = GasRecoverable;
                this.Porosity = Porosity;
                this.HCSaturation = HCSaturation;
                this.WaterSaturation = WaterSaturation;
                this.OilRecoveryEfficiency = OilRecoveryEfficiency;
                this.GasRecoveryEfficiency = GasRecoveryEfficiency;
                this.OilFormationFactor = OilFormationFactor;
                this.GasExpansionFactor = GasExpansionFactor;
                this.SolutionGasGOR = SolutionGasGOR;
                this.SolutionGasRecoveryEfficiency = SolutionGasRecoveryEfficiency;
                this.CondensateFromSolutionGasYield = CondensateFromSolutionGasYield;
                this.CondensateFromFreeGasYield = CondensateFromFreeGasYield;
                this.CondensateRecoveryEfficiency = CondensateRecoveryEfficiency;
                this.SolutionGasShrinkage = SolutionGasShrinkage;
                this.FreeGasShrinkage = FreeGasShrinkage;
                this.SurfaceLossFuelFlared = SurfaceLossFuelFlared;
                this.SurfaceLossInerts = SurfaceLossInerts;
                this.CO2Porosity = CO2Porosity;
                this.CO2Density = CO2Density;
                this.MicroscopicDisplacementEfficiency = MicroscopicDisplacementEfficiency;
                this.VolumetricAndDisplacementEfficiency = VolumetricAndDisplacementEfficiency;
                this.VerticalDisplacementEfficiency = VerticalDisplacementEfficiency;
                this.HorizontalDisplacementEfficiency = HorizontalDisplacementEfficiency;
                this.Accessibility = Accessibility;
                this.CO2CompressibilityFactorSample = CO2CompressibilityFactorSample;
                this.OriginalGasCompressibilityFactorSample = OriginalGasCompressibilityFactorSample;
                this.StorageEfficiency = StorageEfficiency;
                this.StorageEfficiencySample = StorageEfficiencySample;
                this.FinalWaterSaturation = FinalWaterSaturation;
                this.FinalGasSaturationSample = FinalGasSaturationSample;
                this.InitialOilSaturation = InitialOilSaturation;
                this.OilSwellingFactor = OilSwellingFactor;
                this.IncrementalOilRecoveryEfficiency = IncrementalOilRecoveryEfficiency;
                this.FinalBrineCO2Concentration = FinalBrineCO2Concentration;
                this.FinalOilCO2Concentration = FinalOilCO2Concentration;
                this.FinalCO2Saturation = FinalCO2Saturation;
                this.FinalOilSaturation = FinalOilSaturation;
                this.CO2TrappedInPores = CO2TrappedInPores;
                this.CO2DissolvedInOil = CO2DissolvedInOil;
                this.CO2DissolvedInBrine = CO2DissolvedInBrine;
                this.TotalTrappedAndDissolvedCO2 = TotalTrappedAndDissolvedCO2;
                this.WaterCompressibilitySample = WaterCompressibilitySample;
                this.BulkRockCompressibilitySample = BulkRockCompressibilitySample;
                this.InitialReservoirPressureSample = InitialReservoirPressureSample;
                this.FinalReservoirPressureSample = FinalReservoirPressureSample;
                this.PoreCompressibility = PoreCompressibility;
                this.CO2StorageYield = CO2StorageYield;

            }
            public double OilInPlace { get; set; }
            public double OilRecoverable { get; set; }
            public double GasInPlace { get; set; }
            public double GasRecoverable { get; set; }
            public double Porosity { get; set; }
            public double HCSaturation { get; set; }
            public double WaterSaturation { get; set; }
            public double OilRecoveryEfficiency { get; set; }
            public double GasRecoveryEfficiency { get; set; }
            public double OilFormationFactor { get; set; }
            public double GasExpansionFactor { get; set; }
            public double SolutionGasGOR { get; set; }
            public double SolutionGasRecoveryEfficiency { get; set; }
            public double CondensateFromSolutionGasYield { get; set; }
            public double CondensateFromFreeGasYield { get; set; }
            public double CondensateRecoveryEfficiency { get; set; }
            public double SolutionGasShrinkage { get; set; }
            public double FreeGasShrinkage { get; set; }
            public double SurfaceLossFuelFlared { get; set; }
            public double SurfaceLossInerts { get; set; }
            public double MicroscopicDisplacementEfficiency { get; set; }
            public double VolumetricAndDisplacementEfficiency { get; set; }
            public double VerticalDisplacementEfficiency { get; set; }
            public double HorizontalDisplacementEfficiency { get; set; }
            public double Accessibility { get; set; }
            public double CO2CompressibilityFactorSample { get; set; }
            public double OriginalGasCompressibilityFactorSample { get; set; }
            public double CO2Porosity { get; set; }
            public double CO2Density { get; set; }
            public double StorageEfficiency { get; set; }
            public double StorageEfficiencySample { get; set; }
            public double FinalWaterSaturation { get; set; }
            public double FinalGasSaturationSample { get; set; }
            public double InitialOilSaturation { get; set; }
            public double OilSwellingFactor { get; set; }
            public double IncrementalOilRecoveryEfficiency { get; set; }
            public double FinalBrineCO2Concentration { get; set; }
            public double FinalOilCO2Concentration { get; set; }
            public double FinalCO2Saturation { get; set; }
            public double FinalOilSaturation { get; set; }
            public double CO2TrappedInPores { get; set; }
            public double CO2DissolvedInOil { get; set; }
            public double CO2DissolvedInBrine { get; set; }
            public double TotalTrappedAndDissolvedCO2 { get; set; }
            public double WaterCompressibilitySample { get; set; }
            public double BulkRockCompressibilitySample { get; set; }
            public double InitialReservoirPressureSample { get; set; }
            public double FinalReservoirPressureSample { get; set; }
            public double PoreCompressibility { get; set; }
            public double CO2StorageYield { get; set; }

        }

        /// <summary>
        /// Builds the Monte Carlo preview for the zone's yields. Series are added only for products
        /// and properties that are present. Oil and gas series go to the gas and oil histogram
        /// group, and CO₂ series go to the CO₂ group.
        /// </summary>
        private MiniSimViewModel buildHCYieldMiniSim()
        {
            (Zone as Zone).SetUsedProperties();

            var SampleModel = new MiniSim<HCYieldWrapper, HCYieldOutputs>(ZenmeTixApp.CurrentMonteCarlo.Config)
            {
                // map
                Map = () => ZenmeTix.MonteCarlo.DistributionMapExtensions.Subset(Zone.Prospect.Distributions, DataPathHelper.To<YieldModel>(Zone, x => x.Yield), "x.V"),

                // variable
                Variable = () => new HCYieldWrapper { V = Zone.Yield.Copy() },

                // RNG
                RandomProvider = () => CreateMiniSimRandom(),

                // distribution factory
                DistributionFactory = ZenmeTixApp.CurrentMonteCarlo.DistributionFactory,

                // correlations list
                CorrelationList = () => MiniSimHelpers.Subset(Zone.Prospect.Correlations, DataPathHelper.To<YieldModel>(Zone, x => x.Yield), "x.V"),
            };
            // Runs once per trial on that trial's wrapper. Only the CO₂ model is recalculated
            // here, so oil and gas outputs come out as whatever the sampled copy already holds.
            // The trial index n is not used.
            SampleModel.Calculation = (HCYieldWrapper wrapper, int n) =>
            {
                // Must run before DumpOutputs, because the CO₂ results read by DumpOutputs are
                // produced by this call.
                wrapper.V.CO2Yield.Calculate();
                return wrapper.DumpOutputs();
            };



            var VolData = ((IPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>)Zone.Prospect).Data;
            var products = VolData.Products;
            var config = ((IMonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>)Zone.Prospect).Config;
            var rawGasBaseUnits = config.ProspectUnits.GasBaseUnitString;
            var oilBaseUnits = config.ProspectUnits.OilBaseUnitString;
            var RockYieldUnits = config.ProspectUnits.RockVolumeUnitsStringAbrv;
            var oilYieldUnit = $" ({Zone.Prospect.Config.ProspectUnits.YieldUnitString_OilAbrv})";
            var rawGasYieldUnit = $" ({Zone.Prospect.Config.ProspectUnits.YieldUnitString_GasAbrv})";
            var condensateYieldUnit = $" ({Zone.Prospect.Config.ProspectUnits.YieldUnitString_Cond})";
            var solutionGasYieldUnit = $" ({Zone.Prospect.Config.ProspectUnits.YieldUnitString_SolutionGas})";
            var areaUnit = $" ({Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnitsStringAbrv})";
            var depthUnits = $" ({Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsStringAbrv})";
            var productionUnit = $" ({Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsStringAbrv})";
            var oilFVFUnit = $" ({Zone.Prospect.Config.ProspectUnits.YieldUnitString_FVF})";
            var gasExpansionFVSUnit = $" ({Zone.Prospect.Config.ProspectUnits.YieldUnitString_GEF})";

            // CO2
            var CO2StorageYieldUnit = $" ({(Lookup.ActiveProspect() as MonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>).Config.ProspectUnits.CO2UnitString_CO2StorageYieldStr})";
            var CO2UnitAbrv = $" ({(Lookup.ActiveProspect() as MonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>).Config.ProspectUnits.CO2UnitsStringAbrv})";
            var CO2DensityStr = $" ({(Lookup.ActiveProspect() as MonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>).Config.ProspectUnits.CO2UnitString_CO2DensityStr})";
            var CO2PressureUnitStr = $" ({(Lookup.ActiveProspect() as MonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>).Config.ProspectUnits.PressureUnitStr})";
            var CO2ViscosityUnitStr = $" ({(Lookup.ActiveProspect() as MonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>).Config.ProspectUnits.CompressibilityUnitStr})";
            

            var VM = MiniSimViewModel.Create(SampleModel);

            VM.LabelWidth = 275;

            // True when the products include PrimaryOil. It gates the oil series below.
            var isGasComponentPresent = Zone.ProductIdentification.Products.Contains(Products.PrimaryOil) ? true : false;
            // True when the products include PrimaryGas. It gates the raw-gas series below.
            var isOilComponentPresent = Zone.ProductIdentification.Products.Contains(Products.PrimaryGas) ? true : false;
            // Always false here, so every CalcOrInput that depends on it resolves to "Calc", and
            // the volume factor and efficiency series are always eligible.
            var isNGLComponentPresent = false;
            var isSolutionGasPresent = Zone.ProductIdentification.Products.Contains(Products.SolutionGas);
            var isFreeCondPresent = Zone.ProductIdentification.Products.Contains(Products.CondensateFromFreeGas);
            var iscondensateFromSolutionGasPresent = Zone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas);
            var isShrinkagePresent = Zone.ProductIdentification.CondensateShrinkage;
            var isSurfaceLossFlaredPresent = Zone.ProductIdentification.SurfaceLossFuelFlared;
            var isSurfaceLossInertsPresent = Zone.ProductIdentification.SurfaceLossInerts;
            var isCO2ComponentPresent = Zone.ProductIdentification.Products.Contains(Products.CO2);
            var methodVal = Zone.Yield.CO2Yield.CO2_Method;
            // Needed for IsPropertyUsed. If the zone is not the concrete Zone type, z is null and
            // the CO₂ branch would throw.
            var z = Zone as ZenmeTix.Volumetrics.Models.Zone;

            // A chart group name must match the title used by the tornado relabelling in the
            // constructor, such as "Oil Yield", "Recoverable Raw Gas Yield" or "CO₂ Yield".
            var oilChartGroup = new List<string> { "Oil Yield" };
            var gasChartGroup = new List<string> { "Recoverable Raw Gas Yield" };
            var gasOilChartGroup = new List<string> { "Oil Yield", "Recoverable Raw Gas Yield" };
            var gasOilHistoChartGroup = new List<string> { "Gas & Oil Yield" };
            var co2ChartGroup = new List<string> { "CO₂ Yield" };
            var co2HistoChartGroup = new List<string> { "CO₂ Yield" };

            if (isGasComponentPresent)
            {
                // The fourth argument is true only for yield results, and false for driving
                // parameters.
                VM.CreateSeries(x => x.OilRecoverable, $"Recoverable Oil Yield ", oilYieldUnit, true, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Circle,
                    MarkerColor = Colors.Green,
                    CalcOrInput = !isNGLComponentPresent ? "Calc" : "Input",
                    NumberFormat = "N0",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Parent,
                    TornadoChartGroup = oilChartGroup,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }

            if (isOilComponentPresent)
            {
                VM.CreateSeries(x => x.GasRecoverable, $"Recoverable Raw Gas Yield ", rawGasYieldUnit, true, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Square,
                    MarkerColor = Colors.Red,
                    CalcOrInput = !isNGLComponentPresent ? "Calc" : "Input",
                    NumberFormat = "N0",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Parent,
                    TornadoChartGroup = gasChartGroup,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }

            if (isGasComponentPresent)
            {
                VM.CreateSeries(x => x.OilInPlace, $"In-Place Oil Resource Density ", oilYieldUnit, true, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Triangle,
                    MarkerColor = Colors.Blue,
                    CalcOrInput = !isNGLComponentPresent ? "Calc" : "Input",
                    NumberFormat = "N0",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }

            if (isOilComponentPresent)
            {
                VM.CreateSeries(x => x.GasInPlace, $"In-Place Raw Gas Resource Density ", rawGasYieldUnit, true, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Cross,
                    MarkerColor = Colors.Brown,
                    CalcOrInput = !isNGLComponentPresent ? "Calc" : "Input",
                    NumberFormat = "N0",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }

            // Porosity and saturations come from the oil and gas model only when CO₂ is absent. A
            // CO₂ zone plots CO2Porosity instead.
            if(!isCO2ComponentPresent)
            {
                VM.CreateSeries(x => x.Porosity, "Porosity", "(%)", false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Star,
                    MarkerColor = Colors.DeepSkyBlue,
                    CalcOrInput = "Input",
                    NumberFormat = "P01",
                    GroupName = "Reservoir Parameters",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = gasOilChartGroup,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }
            
            if(!isCO2ComponentPresent)
            {
                VM.CreateSeries(x => x.HCSaturation, "HC Saturation", "(%)", false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Plus,
                    MarkerColor = Colors.DarkOrange,
                    CalcOrInput = "Input",
                    SeparatorVisable = true,
                    NumberFormat = "P01",
                    GroupName = "Reservoir Parameters",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = gasOilChartGroup,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }

            if (!isCO2ComponentPresent)
            {
                VM.CreateSeries(x => x.WaterSaturation, "Water Saturation", "(%)", false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Square,
                    MarkerColor = Colors.DarkBlue,
                    CalcOrInput = "Input",
                    SeparatorVisable = true,
                    NumberFormat = "P01",
                    GroupName = "Reservoir Parameters",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }
            ///////////////////////////////////////////////// CO2 START
            if (isCO2ComponentPresent)
            {
                VM.CreateSeries(x => x.CO2Porosity, "Porosity", "(%)", false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Star,
                    MarkerColor = Colors.DeepSkyBlue,
                    CalcOrInput = "Input",
                    NumberFormat = "P01",
                    GroupName = "Reservoir Parameters",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = co2ChartGroup,
                    HistogramChartGroup = co2HistoChartGroup
                });
            }
            if( isGasComponentPresent && !isNGLComponentPresent )
            {
                VM.CreateSeries(x => x.OilFormationFactor, "Oil Form. Volume Factor", oilFVFUnit, false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Diamond,
                    MarkerColor = Colors.DarkGoldenrod,
                    CalcOrInput = "Input",
                    NumberFormat = "N04",
                    GroupName = "Volume Factor and Recovery Efficiency Detail",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = oilChartGroup,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }

            if (isGasComponentPresent && !isNGLComponentPresent)
            {
                VM.CreateSeries(x => x.OilRecoveryEfficiency, "Oil Recovery Efficiency ", "(%)", false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Circle,
                    MarkerColor = Colors.SlateGray,
                    CalcOrInput = "Input",
                    NumberFormat = "P01",
                    GroupName = "Volume Factor and Recovery Efficiency Detail",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = oilChartGroup,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }   
            
            if (isOilComponentPresent && !isNGLComponentPresent)
            {
                VM.CreateSeries(x => x.GasExpansionFactor, "Gas Expansion Factor", gasExpansionFVSUnit, false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Square,
                    MarkerColor = Colors.IndianRed,
                    CalcOrInput = "Input",
                    NumberFormat = "N01",
                    GroupName = "Volume Factor and Recovery Efficiency Detail",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = gasChartGroup,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }

            if (isOilComponentPresent && !isNGLComponentPresent)
            {
                VM.CreateSeries(x => x.GasRecoveryEfficiency, "Gas Recovery Efficiency", "(%)", false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Triangle,
                    MarkerColor = Colors.DarkGray,
                    CalcOrInput = "Input",
                    NumberFormat = "P01",
                    GroupName = "Volume Factor and Recovery Efficiency Detail",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = gasChartGroup,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }

            if (isSurfaceLossFlaredPresent)
            {
                VM.CreateSeries(x => x.SurfaceLossFuelFlared, "Surface Loss (Fuel/Flared)", "(%)", false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Cross,
                    MarkerColor = Colors.MediumVioletRed,
                    CalcOrInput = "Input",
                    NumberFormat = "P02",
                    GroupName = "Volume Factor and Recovery Efficiency Detail",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = gasChartGroup,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }

            if (isSurfaceLossInertsPresent)
            {
                VM.CreateSeries(x => x.SurfaceLossInerts, "Surface Loss (Non-HC Gas)", "(%)", false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Star,
                    MarkerColor = Colors.MidnightBlue,
                    CalcOrInput = "Input",
                    NumberFormat = "P02",
                    GroupName = "Volume Factor and Recovery Efficiency Detail",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = gasChartGroup,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }

            // The single & means every operand is evaluated. With plain bools the result is the
            // same as &&.
            if (isGasComponentPresent & isSolutionGasPresent)
            {
                VM.CreateSeries(x => x.SolutionGasGOR, "Solution Gas GOR", solutionGasYieldUnit, false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Cross,
                    MarkerColor = Colors.DarkOliveGreen,
                    CalcOrInput = "Input",
                    GroupName = "Solution Gas and Condensate from Solution Gas",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }


            if (isGasComponentPresent & isSolutionGasPresent)
            {
                VM.CreateSeries(x => x.SolutionGasRecoveryEfficiency, "Soln. Gas Recovery Efficiency", "(%)", false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Star,
                    MarkerColor = Colors.MediumPurple,
                    CalcOrInput = "Input",
                    NumberFormat = "P01",
                    GroupName = "Solution Gas and Condensate from Solution Gas",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }


            if (isGasComponentPresent & iscondensateFromSolutionGasPresent)
            {
                VM.CreateSeries(x => x.CondensateFromSolutionGasYield, "Cond. (from Sol. Gas) Yield", condensateYieldUnit, false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Plus,
                    MarkerColor = Colors.BlueViolet,
                    CalcOrInput = "Input",
                    NumberFormat = "N02",
                    GroupName = "Solution Gas and Condensate from Solution Gas",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }


            if (isGasComponentPresent & isShrinkagePresent & iscondensateFromSolutionGasPresent)
            {
                VM.CreateSeries(x => x.SolutionGasShrinkage, "Solution Gas Shrinkage", "(%)", false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Diamond,
                    MarkerColor = Colors.DarkTurquoise,
                    CalcOrInput = "Input",
                    NumberFormat = "P02",
                    GroupName = "Solution Gas and Condensate from Solution Gas",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }


            if (isOilComponentPresent & isFreeCondPresent)
            {
                VM.CreateSeries(x => x.CondensateFromFreeGasYield, "Cond. (from Non-Assoc. Gas) Yield", condensateYieldUnit, false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Circle,
                    MarkerColor = Colors.Gray,
                    CalcOrInput = "Input",
                    NumberFormat = "N02",
                    GroupName = "Condensate from Non-Associated Gas",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }

            if (isOilComponentPresent & isFreeCondPresent)
            {
                VM.CreateSeries(x => x.CondensateRecoveryEfficiency, "Condensate Yield Recovery Efficiency", "(%)", false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Square,
                    MarkerColor = Colors.DarkKhaki,
                    CalcOrInput = "Input",
                    NumberFormat = "P01",
                    GroupName = "Condensate from Non-Associated Gas",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }


            if (isOilComponentPresent & isShrinkagePresent & isFreeCondPresent)
            {
                VM.CreateSeries(x => x.FreeGasShrinkage, "Non-Associated Gas Shrinkage", "(%)", false, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Triangle,
                    MarkerColor = Colors.MediumVioletRed,
                    CalcOrInput = "Input",
                    NumberFormat = "P02",
                    GroupName = "Condensate from Non-Associated Gas",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = gasOilHistoChartGroup
                });
            }


            if (isCO2ComponentPresent)
            {
                // A property with status input is shown as "Input", and one with status
                // used is shown as "Calc". Any other status adds no series.
                if (z.IsPropertyUsed(x => x.VolumetricAndDisplacementEfficiency) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.VolumetricAndDisplacementEfficiency, "Volumetric & Displacement Efficiency, EV", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Square,
                        MarkerColor = Colors.Purple,
                        CalcOrInput = "Input",
                        NumberFormat = "P01",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.VolumetricAndDisplacementEfficiency) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.used)
                {
                    VM.CreateSeries(x => x.VolumetricAndDisplacementEfficiency, "Volumetric & Displacement Efficiency, EV", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Square,
                        MarkerColor = Colors.Purple,
                        CalcOrInput = "Calc",
                        NumberFormat = "P01",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.VerticalDisplacementEfficiency) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.VerticalDisplacementEfficiency, "Vertical Displacement Efficiency, Ev", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Circle,
                        MarkerColor = Colors.Gray,
                        CalcOrInput = "Input",
                        NumberFormat = "P01",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.HorizontalDisplacementEfficiency) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.HorizontalDisplacementEfficiency, "Horizontal Displacement Efficiency, Eh", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Diamond,
                        MarkerColor = Colors.Green,
                        CalcOrInput = "Input",
                        NumberFormat = "P01",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.Accessibility) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.Accessibility, "Accessibility, Ea", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Cross,
                        MarkerColor = Colors.Maroon,
                        CalcOrInput = "Input",
                        NumberFormat = "P01",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.CO2CompressibilityFactor) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.CO2CompressibilityFactorSample, "CO₂ Compressibility Factor, Zco₂if", " ", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Diamond,
                        MarkerColor = Colors.DarkMagenta,
                        CalcOrInput = "Input",
                        NumberFormat = "N2",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.OriginalGasCompressibilityFactor) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.OriginalGasCompressibilityFactorSample, "Original Gas Compressibility Factor, Zgas_or", " ", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Square,
                        MarkerColor = Colors.Chocolate,
                        CalcOrInput = "Input",
                        NumberFormat = "N2",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.MicroscopicDisplacementEfficiency) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.MicroscopicDisplacementEfficiency, "Microscopic Displacement Efficiency, Ed", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Cross,
                        MarkerColor = Colors.BlueViolet,
                        CalcOrInput = "Input",
                        NumberFormat = "P01",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.StorageEfficiency) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.StorageEfficiencySample, "Storage Efficiency, Es", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Diamond,
                        MarkerColor = Colors.Blue,
                        CalcOrInput = "Input",
                        NumberFormat = "P01",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.StorageEfficiency) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.used)
                {
                    VM.CreateSeries(x => x.StorageEfficiency, "Storage Efficiency, Es", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Diamond,
                        MarkerColor = Colors.Blue,
                        CalcOrInput = "Calc",
                        NumberFormat = "P01",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.CO2Density) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.CO2Density, "CO₂ Density, " , CO2DensityStr, false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Circle,
                        MarkerColor = Colors.IndianRed,
                        CalcOrInput = "Input",
                        NumberFormat = "N02",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.FinalWaterSaturation) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.used)
                {
                    VM.CreateSeries(x => x.FinalWaterSaturation, "Final Water Saturation", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Square,
                        MarkerColor = Colors.OliveDrab,
                        CalcOrInput = "Input",
                        NumberFormat = "P1",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.FinalGasSaturation) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.FinalGasSaturationSample, "Final Gas Saturation", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Triangle,
                        MarkerColor = Colors.Blue,
                        CalcOrInput = "Input",
                        NumberFormat = "P1",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.FinalCO2Saturation) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.FinalCO2Saturation, "Final CO₂ Saturation", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Circle,
                        MarkerColor = Colors.Brown,
                        CalcOrInput = "Calc",
                        NumberFormat = "P1",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.InitialOilSaturation) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.InitialOilSaturation, "Initial Oil Saturation", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Diamond,
                        MarkerColor = Colors.DeepPink,
                        CalcOrInput = "Input",
                        NumberFormat = "P1",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.FinalOilCO2Concentration) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.FinalOilCO2Concentration, "Final Concentration of CO₂ in Oil, RCof ", "(kg/m³)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Diamond,
                        MarkerColor = Colors.DarkSeaGreen,
                        CalcOrInput = "Input",
                        NumberFormat = "N2",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.FinalBrineCO2Concentration) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.FinalBrineCO2Concentration, "Final Concentration of CO₂ in Brine, RCwf", "(kg/m³)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Cross,
                        MarkerColor = Colors.DarkRed,
                        CalcOrInput = "Input",
                        NumberFormat = "N2",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.FinalOilSaturation) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.used)
                {
                    VM.CreateSeries(x => x.FinalOilSaturation, "Final Oil Saturation", "(%)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Diamond,
                        MarkerColor = Colors.DarkOrange,
                        CalcOrInput = "Calc",
                        NumberFormat = "P1",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.OilSwellingFactor) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.OilSwellingFactor, "Oil Swelling Factor", "(m³/m³)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Cross,
                        MarkerColor = Colors.MediumPurple,
                        CalcOrInput = "Input",
                        NumberFormat = "N2",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.WaterCompressibility) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.WaterCompressibilitySample, "Water Compressibility, Cw", CO2ViscosityUnitStr, false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Cross,
                        MarkerColor = Colors.MediumPurple,
                        CalcOrInput = "Input",
                        NumberFormat = "N2",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.BulkRockCompressibility) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.BulkRockCompressibilitySample, "Bulk Rock Compressibility, CB", CO2ViscosityUnitStr, false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Diamond,
                        MarkerColor = Colors.DarkSeaGreen,
                        CalcOrInput = "Input",
                        NumberFormat = "N2",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.PoreCompressibility) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.PoreCompressibility, "Pore Compressibility, Cɸ", CO2ViscosityUnitStr, false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Circle,
                        MarkerColor = Colors.Chocolate,
                        CalcOrInput = "Input",
                        NumberFormat = "N2",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.PoreCompressibility) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.used)
                {
                    VM.CreateSeries(x => x.PoreCompressibility, "Pore Compressibility, Cɸ", CO2ViscosityUnitStr, false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Circle,
                        MarkerColor = Colors.Chocolate,
                        CalcOrInput = "Calc",
                        NumberFormat = "N2",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.FinalReservoirPressure) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.FinalReservoirPressureSample, "Final Reservoir Pressure, PCO₂f", CO2PressureUnitStr, false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Square,
                        MarkerColor = Colors.Crimson,
                        CalcOrInput = "Input",
                        NumberFormat = "N2",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.InitialReservoirPressure) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.input)
                {
                    VM.CreateSeries(x => x.InitialReservoirPressureSample, "Initial Reservoir Pressure, PCO₂i", CO2PressureUnitStr, false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Star,
                        MarkerColor = Colors.DarkSlateBlue,
                        CalcOrInput = "Input",
                        NumberFormat = "N2",
                        GroupName = "CO₂ Injection Parameters",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }


                // CO2 Storage Yield

                VM.CreateSeries(x => x.CO2StorageYield, "CO₂ Storage Yield", CO2StorageYieldUnit, true, new MiniSimSeriesOptions
                {
                    MarkerType = OxyPlot.MarkerType.Square,
                    MarkerColor = Colors.DarkOliveGreen,
                    CalcOrInput = "Calc",
                    NumberFormat = "N02",
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Parent,
                    TornadoChartGroup = co2ChartGroup,
                    HistogramChartGroup = co2HistoChartGroup
                });

                // Conditions for Saline Aquifer and other
                if (z.IsPropertyUsed(x => x.CO2TrappedInPores) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.used)
                {
                    VM.CreateSeries(x => x.CO2TrappedInPores, "CO₂ Trapped in Pores", "(kg/m³)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Diamond,
                        MarkerColor = Colors.CadetBlue,
                        CalcOrInput = "Calc",
                        NumberFormat = "N02",
                        GroupName = "CO₂ Trapped and Dissolved Calculations",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.CO2DissolvedInOil) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.used)
                {
                    VM.CreateSeries(x => x.CO2DissolvedInOil, "CO₂ Dissolved in Oil", "(kg/m³)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Square,
                        MarkerColor = Colors.MediumVioletRed,
                        CalcOrInput = "Calc",
                        NumberFormat = "N02",
                        GroupName = "CO₂ Trapped and Dissolved Calculations",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.CO2DissolvedInBrine) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.used)
                {
                    VM.CreateSeries(x => x.CO2DissolvedInBrine, "CO₂ Dissolved in Brine", "(kg/m³)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Circle,
                        MarkerColor = Colors.MidnightBlue,
                        CalcOrInput = "Calc",
                        NumberFormat = "N02",
                        GroupName = "CO₂ Trapped and Dissolved Calculations",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
                if (z.IsPropertyUsed(x => x.TotalTrappedAndDissolvedCO2) == ZenmeTix.Volumetrics.Models.Zone.PropertyStatus.used)
                {
                    VM.CreateSeries(x => x.TotalTrappedAndDissolvedCO2, "Total Trapped and Dissolved CO₂", "(kg/m³)", false, new MiniSimSeriesOptions
                    {
                        MarkerType = OxyPlot.MarkerType.Triangle,
                        MarkerColor = Colors.SaddleBrown,
                        CalcOrInput = "Calc",
                        NumberFormat = "N02",
                        GroupName = "CO₂ Trapped and Dissolved Calculations",
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = co2ChartGroup,
                        HistogramChartGroup = co2HistoChartGroup
                    });
                }
            }
            ///////////////////////////////////////////////// CO2 END

            VM.Trials = 5000;

            return VM;
        }

        public FVFGEFMethodSelectionViewModel FVFMethod
        {
            get => _FVFMethod;
            set
            {
                // Setting null leaves the previous single-item selection list in place. Any other
                // value gets a fresh copy of the method, so the list never shares the same
                // instance.
                if (value != null)
                {
                    SelectedFVFMethod = new List<FVFGEFMethodSelectionViewModel>() { new FVFGEFMethodSelectionViewModel(value.Key, value.DisplayName, value.ViewModel) };
                }
                this.RaiseAndSetIfChanged(ref _FVFMethod, value);
            }
        }
        private FVFGEFMethodSelectionViewModel _FVFMethod;


        public List<FVFGEFMethodSelectionViewModel> SelectedFVFMethod
        {
            get => _SelectedFVFMethod;
            set => this.RaiseAndSetIfChanged(ref _SelectedFVFMethod, value);
        }
        private List<FVFGEFMethodSelectionViewModel> _SelectedFVFMethod;

        public FVFGEFMethodSelectionViewModel GEFMethod
        {
            get => _GEFMethod;
            set
            {
                // Works the same way as FVFMethod. Null keeps the old list.
                if (value != null)
                {
                    SelectedGEFMethod = new List<FVFGEFMethodSelectionViewModel>() { new FVFGEFMethodSelectionViewModel(value.Key, value.DisplayName, value.ViewModel) };
                }
                this.RaiseAndSetIfChanged(ref _GEFMethod, value);
            }
        }
        private FVFGEFMethodSelectionViewModel _GEFMethod;


        public List<FVFGEFMethodSelectionViewModel> SelectedGEFMethod
        {
            get => _SelectedGEFMethod;
            set => this.RaiseAndSetIfChanged(ref _SelectedGEFMethod, value);
        }
        private List<FVFGEFMethodSelectionViewModel> _SelectedGEFMethod;

        // Help
        public ReactiveCommand<Unit, Unit> ShowYieldHelp { get; }

        /// <summary>
        /// Returns a generator with a fixed seed, so every preview of the same inputs draws the
        /// same sequence and gives identical histograms and tornado bars from run to run.
        /// </summary>
        internal static System.Random CreateMiniSimRandom()
        {
            // The seed is a constant. Changing it changes every preview result, but not the
            // statistics the previews converge to.
            return new System.Random(24601);
        }
    }
}
