/*
 * Builds probit chart series for one chosen well and one of its active pwells, with the user
 * picking exactly one well, one pwell and any number of result properties. The constructor fills
 * the well list and then wires reactive subscriptions. A well change rebuilds the pwell list, and
 * a pwell change or a change in the chosen properties calls RebuildProbits. Check-box changes are
 * forced to act as single selection. BuildResultPropertyItems turns a fixed catalogue of
 * properties into grouped view models with four styled variants each. RebuildProbits reads the
 * matching zone results from the updip or downdip result sets and publishes one ProbitSeries per
 * chosen variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using ZenmeTix.Volumetrics.Models;
using ZenmeTix.MonteCarlo;

using ZenmeTix.Wpf.Charting;
using ZenmeTix.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;

using OxyPlot;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Modernizer;
using System.Windows.Media;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Charts {
    public class PwellChartPropertyPickerViewModel : ReactiveObject {
        /// <summary>
        /// Source of the prospect's wells and zones and of the UpdipResources and DowndipResources
        /// sets that RebuildProbits reads; it is assigned before anything else in the constructor
        /// because every build method dereferences it.
        /// </summary>
        public ResultsViewModel ResultsVM { get; set; }

        /// <summary>
        /// Change tracking makes ItemChanged fire when a contained item raises a property change,
        /// which is how the constructor's subscriptions see check-box clicks on individual wells,
        /// pwells and property rows.
        /// </summary>
        public ReactiveList<SmallNameAndCheckboxViewModel> WellItems = new ReactiveList<SmallNameAndCheckboxViewModel>() { ChangeTrackingEnabled = true };
        public ReactiveList<SmallNameAndCheckboxViewModel> PwellItems = new ReactiveList<SmallNameAndCheckboxViewModel>() { ChangeTrackingEnabled = true };
        public ReactiveList<PwellResultPropertyItemViewModel> ResultPropertyItems = new ReactiveList<PwellResultPropertyItemViewModel>() { ChangeTrackingEnabled = true };

        /// <summary>
        /// Guid of the one well currently shown; the WellItems handler keeps it equal to the single
        /// checked well item, and each change rebuilds the pwell list.
        /// </summary>
        private Guid _SelectedWellGuid;
        public Guid SelectedWellGuid {
            get { return _SelectedWellGuid; }
            set { this.RaiseAndSetIfChanged(ref _SelectedWellGuid, value); }
        }

        /// <summary>
        /// Holds the Guid of the chosen pwell item, which BuildPwellList takes from pwell.ZoneGuid,
        /// so RebuildProbits uses it as the key into ZoneResults; Guid.Empty means nothing is
        /// chosen yet.
        /// </summary>
        private Guid _SelectedZoneGuid;
        public Guid SelectedPwellGuid {
            get { return _SelectedZoneGuid; }
            set { this.RaiseAndSetIfChanged(ref _SelectedZoneGuid, value); }
        }

        /// <summary>
        /// Flat list of the individual variants chosen across all property rows; the
        /// ResultPropertyItems handler clears and refills this same instance rather than replacing
        /// it, and RebuildProbits emits one series per entry.
        /// </summary>
        private ReactiveList<ResultPropertyItem> _SelectedResultPropertyItems = new ReactiveList<ResultPropertyItem>() { ChangeTrackingEnabled = true };
        public ReactiveList<ResultPropertyItem> SelectedResultPropertyItems {
            get { return _SelectedResultPropertyItems; }
            set { this.RaiseAndSetIfChanged(ref _SelectedResultPropertyItems, value); }
        }

        /// <summary>
        /// Output bound by the chart; RebuildProbits sets it to null and then to a freshly built
        /// list, so observers see a change on every rebuild even when the content is identical.
        /// </summary>
        private List<ProbitSeries> _ProbitSeries;
        public List<ProbitSeries> ProbitSeries {
            get { return _ProbitSeries; }
            set { this.RaiseAndSetIfChanged(ref _ProbitSeries, value); }
        }

        /// <summary>
        /// If no well passes the filter in BuildWellList, this returns before any subscription is
        /// made and before BuildResultPropertyItems runs, leaving every list empty and ProbitSeries
        /// null.
        /// </summary>
        public PwellChartPropertyPickerViewModel(ResultsViewModel rvm) {
            ResultsVM = rvm;

            BuildWellList();
            if (WellItems.Count == 0) {
                return;
            }

            // The first listed well starts checked and current, so the single-selection rule below
            // always has one selected item to work from.
            WellItems.First().IsSelected = true;
            SelectedWellGuid = WellItems.First().Guid;

            // Makes the well check boxes behave like radio buttons, using SelectedWellGuid as the
            // reference for which well is current.
            WellItems.ItemChanged
                .Where(x => x.PropertyName == "IsSelected")
                .Select(x => x.Sender)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(sender => {
                    // Unchecking the current well re-checks it, so at least one well always stays
                    // selected; the re-check raises another change that lands in the empty second
                    // branch.
                    if (SelectedWellGuid == sender.Guid && sender.IsSelected == false) {
                        sender.IsSelected = true;
                    } else if (SelectedWellGuid == sender.Guid && sender.IsSelected == true){
                    } else if(sender.IsSelected) {
                        (from x in WellItems where x.Guid == SelectedWellGuid select x).First().IsSelected = false;
                        // After the previous well is unchecked, the selection moves to the clicked
                        // well, and the SelectedWellGuid subscription then rebuilds the pwell list
                        // for it.
                        SelectedWellGuid = sender.Guid;
                    }
                });

            // WhenAnyValue emits the current value when subscribed, so this runs once during
            // construction for the first well, and again after each later change of
            // SelectedWellGuid.
            this.WhenAnyValue(x => x.SelectedWellGuid)
                .Subscribe(_ => {
                    // The list is cleared first because BuildPwellList only appends; without this,
                    // pwells of earlier wells would remain in the list.
                    PwellItems.Clear();
                    BuildPwellList();
                    // First() cannot find an empty list here, because BuildWellList only offers
                    // wells with at least one active pwell and BuildPwellList lists exactly those
                    // active pwells. The guid is set before the check box so that the item's
                    // change, when handled, already matches SelectedPwellGuid and takes the empty
                    // branch.
                    SelectedPwellGuid = PwellItems.First().Guid;
                    PwellItems.First().IsSelected = true;

                    // During construction SelectedResultPropertyItems is still empty, so this
                    // first rebuild publishes an empty series list.
                    RebuildProbits();
                });

            // Applies the same radio-button behaviour to the pwell check boxes, using
            // SelectedPwellGuid as the reference.
            PwellItems.ItemChanged
                .Where(x => x.PropertyName == "IsSelected")
                .Select(x => x.Sender)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(sender => {
                    // Ignores check-box changes until a pwell has been chosen, because the lookup
                    // of the current item below would otherwise search for Guid.Empty.
                    if (SelectedPwellGuid == Guid.Empty) {
                        return;
                    }

                    // Unchecking the current pwell re-checks it, so the chart always has one pwell
                    // to plot.
                    if (SelectedPwellGuid == sender.Guid && sender.IsSelected == false) {
                        sender.IsSelected = true;
                    } else if (SelectedPwellGuid == sender.Guid && sender.IsSelected == true) {
                    } else if (sender.IsSelected) {
                        (from x in PwellItems where x.Guid == SelectedPwellGuid select x).First().IsSelected = false;
                        // Setting the new guid also fires the SelectedPwellGuid subscription,
                        // which calls RebuildProbits itself, so the explicit call below rebuilds a
                        // second time.
                        SelectedPwellGuid = sender.Guid;

                        RebuildProbits();
                    }
                });

            // Any change of SelectedPwellGuid, including the one made inside the SelectedWellGuid
            // subscription, regenerates the chart for the new well and pwell pair.
            this.WhenAnyValue(x => x.SelectedPwellGuid)
                .Subscribe(pwellGuid => {
                    RebuildProbits();
                });

            // A row's SelectedCount change means its set of chosen variants changed. The flat list
            // is therefore rebuilt from every row with SelectedCount above zero, in the row order
            // of ResultPropertyItems. For example, a row with two chosen variants adds both of its
            // entries.
            ResultPropertyItems.ItemChanged
                .Where(x => x.PropertyName == "SelectedCount")
                .Select(x => x.Sender)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(sender => {
                    SelectedResultPropertyItems.Clear();
                    foreach (var item in (from x in ResultPropertyItems where x.SelectedCount > 0 select x)) {
                        SelectedResultPropertyItems.AddRange(item.SelectedResultPropertyItems);

                    }
                    RebuildProbits();
                });
            // Property rows are created only after all subscriptions exist, so a row that is built
            // already selected can still reach SelectedResultPropertyItems through the
            // SelectedCount handler.
            BuildResultPropertyItems();
        }

        /// <summary>
        /// Lists each active well that has at least one active pwell, in the order of the
        /// prospect's wells. It appends without clearing, so a second call would add every well
        /// again.
        /// </summary>
        public void BuildWellList() {
            foreach (var well in (from x in ResultsVM.Prospect.Data.Wells where x.IsActive
                                  where (from y in x.Pwells where y.IsActive select y).Any() select x)) {
                WellItems.Add(new SmallNameAndCheckboxViewModel(well.Name, well.Guid, well.ColorHex));
            }
        }

        /// <summary>
        /// Requires SelectedWellGuid to match a well in the prospect data, because First() throws
        /// when no well matches. Each active pwell becomes an item named and coloured after its
        /// zone and keyed by the zone's Guid. The same zone therefore carries the same Guid under
        /// different wells.
        /// </summary>
        public void BuildPwellList() {
            foreach (var pwell in (from x 
                                   in (from x in ResultsVM.Prospect.Data.Wells where x.Guid == SelectedWellGuid select x).First().Pwells where x.IsActive select x)) {
                var zone = ResultsVM.Prospect.Data.Zones[pwell.ZoneGuid];
                PwellItems.Add(new SmallNameAndCheckboxViewModel(zone.Name, pwell.ZoneGuid, zone.ColorHex));
            }
        }

        /// <summary>
        /// Units come from the active prospect's configuration at build time, so the labels reflect
        /// the unit settings in force when the picker is created.
        /// </summary>
        public void BuildResultPropertyItems() {
            var config = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config;

            var liquidToEquivalentUnitStringAbrv = config.ProspectUnits.GetEquivalentStringAbrv(config.ProspectUnits.LiquidUnit);
            var gasToEquivalentUnitStringAbrv = config.ProspectUnits.GetEquivalentStringAbrv(config.ProspectUnits.GasUnit);
            var liquidUnitStringAbrv = config.ProspectUnits.LiquidUnitStringAbrv;
            var gasUnitStringAbrv = config.ProspectUnits.GasUnitStringAbrv;
            var equivalentUnitStringAbrv = config.ProspectUnits.EquivalentUnitStringAbrv;
            var rockVolumeUnitString = config.ProspectUnits.RockVolumeUnitsString;
            var depthAndThicknessUnitsString = config.ProspectUnits.DepthAndThicknessUnitsString;
            var areaUnitsString = config.ProspectUnits.AreaUnitsString;
            var gasYieldUnit = config.ProspectUnits.YieldUnitString_GasAbrv;
            var oilYieldUnit = config.ProspectUnits.YieldUnitString_OilAbrv;
            // Both CO₂ capacity unit strings end with a closing parenthesis, and the gas-volume
            // CO₂ units are fixed as BCF rather than read from the configuration.
            var co2CapUnitsString = config.ProspectUnits.CO2UnitsStringAbrv + ")";
            var co2CapByAreaUnitsString = config.ProspectUnits.CO2UnitsStringAbrv + "/" + config.ProspectUnits.AreaUnitsStringAbrv + ")";
            var gasCo2CapByVolumeUnitsString = "BCF";
            var gasCo2CapByVolumeAreaUnitsString = "BCF/" + config.ProspectUnits.AreaUnitsStringAbrv + ")";
            var co2StorageYield = config.ProspectUnits.CO2UnitString_CO2StorageYieldStr;
            var co2Density = config.ProspectUnits.CO2UnitString_CO2DensityStr;
            var co2Units = config.ProspectUnits.CO2UnitsStringAbrv;
            var pressureUnits = config.ProspectUnits.PressureUnitStr;
            var compressibilityUnits = config.ProspectUnits.CompressibilityUnitStr;


            // Entries built with only a name have no property expression and become group headers.
            // Entries without IsResource = false cast their argument to ResourceResults, and the
            // others cast to ZoneResult. This matches RebuildProbits, which passes resource
            // objects for the first kind and the zone result itself for the second. The format
            // string ("N1", "N2", "N4" or "P1") becomes part of the chart tracker text.
            var defaultIP = new List<ResultPropertyItem> {
                new ResultPropertyItem("Resource"),
                new ResultPropertyItem("HC Equivalent Recoverable", equivalentUnitStringAbrv, x => ((ResourceResults)x).HCEquivalentEUR, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("Total Liquids", liquidUnitStringAbrv, x => ((ResourceResults)x).TotalLiquids, "N1", Colors.Green, OxyPlot.MarkerType.Diamond),
                new ResultPropertyItem("Total Gas", gasUnitStringAbrv, x => ((ResourceResults)x).TotalGas, "N1", Colors.Blue, OxyPlot.MarkerType.Square),
                new ResultPropertyItem("Primary Oil", liquidUnitStringAbrv, x => ((ResourceResults)x).OilEUR, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("Primary Non-Associated Gas", gasUnitStringAbrv, x => ((ResourceResults)x).RecoverableRawGasEUR, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("Solution Gas", gasUnitStringAbrv, x => ((ResourceResults)x).SolutionGasSalesCalculated, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("Condensate (from Solution Gas)", liquidUnitStringAbrv, x => ((ResourceResults)x).CondensateFromSolutionGasCalculated, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("Condensate (from Non-Associated Gas)", liquidUnitStringAbrv, x => ((ResourceResults)x).CondensateFromRawGasCalculated, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("Oil In-Place", liquidUnitStringAbrv, x => ((ResourceResults)x).InPlaceOilEUR, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("Gas In-Place", gasUnitStringAbrv, x => ((ResourceResults)x).InPlaceGasRawEUR, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("CO₂ Mass Storage Capacity", co2CapUnitsString, x => ((ResourceResults)x).CO2StorageCapacity, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("CO₂ Mass Storage Capacity by Area",co2CapByAreaUnitsString, x => ((ResourceResults)x).CO2StorageCapacityByArea, "N1", Colors.CadetBlue, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("CO₂ Gas Volume Storage Capacity", gasCo2CapByVolumeUnitsString, x => ((ResourceResults)x).CO2StorageCapacityGas, "N1", Colors.Violet, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("CO₂ Gas Volume Storage Capacity by Area",gasCo2CapByVolumeAreaUnitsString, x => ((ResourceResults)x).CO2StorageCapacityGasByArea, "N1", Colors.MediumPurple, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("Rock Volume"),
                new ResultPropertyItem("Gross Rock Volume", rockVolumeUnitString, x => ((ResourceResults)x).GrossRockVolume, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("Net Rock Volume", rockVolumeUnitString, x => ((ResourceResults)x).NetRockVolume, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("Net Rock Volume (Oil)", rockVolumeUnitString, x => ((ResourceResults)x).NetOilRockVolume, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("Net Rock Volume (Gas)", rockVolumeUnitString, x => ((ResourceResults)x).NetGasRockVolume, "N1", Colors.Black, OxyPlot.MarkerType.Circle),
                new ResultPropertyItem("Total Pore Volume", rockVolumeUnitString, x => ((ZoneResult)x).TotalPoreVolume, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Oil Pore Volume", rockVolumeUnitString, x => ((ZoneResult)x).OilPoreVolume, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Gas Pore Volume", rockVolumeUnitString, x => ((ZoneResult)x).GasPoreVolume, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Rock Volume - Area"),
                new ResultPropertyItem("Productive Area", areaUnitsString, x => ((ZoneResult)x).ProductiveArea, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Closed Area", areaUnitsString, x => ((ZoneResult)x).ClosedArea, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Percent Fill", "%", x => ((ZoneResult)x).PercentFill, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Rock Volume - Net Pay"),
                new ResultPropertyItem("HC Column Height", depthAndThicknessUnitsString, x => ((ZoneResult)x).ColumnHeight, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Gross Thickness", depthAndThicknessUnitsString, x => ((ZoneResult)x).GrossInterval, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Geometric Correction Factor", depthAndThicknessUnitsString, x => ((ZoneResult)x).GeometricCorrectionFactor, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Gross Pay", depthAndThicknessUnitsString, x => ((ZoneResult)x).GrossPay, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Net Thickness", depthAndThicknessUnitsString, x => ((ZoneResult)x).AverageNetThickness, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Net/Gross Ratio", "%", x => ((ZoneResult)x).NetToGross, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Net Pay", depthAndThicknessUnitsString, x => ((ZoneResult)x).AvgNetPay, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Rock Volume - Contacts"),
                new ResultPropertyItem("O/W Contact", depthAndThicknessUnitsString, x => ((ZoneResult)x).OilWaterContact, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("G/O Contact", depthAndThicknessUnitsString, x => ((ZoneResult)x).GasOilContact, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("G/W Contact", depthAndThicknessUnitsString, x => ((ZoneResult)x).GasWaterContact, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("HC Yield"),
                new ResultPropertyItem("Recoverable Oil Yield", oilYieldUnit, x => ((ZoneResult)x).OilRecoverable, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Recoverable Gas Yield", gasYieldUnit, x => ((ZoneResult)x).GasRecoverable, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Oil In-Place Resource Density", oilYieldUnit, x => ((ZoneResult)x).OilInPlace, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Gas In-Place Resource Density", gasYieldUnit, x => ((ZoneResult)x).GasInPlace, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("HC Yield - Reservoir Properties"),
                new ResultPropertyItem("Porosity", "%", x => ((ZoneResult)x).ReservoirPorosity, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("HC Saturation", "%", x => ((ZoneResult)x).ReservoirHCSaturation, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Water Saturation", "%", x => ((ZoneResult)x).ReservoirWaterSaturation, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("HC Yield - Volume Factor & RE"),
                new ResultPropertyItem("Oil Formation Volume Factor", config.ProspectUnits.YieldUnitString_FVF, x => ((ZoneResult)x).FormationVolumeFactor, "N4", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Gas Expansion Factor", config.ProspectUnits.YieldUnitString_GEF, x => ((ZoneResult)x).GasExpansionFactor, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Oil Recovery Efficiency", "%", x => ((ZoneResult)x).OilRecoveryEfficiency, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Gas Recovery Efficiency", "%", x => ((ZoneResult)x).GasRecoveryEfficiency, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Surface Loss (Fuel/Flared)", "%", x => ((ZoneResult)x).SurfaceLossFuelFlared, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Surface Loss (Non-HC Gas)", "%", x => ((ZoneResult)x).SurfaceLossInerts, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("HC Yield - Solution Gas & Condensate"),
                new ResultPropertyItem("Solution Gas GOR", gasYieldUnit, x => ((ZoneResult)x).SolutionGasGOR, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Solution Gas Recovery Efficiency", "%", x => ((ZoneResult)x).SolutionGasRecoveryEfficiency, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Condensate (from Sol'n Gas) Yield", oilYieldUnit, x => ((ZoneResult)x).CondensateFromSolutionGas, "N1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },

                new ResultPropertyItem("CO₂"),
                new ResultPropertyItem("Porosity, ɸ", "%", x => ((ZoneResult)x).CO2Porosity, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("CO₂ Density, ρCO₂", co2Density, x => ((ZoneResult)x).CO2Density, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Storage Efficiency, Es", "%", x => ((ZoneResult)x).StorageEfficiency, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Volumetric & Displacement Efficiency, EV", "%", x => ((ZoneResult)x).VolumetricAndDisplacementEfficiency, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Microscopic Displacement Efficiency, Ed", "%", x => ((ZoneResult)x).MicroscopicDisplacementEfficiency, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Vertical Displacement Efficiency, Ev", "%", x => ((ZoneResult)x).VerticalDisplacementEfficiency, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Horizontal Displacement Efficiency, Eh", "%", x => ((ZoneResult)x).HorizontalDisplacementEfficiency, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Accessibility, Ea", "%", x => ((ZoneResult)x).Accessibility, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("CO₂ Compressibility Factor, Zco₂if", compressibilityUnits, x => ((ZoneResult)x).CO2CompressibilityFactor, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Original Gas Compressibility Factor, Zgas_or", compressibilityUnits, x => ((ZoneResult)x).OriginalGasCompressibilityFactor, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Final Water Saturation, Swf", "%", x => ((ZoneResult)x).FinalWaterSaturation, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Initial Oil Saturation, Soi", "%", x => ((ZoneResult)x).InitialOilSaturation, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Oil Swelling Factor, SF", "m³/m³", x => ((ZoneResult)x).OilSwellingFactor, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Incremental Oil Recovery Efficiency, ΔRE", "%", x => ((ZoneResult)x).IncrementalOilRecoveryEfficiency, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Final Brine CO₂ Concentration, RCWf", "%", x => ((ZoneResult)x).FinalBrineCO2Concentration, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Final Oil CO₂ Concentration, RCOf", "%", x => ((ZoneResult)x).FinalOilCO2Concentration, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Final CO₂ Saturation, SCO2f", "%", x => ((ZoneResult)x).FinalCO2Saturation, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Final Oil Saturation, Sof", "%", x => ((ZoneResult)x).FinalOilSaturation, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Final Gas Saturation, Sgf", "%", x => ((ZoneResult)x).FinalGasSaturation, "P1", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Water Compressibility, Cw", compressibilityUnits, x => ((ZoneResult)x).WaterCompressibility, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Bulk Rock Compressibility, CB", compressibilityUnits, x => ((ZoneResult)x).BulkRockCompressibility, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Pore Compressibility, Cɸ", compressibilityUnits, x => ((ZoneResult)x).PoreCompressibility, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Initial Reservoir Pressure, PCO₂i", pressureUnits, x => ((ZoneResult)x).InitialReservoirPressure, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Final Reservoir Pressure, PCO₂f", pressureUnits, x => ((ZoneResult)x).FinalReservoirPressure, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("CO₂ Trapped in Pores", "kg/m³", x => ((ZoneResult)x).CO2TrappedInPores, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("CO₂ Dissolved in Oil", "kg/m³", x => ((ZoneResult)x).CO2DissolvedInOil, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("CO₂ Dissolved in Brine", "kg/m³", x => ((ZoneResult)x).CO2DissolvedInBrine, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("Total Trapped and Dissolved CO₂", "kg/m³", x => ((ZoneResult)x).TotalTrappedAndDissolvedCO2, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
                new ResultPropertyItem("CO₂ Storage Yield", co2StorageYield, x => ((ZoneResult)x).CO2StorageYield, "N2", Colors.Black, OxyPlot.MarkerType.Circle) { IsResource = false },
            };

            // Preserves catalogue order, so each header row is followed by the properties of its
            // group.
            foreach (var property in defaultIP) {
                // A null PropertyExpression marks a header; it produces a non-selectable group row
                // and no variants.
                if (property.PropertyExpression == null) {
                    ResultPropertyItems.Add(new PwellResultPropertyItemViewModel(property.Name) { IsHeader = true });

                } else {
                    // Each data property yields four variants: the property as given, downPc with
                    // DipDirection set to Down, downCom with the catalogue's dip direction but
                    // Commercial, and upCom copied from downPc and then set to Commercial. Each
                    // variant gets its own marker shape and a colour drawn at random from a hue
                    // family, so colours differ between builds.
                    var downPc = property.Copy();
                    downPc.DipDirection = DipDirection.Down;
                    downPc.MarkerColor = RandomColorGenerator.RandomColor.GetColor(RandomColorGenerator.ColorScheme.Blue, RandomColorGenerator.Luminosity.Bright);
                    downPc.MarkerShape = OxyPlot.MarkerType.Square;

                    var downCom = property.Copy();
                    downCom.GeologicOrCommercial = GeologicOrCommercial.Commercial;
                    downCom.MarkerColor = RandomColorGenerator.RandomColor.GetColor(RandomColorGenerator.ColorScheme.Green, RandomColorGenerator.Luminosity.Dark);
                    downCom.MarkerShape = OxyPlot.MarkerType.Cross;

                    // Copying from downPc rather than from the original property means upCom keeps
                    // the Down dip direction set on downPc.
                    var upCom = downPc.Copy();
                    upCom.GeologicOrCommercial = GeologicOrCommercial.Commercial;
                    upCom.MarkerColor = RandomColorGenerator.RandomColor.GetColor(RandomColorGenerator.ColorScheme.Red, RandomColorGenerator.Luminosity.Bright);
                    upCom.MarkerShape = OxyPlot.MarkerType.Star;

                    var vm = new PwellResultPropertyItemViewModel(property.Name, property, downPc, downCom, upCom);

                    // True when any zone in the prospect has a product set containing CO₂; it
                    // decides which single property starts as the default selection.
                    var prospectContainsCO2 = ResultsVM.Prospect.Data.Zones.Any(x => x.ProductIdentification.Products.HasCO2());
                    // For example, a prospect with one CO₂ zone makes CO₂ Mass Storage Capacity
                    // the default and leaves HC Equivalent Recoverable off. A prospect with no CO₂
                    // reverses the two.
                    if (property.Name == "HC Equivalent Recoverable") {
                        vm.IsDefault = !prospectContainsCO2;
                    }

                    if (property.Name == "CO₂ Mass Storage Capacity") {
                        vm.IsDefault = prospectContainsCO2;
                    }

                    ResultPropertyItems.Add(vm);
                }
            }
        }

        /// <summary>
        /// Each result set is indexed first by well Guid and then, through ZoneResults, by the
        /// pwell's zone Guid. The values for one variant are therefore one per entry in the chosen
        /// result set that has both the well and the zone. For example, 500 entries with 3 lacking
        /// the well give a 497-value series.
        /// </summary>
        public void RebuildProbits() {
            // Clearing first makes observers see an empty state before the new list arrives.
            ProbitSeries = null;
            var ProbitSeriesbuild = new List<ProbitSeries>();

            // With no pwell chosen, an empty list is published so the chart shows nothing rather
            // than keeping older series.
            if (SelectedPwellGuid == Guid.Empty) {
                ProbitSeries = ProbitSeriesbuild;
                return;
            }

            // Series are added in the order of SelectedResultPropertyItems, so chart legend order
            // follows the row order in ResultPropertyItems.
            foreach (var prop in SelectedResultPropertyItems) {

                // Get [DipDirection] Resources [AggregateResults]
                var propResults = prop.DipDirection == DipDirection.Up ? ResultsVM.UpdipResources : ResultsVM.DowndipResources;

                // Get [DipDirection] [Pwell] Results [AggregateResult]
                var dir = from x in propResults select x[SelectedWellGuid];
                // Entries lacking the selected well are dropped before indexing; entries whose
                // zone result is null are dropped in each branch below.
                var wl = from x in dir where x != null select x.ZoneResults[SelectedPwellGuid];
                double[] results;
                // Zone-level properties receive the ZoneResult itself. Resource properties receive
                // either the geologic Resources or the CommercialResources of the same zone
                // result, depending on the variant.
                if (prop.IsResource == false) {
                    results = (from x in wl where x != null select x).Select(prop.PropertyExpression).ToArray();
                } else if (prop.GeologicOrCommercial == GeologicOrCommercial.Geologic) {
                    results = (from x in wl where x != null select x.Resources).Select(prop.PropertyExpression).ToArray();
                } else if (prop.GeologicOrCommercial == GeologicOrCommercial.Commercial) {
                    results = (from x in wl where x != null select x.CommercialResources).Select(prop.PropertyExpression).ToArray();
                } else {
                    // A variant that is a resource but neither geologic nor commercial gets an
                    // array of 100 default values.
                    results = new double[100];
                }
                // The series title is the variant's FullName, and its marker colour and shape come
                // from the values set in BuildResultPropertyItems.
                var plotItem = new ProbitSeries(results, prop.FullName) {
                    MarkerColor = prop.MarkerColor.Value,
                    MarkerType = prop.MarkerShape.Value
                };
                // The tracker text appends the property's number format and unit. With "P1" and
                // "%", the string becomes "{0}\nP{4:N1} = {2:P1} %".
                plotItem.TrackerFormatString = "{0}\nP{4:N1} = {2:" + prop.NumberFormatString + "} " + prop.Unit;
                ProbitSeriesbuild.Add(plotItem);
            }
            // The complete list replaces the earlier null in one assignment, so the chart receives
            // every series in a single change.
            ProbitSeries = ProbitSeriesbuild;
        }

        /// <summary>
        /// Creates a new Random on each call and returns a shape chosen from the fixed list by the
        /// generated index.
        /// </summary>
        private MarkerType GetRandomMarker() {
            var shapes = new List<MarkerType> { MarkerType.Circle, MarkerType.Cross, MarkerType.Diamond, MarkerType.Plus, MarkerType.Square, MarkerType.Star, MarkerType.Triangle };
            var rnd = new System.Random();
            return shapes[rnd.Next(0, 6)];
        }
    }
}
