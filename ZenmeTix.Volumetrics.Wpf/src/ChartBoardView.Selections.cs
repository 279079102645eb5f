/*
 * Registers the chart board's selectable series on a view model: a list of display labels, each
 * paired with a selector that reaches a prospect's Results, a value selector and usually a unit.
 * The work happens in one generic method, addSelections, which returns the view model it was
 * given. It reads from three prospect sources: this.ViewModel.Prospect for the shared resource and
 * CO2 units, the prospect argument for rock, area and depth units, and Lookup.ActiveProspect() for
 * the CO2 zone check. Resource series come in prospect-wide and per-zone pairs. Most rock, yield
 * and reservoir series are per-zone only. The CO2 series are added only when an active zone
 * produces CO2.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Modernizer;
using ZenmeTix.Wpf.Charting;
using ZenmeTix.Wpf.Charting.DynamicCharting;
using System.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ChartBoardView.xaml
    /// </summary>
    public partial class ChartBoardView : ChartBoardViewBase
    {
        /// <summary>
        /// Registers every chartable series on the given view model and returns that same instance
        /// so the call can be chained. Units for resource series come from this.ViewModel.Prospect,
        /// while rock, area and thickness units come from the prospect argument; both must be set
        /// before the call.
        /// </summary>
        private TViewModel addSelections<TViewModel>(TViewModel viewModel, IProspect prospect)
            where TViewModel : IAddsProperties<IProspect, IZone>
        {
          // Both the name and the abbreviation are the equivalent-unit abbreviation, so the label
          // and the axis text are the same string.
          var equivUnit = new UnitOfMeasurement(this.ViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv,
            this.ViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv);
          // The full gas unit string becomes the name and its abbreviation the second value. The
          // config strings are read once here, so every gas resource series shares this one
          // instance.
          var gasUnit = new UnitOfMeasurement(this.ViewModel.Prospect.Config.ProspectUnits.GasUnitString,
            this.ViewModel.Prospect.Config.ProspectUnits.GasUnitStringAbrv);
          // Shared by Total Liquids, Primary Oil and Oil In-Place. Like gasUnit, it takes the full
          // string first and the abbreviation second, and it is built once per call.
          var liquidUnit = new UnitOfMeasurement(this.ViewModel.Prospect.Config.ProspectUnits.LiquidUnitString,
            this.ViewModel.Prospect.Config.ProspectUnits.LiquidUnitStringAbrv);
          // Condensate uses the full liquid unit string in both positions, while liquidUnit uses
          // the abbreviation for the second one. Condensate series therefore show different text
          // from other liquid series.
          var condensateUnit = new UnitOfMeasurement(this.ViewModel.Prospect.Config.ProspectUnits.LiquidUnitString,
              this.ViewModel.Prospect.Config.ProspectUnits.LiquidUnitString);
          // Format "N2" shows two decimals with group separators, so 1234.5 displays as
          // "1,234.50".
          var CO2Unit = new UnitOfMeasurement(this.ViewModel.Prospect.Config.ProspectUnits.CO2UnitsStringAbrv,
            this.ViewModel.Prospect.Config.ProspectUnits.CO2UnitsStringAbrv, format: "N2");
          // This unit is fixed and does not follow the prospect unit settings.
          var CO2UnitGas = new UnitOfMeasurement("BCF", "BCF");

          // The CO2 check looks only at active zones of Lookup.ActiveProspect(), not at the
          // prospect argument. If no active zone lists CO2 among its products, the CO2 block below
          // is skipped and the two equivalent-recoverable series get true as their last argument.
          var atLeastOneCO2Zone = Lookup.ActiveProspect()
              .Data.Zones
              .Where(x => x.IsActive)
              .Where(x => Products.HasCO2(x.ProductIdentification.Products))
              .Any();

          // Every resource label starts with this prefix, so those series sort and group under one
          // heading.
          var successCase = "Resource (Success Case)";

          ///// RESOURCES
          viewModel.AddProperty(successCase + " | HC Equivalent Recoverable", 
                pros => pros.Results,
                results => results.Resources.HCEquivalentEUR,
                    _ => equivUnit,
                    !atLeastOneCO2Zone);
          // Most labels are registered twice under the same text: once with a one-argument
          // selector for the whole prospect and once with a (results, zone) selector for one zone.
          // Keep both labels identical when renaming one of them.
          viewModel.AddProperty(successCase + " | HC Equivalent Recoverable", 
                pros => pros.Results,
                (results, zone) => results.ZoneResults[zone.Uid].Resources.HCEquivalentEUR,
                    _ => equivUnit,
                    !atLeastOneCO2Zone);
          // Series registered without the trailing flag use the default that AddProperty declares.
          viewModel.AddProperty(successCase + " | Total Liquids",
                pros => pros.Results,
                results => results.Resources.TotalLiquids,
                    u => liquidUnit);
          // The per-zone selector indexes results.ZoneResults by zone.Uid and reads Resources
          // straight off the entry, with no cast. The rock and yield series further down cast each
          // entry to ZoneResult first.
          viewModel.AddProperty(successCase + " | Total Liquids",
                pros => pros.Results,
                (results, zone) => results.ZoneResults[zone.Uid].Resources.TotalLiquids,
                    u => liquidUnit);
          // Prospect-wide total gas uses the shared gasUnit, so its text matches the other gas
          // resource series.
          viewModel.AddProperty(successCase + " | Total Gas",
                pros => pros.Results,
                results => results.Resources.TotalGas,
                    u => gasUnit);
          // Per-zone twin of Total Gas. It has the same label and unit and only swaps the selector
          // for the (results, zone) form.
          viewModel.AddProperty(successCase + " | Total Gas",
                pros => pros.Results,
                (results, zone) => results.ZoneResults[zone.Uid].Resources.TotalGas,
                    u => gasUnit);
          // The label says Primary Oil, but the value read is OilEUR. Search by property name
          // rather than label when tracing where this series comes from.
          viewModel.AddProperty(successCase + " | Primary Oil",
                pros => pros.Results,
                results => results.Resources.OilEUR,
                    u => liquidUnit);
          // Per-zone Primary Oil reads OilEUR from the zone's own Resources rather than from the
          // prospect-wide Resources.
          viewModel.AddProperty(successCase + " | Primary Oil",
                pros => pros.Results,
                (results, zone) => results.ZoneResults[zone.Uid].Resources.OilEUR,
                    u => liquidUnit);
          // Raw Non-Associated Gas maps to RecoverableRawGasEUR. The sales series below reads a
          // property without the EUR suffix.
          viewModel.AddProperty(successCase + " | Raw Non-Associated Gas", 
                pros => pros.Results,
                results => results.Resources.RecoverableRawGasEUR,
                    u => gasUnit);
          // Per-zone raw gas keeps gasUnit, so the prospect-wide and zone series show the same
          // unit text.
          viewModel.AddProperty(successCase + " | Raw Non-Associated Gas",
                pros => pros.Results,
                (results, zone) => results.ZoneResults[zone.Uid].Resources.RecoverableRawGasEUR,
                    u => gasUnit);
          // Sales Non-Associated Gas reads RecoverableSalesGas, which is a separate property from
          // the raw EUR value above, not derived from it here.
          viewModel.AddProperty(successCase + " | Sales Non-Associated Gas", 
                pros => pros.Results,
                results => results.Resources.RecoverableSalesGas,
                    u => gasUnit);
          // Per-zone sales gas. It is registered right after its prospect-wide twin, following the
          // pairing pattern used across the resource block.
          viewModel.AddProperty(successCase + " | Sales Non-Associated Gas",
                pros => pros.Results,
                (results, zone) => results.ZoneResults[zone.Uid].Resources.RecoverableSalesGas,
                    u => gasUnit);
          // Solution Gas charts SolutionGasSalesCalculated, a sales figure, under a label that
          // does not say sales.
          viewModel.AddProperty(successCase + " | Solution Gas", 
                pros => pros.Results, 
                results => results.Resources.SolutionGasSalesCalculated,
                    u => gasUnit);
          // Per-zone Solution Gas reads the same Calculated property from the zone's Resources.
          viewModel.AddProperty(successCase + " | Solution Gas", 
                pros => pros.Results, 
                (results, zone) => results.ZoneResults[zone.Uid].Resources.SolutionGasSalesCalculated,
                    u => gasUnit);
          // Both condensate pairs use condensateUnit instead of liquidUnit, so their unit text is
          // the full liquid string even where liquid series show the abbreviation.
          viewModel.AddProperty(successCase + " | Condensate (from Solution Gas)", 
                pros => pros.Results,
                results => results.Resources.CondensateFromSolutionGasCalculated,
                    u => condensateUnit);
          // Per-zone condensate from solution gas. Unit and label match its prospect-wide twin.
          viewModel.AddProperty(successCase + " | Condensate (from Solution Gas)",
                pros => pros.Results,
                (results, zone) => results.ZoneResults[zone.Uid].Resources.CondensateFromSolutionGasCalculated,
                    u => condensateUnit);
          // The Non-Associated label maps to CondensateFromRawGasCalculated, tying it to the raw
          // gas series rather than to sales gas.
          viewModel.AddProperty(successCase + " | Condensate (from Non-Associated Gas)", 
                pros => pros.Results,
                results => results.Resources.CondensateFromRawGasCalculated,
                    u => condensateUnit);
          // Per-zone condensate from raw gas, with the same condensateUnit.
          viewModel.AddProperty(successCase + " | Condensate (from Non-Associated Gas)",
                pros => pros.Results,
                (results, zone) => results.ZoneResults[zone.Uid].Resources.CondensateFromRawGasCalculated,
                    u => condensateUnit);
          // In-place oil reads InPlaceOilEUR and uses liquidUnit, the same unit as the recoverable
          // oil series.
          viewModel.AddProperty(successCase + " | Oil In-Place", 
                pros => pros.Results,
                results => results.Resources.InPlaceOilEUR,
                    u => liquidUnit);
          // Per-zone in-place oil.
          viewModel.AddProperty(successCase + " | Oil In-Place",
                pros => pros.Results,
                (results, zone) => results.ZoneResults[zone.Uid].Resources.InPlaceOilEUR,
                    u => liquidUnit);
          // Gas In-Place reads InPlaceGasRawEUR, the raw figure, and shares gasUnit with the
          // recoverable gas series.
          viewModel.AddProperty(successCase + " | Gas In-Place", 
                pros => pros.Results,
                results => results.Resources.InPlaceGasRawEUR,
                    u => gasUnit);
          // Last resource pair. After this, the only prospect-wide selector before the CO2 block
          // is the Net Rock Volume one; the other series are per-zone only.
          viewModel.AddProperty(successCase + " | Gas In-Place",
                pros => pros.Results,
                (results, zone) => results.ZoneResults[zone.Uid].Resources.InPlaceGasRawEUR,
                    u => gasUnit);

          ///// ROCK
          // Volume
          viewModel.AddProperty("Rock Volume | Gross Rock Volume", 
            pros => pros.Results,
            (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).Resources.GrossRockVolume,
                u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString,
                    type: UnitOfMeasurementType.Volume), false);
          // Each series builds a new UnitOfMeasurement from the prospect argument each time the
          // unit delegate runs, so unit changes in that config are picked up.
          viewModel.AddProperty("Rock Volume | Gross Rock Volume (Oil)", 
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).Resources.GrossOilRockVolume,
                    u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // Gross gas rock volume, like the gross and oil variants above it, is registered only in
          // the per-zone form. No prospect-wide gross volume series exists.
          viewModel.AddProperty("Rock Volume | Gross Rock Volume (Gas)", 
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).Resources.GrossGasRockVolume,
                    u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // The net rock volume pair is the only one registered with isSelectedByDefault: true, and
          // it is registered per zone first, then per prospect.
          viewModel.AddProperty("Rock Volume | Net Rock Volume",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).Resources.NetRockVolume,
                    u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString,
                        type: UnitOfMeasurementType.Volume), isSelectedByDefault: true);
          // The prospect-wide twin reads results.Resources.NetRockVolume directly, with no
          // ZoneResult cast. It builds its unit from the same prospect argument as the per-zone
          // version.
          viewModel.AddProperty("Rock Volume | Net Rock Volume", 
                pros => pros.Results,
                results => results.Resources.NetRockVolume,
                    u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString,
                        type: UnitOfMeasurementType.Volume), isSelectedByDefault: true);
          // Net oil rock volume is per-zone only and reads NetOilRockVolume from the casted zone's
          // Resources.
          viewModel.AddProperty("Rock Volume | Net Rock Volume (Oil)", 
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).Resources.NetOilRockVolume,
                    u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // Net gas rock volume is per-zone only. It uses the same rock volume unit text as every
          // other volume series in this block.
          viewModel.AddProperty("Rock Volume | Net Rock Volume (Gas)", 
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).Resources.NetGasRockVolume,
                    u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // Format "P1" multiplies by 100, so a stored fraction of 0.257 displays as "25.7 %".
          // Values fed to these series must be fractions, not percentages.
          viewModel.AddProperty("Rock Volume | Oil Proportion",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).OilProportion,
                    u => new UnitOfMeasurement("other", "%", format: "P1", displayFormat: "{0:P1} {1}"));
          // Pore volumes are read from ZoneResult members directly, not from Resources, yet they
          // use the rock volume unit from the prospect argument.
          viewModel.AddProperty("Rock Volume | Total Pore Volume",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).TotalPoreVolume,
                    u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // Oil pore volume. It has the same cast, the same unit source and per-zone only
          // registration as Total Pore Volume.
          viewModel.AddProperty("Rock Volume | Oil Pore Volume",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).OilPoreVolume,
                    u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // Gas pore volume. It is the last of the volume series; the area series follow.
          viewModel.AddProperty("Rock Volume | Gas Pore Volume",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasPoreVolume,
                    u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // Area
          viewModel.AddProperty("Rock Volume | Area | Productive Area",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).ProductiveArea,
                    u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.AreaUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // Closed Area shares Productive Area's unit: the name "Area", AreaUnitsString from the
          // prospect argument, and type Volume even though the value is an area.
          viewModel.AddProperty("Rock Volume | Area | Closed Area",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).ClosedArea,
                    u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.AreaUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // The unit name is an empty string here, where the other percentage units use "other".
          viewModel.AddProperty("Rock Volume | Area | Percent Fill",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).PercentFill,
                    u => new UnitOfMeasurement("", "%", format: "P1", displayFormat: "{0:P1} {1}", type: UnitOfMeasurementType.Volume));
          // Thickness
          viewModel.AddProperty("Rock Volume | Net Pay | HC Column Height", 
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).ColumnHeight,
                    u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString,
                        type: UnitOfMeasurementType.Volume), false);
          // This variant charts NegativeColumnHeight so that height can be plotted downward on a
          // y-axis with the same unit.
          viewModel.AddProperty("Rock Volume | Net Pay | HC Column Height (y-axis plotting)", 
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).NegativeColumnHeight,
                    u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString,
                        type: UnitOfMeasurementType.Volume), false);
          // Gross Thickness reads GrossInterval. The unit name is "Area" with the depth and
          // thickness unit string, the same as the other thickness series.
          viewModel.AddProperty("Rock Volume | Net Pay | Gross Thickness",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GrossInterval,
                    u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // Geometric Correction Factor is shown with format P1, so a stored 0.85 is multiplied by
          // 100 and shown as 85.0 with one decimal. The value must be stored as a fraction.
          viewModel.AddProperty("Rock Volume | Net Pay | Geometric Correction Factor",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GeometricCorrectionFactor,
                    u => new UnitOfMeasurement("other", "%", format: "P1", displayFormat: "{0:P1} {1}"));
          // Gross Pay Aggregate uses the depth and thickness unit from the prospect argument, read
          // each time the unit delegate runs.
          viewModel.AddProperty("Rock Volume | Net Pay | Gross Pay Aggregate", 
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GrossPayAggregate,
                    u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // Gross Reservoir Aggregate has the same cast, the same unit construction and per-zone
          // only registration as Gross Pay Aggregate.
          viewModel.AddProperty("Rock Volume | Net Pay | Gross Reservoir Aggregate", 
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GrossReservoirAggregate,
                    u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // NetToGross is shown as a percentage with P1, so a stored ratio of 0.6 shows as 60.0. A
          // value already in percent, such as 60, would show as 6000.0.
          viewModel.AddProperty("Rock Volume | Net Pay | Net/Gross Ratio",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).NetToGross,
                    u => new UnitOfMeasurement("other", "%", format: "P1", displayFormat: "{0:P1} {1}"));
          // Avg Net Pay ends the thickness group and uses the same depth and thickness unit as the
          // others.
          viewModel.AddProperty("Rock Volume | Net Pay | Avg Net Pay",
            pros => pros.Results,
            (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).AvgNetPay,
                u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString,
                    type: UnitOfMeasurementType.Volume));
          // Contacts
          viewModel.AddProperty("Rock Volume | Contacts | O/W Contact", 
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).OilWaterContact,
                    u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // Contact depths use DepthAndThicknessUnitsString, the same unit source as the thickness
          // series. Each contact is read from the casted ZoneResult.
          viewModel.AddProperty("Rock Volume | Contacts | G/O Contact", 
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasOilContact,
                    u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // The gas/water contact is the last contact series. The next entry, Number of Pay Zones,
          // passes no unit delegate.
          viewModel.AddProperty("Rock Volume | Contacts | G/W Contact", 
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasWaterContact,
                    u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString,
                        type: UnitOfMeasurementType.Volume));
          // Pay Zones
          viewModel.AddProperty("Rock Volume | Pay Zones | Number of Pay Zones",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).NumberOfPayZones);

          ///// HC YIELD
          viewModel.AddProperty("HC Yield | Recoverable Oil Yield", 
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).OilRecoverable,
                    u => new UnitOfMeasurement("other", "BBL/ac-ft"));
          // The yield unit labels are fixed strings, not prospect config. Changing prospect units
          // changes neither this "MCF/Acre-ft" text nor the oil "BBL/ac-ft" text.
          viewModel.AddProperty("HC Yield | Recoverable Gas Yield",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasRecoverable,
                    u => new UnitOfMeasurement("other", "MCF/Acre-ft"));
          // Oil in-place density reads OilInPlace and uses the same fixed label as Recoverable Oil
          // Yield.
          viewModel.AddProperty("HC Yield | Oil In-Place Resource Density",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).OilInPlace,
                    u => new UnitOfMeasurement("other", "BBL/ac-ft"));
          // Gas in-place density reads GasInPlace and uses the fixed "MCF/Acre-ft" label, written
          // with the same casing as Recoverable Gas Yield.
          viewModel.AddProperty("HC Yield | Gas In-Place Resource Density",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasInPlace,
                    u => new UnitOfMeasurement("other", "MCF/Acre-ft"));
          // Porosity is a fraction shown as a percentage with P1; for example, 0.21 shows as 21.0.
          viewModel.AddProperty("HC Yield | Reservoir Properties | Porosity",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).ReservoirPorosity,
                    u => new UnitOfMeasurement("other", "%", format: "P1", displayFormat: "{0:P1} {1}"));
          // HC Saturation follows the same fraction-to-percent display as Porosity.
          viewModel.AddProperty("HC Yield | Reservoir Properties | HC Saturation",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).ReservoirHCSaturation,
                    u => new UnitOfMeasurement("other", "%", format: "P1", displayFormat: "{0:P1} {1}"));
          // Water Saturation uses the same percentage unit, so its value must also be stored as a
          // fraction.
          viewModel.AddProperty("HC Yield | Reservoir Properties | Water Saturation",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).ReservoirWaterSaturation,
                    u => new UnitOfMeasurement("other", "%", format: "P1", displayFormat: "{0:P1} {1}"));
          // Oil Formation Volume Factor uses the fixed "rb/stb" label and no format, so it shows
          // with the default number formatting.
          viewModel.AddProperty("HC Yield | Volume Factor & Recovery Efficiency | Oil Formation Volume Factor",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).FormationVolumeFactor,
                    u => new UnitOfMeasurement("other", "rb/stb"));
          // The gas expansion factor is shown with the "rb/stb" label, the same as the oil
          // formation volume factor.
          viewModel.AddProperty("HC Yield | Volume Factor & Recovery Efficiency | Gas Expansion Factor",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasExpansionFactor,
                    u => new UnitOfMeasurement("other", "rb/stb"));
          // Recovery efficiencies are fractions shown through P1; a stored 0.35 shows as 35.0.
          viewModel.AddProperty("HC Yield | Volume Factor & Recovery Efficiency | Oil Recovery Efficiency",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).OilRecoveryEfficiency,
                    u => new UnitOfMeasurement("other", "%", format: "P1", displayFormat: "{0:P1} {1}"));
          // Gas Recovery Efficiency uses the same percentage unit as Oil Recovery Efficiency.
          viewModel.AddProperty("HC Yield | Volume Factor & Recovery Efficiency | Gas Recovery Efficiency",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasRecoveryEfficiency,
                    u => new UnitOfMeasurement("other", "%", format: "P1", displayFormat: "{0:P1} {1}"));
          // Fuel and flared surface loss is a fraction shown as a percentage. Both surface loss
          // series share this unit construction.
          viewModel.AddProperty("HC Yield | Volume Factor & Recovery Efficiency | Surface Loss (Fuel/Flared)",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).SurfaceLossFuelFlared,
                    u => new UnitOfMeasurement("other", "%", format: "P1", displayFormat: "{0:P1} {1}"));
          // Non-HC gas surface loss reads SurfaceLossInerts under a label that says Non-HC Gas.
          viewModel.AddProperty("HC Yield | Volume Factor & Recovery Efficiency | Surface Loss (Non-HC Gas)",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).SurfaceLossInerts,
                    u => new UnitOfMeasurement("other", "%", format: "P1", displayFormat: "{0:P1} {1}"));
          // Solution Gas GOR uses the fixed label "mcf/bbl" with no format, independent of the
          // prospect unit settings.
          viewModel.AddProperty("HC Yield | Solution Gas & Condensate | Solution Gas GOR",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).SolutionGasGOR,
                    u => new UnitOfMeasurement("other", "mcf/bbl"));
          // Solution Gas Recovery Efficiency is another fraction shown with P1, like the other
          // efficiencies.
          viewModel.AddProperty("HC Yield | Solution Gas & Condensate | Solution Gas Recovery Efficiency",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).SolutionGasRecoveryEfficiency,
                    u => new UnitOfMeasurement("other", "%", format: "P1", displayFormat: "{0:P1} {1}"));
          // N1 rounds to one decimal and adds group separators, so 1234.56 shows as 1,234.6
          // followed by YieldUnitString_Cond from the prospect argument. This is the only yield
          // unit taken from config.
          viewModel.AddProperty("HC Yield | Solution Gas & Condensate | Condensate (from Sol'n Gas) Yield",
                pros => pros.Results,
                (results, zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).CondensateFromSolutionGas,
                    u => new UnitOfMeasurement("other", prospect.Config.ProspectUnits.YieldUnitString_Cond, format: "N1", displayFormat: "{0:N1} {1}"));

          ///// CO2
          if (atLeastOneCO2Zone)
          {
            // The mass capacity series pass atLeastOneCO2Zone, which is always true inside this
            // block. The gas volume series pass nothing, so they use the default.
            viewModel.AddProperty("CO₂ | Total CO₂ Mass Storage Capacity",
                pros => pros.Results,
                results => results.Resources.CO2StorageCapacity,
                    _ => CO2Unit, atLeastOneCO2Zone);
            // Per-zone CO2 mass capacity. Like its prospect-wide twin, it reads Resources through
            // the uncast zone entry and uses the N2-formatted CO2Unit.
            viewModel.AddProperty("CO₂ | Total CO₂ Mass Storage Capacity",
                pros => pros.Results,
                (results, zone) => results.ZoneResults[zone.Uid].Resources.CO2StorageCapacity,
                    _ => CO2Unit, atLeastOneCO2Zone);
            // Gas volume storage capacity uses CO2UnitGas, a fixed "BCF" unit, rather than a unit
            // from the prospect config.
            viewModel.AddProperty("CO₂ | Total CO₂ Gas Volume Storage Capacity",
                pros => pros.Results,
                results => results.Resources.CO2StorageCapacityGas,
                    _ => CO2UnitGas);
            // Last per-zone CO2 series. When no active zone produces CO2, none of these four
            // series are registered, and charts cannot select them.
            viewModel.AddProperty("CO₂ | Total CO₂ Gas Volume Storage Capacity",
                pros => pros.Results,
                (results, zone) => results.ZoneResults[zone.Uid].Resources.CO2StorageCapacityGas,
                    _ => CO2UnitGas);
          };

          // Returns the instance that was passed in, now holding all registered series.
          return viewModel;
        }
    }
}
