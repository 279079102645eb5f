/*
 * Drives the area-times-net-pay rock volume inputs for one zone. It offers area and net pay method
 * choices, writes each choice back into the zone's AreaXNetPayRockVolume model, and attaches a
 * matching option view model to the chosen item. Changing a method also switches correlations: the
 * productive-area sample path is activated while area is entered directly, and an AxNP correlation
 * family tied to the zone is deactivated when one net pay method replaces another. A ReactiveUI
 * command builds, on the task pool, a MiniSim that runs copies of the zone's model, plus a
 * MiniSimViewModel whose series depend on the methods, the pay-zone flag and the primary product.
 * The constructor must assign Zone before any selection, because every selection setter reads the
 * zone's model.
 */
using OxyPlot;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using EColors = System.Windows.Media.Colors;
using MColor = System.Windows.Media.Color;
using ZenmeTix.Wpf;
using ZenmeTix.MonteCarlo;
using MiniSimSeriesOptions = ZenmeTix.Wpf.Controls.MiniSimSeriesOptions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Charting;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using System.Linq.Expressions;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    /// <summary>
    /// Zone view model for the area x net pay method. Its state lives in the zone's
    /// AreaXNetPayRockVolume model and in the selected items. The selection setters in this class
    /// are where method changes are written into that model and passed on to the correlation
    /// service.
    /// </summary>
    public class AreaByNetPayViewModel : ReactiveObject, IZoneViewModel
    {
        /// <summary>
        /// Chooses which branch of ClearCorrelations runs: NPOption for a net pay method change,
        /// AreaOption for an area method change.
        /// </summary>
        private enum OptionType
        {
            NPOption,
            AreaOption
        }
        #region Backing Fields
        /// <summary>
        /// Current area method item. SetAreaMethod stores the matching option view model in the
        /// item's ViewModel.
        /// </summary>
        private AreaXNetPayMethodSelectionViewModel _SelectedAreaMethod;
        /// <summary>
        /// Current complex trap option item. Its Option is mirrored into the model's
        /// ComplexTrap.Option by the setter.
        /// </summary>
        private AreaOptionViewModel _SelectedAreaOption;
        /// <summary>
        /// Current net pay method item. The setter clears the previous item's ViewModel when
        /// another item replaces it.
        /// </summary>
        private AreaXNetPayMethodSelectionViewModel _SelectedNetPayMethod;
        private AreaOptionViewModel _SelectedNetPayOption;
        /// <summary>
        /// The zone whose model every setter, the simulation and the result handler read.
        /// </summary>
        private IZone _Zone;
        private IObservable<bool> _DisableProbabalisticInputsUpdate;
        private IObservable<DistributionParameterViewType> _ExpandProbabilisticInputs;
        /// <summary>
        /// Replaced on each build. The constructor's result subscription follows its
        /// IsRunningChanged stream through the MiniSim property's change notification.
        /// </summary>
        private MiniSim<AreaXNetPayRockVolumeWrapper, AreaXNetPayRockVolumeOutputs> _MiniSim;
        /// <summary>
        /// Holds the last value produced by BuildMiniSim. It is null until the command has run
        /// once.
        /// </summary>
        private readonly ObservableAsPropertyHelper<MiniSimViewModel> _MiniSimViewModel;

        #endregion Backing Fields

        #region Properties
        /// <summary>
        /// Returns a new list with new items on every read, so items from two reads are different
        /// objects. The constructor picks its selection from one read. Each item's Method is later
        /// cast back to AreaMethods.
        /// </summary>
        public ReactiveList<AreaXNetPayMethodSelectionViewModel> AreaMethodsList
        {
            get
            {
                return new ReactiveList<AreaXNetPayMethodSelectionViewModel>
                {
                    new AreaXNetPayMethodSelectionViewModel(AreaMethods.Direct, "Direct", "Area Direct Entry"),
                    new AreaXNetPayMethodSelectionViewModel(AreaMethods.Calculated, "calculated", "Closed Area x % Trap Fill"),
                };
            }
        }

        /// <summary>
        /// Four net pay methods, each mapped to its own option view model in SetNetPayMethod. Like
        /// AreaMethodsList, it is rebuilt on every read.
        /// </summary>
        public ReactiveList<AreaXNetPayMethodSelectionViewModel> NetPayMethodsList
        {
            get
            {
                return new ReactiveList<AreaXNetPayMethodSelectionViewModel>
                {
                    new AreaXNetPayMethodSelectionViewModel(NetPayMethods.Direct, "Direct", "Avg Net Pay Direct Entry" + Environment.NewLine + "(GCF=100%)"),
                    new AreaXNetPayMethodSelectionViewModel(NetPayMethods.GCF, "GCF", "Avg Net Thickness x " +
                                                             Environment.NewLine + "GCF (Legacy)"),
                    new AreaXNetPayMethodSelectionViewModel(NetPayMethods.LegacyGCF, "LegacyGCF", "Gross Thickness x " +
                                                             Environment.NewLine + "GCF (Legacy) x N/G"),
                    new AreaXNetPayMethodSelectionViewModel(NetPayMethods.AvDBasedGCF, "AvDGCF", "Gross Thickness x " +
                                                             Environment.NewLine + "GCF (AvD-based GCF) x N/G"),
                };
            }
        }

        /// <summary>
        /// Complex trap choices for the area. Index 0 (None) is the constructor's fallback when the
        /// model's option is not in the list.
        /// </summary>
        public ReactiveList<AreaOptionViewModel> AreaOptions
        {
            get
            {
                return new ReactiveList<AreaOptionViewModel>
                {
                    new AreaOptionViewModel(RockVolumeOption.None, "none", "None"),
                                        new AreaOptionViewModel(RockVolumeOption.ComplexTrap1, "complextrap1",
                                                            "Use One Complex Trap Element"),
                    new AreaOptionViewModel(RockVolumeOption.ComplexTrap2, "complextrap2",
                                                             "Use Two Complex Trap Elements"),
                };
            }
        }

        /// <summary>
        /// Holds only the None entry. When the model's complex-trap option is ComplexTrap1 or
        /// ComplexTrap2, the constructor's lookup misses and falls back to this same entry.
        /// </summary>
        public ReactiveList<AreaOptionViewModel> NetPayOptions
        {
            get
            {
                return new ReactiveList<AreaOptionViewModel>
                {
                    new AreaOptionViewModel(RockVolumeOption.None, "none", "None"),
                };
            }
        }

        public AreaXNetPayMethodSelectionViewModel SelectedAreaMethod
        {
            get { return _SelectedAreaMethod; }
            // Order of steps: switch correlations, write the method into the model, store and
            // raise, then build the option view model.
            set
            {
                // Correlations are switched for every non-null new item, including the first
                // assignment from the constructor, and before the model's AreaMethod changes.
                if (value != null)
                {
                    ClearCorrelations(value, OptionType.AreaOption);
                }

                // When the item is null, the model keeps its previous method. Only the cast Method
                // of a real item is written back.
                if (Zone.Volume.AreaXNetPayRockVolume != null && value != null)
                    Zone.Volume.AreaXNetPayRockVolume.AreaMethod = (AreaMethods)value.Method;

                // The field is set and the change raised before SetAreaMethod runs, because
                // SetAreaMethod reads SelectedAreaMethod to decide which option view model to
                // build.
                this.RaiseAndSetIfChanged(ref _SelectedAreaMethod, value);
                SetAreaMethod();
            }
        }

        /// <summary>
        /// Mirrors the chosen complex trap element count into the model. SetAreaOption then reacts
        /// to the stored item.
        /// </summary>
        public AreaOptionViewModel SelectedAreaOption
        {
            get { return _SelectedAreaOption; }
            set
            {
                // Writes the chosen complex trap option into the model. A null item resets the
                // model to None instead, through the next check.
                if (Zone.Volume.AreaXNetPayRockVolume != null && value != null)
                    Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option = value.Option;

                if (value == null)
                    Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option = RockVolumeOption.None;

                // Stored before SetAreaOption runs, since that method reads SelectedAreaOption.
                this.RaiseAndSetIfChanged(ref _SelectedAreaOption, value);
                SetAreaOption();
            }
        }

        /// <summary>
        /// Order of steps: switch correlations, release the old item's view model, write the method
        /// into the model, store and raise, then build the new option view model.
        /// </summary>
        public AreaXNetPayMethodSelectionViewModel SelectedNetPayMethod
        {
            get { return _SelectedNetPayMethod; }
            set
            {
                // The check is on the current selection, not on the new value. Correlations are
                // left alone on the first assignment from the constructor and are switched only
                // when one net pay method replaces another. ClearCorrelations itself returns early
                // on a null new value.
                if (SelectedNetPayMethod != null)
                {
                    ClearCorrelations(value, OptionType.NPOption);
                }

                if (SelectedNetPayMethod != null)
                {
                    // Drops the option view model of the item being replaced. If that item is
                    // picked again later, SetNetPayMethod gives it a fresh one.
                    SelectedNetPayMethod.ViewModel = null;
                }

                // Writes the cast method into the model, but only for a real item, so a null
                // selection leaves the model's net pay method unchanged.
                if (Zone.Volume.AreaXNetPayRockVolume != null && value != null)
                    Zone.Volume.AreaXNetPayRockVolume.NetPayMethod = (NetPayMethods)value.Method;

                // Stored before SetNetPayMethod runs, because that method reads
                // SelectedNetPayMethod.
                this.RaiseAndSetIfChanged(ref _SelectedNetPayMethod, value);
                SetNetPayMethod();
            }
        }

        /// <summary>
        /// Only a null value has an effect on the model here. SetNetPayOption is then called with
        /// the stored item.
        /// </summary>
        public AreaOptionViewModel SelectedNetPayOption
        {
            get { return _SelectedNetPayOption; }
            set
            {
                // A null option turns off the pay-zone count in the model. A non-null option
                // leaves UseNumOfPayZones as it was.
                if (value == null)
                    Zone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones = false;

                this.RaiseAndSetIfChanged(ref _SelectedNetPayOption, value);
                SetNetPayOption();
            }
        }

        #endregion Properties
        #region Methods

        /// <summary>
        /// Switches correlations when a method selection changes. Both branches work on the zone's
        /// productive-area sample path, and a null value returns at once, so nothing is activated
        /// or deactivated.
        /// </summary>
        private void ClearCorrelations(object value, OptionType type)
        {
            if (value == null) return;

            // Built before the branches because both of them may activate or deactivate this
            // productive-area path.
            var path = DataPathHelper.To<double[]>(Zone, x => x.Volume.AreaXNetPayRockVolume.ProductiveAreaSampleArray);

            if (type == OptionType.NPOption)
            {
                // Takes the first correlation that has some parameter whose data path contains the
                // zone's Guid and some parameter whose code name contains AxNP. The two conditions
                // may be met by different parameters of the same correlation, and the result is
                // null when none match.
                Correlation correlation = Zone.Prospect.Correlations
                    .Where(y => (y.Parameters.Any(dp => dp.DataPath.Contains(Zone.Guid.ToString()))))
                    .Where(l => (l.Parameters.Any(lp => lp.CodeName.Contains("AxNP"))))
                    .FirstOrDefault() as Correlation;

                // A correlation that was not found, or that has no definitions, is left untouched,
                // and the productive-area path is not touched either.
                if (correlation != null && correlation.Definitions.Count > 0)
                {
                    // The first definition's primary parameter supplies a data-path pattern.
                    // string.Format fills its placeholder with the zone's Guid, giving the path of
                    // the family to deactivate.
                    var dpPath = string.Format(
                        ParameterService.Current.TryGetInfo(correlation.Definitions.First().Primary)
                            .Item2.DataPathPattern, Zone.Guid.ToString());

                    // Deactivation comes before the activation below. If that family includes the
                    // productive-area path, the path still ends up active when area is entered
                    // directly.
                    CorrelationService.Current.DeactivateFamily(dpPath);

                    // Reads the model's current AreaMethod rather than the new net pay item, so
                    // the outcome depends on the area selection already in place.
                    if (Zone.Volume.AreaXNetPayRockVolume.AreaMethod == AreaMethods.Direct)
                    {
                        // Re-activates the productive-area samples after the family reset, so a
                        // direct area input keeps its correlation.
                        CorrelationService.Current.Activate(path);
                    }
                }
            }

            if (type == OptionType.AreaOption)
            {
                // An area method change activates the productive-area path for Direct and
                // deactivates it otherwise. This matches GetParamType, which marks productive area
                // as calculated whenever the method is not Direct.
                if ((AreaMethods)(value as AreaXNetPayMethodSelectionViewModel)?.Method == AreaMethods.Direct)
                {
                    CorrelationService.Current.Activate(path);
                }
                else
                {
                    // Any non-Direct method, such as Calculated, lands here.
                    CorrelationService.Current.Deactivate(path);
                }
            }

        }

        /// <summary>
        /// Builds a fresh option view model for the selected area method and stores it on the
        /// selection item. A new one is made each time, even when the same method is set again.
        /// </summary>
        private void SetAreaMethod()
        {
            if (SelectedAreaMethod == null)
                return;

            if ((AreaMethods)SelectedAreaMethod?.Method == AreaMethods.Direct)
            {
                // Direct entry: the view model edits the zone's area input itself.
                SelectedAreaMethod.ViewModel = new OptionAreaDirectViewModel(Zone);
            }

            if ((AreaMethods)SelectedAreaMethod?.Method == AreaMethods.Calculated)
            {
                // Calculated: the view model edits the closed-area and trap-fill inputs, which the
                // simulation later shows as Area Detail series.
                SelectedAreaMethod.ViewModel = new OptionAreaCalculatedViewModel(Zone);
            }
        }

        /// <summary>
        /// For ComplexTrap1 and ComplexTrap2, the option is written into the model. For any other
        /// option, the item's ViewModel is cleared and the model option is left as the setter wrote
        /// it.
        /// </summary>
        private void SetAreaOption()
        {
            if (SelectedAreaOption == null)
                return;

            if (SelectedAreaOption?.Option == RockVolumeOption.ComplexTrap1)
            {
                Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option = RockVolumeOption.ComplexTrap1;
            }
            else if (SelectedAreaOption?.Option == RockVolumeOption.ComplexTrap2)
            {
                Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option = RockVolumeOption.ComplexTrap2;
            }
            else
            {
                // With no complex trap element, the selection item carries no option view model.
                SelectedAreaOption.ViewModel = null;
            }
        }

        /// <summary>
        /// Maps each of the four NetPayMethods to its option view model, built on the zone. A
        /// method outside these four leaves the item's ViewModel unchanged.
        /// </summary>
        private void SetNetPayMethod()
        {
            if (SelectedNetPayMethod == null)
                return;

            if ((NetPayMethods)SelectedNetPayMethod?.Method == NetPayMethods.Direct)
            {
                // Direct entry of average net pay.
                SelectedNetPayMethod.ViewModel = new OptionNetPayDirectViewModel(Zone);
            }

            if ((NetPayMethods)SelectedNetPayMethod?.Method == NetPayMethods.GCF)
            {
                // Average net thickness with a correction factor.
                SelectedNetPayMethod.ViewModel = new OptionNetPayGCFViewModel(Zone);
            }

            if ((NetPayMethods)SelectedNetPayMethod?.Method == NetPayMethods.LegacyGCF)
            {
                // Gross thickness, correction factor and net-to-gross.
                SelectedNetPayMethod.ViewModel = new OptionNetPayGCFLegacyViewModel(Zone);
            }

            if ((NetPayMethods)SelectedNetPayMethod?.Method == NetPayMethods.AvDBasedGCF)
            {
                // The AvD-based variant, whose simulation series include the depth and contact
                // outputs.
                SelectedNetPayMethod.ViewModel = new OptionNetPayAvDGCFViewModel(Zone);
            }
        }

        private void SetNetPayOption()
        {
        }
        #endregion Methods

        #region Constructors

        /// <summary>
        /// Order matters. Zone is assigned first because every selection setter reads
        /// Zone.Volume.AreaXNetPayRockVolume. The selections are restored from the model before the
        /// MiniSim wiring, so a later build sees the restored methods.
        /// </summary>
        public AreaByNetPayViewModel(IZone zone)
        {

            Zone = zone;
            // Unit options come from the active prospect's configuration, or from
            // ProspectUnitsModel.Default when there is no active prospect or it has no config.
            // _BuildMiniSim reads its unit abbreviations from these options.
            Zone.Volume.AreaXNetPayRockVolume.GlobalOptions = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active?.Config?.ProspectUnits ?? ProspectUnitsModel.Default;

            // Restores the selection from the model's stored method. The setter writes the same
            // method back and builds the option view model. If no item matches, the selection
            // stays null and no view model is made.
            SelectedAreaMethod = AreaMethodsList.FirstOrDefault(x => (AreaMethods)x.Method == Zone.Volume.AreaXNetPayRockVolume.AreaMethod);

            // Falls back to the None entry when the model's complex trap option is not listed, so
            // the setter receives a non-null item.
            SelectedAreaOption = AreaOptions.FirstOrDefault(x => x.Option == Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option) ?? AreaOptions[0];

            // _SelectedNetPayMethod is still null at this point, so the setter skips
            // ClearCorrelations. It only writes the method and builds the option view model.
            SelectedNetPayMethod = NetPayMethodsList.FirstOrDefault(x => (NetPayMethods)x.Method == Zone.Volume.AreaXNetPayRockVolume.NetPayMethod);

            // Either a match or the fallback gives the None item, so this setter receives a
            // non-null value here and UseNumOfPayZones keeps its stored value.
            SelectedNetPayOption = NetPayOptions.FirstOrDefault(x => x.Option == Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option) ?? NetPayOptions[0];

            #region MiniSim

            // Maps every value of the model path to true. The build command is enabled once the
            // path produces a value, and this stream never disables it.
            CanBuildMiniSimViewModel =
                this.WhenAnyValue(x => x.Zone.Volume.AreaXNetPayRockVolume)
                    .Select(_ => true);

            // The command's work is buildMiniSimAsync, which constructs the simulation and its
            // view model off the UI thread.
            BuildMiniSim = ReactiveCommand.CreateFromObservable(buildMiniSimAsync, CanBuildMiniSimViewModel);

            // Each command result becomes MiniSimViewModel and raises its change notification.
            BuildMiniSim
                .ToProperty(this, x => x.MiniSimViewModel, out _MiniSimViewModel);

            // WhenAnyObservable re-subscribes whenever the MiniSim property changes, so each
            // rebuilt simulation is followed. Results are handled on the main thread scheduler
            // before the zone's values are written.
            this.WhenAnyObservable(x => x.MiniSim.IsRunningChanged)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // A run with no results leaves the zone's stored maximum and statistics
                    // unchanged.
                    if (MiniSim.Results.Count == 0) return;

                    // Any exception is swallowed. For example, Max throws when every trial's
                    // productive-area array is empty, and then MaxArea and AreaStatistics keep
                    // their previous values.
                    try
                    {
                        // Flattens every trial's productive-area array and takes the largest
                        // value. For example, arrays [0, 3] and [5] give MaxArea 5. The statistics
                        // below use only [3, 5], because values that are not above zero are
                        // dropped.
                        Zone.Volume.SimulatedMaxValues.MaxArea =
                            MiniSim.Results.Select(x => x.ProductiveAreaArray).SelectMany(i => i).Max();
                        Zone.Volume.SimulatedMaxValues.AreaStatistics = DistributionMixins.GetStatistics(
                            MiniSim.Results.Select(x => x.ProductiveAreaArray).SelectMany(i => i).Where(x => x > 0.0)
                                .ToArray());
                    }
                    catch
                    {
                        // ignored
                    }

                });
            // Runs whenever the number of charts changes, and relabels every tornado chart each
            // time, including charts relabelled earlier.
            this.WhenAnyObservable(x => x.MiniSimViewModel.ChartVMs.CountChanged)
                .Subscribe(_ =>
                {
                    foreach (var c in MiniSimViewModel.ChartVMs)
                    {
                        // The tornado axis title uses the rock-volume unit abbreviation from the
                        // zone's AvDRockVolume options, and the parent is named NRV.
                        // ShouldUpdateView is incremented after the title, parent name and note
                        // flag are set.
                        if (c.ChartType == MiniSimChartType.Tornado)
                        {
                            (c.ChartVM as TornadoChartViewModel).XAxisTitle = "Net Rock Volume (" + Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsStringAbrv + ")";
                            (c.ChartVM as TornadoChartViewModel).ParentName = "NRV";
                            (c.ChartVM as TornadoChartViewModel).IsNoteVisible = true;
                            (c.ChartVM as TornadoChartViewModel).ShouldUpdateView++;
                        }
                    }
                });

            #endregion
        }
        #endregion Constructors

        #region MonteCarlo
        /// <summary>
        /// Change notification here lets the WhenAnyValue over Zone.Volume.AreaXNetPayRockVolume
        /// see a new zone.
        /// </summary>
        public IZone Zone
        {
            get { return _Zone; }
            set { this.RaiseAndSetIfChanged(ref _Zone, value); }
        }

        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get { return _DisableProbabalisticInputsUpdate; }
            set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
        }

        public IObservable<DistributionParameterViewType> ExpandProbabilisticInputs
        {
            get { return _ExpandProbabilisticInputs; }
            set { this.RaiseAndSetIfChanged(ref _ExpandProbabilisticInputs, value); }
        }

        /// <summary>
        /// Private, but raises change notification, so the constructor's WhenAnyObservable over
        /// MiniSim.IsRunningChanged picks up each replacement made by _BuildMiniSim.
        /// </summary>
        private MiniSim<AreaXNetPayRockVolumeWrapper, AreaXNetPayRockVolumeOutputs> MiniSim
        {
            get { return _MiniSim; }
            set { this.RaiseAndSetIfChanged(ref _MiniSim, value); }
        }

        public IObservable<bool> CanBuildMiniSimViewModel { get; }

        /// <summary>
        /// P01 from the OneLine statistics of the first series whose label contains Productive
        /// Area. It returns 0 when SeriesViewModels, the matching series or its line is null.
        /// </summary>
        public double AreaP01
        {
            get
            {
                return MiniSimViewModel.SeriesViewModels?
                           .Where(x => x.Label.Contains("Productive Area"))?
                           .FirstOrDefault()?
                           .OneLine?.Statistics.P01 ?? 0;
            }
        }

        public MiniSimViewModel MiniSimViewModel => _MiniSimViewModel.Value;
        public ReactiveCommand<Unit, MiniSimViewModel> BuildMiniSim { get; }

        /// <summary>
        /// Observable.Defer delays the call to _BuildMiniSim until subscription. SubscribeOn moves
        /// that subscription, and with it the whole build, onto the task pool. Each command
        /// execution therefore builds a new simulation.
        /// </summary>
        private IObservable<MiniSimViewModel> buildMiniSimAsync()
        {
            return Observable.Defer(() => Observable.Return(_BuildMiniSim()))
                    .SubscribeOn(RxApp.TaskpoolScheduler);
        }

        /// <summary>
        /// Creates a new MiniSim for the zone, wires how each trial gets its inputs and produces
        /// its results, then builds the view model and picks chart series from the model's current
        /// methods and flags. The series set is fixed at this point, so a later method change only
        /// shows after another BuildMiniSim execution.
        /// </summary>
        private MiniSimViewModel _BuildMiniSim()
        {
            // Seeded from the zone's complex trap seed, so every build draws the same sequence of
            // chance rolls. One instance is shared by all trials through the calculation closure,
            // one draw per trial in call order.
            var complexTrapRandom = new System.Random(Zone.Random.ComplexTrapSeed);
            // Assigning the property raises its change, which re-targets the constructor's result
            // subscription to this instance.
            MiniSim = new MiniSim<AreaXNetPayRockVolumeWrapper, AreaXNetPayRockVolumeOutputs>(ZenmeTixApp.CurrentMonteCarlo.Config)
            {
                Map = () => Zone.Prospect.Distributions.Subset(DataPathHelper.To<AreaXNetPayModel>(Zone, x => x.Volume.AreaXNetPayRockVolume), "x.RockVolumeModel"),
                Variable = () => new AreaXNetPayRockVolumeWrapper
                {
                    RockVolumeModel = Zone.Volume.AreaXNetPayRockVolume.Copy()
                },
                RandomProvider = () => CreateRandomProvider(),
                DistributionFactory = ZenmeTixApp.CurrentMonteCarlo.DistributionFactory,
                CorrelationList = () => Zone.Prospect.Correlations.Subset(DataPathHelper.To<AreaXNetPayModel>(Zone, x => x.Volume.AreaXNetPayRockVolume), "x.RockVolumeModel"),
            };

            // For each trial: set the next complex trap chance roll, run the model, and capture
            // its outputs, then give the wrapper a fresh copy of the zone's model so nothing from
            // this trial carries into the next.
            MiniSim.Calculation = (wrapper, n) =>
            {
                wrapper.RockVolumeModel.ComplexTrap.ComplexTrapChanceRoll = complexTrapRandom.NextDouble();
                wrapper.RockVolumeModel.Calculate();
                var result = wrapper.DumpOutputs();
                // Must come after DumpOutputs; replacing the model first would make the outputs
                // come from the uncalculated copy.
                wrapper.RockVolumeModel = Zone.Volume.AreaXNetPayRockVolume.Copy();
                return result;
            };

            // Unit abbreviations are wrapped in brackets with a leading space and passed as each
            // series' unit label.
            var areaUnits = $" ({Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.AreaUnitsStringAbrv})";
            var depthUnits = $" ({Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnitsStringAbrv})";
            var rockvolumeUnits = $" ({Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.RockVolumeUnitsStringAbrv})";
            // Captured once for the whole series selection below. npNPAC equals the GCF method,
            // npNPAC1 LegacyGCF and npAvD AvDBasedGCF.
            bool numOfPayZones = Zone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones;
            bool directNP = Zone.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.Direct;
            bool npNPAC = Zone.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.GCF;
            bool npNPAC1 = Zone.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.LegacyGCF;
            bool npAvD = Zone.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.AvDBasedGCF;
            // The primary product flags decide only which AvD contact series are added.
            var oilonly = Zone.ProductIdentification.Products.IsPrimaryOilOnly();
            var gasonly = Zone.ProductIdentification.Products.IsPrimaryGasOnly();
            var oilngas = Zone.ProductIdentification.Products.IsPrimaryOilAndGas();
            // In millions of cubic metres, rock volumes show two decimals (N2); in other units
            // they show whole numbers (N0).
            var isSI = Zone.Prospect.Config.ProspectUnits.RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres;

            #region Expressions

            // Created from the new MiniSim before any series is registered, so each CreateSeries
            // call can bind to its results.
            var miniSimViewModel = MiniSimViewModel.Create(MiniSim);

            // Both lists are shared by reference. Every series given them joins the same tornado
            // and histogram group, whose single entry is Rock Volume.
            var tornado = new List<string> { "Rock Volume" };
            var histogram = new List<string> { "Rock Volume" };
            // labelWidth1 is used for the volume and oil-proportion series; labelWidth2 is used
            // for the detail groups.
            var labelWidth1 = 205;
            var labelWidth2 = 185;

            // Gross volumes are added only when the method is neither Direct nor GCF, which among
            // the listed methods leaves LegacyGCF and AvDBasedGCF. The same test guards the oil
            // and gas gross series below.
            if (!(Zone.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.Direct) && !(Zone.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.GCF))
            {
                // Enabled by default and plotted as a tornado child under net rock volume.
                miniSimViewModel.CreateSeries(x => x.GrossRockVolume, label: "Gross Rock Volume", unitLabel: rockvolumeUnits, isEnabled: true, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.Green,
                    CalcOrInput = "Calc",
                    NumberFormat = isSI ? "N2" : "N0",
                    LabelWidth = labelWidth1,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });
            }

            if (!(Zone.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.Direct) && !(Zone.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.GCF))
            {
                // Added but disabled by default, like the gas split below.
                miniSimViewModel.CreateSeries(x => x.GrossOilRockVolume, label: "Gross Rock Volume - Oil", unitLabel: rockvolumeUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Cross,
                    MarkerColor = EColors.DarkOrange,
                    CalcOrInput = "Calc",
                    NumberFormat = isSI ? "N2" : "N0",
                    LabelWidth = labelWidth1,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });
            }

            if (!(Zone.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.Direct) && !(Zone.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.GCF))
            {
                miniSimViewModel.CreateSeries(x => x.GrossGasRockVolume, label: "Gross Rock Volume - Gas", unitLabel: rockvolumeUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Plus,
                    MarkerColor = EColors.YellowGreen,
                    CalcOrInput = "Calc",
                    NumberFormat = isSI ? "N2" : "N0",
                    LabelWidth = labelWidth1,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });
            }

            // Net Rock Volume is always added and enabled, and it is the tornado parent; the Child
            // series in the shared group are plotted against it.
            miniSimViewModel.CreateSeries(x => x.NetRockVolume, label: "Net Rock Volume", unitLabel: rockvolumeUnits, isEnabled: true, options: new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Square,
                MarkerColor = EColors.Black,
                CalcOrInput = "Calc",
                NumberFormat = isSI ? "N2" : "N0",
                LabelWidth = labelWidth1,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Parent,
                TornadoChartGroup = tornado,
                HistogramChartGroup = histogram
            });

            // The oil and gas net volumes go into the histogram group only. PlotOnTornado.None and
            // the missing tornado group keep them off the tornado.
            miniSimViewModel.CreateSeries(x => x.NetOilRockVolume, label: "Net Rock Volume - Oil", unitLabel: rockvolumeUnits, isEnabled: false, options: new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Triangle,
                MarkerColor = EColors.DarkBlue,
                CalcOrInput = "Calc",
                NumberFormat = isSI ? "N2" : "N0",
                LabelWidth = labelWidth1,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                HistogramChartGroup = histogram
            });

            miniSimViewModel.CreateSeries(x => x.NetGasRockVolume, label: "Net Rock Volume - Gas", unitLabel: rockvolumeUnits, isEnabled: false, options: new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Diamond,
                MarkerColor = EColors.Gray,
                CalcOrInput = "Calc",
                NumberFormat = isSI ? "N2" : "N0",
                LabelWidth = labelWidth1,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                HistogramChartGroup = histogram
            });

            // Oil proportion is added for every method, tagged as an input and formatted as a
            // percentage with P01.
            miniSimViewModel.CreateSeries(x => x.OilProportion, label: "Oil Proportion", unitLabel: "(%)", isEnabled: false, options: new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Star,
                MarkerColor = EColors.Red,
                CalcOrInput = "Input",
                NumberFormat = "P01",
                LabelWidth = labelWidth1,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                TornadoChartGroup = tornado,
                HistogramChartGroup = histogram
            });

            // Closed area and percent trap fill are added only for the Calculated area method;
            // both share the Area Detail group.
            if (Zone.Volume.AreaXNetPayRockVolume.AreaMethod == AreaMethods.Calculated)
            {
                miniSimViewModel.CreateSeries(x => x.ClosedAreaArray, label: "Closed Area", unitLabel: areaUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.Chocolate,
                    CalcOrInput = "Input",
                    NumberFormat = "N2",
                    GroupName = "Area Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = histogram
                });
            }

            if (Zone.Volume.AreaXNetPayRockVolume.AreaMethod == AreaMethods.Calculated)
            {
                miniSimViewModel.CreateSeries(x => x.PercentTrapFillArray, label: "Percent Trap Fill", unitLabel: "(%)", isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Plus,
                    MarkerColor = EColors.Purple,
                    CalcOrInput = "Input",
                    GroupName = "Area Detail",
                    NumberFormat = "P01",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = histogram
                });
            }

            // Productive area is added for both area methods. GetParamType tags it Input for
            // Direct and Calc otherwise.
            miniSimViewModel.CreateSeries(x => x.ProductiveAreaArray, label: "Productive Area", unitLabel: areaUnits, isEnabled: false, options: new MiniSimSeriesOptions()
            {
                MarkerType = MarkerType.Circle,
                MarkerColor = EColors.Red,
                CalcOrInput = GetParamType("Productive Area"),
                NumberFormat = "N2",
                GroupName = "Area Detail",
                LabelWidth = labelWidth2,
                TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                TornadoChartGroup = tornado,
                HistogramChartGroup = histogram
            });

            // GCF branch. GetParamType returns Calc for net pay here because the method is not
            // Direct, and Input for the factor because the method is not AvDBasedGCF.
            if (npNPAC)
            {
                // The pay-zone count and each Aggregate series are added only when
                // UseNumOfPayZones was set at the time this build ran.
                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.NumOfPayZones, label: "Number of Pay Zones", unitLabel: string.Empty, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.DarkSeaGreen,
                        CalcOrInput = "Input",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }

                miniSimViewModel.CreateSeries(x => x.AvgNetThicknessArray, label: "Avg Net Thickness", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.Maroon,
                    CalcOrInput = "Input",
                    NumberFormat = "N2",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.AverageNetThicknessAggregate, label: "Avg Net Thickness Aggregate", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.DarkGray,
                        CalcOrInput = "Calc",
                        NumberFormat = "N2",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }

                // GFCArray is the simulated factor; the same series appears in each GCF-type
                // branch.
                miniSimViewModel.CreateSeries(x => x.GFCArray, label: "Geo. Corr. Factor", unitLabel: "(%)", isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Diamond,
                    MarkerColor = EColors.DarkOrange,
                    CalcOrInput = GetParamType("GFC"),
                    NumberFormat = "P01",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                miniSimViewModel.CreateSeries(x => x.NetPayArray, label: "Avg Net Pay", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.BurlyWood,
                    CalcOrInput = GetParamType("Net Pay"),
                    NumberFormat = "N2",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.NetPayAggregate, label: "Avg Net Pay Aggregate", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.BurlyWood,
                        CalcOrInput = "Calc",
                        NumberFormat = "N2",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }
            }

            // LegacyGCF branch. The gross interval thickness array is labelled Gross Pay
            // Thickness, followed by the factor, average gross pay, net-to-gross and net pay
            // series.
            if (npNPAC1)
            {
                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.NumOfPayZones, label: "Number of Pay Zones", unitLabel: string.Empty, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.DarkSeaGreen,
                        CalcOrInput = "Input",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }

                miniSimViewModel.CreateSeries(x => x.GrossIntervalThicknessArray, label: "Gross Pay Thickness", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.MediumPurple,
                    CalcOrInput = "Input",
                    NumberFormat = "N2",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.GrossIntervalAggregate, label: "Gross Pay Thickness Aggregate", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.Purple,
                        CalcOrInput = "Input",
                        NumberFormat = "N2",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }

                // The factor stays Input under LegacyGCF, since GetParamType returns Calc only for
                // AvDBasedGCF.
                miniSimViewModel.CreateSeries(x => x.GFCArray, label: "Geo. Corr. Factor", unitLabel: "(%)", isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Diamond,
                    MarkerColor = EColors.DarkOrange,
                    CalcOrInput = GetParamType("GFC"),
                    NumberFormat = "P01",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                // Average gross pay is always tagged Calc and sits on the tornado as a child.
                miniSimViewModel.CreateSeries(x => x.AvgGrossPay, label: "Avg Gross Pay", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.Maroon,
                    CalcOrInput = "Calc",
                    NumberFormat = "N2",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.AvgGrossPayAggregate, label: "Avg Gross Pay Aggregate", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.Maroon,
                        CalcOrInput = "Calc",
                        NumberFormat = "N2",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = tornado,
                        HistogramChartGroup = histogram
                    });
                }

                // Net-to-gross is a sampled input in both this branch and the AvD branch.
                miniSimViewModel.CreateSeries(x => x.Net2GrossArray, label: "Net/Gross", unitLabel: "(%)", isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Square,
                    MarkerColor = EColors.IndianRed,
                    CalcOrInput = "Input",
                    NumberFormat = "P01",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                miniSimViewModel.CreateSeries(x => x.NetPayArray, label: "Avg Net Pay", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.BurlyWood,
                    CalcOrInput = GetParamType("Net Pay"),
                    NumberFormat = "N2",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.NetPayAggregate, label: "Avg Net Pay Aggregate", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.BurlyWood,
                        CalcOrInput = "Calc",
                        NumberFormat = "N2",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }
            }

            // AvDBasedGCF branch. The same gross interval array is labelled Gross Res. Thickness,
            // column height and gross pay are calculated, and depth and contact series follow in
            // their own group.
            if (npAvD)
            {
                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.NumOfPayZones, label: "Number of Pay Zones", unitLabel: string.Empty, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.DarkSeaGreen,
                        CalcOrInput = "Input",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }

                miniSimViewModel.CreateSeries(x => x.GrossIntervalThicknessArray, label: "Gross Res. Thickness", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.MediumPurple,
                    CalcOrInput = "Input",
                    NumberFormat = "N2",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.GrossIntervalAggregate, label: "Gross Res. Aggregate", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.Purple,
                        CalcOrInput = "Input",
                        NumberFormat = "N2",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }

                // Column height has no NumberFormat and stays off the tornado.
                miniSimViewModel.CreateSeries(x => x.HCColumnHeight, label: "HC Column Height", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Star,
                    MarkerColor = EColors.DodgerBlue,
                    CalcOrInput = "Calc",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = histogram
                });

                miniSimViewModel.CreateSeries(x => x.GrossPay, label: "Gross Pay", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.BurlyWood,
                    CalcOrInput = "Calc",
                    NumberFormat = "N2",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.GrossPayAggregate, label: "Gross Pay Aggregate", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.Blue,
                        CalcOrInput = "Calc",
                        NumberFormat = "N2",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = tornado,
                        HistogramChartGroup = histogram
                    });
                }

                // GetParamType returns Calc here, because this branch runs only for AvDBasedGCF.
                miniSimViewModel.CreateSeries(x => x.GFCArray, label: "Geo. Corr. Factor", unitLabel: "(%)", isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Diamond,
                    MarkerColor = EColors.DarkOrange,
                    CalcOrInput = GetParamType("GFC"),
                    NumberFormat = "P01",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                miniSimViewModel.CreateSeries(x => x.AvgGrossPay, label: "Avg Gross Pay", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.Maroon,
                    CalcOrInput = "Calc",
                    NumberFormat = "N2",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.AvgGrossPayAggregate, label: "Avg Gross Pay Aggregate", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.Gold,
                        CalcOrInput = "Calc",
                        NumberFormat = "N2",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                        TornadoChartGroup = tornado,
                        HistogramChartGroup = histogram
                    });
                }

                miniSimViewModel.CreateSeries(x => x.Net2GrossArray, label: "Net/Gross", unitLabel: "(%)", isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Square,
                    MarkerColor = EColors.IndianRed,
                    CalcOrInput = "Input",
                    NumberFormat = "P01",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                // Net pay is tagged Calc directly in this branch rather than looked up;
                // GetParamType would give the same answer for a non-Direct method.
                miniSimViewModel.CreateSeries(x => x.NetPayArray, label: "Avg Net Pay", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.BurlyWood,
                    CalcOrInput = "Calc",
                    NumberFormat = "N2",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.NetPayAggregate, label: "Avg Net Pay Aggregate", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.BurlyWood,
                        CalcOrInput = "Calc",
                        NumberFormat = "N2",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }

                // Crestal depth and maximum spill point get no NumberFormat, unlike the contact
                // series below, which use N0.
                miniSimViewModel.CreateSeries(x => x.CrestalDepthArray, label: "Crestal Depth", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.DarkSlateBlue,
                    CalcOrInput = "Input",
                    GroupName = "AvD Depths & Contacts",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = histogram
                });

                miniSimViewModel.CreateSeries(x => x.MaxSpillPointArray, label: "Maximum Spill Point", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.RoyalBlue,
                    CalcOrInput = "Input",
                    GroupName = "AvD Depths & Contacts",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                    HistogramChartGroup = histogram
                });

                // Contacts follow the primary product: oil-only gets an oil/water contact,
                // gas-only a gas/water contact, and oil-and-gas gets both the oil/water and
                // gas/oil contacts but no gas/water contact.
                if (oilngas || oilonly)
                {
                    miniSimViewModel.CreateSeries(x => x.OWContactArray, label: "Oil/Water Contact", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.SlateBlue,
                        CalcOrInput = "Calc",
                        NumberFormat = "N0",
                        GroupName = "AvD Depths & Contacts",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }

                if (gasonly)
                {
                    miniSimViewModel.CreateSeries(x => x.GWContactArray, label: "Gas/Water Contact", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Square,
                        MarkerColor = EColors.DarkBlue,
                        CalcOrInput = "Calc",
                        NumberFormat = "N0",
                        GroupName = "AvD Depths & Contacts",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }

                if (oilngas)
                {
                    miniSimViewModel.CreateSeries(x => x.GOContactArray, label: "Gas/Oil Contact", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Plus,
                        MarkerColor = EColors.BlueViolet,
                        CalcOrInput = "Calc",
                        NumberFormat = "N0",
                        GroupName = "AvD Depths & Contacts",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }
            }

            // Direct net pay branch. GetParamType returns Input for net pay, and no correction
            // factor or thickness series is added.
            if (directNP)
            {
                if (numOfPayZones)
                {
                    miniSimViewModel.CreateSeries(x => x.NumOfPayZones, label: "Number of Pay Zones", unitLabel: string.Empty, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.DarkSeaGreen,
                        CalcOrInput = "Input",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }

                miniSimViewModel.CreateSeries(x => x.NetPayArray, label: "Avg Net Pay", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerColor = EColors.BurlyWood,
                    CalcOrInput = GetParamType("Net Pay"),
                    NumberFormat = "N2",
                    GroupName = "Net Pay Detail",
                    LabelWidth = labelWidth2,
                    TornadoOption = MiniSimSeriesOptions.PlotOnTornado.Child,
                    TornadoChartGroup = tornado,
                    HistogramChartGroup = histogram
                });

                if (numOfPayZones)
                {
                    // Added only when UseNumOfPayZones was set; it is tagged Calc while the
                    // per-zone value above is an input.
                    miniSimViewModel.CreateSeries(x => x.NetPayAggregate, label: "Avg Net Pay Aggregate", unitLabel: depthUnits, isEnabled: false, options: new MiniSimSeriesOptions()
                    {
                        MarkerType = MarkerType.Circle,
                        MarkerColor = EColors.BurlyWood,
                        CalcOrInput = "Calc",
                        NumberFormat = "N2",
                        GroupName = "Net Pay Detail",
                        LabelWidth = labelWidth2,
                        TornadoOption = MiniSimSeriesOptions.PlotOnTornado.None,
                        HistogramChartGroup = histogram
                    });
                }
            }
            #endregion

            // The trial count is set on the view model before it becomes the command's result.
            miniSimViewModel.Trials = 5000;
            return miniSimViewModel;
        }

        /// <summary>
        /// Returns the CalcOrInput tag for a named parameter. It gives Calc when the model's
        /// current method derives the value, Input when it does not, and an empty string for any
        /// name outside the three cases. Example: GFC with NetPayMethods.GCF falls through to
        /// Input, while with AvDBasedGCF it returns Calc.
        /// </summary>
        public string GetParamType(string param)
        {
            string isInput = "Input";
            string isCalc = "Calc";

            // Matching is exact and case-sensitive on the three names the series code passes in.
            switch (param)
            {
                case "Net Pay":
                    // Net pay is marked as calculated whenever net pay is not entered directly.
                    if (Zone.Volume.AreaXNetPayRockVolume.NetPayMethod != NetPayMethods.Direct)
                        return isCalc;
                    break;

                case "Productive Area":
                    // Productive area is marked as calculated when the area method is not Direct.
                    if (Zone.Volume.AreaXNetPayRockVolume.AreaMethod != AreaMethods.Direct)
                        return isCalc;
                    break;

                // The factor counts as calculated only under the AvD-based method.
                case "GFC":
                    if (Zone.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.AvDBasedGCF)
                        return isCalc;
                    break;

                // Unrecognised names get no tag, rather than Input.
                default:
                    return string.Empty;
            }
            // Reached only by the three known names when their condition does not hold.
            return isInput;
        }
        /// <summary>
        /// Returns a new generator with the same fixed seed on every call, so builds with identical
        /// inputs sample the same random sequence.
        /// </summary>
        internal static System.Random CreateRandomProvider()
        {
            return new System.Random(24601);
        }
        #endregion
    }
}
