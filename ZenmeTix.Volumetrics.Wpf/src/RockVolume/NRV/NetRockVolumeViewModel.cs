/*
 * Backs the net rock volume panel for one zone. It offers the two NRV calculation methods and the
 * complex trap or area cross-check options, writes each choice straight into
 * Zone.Volume.NetRockVolume and swaps in a matching child view model. A reactive command builds a
 * 5000-trial mini simulation off the UI thread and exposes it as NetRockVolumeMiniSimViewModel,
 * and its tornado charts are relabelled whenever the chart list changes. AreaCrossCheck compares
 * the P10:P90 spread of NRV with that of productive area, derives a lognormal net pay range and
 * stores it as a distribution on the active prospect. Zone must be set before either selection
 * property is assigned, because both setters read Zone.Volume.
 */
using ZenmeTix.Volumetrics.Models.Options;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ReactiveUI.Events;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf;
using MathNet.Numerics.Statistics;
using ReactiveUI;
using ReactiveUI.Legacy;
using DynamicData;
using Serilog;
using ZenmeTix.Volumetrics.Models.Volume;
using Newtonsoft.Json;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using System.Runtime.InteropServices;
using OxyPlot;
using LogNormal = MathNet.Numerics.Distributions.LogNormal;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV
{
	public class NetRockVolumeViewModel : ReactiveObject, IZoneViewModel
	{
		/// <summary>
		/// Each read builds a new list with new items, so a selection matched earlier is never
		/// reference-equal to items from a later read; match by Method, not by instance.
		/// </summary>
		public ReactiveList<NetRockVolumeMethodSelectionViewModel> MainMethods
		{
			get
			{
				return new ReactiveList<NetRockVolumeMethodSelectionViewModel>
				{
					new NetRockVolumeMethodSelectionViewModel( NetRockVolumeMethod.NRVDirect,"direct", "NRV Direct Entry", null ),
					new NetRockVolumeMethodSelectionViewModel( NetRockVolumeMethod.GRVNet2GrossPctFill,"calculated", "GRV x % Fill x N/G", null )
				};
			}
		}

		/// <summary>
		/// Built fresh on every read, like MainMethods. Only AreaNetPayCrossCheck drives
		/// UseAreaCrossCheck; the other three, None included, are complex trap settings.
		/// </summary>
		public ReactiveList<NetRockVolumeOptionViewModel> Options
		{
			get
			{
				return new ReactiveList<NetRockVolumeOptionViewModel>
				{
					new NetRockVolumeOptionViewModel( RockVolumeOption.None, "none","None",true,null),
					new NetRockVolumeOptionViewModel(RockVolumeOption.ComplexTrap1,"complextrap1","Use One Complex Trap Element", true,null),
					new NetRockVolumeOptionViewModel(RockVolumeOption.ComplexTrap2,"complextrap2","Use Two Complex Trap Elements", true,null),
					new NetRockVolumeOptionViewModel(Models.Volume.RockVolumeOption.AreaNetPayCrossCheck,"areanetpaycrosscheck","Area - Net Pay Cross Check", false,null)
				};
			}
		}
		private NetRockVolumeMethodSelectionViewModel _SelectedMethod;

		public NetRockVolumeMethodSelectionViewModel SelectedMethod
		{
			get
			{
				return _SelectedMethod;
			}
			set
			{
				// The model's Method is updated before the change is raised, so anything reacting
				// to the change already sees the new method; a null value leaves the model's
				// method as it was.
				if (Zone.Volume.NetRockVolume != null && value != null )
				{
					Zone.Volume.NetRockVolume.Method = value.Method;
				}
				this.RaiseAndSetIfChanged(ref _SelectedMethod, value);
				// Runs even when the value is unchanged, so reassigning the same method still
				// replaces its child view model.
				SetMethod();
			}
		}
		private NetRockVolumeOptionViewModel _SelectedOption;

		public NetRockVolumeOptionViewModel SelectedOption
		{
			get
			{
				return _SelectedOption;
			}
			set
			{
				if ( Zone.Volume.NetRockVolume != null && value != null )
				{
					ClearCorrelations( value );
					// None, ComplexTrap1 and ComplexTrap2 are copied into ComplexTrap.Option.
					// Choosing the cross check instead forces ComplexTrap.Option to None, so the
					// model never holds the cross check and a complex trap together.
					if ( value.Option == RockVolumeOption.ComplexTrap1 || value.Option == RockVolumeOption.ComplexTrap2 || value.Option == RockVolumeOption.None )
					{
						Zone.Volume.NetRockVolume.ComplexTrap.Option = value.Option;
					}
					if (value.Option == RockVolumeOption.AreaNetPayCrossCheck)
					{
						Zone.Volume.NetRockVolume.UseAreaCrossCheck = true;
						Zone.Volume.NetRockVolume.ComplexTrap.Option = RockVolumeOption.None;
					}
					else
					{
						// Any option other than the cross check turns the flag off.
						Zone.Volume.NetRockVolume.UseAreaCrossCheck = false;
					}
				}
				this.RaiseAndSetIfChanged(ref _SelectedOption, value);
				// SetOption then writes the complex trap option a second time and clears the
				// option's child view model for None and the cross check.
				SetOption();
			}
		}

		IZone _Zone;

		public IZone Zone
		{
			get
			{
				return _Zone;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _Zone, value);
			}
		}
		
		IObservable<DistributionParameterViewType> _ExpandProbabilisticInputs;
		
		public IObservable<DistributionParameterViewType> ExpandProbabilisticInputs
		{
			get => _ExpandProbabilisticInputs;
			set => this.RaiseAndSetIfChanged( ref _ExpandProbabilisticInputs, value );
		}

		/// <summary>
		/// Starts true while ExpandedViewOption starts false; the two flags are stored separately,
		/// and nothing here keeps them opposite.
		/// </summary>
		private bool _CondensedViewOption = true;

		IObservable<bool> _DisableProbabalisticInputsUpdate;

		public IObservable<bool> DisableProbabalisticInputsUpdate
		{
			get => _DisableProbabalisticInputsUpdate;
			set => this.RaiseAndSetIfChanged( ref _DisableProbabalisticInputsUpdate, value );
		}
		public bool CondensedViewOption
		{
			get
			{
				return _CondensedViewOption;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _CondensedViewOption, value);
			}
		}

		private bool _ExpandedViewOption;
		public bool ExpandedViewOption
		{
			get
			{
				return _ExpandedViewOption;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _ExpandedViewOption, value);
			}
		}

		/// <summary>
		/// The zone's Volume.NetRockVolume and its ComplexTrap are dereferenced unconditionally
		/// here, so they must be non-null.
		/// </summary>
		public NetRockVolumeViewModel(IZone zone)
		{
			Zone = zone;
			// Unit settings come from the active prospect's config; with no active prospect or no
			// config, ProspectUnitsModel.Default is used instead.
			Zone.Volume.NetRockVolume.GlobalOptions = ((IMonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, Models.IZone, IZoneResult>)ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active)?.Config?.ProspectUnits ?? ProspectUnitsModel.Default;
			// Assigning through the property rather than the field writes the method back to the
			// model and builds the child view model; if no entry matches, the selection stays null
			// and no child is built.
			SelectedMethod = MainMethods.FirstOrDefault( x => x.Method == Zone.Volume.NetRockVolume.Method );

			// The cross-check flag takes precedence over the stored complex trap option, and
			// selecting it also resets ComplexTrap.Option to None through the setter.
			if (Zone.Volume.NetRockVolume.UseAreaCrossCheck)
			{
				SelectedOption = Options.FirstOrDefault(x => x.Option == RockVolumeOption.AreaNetPayCrossCheck);
			}
			else
			{
				SelectedOption = Options.FirstOrDefault( x => x.Option == Zone.Volume.NetRockVolume.ComplexTrap.Option );
			}

			// The build command can run only while the oil proportion sample is zero or more; a
			// value of -1, for example, disables it.
			CanBuildNetRockVolumeMiniSimViewModel = this.WhenAnyValue(x => x.Zone.Volume.NetRockVolume.OilProportionPercentSample, a => a >= 0);
			BuildNetRockVolumeMiniSim = ReactiveCommand.CreateFromObservable( buildMiniSimAsync, CanBuildNetRockVolumeMiniSimViewModel );
			// ToProperty keeps the most recently built mini-sim, so NetRockVolumeMiniSimViewModel
			// is null until the command has completed once.
			BuildNetRockVolumeMiniSim.ToProperty(this, x => x.NetRockVolumeMiniSimViewModel, out _NetRockVolumeMiniSimViewModel);

			#region Chart Settings
			// WhenAnyObservable follows the current mini-sim, so the subscription moves to the
			// chart list of each newly built simulation.
			this.WhenAnyObservable(x => x.NetRockVolumeMiniSimViewModel.ChartVMs.CountChanged)
				.Subscribe(_ => // each time the charts collection changes
				{
					foreach (MiniSimChartViewModel c in NetRockVolumeMiniSimViewModel.ChartVMs)
					{
						// Only tornado charts are touched. The axis title takes its unit
						// abbreviation from AvDRockVolume's GlobalOptions, and ShouldUpdateView is
						// incremented only after the other settings have been applied.
						if (c.ChartType == MiniSimChartType.Tornado) // if the type of chart is tornado
						{
							((c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel)!).XAxisTitle = "Net Rock Volume (" + Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsStringAbrv + ")";                                                           // sets xAxisTitle
							((c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel)!).ParentName = "NRV";
							((c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel)!).IsNoteVisible = true;
							((c.ChartVM as ZenmeTix.Wpf.Charting.TornadoChartViewModel)).ShouldUpdateView++;
						}
					}
				});
			#endregion
		}

		private void ClearCorrelations(object value )
		{
		}

		/// <summary>
		/// A null selection, a null Zone or any other method leaves the selection's ViewModel as it
		/// was. Each call creates a new child view model, even for the same method.
		/// </summary>
		public void SetMethod()
		{
			if (SelectedMethod?.Method == NetRockVolumeMethod.NRVDirect)
			{
				if (Zone != null)
				{
					SelectedMethod.ViewModel = new DirectNRVViewModel(Zone);
				}
			}
			else if (SelectedMethod?.Method == NetRockVolumeMethod.GRVNet2GrossPctFill)
			{
				if (Zone != null)
				{
					SelectedMethod.ViewModel = new CalculatedNRVViewModel(Zone);
				}
			}
		}

		/// <summary>
		/// The complex trap branches repeat what the SelectedOption setter already wrote. The cross
		/// check and None branches clear the option's ViewModel; the latter uses a null-conditional
		/// assignment, so a null selection does nothing.
		/// </summary>
		public void SetOption()
		{
			if (SelectedOption?.Option == RockVolumeOption.ComplexTrap1)
			{
				if (Zone != null)
				{
					Zone.Volume.NetRockVolume.ComplexTrap.Option = RockVolumeOption.ComplexTrap1;
				}
			}
			else if (SelectedOption?.Option == RockVolumeOption.ComplexTrap2)
			{
				if (Zone != null)
				{
					Zone.Volume.NetRockVolume.ComplexTrap.Option = RockVolumeOption.ComplexTrap2;
				}
			}
			else if (SelectedOption?.Option == RockVolumeOption.AreaNetPayCrossCheck)
			{
				SelectedOption.ViewModel = null;
			}
			else
			{
				SelectedOption?.ViewModel = null;
			}
		}

		public IObservable<bool> CanBuildNetRockVolumeMiniSimViewModel { get; }

		readonly ObservableAsPropertyHelper<MiniSimViewModel> _NetRockVolumeMiniSimViewModel;
		public MiniSimViewModel NetRockVolumeMiniSimViewModel => _NetRockVolumeMiniSimViewModel.Value;

		/// <summary>
		/// Builds new ViewModel and chart inside command to execute
		/// asynchronously on new thread and not on GUI thread
		/// </summary>
		public ReactiveCommand<Unit, MiniSimViewModel> BuildNetRockVolumeMiniSim { get; }
		/// <summary>
		/// Defer postpones the whole build until subscription, and SubscribeOn moves it to the task
		/// pool, so model copying and series setup run off the UI thread. Each execution rebuilds
		/// from the zone's current state.
		/// </summary>
		private IObservable<MiniSimViewModel> buildMiniSimAsync()
			=> Observable.Defer( () => Observable.Return( buildNetRockVolumeMiniSim() ) )
				.SubscribeOn( RxApp.TaskpoolScheduler );
		
		MiniSimViewModel buildNetRockVolumeMiniSim()
		{
			// Created once per build, so successive trials draw successive values from one
			// sequence seeded by the zone; a rebuild with the same seed replays the same rolls.
			var complexTrapRandom = new System.Random( Zone.Random.ComplexTrapSeed );

			#region Display chart parameters
			// Map and CorrelationList narrow the prospect's distributions and correlations to
			// those under the zone's NetRockVolume path. Variable hands each trial the result of
			// Copy() rather than the live model, and RandomProvider always starts from the same
			// fixed seed.
			var mini = new MonteCarlo.MiniSim<NetToGrossRockVolumeWrapper,NetRockVolumeOutputs>( ZenmeTixApp.CurrentMonteCarlo.Config )
			{
				Map = () => ((IMonteCarloPortfolio)Zone.Prospect).Distributions.Subset( DataPathHelper.To<NetRockVolumeModel>( Zone, x => x.Volume.NetRockVolume ), "x.NetRockVolumeModel" ),
				Variable = () => new NetToGrossRockVolumeWrapper { NetRockVolumeModel = Zone.Volume.NetRockVolume.Copy() },
				RandomProvider = () => new System.Random( 24601 ),
				DistributionFactory = ZenmeTixApp.CurrentMonteCarlo.DistributionFactory,
				CorrelationList = () => ((IMonteCarloPortfolio)Zone.Prospect).Correlations.Subset( DataPathHelper.To<NetRockVolumeModel>( Zone, x => x.Volume.NetRockVolume ), "x.NetRockVolumeModel" )
			};
			// Each trial sets the roll, recalculates the wrapped model and returns its outputs
			// through DumpOutputs.
			mini.Calculation = ( wrapper, n ) =>
			{
				//need to seed every iteration so complex trap random fraction is the same every time
				wrapper.NetRockVolumeModel.ComplexTrap.ComplexTrapChanceRoll = complexTrapRandom.NextDouble();
				wrapper.NetRockVolumeModel.Calculate();
				return wrapper.DumpOutputs();
			};

			var outputUnits = " (" + Zone.Volume.NetRockVolume.GlobalOptions.RockVolumeUnitsStringAbrv + ")";
			var outputUnits2 = " (" + Zone.Volume.NetRockVolume.GlobalOptions.DepthAndThicknessUnitsStringAbrv + ")";
			var outputUnits3 = " (" + Zone.Volume.NetRockVolume.GlobalOptions.AreaUnitsStringAbrv + ")";

			// IsCalc gates the gross rock volume, trap fill and net/gross series, which only apply
			// to the calculated method. isMetric switches the volume number format between N2 and
			// N0.
			bool IsCalc = Zone.Volume.NetRockVolume.Method == NetRockVolumeMethod.GRVNet2GrossPctFill;
			bool isMetric = ( ( IMonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, Models.IZone, IZoneResult> ) Zone.Prospect ).Config.ProspectUnits.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres;
			var mvvm = MiniSimViewModel.Create<NetToGrossRockVolumeWrapper, NetRockVolumeOutputs>( mini );
			var tornadoChartGroup = new List<string> { "Rock Volume" };
			var histChartGroup = new List<string> { "Rock Volume" };
			// All series share one tornado group and one histogram group; series marked
			// PlotOnTornado.None appear only in the histogram group.
			if ( IsCalc )
				mvvm.CreateSeries( x => (object)x.GrossRockVolume, "Gross Rock Volume", outputUnits, true, new MiniSimSeriesOptions { MarkerType = MarkerType.Circle, MarkerColor = Colors.Green, CalcOrInput = GetParamType( "Gross Rock Volume" ), NumberFormat = isMetric ? "N2" : "N0", LabelWidth = 195, TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,  TornadoChartGroup = tornadoChartGroup, HistogramChartGroup = histChartGroup });
			if (IsCalc)
			mvvm.CreateSeries(x => (object)x.GrossOilRockVolume, "Gross Rock Volume - Oil", outputUnits, false, new MiniSimSeriesOptions { MarkerType = MarkerType.Cross, MarkerColor = Colors.OrangeRed, CalcOrInput = GetParamType( "Gross Rock Volume" ), NumberFormat = isMetric ? "N2" : "N0", LabelWidth = 195, TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child, TornadoChartGroup = tornadoChartGroup, HistogramChartGroup = histChartGroup });
			if (IsCalc)
			mvvm.CreateSeries(x => (object)x.GrossGasRockVolume, "Gross Rock Volume - Gas", outputUnits, false, new MiniSimSeriesOptions { MarkerType = MarkerType.Star, MarkerColor = Colors.GreenYellow, CalcOrInput = GetParamType("Gross Rock Volume"), NumberFormat = isMetric ? "N2" : "N0", LabelWidth = 195, TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child, TornadoChartGroup = tornadoChartGroup, HistogramChartGroup = histChartGroup });

			// Net Rock Volume is added for both methods and is the only Parent on the tornado
			// chart; the oil and gas splits below are left off it.
			mvvm.CreateSeries( x => (object)x.NetRockVolume, "Net Rock Volume", outputUnits, true, new MiniSimSeriesOptions { MarkerType = MarkerType.Square, MarkerColor = Colors.Black, CalcOrInput = GetParamType( "Net Rock Volume" ), NumberFormat = isMetric ? "N2" : "N0", LabelWidth = 195, TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Parent, TornadoChartGroup = tornadoChartGroup, HistogramChartGroup = histChartGroup } );
			mvvm.CreateSeries(x => (object)x.NetOilRockVolume, "Net Rock Volume - Oil", outputUnits, false, new MiniSimSeriesOptions { MarkerType = MarkerType.Triangle, MarkerColor = Colors.DarkBlue, CalcOrInput = "Calc", NumberFormat = isMetric ? "N2" : "N0", LabelWidth = 195, TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None, HistogramChartGroup = histChartGroup } );
			mvvm.CreateSeries(x => (object)x.NetGasRockVolume, "Net Rock Volume - Gas", outputUnits, false, new MiniSimSeriesOptions { MarkerType = MarkerType.Diamond, MarkerColor = Colors.DarkGray, CalcOrInput = "Calc", NumberFormat = isMetric ? "N2" : "N0", LabelWidth = 195, TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None, HistogramChartGroup = histChartGroup } );
			if (IsCalc)
				mvvm.CreateSeries(x => (object)x.PercentTrapFill, "Percent Trap Fill", "(%)", false, new MiniSimSeriesOptions { MarkerType = MarkerType.Plus, MarkerColor = Colors.Purple, CalcOrInput = GetParamType( "Percent Trap Fill (%)" ), NumberFormat = "P01", GroupName = "GRV Modifiers Detail", LabelWidth = 155, TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child, TornadoChartGroup = tornadoChartGroup, HistogramChartGroup = histChartGroup } );
			if (IsCalc)
				mvvm.CreateSeries(x => (object)x.Net2Gross, "Net/Gross", "(%)", false, new MiniSimSeriesOptions { MarkerType = MarkerType.Square, MarkerColor = Colors.DarkOrange, CalcOrInput = GetParamType( "Net/Gross (%)" ), NumberFormat = "P01", GroupName = "GRV Modifiers Detail", LabelWidth = 155, TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child, TornadoChartGroup = tornadoChartGroup, HistogramChartGroup = histChartGroup } );
			mvvm.CreateSeries(x => (object)x.OilProportion, "Oil Proportion", "(%)", false, new MiniSimSeriesOptions { MarkerType = MarkerType.Star, MarkerColor = Colors.Red, CalcOrInput = GetParamType( "Oil Proportion (%)" ), NumberFormat = "P01", LabelWidth = 195, TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child, TornadoChartGroup = tornadoChartGroup, HistogramChartGroup = histChartGroup } );
			// The productive area and net pay series are added only while the area cross-check is
			// on.
			if (Zone.Volume.NetRockVolume.UseAreaCrossCheck )
				mvvm.CreateSeries(x => (object)x.ProductiveArea, "Productive Area", outputUnits3, false, new MiniSimSeriesOptions { MarkerType = MarkerType.Diamond, MarkerColor = Colors.Blue, CalcOrInput = "input", NumberFormat = "N01", GroupName = "Area - Net Pay Cross Check Detail", LabelWidth = 195, TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child, TornadoChartGroup = tornadoChartGroup, HistogramChartGroup = histChartGroup });
			if (Zone.Volume.NetRockVolume.UseAreaCrossCheck)
				mvvm.CreateSeries(x => (object)x.NetPay, "Net Pay", outputUnits2, false, new MiniSimSeriesOptions { MarkerType = MarkerType.Circle, MarkerColor = Colors.IndianRed, CalcOrInput = "calc", NumberFormat = "N01", GroupName = "Area - Net Pay Cross Check Detail", LabelWidth = 195, TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child, TornadoChartGroup = tornadoChartGroup, HistogramChartGroup = histChartGroup });
			// Trials is set after all series have been created.
			mvvm.Trials = 5000;
			#endregion
			return mvvm;
		}
		/// <summary>
		/// Maps a series label to "Input" or "Calc" according to the current method, and any label
		/// not listed falls through to "Calc". With NRVDirect, "Net Rock Volume" gives Input and
		/// "Gross Rock Volume" gives Calc; GRVNet2GrossPctFill reverses both.
		/// </summary>
		public string GetParamType(string param)
		{
			string Input = "Input";
			string Calc = "Calc";

			switch (param)
			{
				case "Net Rock Volume":
					if (Zone.Volume.NetRockVolume.Method != NetRockVolumeMethod.NRVDirect)
					{ return Calc; }
					else return Input;
				case "Gross Rock Volume":
					if (Zone.Volume.NetRockVolume.Method == NetRockVolumeMethod.GRVNet2GrossPctFill)
					{ return Input; }
					else return Calc;
				case "Percent Trap Fill (%)":
					if (Zone.Volume.NetRockVolume.Method == NetRockVolumeMethod.GRVNet2GrossPctFill)
					{ return Input; }
                    else 
						return Calc;
				case "Net/Gross (%)":
					if (Zone.Volume.NetRockVolume.Method == NetRockVolumeMethod.GRVNet2GrossPctFill)
					{ return Input; }
					else
						return Calc;
				case "Oil Proportion (%)":
					return Input;
			}
			return Calc;
		}

		/// <summary>
		/// Measures spread as P10/P90 for both NRV and productive area and fails when the NRV ratio
		/// is the smaller one. For example, area 20 and 5 gives 4, and NRV 100 and 10 gives 10, so
		/// the check passes. As a side effect, it writes or replaces the net pay distribution on
		/// the active prospect before returning.
		/// </summary>
		public (bool success, string databinding, DistributionStatistics stats, double ratio, double ratioN, double ratioNPMean) AreaCrossCheck()
		{
			string failureMessage = "";
			string failureSubHeavy = "The NRV P10:P90 ratio is smaller than the Productive Area P10:P90 ratio.";

			string NoFailureMessage = "<b>Everything looks good!<b>";

			// A fixed seed makes repeated checks read the same percentiles and samples. The three
			// inputs of the calculated method draw from this one generator in turn, so reordering
			// them changes the values.
			System.Random random = new System.Random(2022);
			DistributionStatistics tempStats = new();
			double inputRatio = 0.0;

			double ratio = 0.0;
			double grvP90 = 0.0;
			double grvP01 = 0.0;
			double mean = 0.0;
			double areaP10 = 0.0;
			double areaP90 = 0.0;
			double areaMean = 0.0;

			double demoStdLogNPCrossCheck = 0.0;
			double demoStdLogArea = 0.0;
			double demoStdLogNP = 0.0;

			DistributionStatistics NRVStats = new();
			#region Cross Check Setup

			DistributionMapping crossCheckAreaMapping = null;
			// First throws when nothing matches; the exception is swallowed, so
			// crossCheckAreaMapping stays null and the constant area sample is used.
			try
			{
				crossCheckAreaMapping = Lookup.ActiveProspect().Distributions
					.Where(x => x.IsEnabled && x.IsActive && (x.Property.Contains(Zone.Guid.ToString()) && x.Property.Contains("CrossCheckProductiveAreaSample"))) //distribution is enabled, active, and it's property contains the zone guid and input they are looking for
					.Select(x => x).First() as DistributionMapping;
			}
			catch (Exception)
			{
			}

			if ( crossCheckAreaMapping != null)
			{
				areaP10 = crossCheckAreaMapping.GetPercentileValue(0.10, null, random);
				areaP90 = crossCheckAreaMapping.GetPercentileValue(0.90, null, random);
				areaMean = crossCheckAreaMapping.GetDistribution(null, null).Mean;
			}
			else
			{
				// With a single value, P10 equals P90, so ratio becomes 1 and Log_STD returns its
				// tiny equal-case value.
				areaP10 = Zone.Volume.NetRockVolume.CrossCheckProductiveAreaSample;
				areaP90 = Zone.Volume.NetRockVolume.CrossCheckProductiveAreaSample;
				areaMean = Zone.Volume.NetRockVolume.CrossCheckProductiveAreaSample;

			}


			ratio = areaP10 / areaP90;
			demoStdLogArea = Log_STD(areaP10, areaP90);
			#endregion

			#region NRV

			// For the direct method, the NRV percentiles come from the NetRockVolumeSample
			// mapping, or from the constant sample when no mapping exists; grvP01 and grvP90 hold
			// the NRV P10 and P90 here.
			if (Zone.Volume.NetRockVolume.Method == NetRockVolumeMethod.NRVDirect)
			{
				var nrvInputMapping = Lookup.ActiveProspect().Distributions
				.Where(x => x.IsEnabled && x.IsActive && (x.Property.Contains(Zone.Guid.ToString()) && x.Property.Contains("NetRockVolumeSample"))) //distribution is enabled, active, and it's property contains the zone guid and input they are looking for
				.Select(x => x).FirstOrDefault() as DistributionMapping;

				if (nrvInputMapping != null)
				{
					grvP01 = nrvInputMapping.GetPercentileValue(0.10, null, random);
					grvP90 = nrvInputMapping.GetPercentileValue(0.90, null, random);
					mean = nrvInputMapping.GetDistribution(null, null).Mean;
				}
				else
				{
					grvP01 = Zone.Volume.NetRockVolume.NetRockVolumeSample;
					grvP90 = Zone.Volume.NetRockVolume.NetRockVolumeSample;
					mean = Zone.Volume.NetRockVolume.NetRockVolumeSample;
				}

				demoStdLogNP = Log_Mean(grvP01, grvP90);
				demoStdLogNPCrossCheck = Log_STD(grvP01, grvP90);
				inputRatio = grvP01 / grvP90;
			}
			else if (Zone.Volume.NetRockVolume.Method == NetRockVolumeMethod.GRVNet2GrossPctFill)
			{
				//Find Percent fill distribution
				var nrvInputPercentFillMapping = Lookup.ActiveProspect().Distributions
				.Where(x => x.IsEnabled && x.IsActive && (x.Property.Contains(Zone.Guid.ToString()) && x.Property.Contains("PercentFillSample"))) //distribution is enabled, active, and it's property contains the zone guid and input they are looking for
				.Select(x => x).FirstOrDefault() as DistributionMapping;

				//Find Gross Rock Volume distribution
				var nrvInputGRVMapping = Lookup.ActiveProspect().Distributions
				.Where(x => x.IsEnabled && x.IsActive && (x.Property.Contains(Zone.Guid.ToString()) && x.Property.Contains("GrossRockVolumeSample"))) //distribution is enabled, active, and it's property contains the zone guid and input they are looking for
				.Select(x => x).FirstOrDefault() as DistributionMapping;

				//Find N/G distribution
				var nrvInputNGMapping = Lookup.ActiveProspect().Distributions
				.Where(x => x.IsEnabled && x.IsActive && (x.Property.Contains(Zone.Guid.ToString()) && x.Property.Contains("NetToGrossRatioSample"))) //distribution is enabled, active, and it's property contains the zone guid and input they are looking for
				.Select(x => x).FirstOrDefault() as DistributionMapping;

				// Each array has 10000 slots. An input without a mapping is filled with its
				// constant sample, and one with a mapping is filled by Samples below; nrvArray
				// holds the percent fill values.
				var nrvArray = new double[10000];
				var grvArray = new double[10000];
				var ngArray = new double[10000];
				if (nrvInputPercentFillMapping == null)
				{
					for (int p = 0; p < 10000; p++)
					{
						nrvArray[p] = Zone.Volume.NetRockVolume.PercentFillSample;
					}
				}
				if (nrvInputGRVMapping == null)
				{
					for (int p = 0; p < 10000; p++)
					{
						grvArray[p] = Zone.Volume.NetRockVolume.GrossRockVolumeSample;
					}
				}
				if (nrvInputNGMapping == null)
				{
					for (int p = 0; p < 10000; p++)
					{
						ngArray[p] = Zone.Volume.NetRockVolume.NetToGrossRatioSample;
					}
				}
				// Sampled in the order percent fill, GRV, then N/G from the shared generator.
				nrvInputPercentFillMapping?.GetDistribution(null,random).Samples(nrvArray);
				nrvInputGRVMapping?.GetDistribution(null, random).Samples(grvArray);
				nrvInputNGMapping?.GetDistribution(null, random).Samples(ngArray);

				var gravityNRV = DataPathHelper.To(Zone, "Volume", "NetRockVolume", "GrossRockVolumeSample");
				var NGNRV = DataPathHelper.To(Zone, "Volume", "NetRockVolume", "NetToGrossRatioSample");

				var crossCorrelationManager = CorrelationService.Current;
				// The copula is used only when N/G has a mapping and the correlation matrix has
				// non-zero off-diagonal entries. Column 0 then replaces the GRV samples and column
				// 1 the N/G samples, each only if that input has its own mapping.
				var spearmanCorrelation = nrvInputNGMapping != null
					? crossCorrelationManager.GetOrCreateCorrelationViewModelFor
						("RockVolume.NRV.NetToGross", NGNRV, Lookup.ActiveProspect())
					: null;
				
				if (spearmanCorrelation != null && spearmanCorrelation.Correlation.CorrelationMatrix.Storage[1, 0] != 0 && spearmanCorrelation.Correlation.CorrelationMatrix.Storage[0, 1] != 0) 
				{
					System.Random initRandomDist = new System.Random(24602);
					var factory = ZenmeTixApp.CurrentMonteCarlo.DistributionFactory;
					var gc = (ZenmeTix.MonteCarlo.GaussianCopula)GaussianCopula.CreateNew(spearmanCorrelation.Distributions, spearmanCorrelation.Correlation, factory, dist => initRandomDist, () => new System.Random(24601)); // create gaussian copula
					var matrix = gc.Sample(10000);
					if (matrix != null)
					{
						if (nrvInputGRVMapping != null)
						{
							for (int i = 0; i < 10000; i++)
							{
								grvArray[i] = matrix[i, 0];
							}
						}
						grvP90 = grvArray.GetStatistics().P10;
						if (nrvInputNGMapping != null)
						{
							for (int i = 0; i < 10000; i++)
							{
								ngArray[i] = matrix[i, 1];
							}
						}
						grvP01 = ngArray.GetStatistics().P10;
					}
				}

				// This is an element-wise product: for one trial, fill 0.8, GRV 1000 and N/G 0.6
				// give NRV 480. Statistics of the 10000 products then set grvP01, grvP90 and mean.
				double[] calculatedArray = new double[10000];
				for (int p = 0; p < 10000; p++)
				{
					calculatedArray[p] = nrvArray[p] * grvArray[p] * ngArray[p];
				}

				NRVStats = calculatedArray.GetStatistics();
				grvP01 = NRVStats.P10;
				grvP90 = NRVStats.P90;
				mean = NRVStats.Mean;
				demoStdLogNP = Log_Mean(NRVStats.P10, NRVStats.P90);
				demoStdLogNPCrossCheck = Log_STD(NRVStats.P10, NRVStats.P90);
				inputRatio = grvP01 / grvP90;
				NRVStats.P10P90Ratio = inputRatio;
			}
			else
			{ //shouldnt happen
				return (false, "Unable to determine NRV Calculation Method. Try Selecting Direct, or Calculated.", null, 0, 0, 0);
			}
			#endregion

			// zC is mean NRV over mean area. demoStdLogNet is the root of the difference of the
			// squared log spreads: NRV 100/10 gives 0.8984 and area 20/5 gives 0.5409, so the
			// difference is 0.5145 and the root 0.7173.
			double zC = mean / areaMean;
			double demoStdLogNet = Math.Pow(Math.Pow(demoStdLogNPCrossCheck, 2) - Math.Pow(demoStdLogArea, 2), 0.5);
			// base_g scales zC by e^(-s²/2); with s = 0.7173 that factor is about 0.773.
			double base_g = zC * Math.Pow(Math.E, -0.5 * Math.Pow(demoStdLogNet, 2));
			double outp10 = base_g * Math.Pow(Math.E, 1.28155156 * demoStdLogNet);
			double outp90 = base_g * Math.Pow(Math.E, -1.28155156 * demoStdLogNet);

			// p10rat and p90rat divide NRV by area at each percentile, and outp90b is half their
			// log difference over 1.28155156. With 100/20 = 5 and 10/5 = 2, this gives
			// 0.9163/2.5631 ≈ 0.3575.
			double p10rat = grvP01 / areaP10;
			double p90rat = grvP90 / areaP90;

			double outp10b = (Math.Log(p10rat) + Math.Log(p90rat)) / 2;
			double outp90b = (Math.Log(p10rat) - Math.Log(p90rat)) / (2 * 1.28155156);

			double E_factor = 0;
			// E scales with ProductiveAreaNetPayCorrelation. With a correlation of 0, E is 0 and
			// E_factor equals 0.7173 in the example; with 0.5, E = 0.5 × (0.5145 − 0.1278) ≈
			// 0.1934 and E_factor ≈ 0.5667.
			double E = Zone.Volume.NetRockVolume.ProductiveAreaNetPayCorrelation * ((Math.Pow(demoStdLogNPCrossCheck, 2) - Math.Pow(demoStdLogArea, 2)) - Math.Pow(outp90b, 2));

			// When the NRV log spread does not exceed the area's, E_factor falls back to 0.00001
			// instead of taking the root of a non-positive number.
			if (demoStdLogNPCrossCheck > demoStdLogArea)
			{
				E_factor = Math.Pow(Math.Pow(demoStdLogNPCrossCheck, 2) - Math.Pow(demoStdLogArea, 2) - E, 0.5);
			}
			else
			{
				E_factor = 0.00001;
			}

			// fixedp10 and fixedp90 sit symmetrically around base_g in log space, so fixedCenter
			// comes out as ln(base_g).
			double fixedp10 = base_g * Math.Pow(Math.E, -1.28155156 * E_factor);
			double fixedp90 = base_g * Math.Pow(Math.E, 1.28155156 * E_factor);
			double fixedCenter = Log_Mean(fixedp90, fixedp10);

			// InvCDF takes the log mean, the log spread and a probability. P10 is read at 0.90 and
			// P90 at 0.10, so P10 is the larger value, and Maximum and Minimum are read at
			// probabilities 1 and 0.
			tempStats.Maximum = LogNormal.InvCDF(fixedCenter, E_factor, 1);
			tempStats.P01 = LogNormal.InvCDF( fixedCenter, E_factor, 0.99);
			tempStats.P10 = LogNormal.InvCDF( fixedCenter, E_factor, 0.90);
			tempStats.P50 = LogNormal.InvCDF(fixedCenter, E_factor, 0.5);
			tempStats.P90 = LogNormal.InvCDF( fixedCenter, E_factor, 0.10);
			tempStats.P99 = LogNormal.InvCDF( fixedCenter, E_factor, 0.01);
			tempStats.Minimum = LogNormal.InvCDF(fixedCenter, E_factor, 0);

			// The mean is refitted from the new P10 and P90 rather than taken from fixedCenter;
			// PMean is always 0.
			tempStats.Mean = Untruncated_Lognormal_Mean(tempStats.P10, tempStats.P90);
			tempStats.PMean = 0;
			tempStats.P10P90Ratio = tempStats.P10 / tempStats.P90;

			// Any NaN statistic, such as a mean when P10 falls below P90, is replaced by 0 before
			// returning.
			if (Double.IsNaN(tempStats.Maximum)) { tempStats.Maximum = 0; }
			if (Double.IsNaN(tempStats.P01)) { tempStats.P01 = 0; }
			if (Double.IsNaN(tempStats.P10)) { tempStats.P10 = 0; }
			if (Double.IsNaN(tempStats.P50)) { tempStats.P50 = 0; }
			if (Double.IsNaN(tempStats.P90)) { tempStats.P90 = 0; }
			if (Double.IsNaN(tempStats.P99)) { tempStats.P99 = 0; }
			if (Double.IsNaN(tempStats.Minimum)) { tempStats.Minimum = 0; }
			if (Double.IsNaN(tempStats.Mean)) { tempStats.Mean = 0; }
			if (Double.IsNaN(tempStats.P10P90Ratio)) { tempStats.P10P90Ratio = 0; }

			// The net pay distribution is keyed by this data path. An existing mapping with
			// exactly that Property gets new parameters; otherwise a new enabled, active mapping
			// is added. The low P90 is paired with 0.90 and the high P10 with 0.10.
			var netPayDataPath = DataPathHelper.To(Zone, "Volume", "NetRockVolume", "NetPay");

			SpikingDistributionParameters<LognormalParameters.WithPercentiles> congealParameters = new SpikingDistributionParameters<LognormalParameters.WithPercentiles>();
			if ( Lookup.ActiveProspect().Distributions.Count( x => x.Property == netPayDataPath ) == 0 )
			{
				congealParameters.BaseDistribution = new LognormalParameters.WithPercentiles
				{
					Percentile1 = 0.90,
					Value1 = tempStats.P90,
					Percentile2 = 0.10,
					Value2 = tempStats.P10
				};
				Lookup.ActiveProspect().Distributions.Add( new DistributionMapping
				{
					Property = netPayDataPath,
					Parameters = congealParameters,
					IsEnabled = true,
					IsActive = true
				} );
			}
			else
			{
				Lookup.ActiveProspect().Distributions.First( x => x.Property == netPayDataPath ).Parameters = new SpikingDistributionParameters<LognormalParameters.WithPercentiles>
				{
					BaseDistribution = new LognormalParameters.WithPercentiles
					{
						Percentile1 = 0.90,
						Value1 = tempStats.P90,
						Percentile2 = 0.10,
						Value2 = tempStats.P10
					}
				};
			}


			// The check fails only when the NRV ratio is strictly smaller, so equal ratios pass;
			// tempStats is returned either way.
			if (inputRatio < ratio)
			{
				return (false, failureSubHeavy, tempStats, ratio, inputRatio, tempStats.P10P90Ratio);
			}

			return (true, NoFailureMessage, tempStats, ratio, inputRatio, tempStats.P10P90Ratio);
		}
		/// <summary>
		/// Returns -1000 when both inputs are zero, otherwise the average of the logs, so 100 and
		/// 10 give 3.4539. A single zero input yields negative infinity.
		/// </summary>
		private double Log_Mean(double p10, double p90)
		{
			if (p10 == 0 && p90 == 0) { return -1000; }
			return (Math.Log( p10 ) + Math.Log( p90 )) / 2;
		}


		/// <summary>
		/// Returns NaN when P10 is below P90 and a tiny positive value when they are equal.
		/// Otherwise it divides the log difference by 2.5631031310892, about twice 1.28155156, so
		/// 100 and 10 give 2.3026/2.5631 ≈ 0.8984.
		/// </summary>
		private double Log_STD(double p10, double p90)
		{
			if (p10 < p90) { return double.NaN; }
			if (p10 == p90) { return 0.0000001; }

			return (Math.Log(p10) - Math.Log(p90)) / 2.5631031310892;
		}
		/// <summary>
		/// Uses the same mu and sigma as Log_Mean and Log_STD, then computes e^(mu + sigma²/2). For
		/// 100 and 10, mu is 3.4539 and sigma 0.8984, so the mean is about e^3.8575 ≈ 47.3. Equal
		/// inputs use a near-zero sigma and return the input value itself, and P10 below P90 gives
		/// NaN.
		/// </summary>
		private double Untruncated_Lognormal_Mean(double p10, double p90)
		{
			double sigma;
			double Mu;
			double mean = 0;
			if (p10 - p90 > 0)
			{
				sigma = (Math.Log(1 * p10) - Math.Log(1 * p90)) / 2.5631031310892;
				Mu = (Math.Log(1 * p10) + Math.Log(1 * p90)) / 2;
				mean = Math.Pow(Math.E, Mu + Math.Pow(sigma, 2) / 2);
			}
			if (p10 - p90 == 0)
			{
				sigma = 0.000000001;
				Mu = (Math.Log(1 * p10) + Math.Log(1 * p90)) / 2;
				mean = Math.Pow(Math.E, Mu + Math.Pow(sigma, 2) / 2);
			}
			if (p10 - p90 < 0)
			{
				mean = double.NaN;
			}

			return mean;
		}
	}


}
