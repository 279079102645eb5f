/*
 * Connects one zone's area-versus-depth rock volume model to the WPF view. It offers method,
 * sub-method and complex-trap choices and writes those choices back into the model. It also builds
 * a Monte Carlo mini-simulation over a copy of that model. The constructor sets up the choice
 * lists and reactive wiring, so the zone and its volume model must already exist. Running
 * BuildAvDRockVolumeMiniSim creates a new MiniSim and a MiniSimViewModel with chart series that
 * depend on the selected method and sub-method. When a run finishes, the results feed the zone's
 * simulated maximum values, and tornado charts are relabelled whenever the chart list changes
 * size.
 */
using DynamicData;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Charting;
using ZenmeTix.Wpf.Controls;
using OxyPlot;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    /// <summary>
    /// View model for the area-versus-depth rock volume page of one zone, exposing choice lists,
    /// the current selections and the mini-simulation command.
    /// </summary>
    public class AreaVsDepthViewModel : ReactiveObject, IZoneViewModel
    {
        private AvDMethodSelectionViewModel _SelectedMethod;
        private AvDMethodSelectionViewModel _SelectedSubMethod;
        private AvDRockVolumeOptionViewModel _SelectedOption;
        private IZone _Zone;
        /// <summary>
        /// Tracks the zone's current AvDRockVolume model and ignores null values, so the property
        /// keeps the last non-null model.
        /// </summary>
        private readonly ObservableAsPropertyHelper<AreaVsDepthRockVolumeModel> _RockVolumeModel;
        /// <summary>
        /// Shared statistics object taken from the zone's volume at construction, so writes after a
        /// simulation run go straight into the zone's SimulatedMaxValues.
        /// </summary>
        private MaxSimulatedValues _MaxValues;
        /// <summary>
        /// Replaced on every build of the mini-simulation; the subscription to its IsRunningChanged
        /// follows the replacement.
        /// </summary>
        private MiniSim<AreaVsDepthRockVolumeWrapper, AreaVsDepthRockVolumeOutputs> _MiniSim;
        /// <summary>
        /// Holds the last MiniSimViewModel produced by the build command.
        /// </summary>
        private readonly ObservableAsPropertyHelper<MiniSimViewModel> _AvDRockVolumeMiniSimViewModel;
        private IObservable<bool> _DisableProbabalisticInputsUpdate;
        private IObservable<DistributionParameterViewType> _ExpandProbabilisticInputs;

        /// <summary>
        /// Sub-method choices shared by the Top and the Top-and-Base main methods.
        /// </summary>
        public ReactiveList<AvDMethodSelectionViewModel> WaterContactMethods { get; set; }
        /// <summary>
        /// Sub-method choices used only by the GRV main method, which adds a GRV entry and has no
        /// Productive Area entry.
        /// </summary>
        public ReactiveList<AvDMethodSelectionViewModel> GRVWaterContactMethods { get; set; }
        /// <summary>
        /// Main method choices, each carrying its own sub-method list and method view model.
        /// </summary>
        public ReactiveList<AvDMethodSelectionViewModel> MainMethods { get; set; }

        public ReactiveList<AvDRockVolumeOptionViewModel> Options
        {
            get
            {
                // Each read builds a new list with new items, so items from two separate reads are
                // distinct objects.
                return new ReactiveList<AvDRockVolumeOptionViewModel>()
                {
                    new AvDRockVolumeOptionViewModel(RockVolumeOption.None, "none", "None", true),
                    new AvDRockVolumeOptionViewModel(RockVolumeOption.ComplexTrap1, "complextrap1", "Use One Complex Trap Element",true),
                    new AvDRockVolumeOptionViewModel(RockVolumeOption.ComplexTrap2, "complextrap2", "Use Two Complex Trap Elements",true),
                };
            }
        }

        /// <summary>
        /// Null assignments are ignored, so the selection can never be cleared to null through this
        /// setter.
        /// </summary>
        public AvDMethodSelectionViewModel SelectedMethod
        {
            get
            {
                return _SelectedMethod;
            }
            set
            {
                // A null value leaves the current selection and the model unchanged.
                if (value != null)
                {
                    this.ClearCorrelations(value, OptionType.RVOption);

                    this.RaiseAndSetIfChanged(ref _SelectedMethod, value);
                }
            }
        }

		/// <summary>
		/// Null assignments are ignored; otherwise the chosen contact option is written into the
		/// model's options before the change notification is raised.
		/// </summary>
		public AvDMethodSelectionViewModel SelectedSubMethod {
			get { return _SelectedSubMethod; }
			set {
				if (value != null)
								    {
				    this.ClearCorrelations(value, OptionType.WCOption);
				    // Observers of SelectedSubMethod therefore already see the model holding the
				    // new WaterContactSample value.
				    Zone.Volume.AvDRockVolume.Options.WaterContactSample = value.ContactOption;
				    this.RaiseAndSetIfChanged(ref _SelectedSubMethod, value);
				}
			}
		}

        /// <summary>
        /// Unlike the other selection setters, this one accepts null; the model is only written
        /// when both the model and the value are non-null, while SetOption still runs.
        /// </summary>
        public AvDRockVolumeOptionViewModel SelectedOption
        {
            get
            {
                return _SelectedOption;
            }
            set
            {
                    this.ClearCorrelations(value, OptionType.SpecialOption);

                // The complex trap option is written before the change notification so that
                // observers read the updated model.
                if (Zone.Volume.AvDRockVolume != null && value != null)
                    Zone.Volume.AvDRockVolume.ComplexTrap.Option = value.Option;

                this.RaiseAndSetIfChanged(ref _SelectedOption, value);
                // SetOption runs after the backing field is set, so it acts on the new value.
                SetOption();
            }
        }

        private void ClearCorrelations(object value, OptionType type)
        {
        }

        /// <summary>
        /// Identifies which selection a ClearCorrelations call comes from.
        /// </summary>
        private enum OptionType
        {
			RVOption, WCOption, SpecialOption
        }
        /// <summary>
        /// ComplexTrap1 and ComplexTrap2 are pushed onto the model's complex trap. Any other option
        /// clears the selected item's ViewModel instead.
        /// </summary>
        public void SetOption()
        {
            // For ComplexTrap1 and ComplexTrap2 this writes the same option that the setter has
            // just stored whenever the model was non-null.
            if (SelectedOption?.Option == RockVolumeOption.ComplexTrap1) Zone.Volume.AvDRockVolume.ComplexTrap.Option = RockVolumeOption.ComplexTrap1;
            else if (SelectedOption?.Option == RockVolumeOption.ComplexTrap2) Zone.Volume.AvDRockVolume.ComplexTrap.Option = RockVolumeOption.ComplexTrap2;
            else if (SelectedOption?.Option == RockVolumeOption.None) SelectedOption.ViewModel = null;
            else SelectedOption?.ViewModel = null;
        }


        /// <summary>
        /// Needs a zone whose Volume and AvDRockVolume are non-null, because the constructor reads
        /// and writes that model directly.
        /// </summary>
        public AreaVsDepthViewModel(IZone zone)
        {
            // Change notifications raised while the constructor sets properties are held back and
            // released when the using block ends.
            using (this.DelayChangeNotifications())
            {

                this.Zone = zone;
                this.MaxValues = zone.Volume.SimulatedMaxValues;

                // WhenAnyValue emits the current model at once, so RockVolumeModel is filled
                // during construction whenever the zone already has a model.
                this._RockVolumeModel = this.WhenAnyValue(x => x.Zone.Volume.AvDRockVolume).WhereNotNull().Select(x => x).ToProperty(this, x => x.RockVolumeModel);
 
               // Each entry pairs a contact option, a key, a display label and the option view
               // model for that sub-method.
               this.WaterContactMethods = new ReactiveList<AvDMethodSelectionViewModel>()
                {
                    new AvDMethodSelectionViewModel(AvDOptionsTypes.WaterContactSample.ProdArea, "ProdArea",
                        "Productive Area", new OptionProdAreaViewModel(this.Zone)),
                    new AvDMethodSelectionViewModel(AvDOptionsTypes.WaterContactSample.ColumnHeight, "ColHeight",
                        "Column Height", new OptionColumnHeightViewModel(this.Zone)),
                    new AvDMethodSelectionViewModel(AvDOptionsTypes.WaterContactSample.Contacts, "WaterContact",
                        "Fluid Contacts", new OptionWaterContactsViewModel(this.Zone)),
                    new AvDMethodSelectionViewModel(AvDOptionsTypes.WaterContactSample.PercentFill, "PercentFill",
                        "Percent Fill", new OptionPercentFillViewModel(this.Zone))
                };

                this.GRVWaterContactMethods = new ReactiveList<AvDMethodSelectionViewModel>()
                {
                    new AvDMethodSelectionViewModel(AvDOptionsTypes.WaterContactSample.ColumnHeight, "GRVColHeight",
                        "Column Height", new OptionColumnHeightViewModel(this.Zone)),
                    new AvDMethodSelectionViewModel(AvDOptionsTypes.WaterContactSample.Contacts, "GRVWaterContact",
                        "Fluid Contacts", new OptionWaterContactsViewModel(this.Zone)),
                    new AvDMethodSelectionViewModel(AvDOptionsTypes.WaterContactSample.PercentFill, "GRVPercentFill",
                        "Percent Fill", new OptionPercentFillViewModel(this.Zone)),
                    new AvDMethodSelectionViewModel(AvDOptionsTypes.WaterContactSample.GRV, "GRV",
                        "GRV", new OptionGRVViewModel(this.Zone))
                };

                // For primary oil-and-gas products, one extra choice goes in just ahead of Percent
                // Fill in each list. For example, ProdArea, ColHeight, Contacts, PercentFill
                // becomes ProdArea, ColHeight, Contacts, ContactsColumnHeight, PercentFill, and
                // the GRV list gains it at index 2.
                if (Products.IsPrimaryOilAndGas(this.Zone.ProductIdentification.Products))
                {
                    this.WaterContactMethods.Insert(3, new AvDMethodSelectionViewModel(AvDOptionsTypes.WaterContactSample.ContactsColumnHeight,
                        "ContactsColumnHeight", "OW Contact & % Column Height Oil", new OptionContactColumnHeightViewModel(this.Zone)));
                    this.GRVWaterContactMethods.Insert(2, new AvDMethodSelectionViewModel(AvDOptionsTypes.WaterContactSample.ContactsColumnHeight,
                      "GRVContactsColumnHeight", "OW Contact & % Column Height Oil", new OptionContactColumnHeightViewModel(this.Zone)));
                }
                
                // The Top and Top-and-Base entries share the same WaterContactMethods list
                // instance, so a change to that list affects both.
                this.MainMethods = new ReactiveList<AvDMethodSelectionViewModel>()
                {
                    new AvDMethodSelectionViewModel(VolumeEvaluationMethod.AvDTopDepth, "Top",
                        "Top Surface ONLY", WaterContactMethods, new MethodTopViewModel(this.Zone)),
                    new AvDMethodSelectionViewModel(VolumeEvaluationMethod.AvDTopAndBaseDepth, "Base",
                        "Top and Base Surfaces", WaterContactMethods, new MethodTopAndBaseViewModel(this.Zone)),
                    new AvDMethodSelectionViewModel(VolumeEvaluationMethod.AvDGRV, "GRV",
                        "GRV", GRVWaterContactMethods, new MethodGRVViewModel(this.Zone))
                };

                // Uses the active prospect's unit settings, or ProspectUnitsModel.Default when
                // there is no active prospect, config or units.
                this.Zone.Volume.AvDRockVolume.GlobalOptions = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active?.Config?.ProspectUnits  ?? ProspectUnitsModel.Default;

                // Fires at once with the current products and again on every change, so the
                // model's Products value keeps following the zone's product identification.
                this.WhenAnyValue(x => x.Zone.ProductIdentification.Products).Subscribe(_ =>
                {
                    this.Zone.Volume.AvDRockVolume.Products = this.Zone.ProductIdentification.Products;
                });

                // Restores the selection from the model. Only None, ComplexTrap1 and ComplexTrap2 are
                // listed, so any other stored option matches nothing and yields null. Going
                // through the setter also writes the option back and calls SetOption.
                this.SelectedOption = this.Options.FirstOrDefault(x => x.Option == this.Zone.Volume.AvDRockVolume.ComplexTrap.Option);

                // Only the gross rock volume decides whether the command can run, because the
                // selector ignores the other three values. A gross rock volume of 0 enables it; a
                // negative one disables it.
                this.CanBuildAvDRockVolumeMiniSimViewModel = this.WhenAnyValue(
                    x => x.Zone.Volume.AvDRockVolume.GrossRockVolume,
                    x => x.Zone.Volume.AvDRockVolume.NetRockVolume,
                    x => x.Zone.Volume.AvDRockVolume.NetOilRockVolume,
                    x => x.Zone.Volume.AvDRockVolume.NetGasRockVolume,
                    (a, b, c, d) => a >= 0)
                    .ObserveOn(RxApp.MainThreadScheduler);
                // Each run of the command calls _BuildAvDRockVolumeMiniSim, which replaces MiniSim
                // and returns a new view model.
                this.BuildAvDRockVolumeMiniSim = ReactiveCommand.CreateFromObservable(this._BuildAvDRockVolumeMiniSim, this.CanBuildAvDRockVolumeMiniSimViewModel);
                // When the build returns an empty observable, no value comes out and the property
                // keeps its previous view model.
                this._AvDRockVolumeMiniSimViewModel = this.BuildAvDRockVolumeMiniSim.ToProperty(this, x => x.AvDRockVolumeMiniSimViewModel);

                // Runs on the UI thread each time the current MiniSim reports a change in its
                // running state, and uses the results gathered so far to refresh the zone's
                // maximum values.
                this.WhenAnyObservable(x => x.MiniSim.IsRunningChanged).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
                {
                    // Guards the Max calls below, which throw on an empty sequence.
                    if (this.MiniSim.Results.Count == 0) return;
                    // If any step throws, the fields already assigned keep their new values and
                    // the later ones keep their old ones.
                    try
                    {
                        this.MaxValues.MaxArea = this.MiniSim.Results.Select(x => x.ProductiveArea).Max();
                        // Statistics are taken over the array of productive areas from every
                        // result.
                        this.MaxValues.AreaStatistics = this.MiniSim.Results.Select(x => x.ProductiveArea).ToArray().GetStatistics();
                        this.MaxValues.MaxColumnHeight = this.MiniSim.Results.Select(x => x.ColumnHeight).Max();
                        this.MaxValues.MaxGRV = this.MiniSim.Results.Select(x => x.GrossRockVolume).Max();
                    }
                    catch
                    {

                    }
                });

             
                // Each time the number of charts changes, every tornado chart is relabelled for
                // net rock volume in the current rock volume units.
                this.WhenAnyObservable(x => x.AvDRockVolumeMiniSimViewModel.ChartVMs.CountChanged)
                .Subscribe(_ =>
                {
                    foreach (var c in this.AvDRockVolumeMiniSimViewModel.ChartVMs)
                    {
                        // The labelling is repeated for every tornado chart on each count change,
                        // so it also reaches charts added later.
                        if (c.ChartType == MiniSimChartType.Tornado)
                        {
                            ((c.ChartVM as TornadoChartViewModel).XAxisTitle) = "Net Rock Volume (" + this.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsStringAbrv + ")";
                            (c.ChartVM as TornadoChartViewModel).ParentName = "NRV";
                            (c.ChartVM as TornadoChartViewModel).IsNoteVisible = true;
                            (c.ChartVM as TornadoChartViewModel).ShouldUpdateView++;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Raises a change so that the WhenAnyValue chains rooted at Zone re-evaluate.
        /// </summary>
        public IZone Zone
        {
            get { return this._Zone; }
            set { this.RaiseAndSetIfChanged(ref this._Zone, value); }
        }

        /// <summary>
        /// Null until the zone's volume first supplies a non-null AvDRockVolume.
        /// </summary>
        public AreaVsDepthRockVolumeModel RockVolumeModel => this._RockVolumeModel.Value;

        /// <summary>
        /// The simulation results subscription writes into whatever object this holds.
        /// </summary>
        public MaxSimulatedValues MaxValues
        {
            get { return this._MaxValues; }
            set { this.RaiseAndSetIfChanged(ref this._MaxValues, value); }
        }

        public MiniSim<AreaVsDepthRockVolumeWrapper, AreaVsDepthRockVolumeOutputs> MiniSim
        {
            get { return this._MiniSim; }
            set { this.RaiseAndSetIfChanged(ref this._MiniSim, value); }
        }

        /// <summary>
        /// Emits on the UI thread and gates BuildAvDRockVolumeMiniSim.
        /// </summary>
        public IObservable<bool> CanBuildAvDRockVolumeMiniSimViewModel { get; }

        public MiniSimViewModel AvDRockVolumeMiniSimViewModel
        {
            get
            {
                return this._AvDRockVolumeMiniSimViewModel.Value;
            }
        }

        /// <summary>
        /// Takes no input and produces the MiniSimViewModel published through
        /// AvDRockVolumeMiniSimViewModel.
        /// </summary>
        public ReactiveCommand<Unit, MiniSimViewModel> BuildAvDRockVolumeMiniSim { get; }

        /// <summary>
        /// Builds a new mini-simulation and its chart series from the current selections. It
        /// returns an empty observable when the zone has no prospect, and otherwise a single view
        /// model. The selections are read once here, so the view model must be rebuilt after they
        /// change.
        /// </summary>
        public IObservable<MiniSimViewModel> _BuildAvDRockVolumeMiniSim()
        {
            // An empty observable completes without a value, so the command produces nothing.
            if (this.Zone.Prospect == null) return Observable.Empty<MiniSimViewModel>();
            
            // Created once per build and shared across all trials of that simulation, so each
            // trial gets the next number in one sequence from the zone's complex trap seed.
            var complexTrapRNG = new System.Random(this.Zone.Random.ComplexTrapSeed);

             // The delegates below run when the simulation runs, so they read the zone's
             // distributions, correlations and model at that time rather than at build time. Map
             // and CorrelationList take the subsets at the AvDRockVolume data path, re-rooted
             // under x.RockVolumeModel, which is the wrapper's property name.
             this.MiniSim = new MiniSim<AreaVsDepthRockVolumeWrapper, AreaVsDepthRockVolumeOutputs>(ZenmeTixApp.CurrentMonteCarlo.Config)
            {
                Map = () => this.Zone.Prospect.Distributions.Subset(DataPathHelper.To<AreaVsDepthRockVolumeModel>(this.Zone, x => x.Volume.AvDRockVolume), "x.RockVolumeModel"),
                Variable = () => new AreaVsDepthRockVolumeWrapper() { RockVolumeModel = this.Zone.Volume.AvDRockVolume.Copy() },
                RandomProvider = () => new System.Random(24601),
                DistributionFactory = ZenmeTixApp.CurrentMonteCarlo.DistributionFactory,
                CorrelationList = () => MiniSimHelpers.Subset(this.Zone.Prospect.Correlations, DataPathHelper.To<AreaVsDepthRockVolumeModel>(this.Zone, x => x.Volume.AvDRockVolume), "x.RockVolumeModel"),
            };

            // For each trial, the wrapper's model gets a complex trap roll and is recalculated,
            // and its values are then flattened into an outputs struct.
            this.MiniSim.Calculation = (wrapper, n) =>
            {
                // NextDouble returns a value in [0, 1).
                var d = complexTrapRNG.NextDouble();

                // The roll must be set before Calculate so that this trial's calculation uses it.
                wrapper.RockVolumeModel.ComplexTrap.ComplexTrapChanceRoll = d;
                wrapper.RockVolumeModel.Calculate();

                return wrapper.DumpOutputs();
            };

            // The unit labels take the form " (abbr)" and are built from the model's global
            // options, which the constructor set from the prospect units.
            var AreaUnits = " (" + this.Zone.Volume.AvDRockVolume.GlobalOptions.AreaUnitsStringAbrv + ")";
            var LengthUnits = " (" + this.Zone.Volume.AvDRockVolume.GlobalOptions.DepthAndThicknessUnitsStringAbrv + ")";
            var RockVolUnits = " (" + this.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsStringAbrv + ")";

            // True when rock volume is in acre-feet; rock volume series then use two decimals (N2)
            // instead of whole numbers (N0).
            var isNot3D = this.Zone.Prospect.Config.ProspectUnits.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.AcreFeet;

            // Chooses which set of detail series is charted below.
            bool GrvMethodSelected = this.SelectedMethod.MainOption == VolumeEvaluationMethod.AvDGRV;

            // False when no sub-method is selected.
            bool GRVSelected = this.SelectedSubMethod?.ContactOption == AvDOptionsTypes.WaterContactSample.GRV;

            var avDMVM = MiniSimViewModel.Create(this.MiniSim);
            // Every series below receives these same two list instances.
            List<string> GRVParams = new List<string>() { "Rock Volume"};
            List<string> NRVParams = new List<string>() { "Rock Volume" };
            // Series are created in display order. Gross and net rock volumes always come first,
            // then the method-specific detail series, and the contact series last.
            avDMVM.CreateSeries(x => x.GrossRockVolume, "Gross Rock Volume", RockVolUnits, true, new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Circle,
                MarkerColor = Colors.Green,
                CalcOrInput = this.GetParamType("Gross Rock Volume"),
                NumberFormat = isNot3D ? "N2" : "N0",
                LabelWidth = 195,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                TornadoChartGroup = GRVParams,
                HistogramChartGroup = NRVParams
            });

            avDMVM.CreateSeries(x => x.GrossOilRockVolume, "Gross Rock Volume - Oil", RockVolUnits, false, new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Plus,
                MarkerColor = Colors.OrangeRed,
                CalcOrInput = this.GetParamType("Gross Rock Volume"),
                NumberFormat = isNot3D ? "N2" : "N0",
                LabelWidth = 195,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                TornadoChartGroup = GRVParams,
                HistogramChartGroup = NRVParams
            });

            avDMVM.CreateSeries(x => x.GrossGasRockVolume, "Gross Rock Volume - Gas", RockVolUnits, false, new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Star,
                MarkerColor = Colors.GreenYellow,
                CalcOrInput = this.GetParamType("Gross Rock Volume"),
                NumberFormat = isNot3D ? "N2" : "N0",
                LabelWidth = 195,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                TornadoChartGroup = GRVParams,
                HistogramChartGroup = NRVParams
            });
                
            // Net Rock Volume is the only tornado parent; most of the other series plotted on the
            // tornado are children, and the net oil and gas volumes and the contacts are not
            // plotted there.
            avDMVM.CreateSeries(x => x.NetRockVolume, "Net Rock Volume", RockVolUnits, true, new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Square,
                MarkerColor = Colors.Black,
                CalcOrInput = "Calc",
                NumberFormat = isNot3D ? "N2" : "N0",
                LabelWidth = 195,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Parent,
                TornadoChartGroup = GRVParams,
                HistogramChartGroup = NRVParams
            });

            // Net oil and gas rock volumes appear only on histograms.
            avDMVM.CreateSeries(x => x.NetOilRockVolume, "Net Rock Volume - Oil", RockVolUnits, false, new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Triangle,
                MarkerColor = Colors.DarkBlue,
                CalcOrInput = "Calc",
                NumberFormat = isNot3D ? "N2" : "N0",
                LabelWidth = 195,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                HistogramChartGroup = NRVParams
            });

            avDMVM.CreateSeries(x => x.NetGasRockVolume, "Net Rock Volume - Gas", RockVolUnits, false, new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Diamond,
                MarkerColor = Colors.Gray,
                CalcOrInput = "Calc",
                NumberFormat = isNot3D ? "N2" : "N0",
                LabelWidth = 195,
                SeparatorVisable = true,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                HistogramChartGroup = NRVParams
            });

            // The Top and Top-and-Base methods chart area and column height under Area Detail. In
            // this branch GrvMethodSelected is false, so the ternaries pick Area Detail.
            if (!GrvMethodSelected)
            {
                avDMVM.CreateSeries(x => x.ProductiveArea, "Productive Area", AreaUnits, false, new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Cross,
                    MarkerColor = Colors.DarkOliveGreen,
                    CalcOrInput = this.GetParamType("Productive Area"),
                    NumberFormat = "N2",
                    GroupName = "Area Detail",
                    LabelWidth = 155,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = GRVParams,
                    HistogramChartGroup = NRVParams
                });

                // No NumberFormat is set here, so this series uses whatever MiniSimSeriesOptions
                // defaults to.
                avDMVM.CreateSeries(x => x.ColumnHeight, "HC Column Height", LengthUnits, false, new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Plus,
                    MarkerColor = Colors.DodgerBlue,
                    CalcOrInput = this.GetParamType("HC Column Height"),
                    GroupName = GrvMethodSelected ? "GRV Modifiers Detail" : "Area Detail",
                    LabelWidth = 155,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = GRVParams,
                    HistogramChartGroup = NRVParams,
                });

                avDMVM.CreateSeries(x => x.PercentTrapFill, "Percent Trap Fill", "(%)", false, new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Star,
                    MarkerColor = Colors.Purple,
                    CalcOrInput = this.GetParamType("Percent Trap Fill (%)"),
                    NumberFormat = "P01",
                    GroupName = GrvMethodSelected ? "GRV Modifiers Detail" : "Area Detail",
                    LabelWidth = 155,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = GRVParams,
                    HistogramChartGroup = NRVParams
                });
            }

            // The GRV method has no area or thickness breakdown, so only the GRV modifiers are
            // charted. Column height is added once: ahead of Net/Gross when the sub-method is not
            // GRV itself, and after trap fill when it is.
            if (GrvMethodSelected)
            {
                if (!GRVSelected) 
                {
                    // Inside this branch GrvMethodSelected is true, so every group name ternary
                    // resolves to GRV Modifiers Detail.
                    avDMVM.CreateSeries(x => x.ColumnHeight, "HC Column Height", LengthUnits, false, new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Plus,
                        MarkerColor = Colors.DodgerBlue,
                        CalcOrInput = this.GetParamType("HC Column Height"),
                        GroupName = GrvMethodSelected ? "GRV Modifiers Detail" : "Net Pay Detail",
                        LabelWidth = 155,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = GRVParams,
                        HistogramChartGroup = NRVParams
                    });
                }
               
                // Net/Gross is always labelled as an input, because GetParamType returns Input for
                // it whatever the selection.
                avDMVM.CreateSeries(x => x.Net2Gross, "Net/Gross", "(%)", false, new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Square,
                    MarkerColor = Colors.Maroon,
                    CalcOrInput = this.GetParamType("Net/Gross (%)"),
                    NumberFormat = "P01",
                    GroupName = GrvMethodSelected ? "GRV Modifiers Detail" : "Net Pay Detail",
                    LabelWidth = 155,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = GRVParams,
                    HistogramChartGroup = NRVParams
                });


                avDMVM.CreateSeries(x => x.PercentTrapFill, "Percent Trap Fill", "(%)", false, new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Star,
                    MarkerColor = Colors.Purple,
                    CalcOrInput = this.GetParamType("Percent Trap Fill (%)"),
                    NumberFormat = "P01",
                    GroupName = GrvMethodSelected ? "GRV Modifiers Detail" : "Net Pay Detail",
                    LabelWidth = 155,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = GRVParams,
                    HistogramChartGroup = NRVParams
                });


                if (GRVSelected)
                {
                    // Both arms of the ternary give the same group name.
                    avDMVM.CreateSeries(x => x.ColumnHeight, "HC Column Height", LengthUnits, false, new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Plus,
                        MarkerColor = Colors.DodgerBlue,
                        CalcOrInput = this.GetParamType("HC Column Height"),
                        GroupName = GrvMethodSelected ? "GRV Modifiers Detail" : "GRV Modifiers Detail",
                        LabelWidth = 155,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = GRVParams,
                        HistogramChartGroup = NRVParams
                    });
                }

            }
            else
            {
                // Thickness series for the non-GRV methods. In this branch GrvMethodSelected is
                // false, so each series falls under Net Pay Detail.
                avDMVM.CreateSeries(x => x.GrossIntervalThickness, "Gross Reservoir Thickness", LengthUnits, false, new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = Colors.DarkGoldenrod,
                    CalcOrInput = this.GetParamType("Gross Interval"),
                    GroupName = GrvMethodSelected ? "GRV Modifiers Detail" : "Net Pay Detail",
                    LabelWidth = 155,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = GRVParams,
                    HistogramChartGroup = NRVParams 
                });

                avDMVM.CreateSeries(x => x.GrossPay, "Gross Pay", LengthUnits, false, new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Square,
                    MarkerColor = Colors.Crimson,
                    CalcOrInput = "Calc",
                    NumberFormat = "N2",
                    GroupName = GrvMethodSelected ? "GRV Modifiers Detail" : "Net Pay Detail",
                    LabelWidth = 155,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = GRVParams,
                    HistogramChartGroup = NRVParams
                });


                // Labelled Calc, since GetParamType always returns Calc for this key.
                avDMVM.CreateSeries(x => x.GeometricCorrectionFactor, "Geom. Corr. Factor", "(%)", false, new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Diamond,
                    MarkerColor = Colors.DarkOrange,
                    CalcOrInput = this.GetParamType("Geom Corr Factor (%)"),
                    NumberFormat = "P01",
                    GroupName = GrvMethodSelected ? "GRV Modifiers Detail" : "Net Pay Detail",
                    LabelWidth = 155,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = GRVParams,
                    HistogramChartGroup = NRVParams
                });


                avDMVM.CreateSeries(x => x.AvgGrossPay, "Avg Gross Pay", LengthUnits, false, new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Square,
                    MarkerColor = Colors.DarkBlue,
                    CalcOrInput = "Calc",
                    NumberFormat = "N2",
                    GroupName = GrvMethodSelected ? "GRV Modifiers Detail" : "Net Pay Detail",
                    LabelWidth = 155,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = GRVParams,
                    HistogramChartGroup = NRVParams
                });


                avDMVM.CreateSeries(x => x.Net2Gross, "Net/Gross", "(%)", false, new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Square,
                    MarkerColor = Colors.Maroon,
                    CalcOrInput = this.GetParamType("Net/Gross (%)"),
                    NumberFormat = "P01",
                    GroupName = GrvMethodSelected ? "GRV Modifiers Detail" : "Net Pay Detail",
                    LabelWidth = 155,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = GRVParams,
                    HistogramChartGroup = NRVParams
                });

                avDMVM.CreateSeries(x => x.AvgNetPay, "Avg Net Pay", LengthUnits, false, new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Cross,
                    MarkerColor = Colors.SaddleBrown,
                    CalcOrInput = this.GetParamType("Avg Net Pay"),
                    NumberFormat = "N2",
                    GroupName = GrvMethodSelected ? "GRV Modifiers Detail" : "Net Pay Detail",
                    LabelWidth = 155,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = GRVParams,
                    HistogramChartGroup = NRVParams
                });
            }

            // The contact series are charted for every method under one group.
            avDMVM.CreateSeries(x => x.OilProportion, "Oil Proportion", "(%)", false, new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Plus,
                MarkerColor = Colors.Red,
                CalcOrInput = this.GetParamType("Oil Proportion (%)"),
                NumberFormat = "P01",
                GroupName = "AvD Depths & Contacts",
                LabelWidth = 155,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                TornadoChartGroup = GRVParams,
                HistogramChartGroup = NRVParams
            });

            // Contacts are reported as absolute values by DumpOutputs, so the charts show positive
            // depths.
            avDMVM.CreateSeries(x => x.OilWaterContact, "Oil/Water Contact", LengthUnits, false, new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Circle,
                MarkerColor = Colors.SlateBlue,
                CalcOrInput = this.GetParamType("Oil/Water Contact"),
                NumberFormat = "N0",
                GroupName = "AvD Depths & Contacts",
                LabelWidth = 155,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                HistogramChartGroup = NRVParams
            });

            avDMVM.CreateSeries(x => x.GasWaterContact, "Gas/Water Contact", LengthUnits, false, new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Square,
                MarkerColor = Colors.BlueViolet,
                CalcOrInput = this.GetParamType("Gas/Water Contact"),
                NumberFormat = "N0",
                GroupName = "AvD Depths & Contacts",
                LabelWidth = 155,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                HistogramChartGroup = NRVParams
            });

            avDMVM.CreateSeries(x => x.GasOilContact, "Gas/Oil Contact", LengthUnits, false, new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Star,
                MarkerColor = Colors.CadetBlue,
                CalcOrInput = this.GetParamType("Gas/Oil Contact"),
                NumberFormat = "N0",
                GroupName = "AvD Depths & Contacts",
                LabelWidth = 155,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                HistogramChartGroup = NRVParams
            });

            // Number of trials run by the mini-simulation.
            avDMVM.Trials = 5000;

            // Emits this single view model and completes.
            return Observable.Return(avDMVM);
        }
       
        /// <summary>
        /// Labels a series as Input or Calc depending on whether the current method or sub-method
        /// samples that parameter directly. For example, with the Column Height sub-method, "HC
        /// Column Height" gives Input and "Productive Area" gives Calc. Any unknown key returns an
        /// empty string, so a caller's key must match a case exactly.
        /// </summary>
        public string GetParamType(string param)
        {
            // With no sub-method, every key, including the fixed ones, returns an empty string.
            if (this.SelectedSubMethod == null) return "";
            string inCol = "Input";
            string calCol = "Calc";

            // Most cases return Input only when their own sub-method is the one selected.
            switch (param)
            {
                case "Gross Rock Volume":
                    {
                        if (this.SelectedSubMethod.ContactOption == AvDOptionsTypes.WaterContactSample.GRV) return inCol; else return calCol;
                    }
                case "Productive Area":
                    {
                        if (this.SelectedSubMethod.ContactOption == AvDOptionsTypes.WaterContactSample.ProdArea) return inCol; else return calCol;
                    }
                case "HC Column Height":
                    {
                        if (this.SelectedSubMethod.ContactOption == AvDOptionsTypes.WaterContactSample.ColumnHeight) return inCol; else return calCol;
                    }
                case "Percent Trap Fill (%)":
                    {
                        if (this.SelectedSubMethod.ContactOption == AvDOptionsTypes.WaterContactSample.PercentFill) return inCol; else return calCol;
                    }
                case "Gross Interval":
                    {
                        // This case reads the main method rather than the sub-method: Input only
                        // for the Top Surface method.
                        if (this.SelectedMethod.MainOption == VolumeEvaluationMethod.AvDTopDepth) return inCol; else return calCol;
                    }
                case "Net/Gross (%)":
                    {
                        return inCol;
                    }
                // The reverse of the contact cases: with the Contacts sub-method, oil proportion
                // is Calc, and under any other sub-method it is Input.
                case "Oil Proportion (%)":
                    {
                        if (this.SelectedSubMethod.ContactOption == AvDOptionsTypes.WaterContactSample.Contacts) return calCol; else return inCol;
                    }
                case "Gas/Oil Contact":
                    {
                        if (this.SelectedSubMethod.ContactOption == AvDOptionsTypes.WaterContactSample.Contacts) return inCol; else return calCol;
                    }
                case "Oil/Water Contact":
                    {
                        if (this.SelectedSubMethod.ContactOption == AvDOptionsTypes.WaterContactSample.Contacts) return inCol; else return calCol;
                    }
                case "Gas/Water Contact":
                    {
                        if (this.SelectedSubMethod.ContactOption == AvDOptionsTypes.WaterContactSample.Contacts) return inCol; else return calCol;
                    }
                case "Avg Net Reservoir":
                    {
                        return calCol;
                    }
                case "Geom Corr Factor (%)":
                    {
                        return calCol;
                    }
                case "Avg Net Pay":
                    {
                        return calCol;
                    }
                // Unknown keys return an empty string rather than a label.
                default:
                    {
                        return "";
                    }
            }
        }

        /// <summary>
        /// Raises a change when a different observable is assigned; this file never assigns or
        /// reads it.
        /// </summary>
        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get { return _DisableProbabalisticInputsUpdate; }
            set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
        }

      

        /// <summary>
        /// Raises a change when a different observable is assigned; this file never assigns or
        /// reads it.
        /// </summary>
        public IObservable<DistributionParameterViewType> ExpandProbabilisticInputs
        {
            get { return _ExpandProbabilisticInputs; }
            set { this.RaiseAndSetIfChanged(ref _ExpandProbabilisticInputs, value); }
        }


        /// <summary>
        /// Per-trial holder of the model that the simulation samples into and calculates.
        /// </summary>
        public class AreaVsDepthRockVolumeWrapper
        {
            public AreaVsDepthRockVolumeModel RockVolumeModel { get; set; }

            /// <summary>
            /// Copies the model's results into an outputs struct after Calculate has run.
            /// </summary>
            public AreaVsDepthRockVolumeOutputs DumpOutputs()
            {
                // Arguments are positional and must follow the constructor's order. For example,
                // HCColumnHeight goes to columnHeight and GrossIntervalSample goes to
                // grossIntervalThickness. The three contact depths are passed as absolute values.
                return new AreaVsDepthRockVolumeOutputs(this.RockVolumeModel.GrossRockVolume, this.RockVolumeModel.GrossOilRockVolume, this.RockVolumeModel.GrossGasRockVolume,
                    this.RockVolumeModel.NetRockVolume, this.RockVolumeModel.NetOilRockVolume, this.RockVolumeModel.NetGasRockVolume,
                    this.RockVolumeModel.ProductiveArea, this.RockVolumeModel.HCColumnHeight, this.RockVolumeModel.PercentFill, this.RockVolumeModel.GrossIntervalSample,
                    this.RockVolumeModel.NetToGrossRatio, this.RockVolumeModel.GrossPay, this.RockVolumeModel.AvgGrossPay,
                    this.RockVolumeModel.NetReservoir, this.RockVolumeModel.NetPay, this.RockVolumeModel.GeometricCorrectionFactor,
                    this.RockVolumeModel.OilProportion, Math.Abs(this.RockVolumeModel.GasOilContact), Math.Abs(this.RockVolumeModel.OilWaterContact), Math.Abs(this.RockVolumeModel.GasWaterContact));
            }
        }

        /// <summary>
        /// One trial's results; the chart series read these properties through their selector
        /// lambdas.
        /// </summary>
        public struct AreaVsDepthRockVolumeOutputs
        {
            /// <summary>
            /// Each argument is stored in the property of matching position. The
            /// geometricConversionFactor argument fills GeometricCorrectionFactor.
            /// </summary>
            public AreaVsDepthRockVolumeOutputs(double grossRockVolume, double grossOilRockVolume, double grossGasRockVolume,
                double netRockVolume, double netOilRockVolume, double netGasRockVolume,
                double productiveArea, double columnHeight, double percentTrapFill, double grossIntervalThickness,
                double net2Gross, double grossPay, double avgGrossPay, double avgNetReservoirThickness, double avgNetPay,
                double geometricConversionFactor, double oilProportion, double gasOilContact, double oilWaterContact, double gasWaterContact)
            {
                this.GrossRockVolume = grossRockVolume;
                this.GrossOilRockVolume = grossOilRockVolume;
                this.GrossGasRockVolume = grossGasRockVolume;
                this.NetRockVolume = netRockVolume;
                this.NetOilRockVolume = netOilRockVolume;
                this.NetGasRockVolume = netGasRockVolume;
                this.ProductiveArea = productiveArea;
                this.ColumnHeight = columnHeight;
                this.PercentTrapFill = percentTrapFill;
                this.GrossIntervalThickness = grossIntervalThickness;
                this.Net2Gross = net2Gross;
                this.GrossPay = grossPay;
                this.AvgGrossPay = avgGrossPay;
                this.AvgNetReservoirThickness = avgNetReservoirThickness;
                this.AvgNetPay = avgNetPay;
                this.GeometricCorrectionFactor = geometricConversionFactor;
                this.OilProportion = oilProportion;
                this.GasOilContact = gasOilContact;
                this.OilWaterContact = oilWaterContact;
                this.GasWaterContact = gasWaterContact;
            }

            /// <summary>
            /// Both the total and the oil and gas gross volumes are kept, so each can be charted
            /// separately.
            /// </summary>
            public double GrossRockVolume { get; set; }

            public double GrossOilRockVolume { get; set; }

            public double GrossGasRockVolume { get; set; }

            /// <summary>
            /// Net rock volume is the tornado parent in the chart series.
            /// </summary>
            public double NetRockVolume { get; set; }

            public double NetOilRockVolume { get; set; }

            public double NetGasRockVolume { get; set; }

            public double ProductiveArea { get; set; }

            public double ColumnHeight { get; set; }

            /// <summary>
            /// Charted with P01 formatting, so it is shown as a percentage.
            /// </summary>
            public double PercentTrapFill { get; set; }

            public double GrossIntervalThickness { get; set; }

            public double Net2Gross { get; set; }

            public double GrossPay { get; set; }

            public double AvgGrossPay { get; set; }

            public double AvgNetReservoirThickness { get; set; }

            public double AvgNetPay { get; set; }

            /// <summary>
            /// Filled from the model's GeometricCorrectionFactor and charted with P01 formatting.
            /// </summary>
            public double GeometricCorrectionFactor { get; set; }

            public double OilProportion { get; set; }

            /// <summary>
            /// Holds the absolute value of the model's gas/oil contact.
            /// </summary>
            public double GasOilContact { get; set; }

            /// <summary>
            /// Holds the absolute value of the model's oil/water contact.
            /// </summary>
            public double OilWaterContact { get; set; }

            /// <summary>
            /// Holds the absolute value of the model's gas/water contact.
            /// </summary>
            public double GasWaterContact { get; set; }
        }
    }
}
