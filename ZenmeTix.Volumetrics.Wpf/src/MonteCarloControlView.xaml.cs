/*
 * Code-behind for a WPF view that prepares and tracks a Monte Carlo run for the active prospect.
 * On activation it wires a simulation runner to the prospect's distributions, feeds the runner's
 * trials into a chance calculator, and drives a progress bar while zone combinations are built.
 * When the active prospect changes, the old runner view model is disposed and a new one is created
 * that samples only active zones. Select-all/none buttons flip IsActive on stratigraphic levels,
 * segments, wells and pwells, then SetEntityInfo recounts them. HTML callouts summarise the chance
 * dependence mode, thresholds and conversion factors, and the results command closes the hosting
 * window.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Extensions;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;
using System.Windows;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using System.Windows.Controls;
using System.Windows.Documents;
using Humanizer;
using System.Windows.Navigation;
using System.Diagnostics;
using Microsoft.AppCenter;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <summary>
    /// Interaction logic for MonteCarloControlView.xaml
    /// </summary>
    public partial class MonteCarloControlView : MonteCarloControlViewBase
    {
        /// <summary>
        /// Each tip is a list of inlines: a text run, optionally followed by a clickable hyperlink
        /// built by getMessage.
        /// </summary>
        private List<List<Inline>> TipMessages = new List<List<Inline>>();

        public MonteCarloControlView()
        {
            this.InitializeComponent();

            // ParentWindow is only known once the control is in the visual tree, so it is captured
            // on Loaded rather than here.
            this.Loaded += MonteCarloControlView_Loaded;

            // The view model is created before WhenActivated, so the activation block below can
            // read ViewModel.MainVM and ViewModel.Prospect directly.
            this.ViewModel = new MonteCarloControlViewModel();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Turns a data path into a label by dropping the root prefix and its separator
                // (Root.Length + 1 characters), turning dots into spaces, and replacing the
                // brace-formatted zone GUID with the zone's name. If the zone lookup yields null,
                // String.Replace with a null value removes the GUID text entirely.
                this.SimulationRunner.DataPathPrettifier = dataPath =>
                {
                    Guid zoneId = DataPathHelper.GetZoneId(dataPath);

                    string zoneName = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones[zoneId]?.Name;

                    return dataPath
                        .Remove(0, DataPathHelper.Root.Length + 1)
                        .Replace('.', ' ')
                        .Replace(zoneId.ToString("B"), zoneName);
                };

                // Do runs before Select for each emission, so the previous runner view model is
                // disposed before its replacement is built and bound. The seed label reads
                // Prospects.Active rather than the emitted prospect.
                ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.ActiveChanged
                    .Do(_ =>
                    {
                        this.SimulationRunner?.ViewModel?.Dispose();

                        this.SimulationRunner.FixedVsRandomLabel.Text = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.DistributionSettings.RandomNumberSequenceOption == RandomNumberSequenceGenerationOptions.UseFixedSequence ? "Fixed Seed" : "Random Seed";
                    })
                    .Select(
                        prospect => new SimulationRunnerViewModel(
                            simulator: null,
                            map: prospect.Distributions,
                            config: prospect.Config
                        )
                        {
                            ShouldSamplePredicate = mapping =>
                            {
                                // A mapping is sampled only when its property path resolves to a
                                // zone ID whose entry in Books exists and is active; a missing
                                // entry gives null, so the predicate returns false.
                                var id = DataPathHelper.GetZoneId(mapping.Property);

                                var zone = prospect.Data.Books[id];

                                return zone?.IsActive ?? false;
                            },
                        })
                    .BindTo(this, x => x.SimulationRunner.ViewModel)
                    .DisposeWith(disposables);


                this.BindCommand(ViewModel,
                        vm => vm.MainVM.OpenCurrentResults,
                        view => view.OpenResultsButton
                    )
                    .DisposeWith(disposables);

                // Runs OpenCurrentResults once, the first time its CanExecute turns true;
                // FirstAsync completes the chain afterwards, so later CanExecute changes do not
                // invoke it again.
                this
                    .WhenAnyObservable(x => x.ViewModel.MainVM.OpenCurrentResults.CanExecute)
                    .WhereTrue()
                    .FirstAsync()
                    .ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.MainVM.OpenCurrentResults)
                    .DisposeWith(disposables);

                // Every execution of OpenCurrentResults, whether automatic or from the button,
                // closes the window hosting this view.
                this.WhenAnyObservable(x => x.ViewModel.MainVM.OpenCurrentResults)
                    .Do(_ =>
                    {
                        Window.GetWindow(this).Close();
                    })
                    .Subscribe()
                    .DisposeWith(disposables);

                // A one-time check at activation that can only switch correlations off on the
                // runner; it never sets them back on.
                if (!ViewModel.MainVM.CorrelationsAreEnabled)
                {
                    this.SimulationRunner.ViewModel.CorrelationsAreEnabled = false;
                }

                this
                    .OneWayBind(
                        this.ViewModel,
                        vm => vm.MainVM.CorrelationsAreEnabled,
                        v => v.SimulationRunner.CorrelationsArea.Visibility,
                            a => a ? Visibility.Visible : Visibility.Collapsed
                    )
                    .DisposeWith(disposables);


                // Each new trial set is pushed into the chance calculator before its analytic Pg
                // is read, so the percentage text reflects the current trials. The "P0" format
                // shows a whole percentage, for example 0.456 becomes 46%.
                this.WhenAnyValue(x => x.SimulationRunner.ViewModel.Trials)
                    .Subscribe(trials =>
                    {
                        ViewModel.ChanceCalculator.UpdateTrialList(trials);
                        this.ProspectAggregateChanceOfSuccess.Text = ViewModel.ChanceCalculator.AnalyticPg.ToString("P0");
                        int zero = 0;
                        // Adds one combination when at least one pure-success zone exists. For
                        // example, 7 combinations without shared failure and 2 pure-success zones
                        // display 8, matching the "1" shown in TotalSuccessCaseCombinations.
                        if (ViewModel.PureSuccessZonesCount == 0) { zero = 0; } else { zero = 1; }
                        SumOfCombinations.Text = (ViewModel.ChanceCalculator.NumberOfCombinationsWithoutSharedFailure + zero).ToString();
                    })
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.PureSuccessZonesCount,
                    v => v.PureSuccessZones.Text,
                        y => y.ToString("N0")
                    )
                    .DisposeWith(disposables);

                // Shows "1" whenever any pure-success zone exists and "0" otherwise, regardless of
                // how many there are.
                this.OneWayBind(ViewModel,
                    vm => vm.PureSuccessZonesCount,
                    v => v.TotalSuccessCaseCombinations.Text,
                        a => a == 0 ? ("0") : ("1")
                    )
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.DiceyZonesCount,
                    v => v.DiceyZones.Text,
                        y => y.ToString("N0")
                    )
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ChanceCalculator.NumberOfCombinationsWithoutSharedFailure,
                    v => v.TotalCombinations.Text,
                        y => y.ToString("N0")
                    )
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ChanceCalculator.NumberOfCombinationsWithoutSharedFailure,
                    v => v.ZoneComboTotal.Text,
                        y => y.ToString("N0")
                    )
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.CurrentZoneComboNumber,
                    v => v.ZoneComboCompleted.Text,
                        y => y.ToString("N0")
                    )
                    .DisposeWith(disposables);

                // Progress is the completed combination count over the total, scaled to 0-100; for
                // example, 3 of 12 gives 25.
                this.WhenAnyValue(x => x.ViewModel.CurrentZoneComboNumber)
                        .Subscribe(c =>
                        {
                            double combosToCalculate = ViewModel.NumberOfZonesCombosToCalculate;
                            // With no combinations to calculate, the division would produce NaN or
                            // infinity, so the bar is left unchanged.
                            if (combosToCalculate == 0) return;
                            ProgressBar.Value = (ViewModel.CurrentZoneComboNumber / combosToCalculate) * 100;
                            // Once the last zone combination is done, the bar switches to
                            // indeterminate for the custom aggregate stage, which reports no
                            // count.
                            if (c == ViewModel.NumberOfZonesCombosToCalculate)
                            {
                                ProgressBarMessage.Text = "Now calculating Custom Aggregate chances...";
                                ProgressBar.IsIndeterminate = true;
                            }
                        }
                    )
                        .DisposeWith(disposables);

                // ObserveOn moves the handler onto the UI thread before it touches panel
                // visibility. On initialization, the calculator is also given the runner's current
                // trials so it does not wait for the next Trials change.
                this.WhenAnyValue(x => x.ViewModel.ChanceCalculator.IsInitialized)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        if (ViewModel.ChanceCalculator.IsInitialized)
                        {
                            CanInitializeChanceCalculatorPanel.Visibility = Visibility.Collapsed;
                            SimulationControls.Visibility = Visibility.Visible;
                            ViewModel.ChanceCalculator.UpdateTrialList(this.SimulationRunner.ViewModel.Trials);
                        }
                        else
                        {
                            CanInitializeChanceCalculatorPanel.Visibility = Visibility.Visible;
                            SimulationControls.Visibility = Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposables);

                // Shows the too-many-zones notice when combinations cannot be generated. This and
                // the IsInitialized handler both set CanInitializeChanceCalculatorPanel, so
                // whichever fires last wins.
                this.WhenAnyObservable(x => x.ViewModel.CanGenerateCombos)
                    .Subscribe(canBuild =>
                    {
                        if (canBuild)
                        {
                            this.TooManyZones.Visibility = Visibility.Collapsed;
                            CanInitializeChanceCalculatorPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.TooManyZones.Visibility = Visibility.Visible;
                            CanInitializeChanceCalculatorPanel.Visibility = Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposables);

                // Builds the zone combinations once, on the first true value of CanGenerateCombos;
                // later values are ignored.
                this.WhenAnyObservable(x => x.ViewModel.CanGenerateCombos)
                        .Where(canBuild => canBuild)
                        .FirstAsync()
                        .ToUnit()
                        .InvokeCommand(this, x => x.ViewModel.BuildZoneCombos)
                        .DisposeWith(disposables);


                // The callout is set once per activation from the current prospect's dependence
                // setting; unrecognised values fall through to UNKNOWN.
                switch (ViewModel.Prospect.Data.ProspectChanceDependence)
                {
                    case ProductTypes.ChanceDependence.FullyIndependent:
                        ChanceDependenceCallout.HTML = $"Chance Dependence Setting: <b>FULLY INDEPENDENT</b>";
                        break;
                    case ProductTypes.ChanceDependence.VariableConditionalProspect:
                        ChanceDependenceCallout.HTML = $"Chance Dependence Setting: <b>VARIABLE CONDITIONAL DEPENDENCE at the PROSPECT Pg LEVEL</b>";
                        break;
                    case ProductTypes.ChanceDependence.VariableConditionalZone:
                        ChanceDependenceCallout.HTML = $"Chance Dependence Setting: <b>VARIABLE CONDITIONAL DEPENDENCE at the ZONE CHANCE COMPONENT LEVEL</b>";
                        break;
                    default:
                        ChanceDependenceCallout.HTML = $"Chance Dependence Setting: <b>UNKNOWN</b>";
                        break;
                }

                // Each select-all/none handler sets IsActive on a collection, swaps which button
                // of the pair is visible, and recounts the entity summary.
                this.SL_SelectNoneButton.Events()
                    .Click
                    .Subscribe(isSelected =>
                    {
                        foreach (var item in this.ViewModel.Prospect.Data.StratigraphicLevels)
                        {
                            item.IsActive = false;
                        }
                        SL_SelectAllButton.Visibility = Visibility.Visible;
                        SL_SelectNoneButton.Visibility = Visibility.Collapsed;
                        SetEntityInfo();
                    })
                    .DisposeWith(disposables);

                this.SL_SelectAllButton.Events()
                    .Click
                    .Subscribe(isSelected =>
                    {
                        foreach (var item in this.ViewModel.Prospect.Data.StratigraphicLevels)
                        {
                            item.IsActive = true;
                        }
                        SL_SelectNoneButton.Visibility = Visibility.Visible;
                        SL_SelectAllButton.Visibility = Visibility.Collapsed;
                        SetEntityInfo();
                    })
                    .DisposeWith(disposables);

                this.PS_SelectNoneButton.Events()
                    .Click
                    .Subscribe(isSelected =>
                    {
                        foreach (var item in this.ViewModel.Prospect.Data.ProspectSegments)
                        {
                            item.IsActive = false;
                        }
                        PS_SelectAllButton.Visibility = Visibility.Visible;
                        PS_SelectNoneButton.Visibility = Visibility.Collapsed;
                        SetEntityInfo();
                    })
                    .DisposeWith(disposables);

                this.PS_SelectAllButton.Events()
                    .Click
                    .Subscribe(isSelected =>
                    {
                        foreach (var item in this.ViewModel.Prospect.Data.ProspectSegments)
                        {
                            item.IsActive = true;
                        }
                        PS_SelectNoneButton.Visibility = Visibility.Visible;
                        PS_SelectAllButton.Visibility = Visibility.Collapsed;
                        SetEntityInfo();
                    })
                    .DisposeWith(disposables);

                // Deactivating a well also deactivates every pwell under it.
                this.W_SelectNoneButton.Events()
                    .Click
                    .Subscribe(isSelected =>
                    {
                        foreach (var item in this.ViewModel.Prospect.Data.Wells)
                        {
                            item.IsActive = false;
                            foreach (var item1 in item.Pwells)
                            {
                                item1.IsActive = false;
                            }
                        }
                        W_SelectAllButton.Visibility = Visibility.Visible;
                        W_SelectNoneButton.Visibility = Visibility.Collapsed;
                        SetEntityInfo();
                    })
                    .DisposeWith(disposables);

                this.W_SelectAllButton.Events()
                    .Click
                    .Subscribe(isSelected =>
                    {
                        foreach (var item in this.ViewModel.Prospect.Data.Wells)
                        {
                            item.IsActive = true;
                        }
                        W_SelectNoneButton.Visibility = Visibility.Visible;
                        W_SelectAllButton.Visibility = Visibility.Collapsed;
                        SetEntityInfo();
                    })
                    .DisposeWith(disposables);

                // Sets every well active while clearing all of its pwells.
                this.PW_SelectNoneButton.Events()
                    .Click
                    .Subscribe(isSelected =>
                    {
                        foreach (var item in this.ViewModel.Prospect.Data.Wells)
                        {
                            item.IsActive = true;
                            foreach (var item1 in item.Pwells)
                            {
                                item1.IsActive = false;
                            }
                        }
                        PW_SelectAllButton.Visibility = Visibility.Visible;
                        PW_SelectNoneButton.Visibility = Visibility.Collapsed;
                        SetEntityInfo();
                    })
                    .DisposeWith(disposables);

                // Activates only pwells whose zone is active and whose rock volume method is
                // neither AreaXNet nor NetRockVolume. SetEntityInfo counts pwells with this same
                // filter, so the active and total counts stay comparable.
                this.PW_SelectAllButton.Events()
                    .Click
                    .Subscribe(isSelected =>
                    {
                        foreach (var item in this.ViewModel.Prospect.Data.Wells)
                        {
                            foreach (var item1 in item.Pwells)
                            {
                                if (ViewModel.Prospect.Data.Zones[item1.ZoneGuid].Volume.RockVolumeEvaluationMethod != VolumeEvaluationMethod.AreaXNet && 
                                    ViewModel.Prospect.Data.Zones[item1.ZoneGuid].Volume.RockVolumeEvaluationMethod != VolumeEvaluationMethod.NetRockVolume && 
                                    ViewModel.Prospect.Data.Zones[item1.ZoneGuid].IsActive)
                                {
                                    item1.IsActive = true;
                                }
                            }
                        }
                        PW_SelectNoneButton.Visibility = Visibility.Visible;
                        PW_SelectAllButton.Visibility = Visibility.Collapsed;
                        SetEntityInfo();
                    })
                    .DisposeWith(disposables);

                // Runs on every non-null prospect assignment, refreshing counts, the conversion
                // factor callout and the threshold summaries.
                this.WhenAnyValue(x => x.ViewModel.Prospect)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        SetEntityInfo();
                        SetConversionFactorString();
                        string unit = ViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv;
                        ProspectThresholdStatus.HTML = ViewModel.Prospect.Config.ProspectThreshold.IsActive ? "<b>ON</b> at <b>" + ViewModel.Prospect.Config.ProspectThreshold.MMBOE_Limit + "</b> " + unit : "OFF";
                        String msg = String.Empty;
                        // The zone threshold message says "the same value" only when exactly one
                        // distinct limit exists across all zones. With no zones, the distinct
                        // count is 0, so it says "seperate values".
                        if (ViewModel.Prospect.Data.Zones.Select(x => x.ZoneThreshold.MMBOE_Limit).Distinct().Count() == 1) msg = "the same value"; else msg = "seperate values";
                        ZonesThresholdStatus.HTML = ViewModel.Prospect.Data.Zones.Any(x => x.ZoneThreshold.IsActive) ? "<b>ON</b> with " + msg + " for each Zone" : "OFF" ;
                    })
                    .DisposeWith(disposables);

                // Recounts entities when the parent window's IsFocused value is reported to
                // change. Until Loaded sets ParentWindow, the chain has no window to observe.
                this.WhenAnyValue(x => x.ParentWindow.IsFocused)
                        .Subscribe(_ =>
                        {
                            SetEntityInfo();
                        })
                        .DisposeWith(disposables);

            });


        }

        private void MonteCarloControlView_Loaded(object sender, RoutedEventArgs e)
        {
            ParentWindow = Window.GetWindow(this);
        }

        /// <summary>
        /// Null until the Loaded handler runs.
        /// </summary>
        private Window ParentWindow { get; set; }

        /// <summary>
        /// UseShellExecute hands the URI to the system's default handler. Marking the event handled
        /// stops further routing of the navigation request.
        /// </summary>
        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        /// <summary>
        /// Clearing first means repeated calls rebuild the list instead of adding duplicate tips.
        /// </summary>
        private void generateMessages()
        {
            TipMessages.Clear();

            TipMessages.Add(getMessage("RoseRA has a Configuration Manager with lots of cool settings. ", "Click here to learn more!", "https://www.youtube.com/watch?v=yEFz8H03ux0"));
            TipMessages.Add(getMessage("Importing a MMRA file is simple and easy. ", "Click here to learn more! ", "https://www.youtube.com/watch?v=SXwgyr3kv-o"));
            TipMessages.Add(getMessage("ProjectRA is a fully probabilistic multi-well project resoursce and economic modeling tool. ", "Click here to learn more!", "https://www.youtube.com/watch?v=Y96HAnJ6vQg"));
            TipMessages.Add(getMessage("How not to squander billions on your next unconventional venture. ", "Click here to watch! ", "https://www.youtube.com/watch?v=XZ6jz4HqrWs"));

        }

        /// <summary>
        /// Returns the plain text, followed by a hyperlink only when link text is given; if linkText is
        /// not empty, linkUri must be a valid absolute URI or the Uri constructor throws.
        /// </summary>
        private List<Inline> getMessage(string text, string linkText = "", string linkUri = "")
        {
            List<Inline> msg = new List<Inline>();

            Inline message = new Run(text);

            // This empty hyperlink is replaced when link text is given and is otherwise never
            // added to the result.
            Hyperlink hyper = new Hyperlink();

            if (linkText != "")
            {
                hyper = new Hyperlink(new Run(linkText))
                {
                    NavigateUri = new Uri(linkUri)
                };
                hyper.RequestNavigate += hyperlink_RequestNavigate;
            }

            msg.Add(message);

            if (linkText != "")
            {
                msg.Add(hyper);
            }
            return msg;
        }
        
        /// <summary>
        /// Random.Next(0, Count) picks an index from 0 to Count - 1. If the list is empty, index 0
        /// is out of range and the indexer throws, so generateMessages must have filled the list
        /// first. The stored list itself is returned, not a copy.
        /// </summary>
        public  List<Inline> GetTipMessage()
        {
            System.Random r = new System.Random();
            var i = r.Next(0, TipMessages.Count);
            return TipMessages[i];
        }

        /// <summary>
        /// Writes active and total counts for each entity type, plus a product breakdown of active
        /// zones. It returns early while no prospect is set.
        /// </summary>
        private void SetEntityInfo()
        {
            if (ViewModel.Prospect == null) return;
            ActiveStratLevels.Text = ViewModel.Prospect.Data.StratigraphicLevels.Count(x => x.IsActive).ToString();
            ActiveProspectSegments.Text= ViewModel.Prospect.Data.ProspectSegments.Count(x => x.IsActive).ToString();
            ActiveWells.Text = ViewModel.Prospect.Data.Wells.Count(x => x.IsActive).ToString();
            int ActivePwell_, TotalPwell_;
            ActivePwell_ = 0;
            TotalPwell_ = 0;
            // Pwells count only when their zone is active and uses a rock volume method other than
            // AreaXNet or NetRockVolume; both totals and active counts use this filter. For
            // example, a well with three pwells, one in an inactive zone and one of the other two
            // active, adds 2 to the total and 1 to the active count.
            foreach (WellModel well in ViewModel.Prospect.Data.Wells)
            {
                if (well.Pwells.Count > 0)
                {
                    foreach (PwellModel pwell in well.Pwells)
                    {
                        if (ViewModel.Prospect.Data.Zones[pwell.ZoneGuid].Volume.RockVolumeEvaluationMethod != VolumeEvaluationMethod.AreaXNet && 
                            ViewModel.Prospect.Data.Zones[pwell.ZoneGuid].Volume.RockVolumeEvaluationMethod != VolumeEvaluationMethod.NetRockVolume && 
                            ViewModel.Prospect.Data.Zones[pwell.ZoneGuid].IsActive)
                        {
                            TotalPwell_++;
                            if (pwell.IsActive)
                            {
                                ActivePwell_++;
                            }
                            
                        }
                    }
                }
            }
            ActivePWells.Text = ActivePwell_.ToString();
            ActiveZones.Text = ViewModel.Prospect.Data.Zones.Count(x => x.IsActive).ToString();

            TotalStratLevels.Text = ViewModel.Prospect.Data.StratigraphicLevels.Count().ToString();
            TotalProspectSegments.Text = ViewModel.Prospect.Data.ProspectSegments.Count().ToString();
            TotalWells.Text = ViewModel.Prospect.Data.Wells.Count().ToString();
            TotalPWells.Text = TotalPwell_.ToString();
            TotalZones.Text = ViewModel.Prospect.Data.Zones.Count().ToString();

            // If any active zone has CO₂, only the CO₂ breakdown is shown; otherwise oil-only,
            // gas-only and oil-and-gas zones are counted. Active zones matching neither breakdown
            // are not counted in either.
            var actZones = ViewModel.Prospect.Data.Zones.Where(x => x.IsActive);
            if (actZones.Any(x => Products.HasCO2(x.ProductIdentification.Products)))
            {
                double ZoneWithCO2 = actZones.Count(x => Products.HasCO2(x.ProductIdentification.Products) && !Products.HasPrimaryOil(x.ProductIdentification.Products));
                double ZonesWithOil = actZones.Count(x => Products.HasCO2(x.ProductIdentification.Products) && Products.HasPrimaryOil(x.ProductIdentification.Products));

                TotalZonesProducts.Text = $"CO₂ Only = " + ZoneWithCO2 + ", CO₂ with Oil = " + ZonesWithOil;
            }
            else
            {
                double zwoil = actZones.Count(x => Products.IsPrimaryOilOnly(x.ProductIdentification.Products));
                double zwgas = actZones.Count(x => Products.IsPrimaryGasOnly(x.ProductIdentification.Products));
                double zwboth = actZones.Count(x => Products.IsPrimaryOilAndGas(x.ProductIdentification.Products));

                TotalZonesProducts.Text = $"Oil = " + zwoil + ", Gas = " + zwgas + ", Oil & Gas = " + zwboth;
            }
        }
        /// <summary>
        /// Builds the HTML for the conversion callout. Any zone with CO₂, active or not, selects
        /// the CO₂ mass-to-volume message; otherwise the gas-to-oil factor range across all zones
        /// is shown.
        /// </summary>
        private void SetConversionFactorString()
        {
            if (ViewModel.Prospect == null) return;
            string msg = "";
            bool RedText = false;
            if (ViewModel.Prospect.Data.Zones.Any(x => Products.HasCO2(x.ProductIdentification.Products)))
            {
                string cvf = ViewModel.Prospect.Config.ProspectUnits.CO2MassVolumeConversion.CO2Tons_to_Gas_ConversionFactor.ToString("N5");
                msg = $"The CO₂ Mass to Volume Conversion is <b>1 metric ton = " + cvf + " MCF (10³ ft³).</b>";

            }
            else
            {
                // Any cubic-metre gas unit is labelled "Cubic Metre Gas"; every other gas unit is
                // labelled "MCF Gas".
                string gs = ViewModel.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres ||
                    ViewModel.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres ||
                    ViewModel.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres ?
                    "Cubic Metre Gas" : "MCF Gas";
                // MBO and MMBO are labelled "Barrel Oil"; any other liquid unit is labelled "Cubic
                // Metre Oil".
                string oils = ViewModel.Prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO ||
                    ViewModel.Prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO ?
                    "Barrel Oil" : "Cubic Metre Oil";
                // Min and Max need at least one zone, since both throw on an empty sequence.
                double minimum = ViewModel.Prospect.Data.Zones.Min(x => x.GasConversionFactor);
                double maximum = ViewModel.Prospect.Data.Zones.Max(x => x.GasConversionFactor);
                string minim = minimum.ToString("N3");
                string maxim = maximum.ToString("N3");
                // The red flag is only evaluated for barrel oil units. It is set when a
                // cubic-metre gas unit has a factor above 1, or when MMCF or BCF gas has a factor
                // below 1.
                if (ViewModel.Prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO || ViewModel.Prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO)
                {
                    if (ViewModel.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres ||
                        ViewModel.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres ||
                        ViewModel.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                    {
                        if ( minimum > 1 || maximum > 1)
                        {
                            RedText = true;
                        }
                    }
                    if (ViewModel.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicF || ViewModel.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicF)
                    {
                        if (minimum < 1 || maximum < 1)
                        {
                            RedText = true;
                        }

                    }
                }

                // The comparison uses the strings rounded to three decimals. For example, 5.8001
                // and 5.8004 both format as "5.800" and produce the single-value message, not a
                // range.
                if (minim == maxim)
                {
                    if (!RedText)
                    { msg = $"The Gas to Oil Conversion Factor is set to <b>1 " + oils + " = " + minim + " " + gs + ".</b>"; }
                    else
                    { msg = $"The Gas to Oil Conversion Factor is set to <b><font color=\"#FF0000\">1 " + oils + " = " + minim + " " + gs + ".</font></b>";  }

                }
                else
                {
                    if (!RedText)
                    { msg = $"The Gas to Oil Conversion Factor ranges from <b>1 " + oils + " = " + minim + " " + gs + " to 1 " + oils + " = " + maxim + " " + gs + ".</b>";}
                    else
                    { msg = $"The Gas to Oil Conversion Factor ranges from <b><font color=\"#FF0000\">1 " + oils + " = " + minim + " " + gs + " to 1 " + oils + " = " + maxim + " " + gs + ".</font></b>"; }

                }
            }
            ConversionFactorCallout.HTML = msg;
        }
    }
}
