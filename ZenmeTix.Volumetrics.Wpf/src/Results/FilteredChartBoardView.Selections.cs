/*
 * Registers the result metrics a chart board's view model can offer for a prospect, each under a
 * pipe-delimited label and paired with a unit-of-measurement factory whose unit strings come from
 * the prospect's configured units. Resource quantities are registered twice under one label: once
 * with a selector over the prospect-wide Resources, once with a selector over the Resources of the
 * zone's entry in ZoneResults. Rock-volume, area, net-pay, contact and yield metrics are
 * registered only in the per-zone form, casting each zone entry to ZoneResult. Every registration
 * reaches its data through pros.Results, so the prospect and zone come from whoever invokes the
 * selectors, while the unit factories use the prospect passed to this method. The same view model
 * is returned so callers can keep configuring it.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    using ZenmeTix;
    using ZenmeTix.Volumetrics.Models;
    using ZenmeTix.Wpf.Charting.DynamicCharting;

    /// <summary>
    /// Interaction logic for FilteredChartBoardView.xaml
    /// </summary>
    public partial class FilteredChartBoardView : FilteredChartBoardViewBase
    {
        /// <summary>
        /// The generic parameter lets the caller get back its own concrete view model type, and the
        /// constraint needs only the AddProperty overloads used below. The four shared units read
        /// prospect.Config.ProspectUnits straight away, so a null prospect or Config throws before
        /// any property is added.
        /// </summary>
        private TViewModel addSelections<TViewModel>(TViewModel viewModel, IProspect prospect)
            where TViewModel : IAddsProperties<IProspect, IZone>
        {
            // The four shared units are built once per call and captured by the factories below,
            // so every factory that returns equivUnit hands back this same instance. The "N0"
            // specifier shows whole numbers with group separators: under en-US culture 1234567.8
            // renders as 1,234,568, and the composite string puts that number in slot {0}.
            UnitOfMeasurement equivUnit = new UnitOfMeasurement(
                prospect.Config.ProspectUnits.EquivalentUnitStringAbrv,
                prospect.Config.ProspectUnits.EquivalentUnitStringAbrv, 1D, UnitOfMeasurementType.None, "N0", "{0:N0} {1}", null);

            // gasUnit is shared by the total gas, non-associated gas, solution gas and gas
            // in-place entries at both prospect and zone level.
            UnitOfMeasurement gasUnit = new UnitOfMeasurement(
                prospect.Config.ProspectUnits.GasUnitString,
                prospect.Config.ProspectUnits.GasUnitStringAbrv, 1D, UnitOfMeasurementType.None, "N0", "{0:N0} {1}", null);

            // liquidUnit is shared by total liquids, primary oil and oil in-place.
            UnitOfMeasurement liquidUnit = new UnitOfMeasurement(
                prospect.Config.ProspectUnits.LiquidUnitString,
                prospect.Config.ProspectUnits.LiquidUnitStringAbrv, 1D, UnitOfMeasurementType.None, "N0", "{0:N0} {1}", null);

            // condensateUnit is built from the liquid unit string but is a separate instance from
            // liquidUnit, and only the two condensate entries use it.
            UnitOfMeasurement condensateUnit = new UnitOfMeasurement(
                prospect.Config.ProspectUnits.LiquidUnitString,
                prospect.Config.ProspectUnits.LiquidUnitString, 1D, UnitOfMeasurementType.None, "N0", "{0:N0} {1}", null);



            // Prefix shared by every resource label, for example "Resource (Success Case) | Total
            // Gas". The prospect-level and zone-level registration of a metric form a pair only
            // because both build exactly the same text from this prefix.
            string productPropertyName = "Resource (Success Case)";

            // First of each pair. Its one-argument selector reads the prospect-wide Resources from
            // the results. This is the only resource registration that passes the trailing true.
            viewModel.AddProperty(productPropertyName + " | HC Equivalent Recoverable", (IProspect pros) => pros.Results, r => r.Resources.HCEquivalentEUR, unit => equivUnit, true);

            // Zone counterpart with the same label. The two-argument selector indexes ZoneResults
            // by zone.Uid, so it assumes the results hold an entry for every zone it is asked
            // about.
            viewModel.AddProperty(productPropertyName + " | HC Equivalent Recoverable", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => results.ZoneResults[zone.Uid].Resources.HCEquivalentEUR, u => equivUnit);

            // Total liquids follows the same pair pattern, with both halves returning the shared
            // liquidUnit.
            viewModel.AddProperty(productPropertyName + " | Total Liquids", (IProspect pros) => pros.Results, r => r.Resources.TotalLiquids, unit => liquidUnit);

            viewModel.AddProperty(productPropertyName + " | Total Liquids", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => results.ZoneResults[zone.Uid].Resources.TotalLiquids, u => liquidUnit);


            // Total gas pair. Both halves return the captured gasUnit.
            viewModel.AddProperty(productPropertyName + " | Total Gas", (IProspect pros) => pros.Results, r => r.Resources.TotalGas, unit => gasUnit);

            viewModel.AddProperty(productPropertyName + " | Total Gas", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => results.ZoneResults[zone.Uid].Resources.TotalGas, u => gasUnit);

            // Primary oil reads OilEUR at both levels and is shown in the liquid unit.
            viewModel.AddProperty(productPropertyName + " | Primary Oil", (IProspect pros) => pros.Results, r => r.Resources.OilEUR, unit => liquidUnit);

            viewModel.AddProperty(productPropertyName + " | Primary Oil", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => results.ZoneResults[zone.Uid].Resources.OilEUR, u => liquidUnit);


            // Each unit factory ignores its argument, whether it is named unit or u, and always
            // returns the captured unit object.
            viewModel.AddProperty(productPropertyName + " | Primary Non-Associated Gas", (IProspect pros) => pros.Results, r =>
                r.Resources.RecoverableRawGasEUR, u => gasUnit);

            viewModel.AddProperty(productPropertyName + " | Primary Non-Associated Gas", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => results.ZoneResults[zone.Uid].Resources.RecoverableRawGasEUR, u => gasUnit);

            // Solution gas reads the calculated sales figure, SolutionGasSalesCalculated, rather
            // than a raw amount. This holds at both levels.
            viewModel.AddProperty(productPropertyName + " | Solution Gas", (IProspect pros) => pros.Results, r => r.Resources.SolutionGasSalesCalculated, u => gasUnit);

            viewModel.AddProperty(productPropertyName + " | Solution Gas", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => results.ZoneResults[zone.Uid].Resources.SolutionGasSalesCalculated, u => gasUnit);

            // Both condensate pairs read calculated fields and share condensateUnit.
            viewModel.AddProperty(productPropertyName + " | Condensate (from Solution Gas)", (IProspect pros) => pros.Results,
                r => r.Resources.CondensateFromSolutionGasCalculated, 
                u => condensateUnit);

            viewModel.AddProperty(productPropertyName + " | Condensate (from Solution Gas)", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => results.ZoneResults[zone.Uid].Resources.CondensateFromSolutionGasCalculated, u => condensateUnit);

            viewModel.AddProperty(productPropertyName + " | Condensate (from Non-Associated Gas)", (IProspect pros) => pros.Results, r => r.Resources.CondensateFromRawGasCalculated, u => condensateUnit);

            viewModel.AddProperty(productPropertyName + " | Condensate (from Non-Associated Gas)", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => results.ZoneResults[zone.Uid].Resources.CondensateFromRawGasCalculated, u => condensateUnit);

            // The in-place pairs read InPlaceOilEUR and InPlaceGasRawEUR, in the liquid and gas
            // units respectively.
            viewModel.AddProperty(productPropertyName + " | Oil In-Place", (IProspect pros) => pros.Results, r => r.Resources.InPlaceOilEUR, unit => liquidUnit);

            viewModel.AddProperty(productPropertyName + " | Oil In-Place", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => results.ZoneResults[zone.Uid].Resources.InPlaceOilEUR, u => liquidUnit);


            viewModel.AddProperty(productPropertyName + " | Gas In-Place", (IProspect pros) => pros.Results, r => r.Resources.InPlaceGasRawEUR, u => gasUnit);

            viewModel.AddProperty(productPropertyName + " | Gas In-Place", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => results.ZoneResults[zone.Uid].Resources.InPlaceGasRawEUR, u => gasUnit);

            // The Rock Volume section registers only per-zone selectors. Each selector casts the
            // zone entry to ZoneResult, so an entry of any other result type throws
            // InvalidCastException when the selector runs. These factories build a new
            // UnitOfMeasurement on every call and read RockVolumeUnitsString from the captured
            // prospect at that moment, not when the property is registered.
            viewModel.AddProperty("Rock Volume | Gross Rock Volume", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).Resources.GrossRockVolume,
                u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null));

            // Net rock volume passes the trailing true, as do the three pore-volume entries below.
            viewModel.AddProperty("Rock Volume | Net Rock Volume", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).Resources.NetRockVolume,
                u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null),
                true);

            viewModel.AddProperty("Rock Volume | Net Rock Volume (Oil)", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).Resources.NetOilRockVolume,
                u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null));

            viewModel.AddProperty("Rock Volume | Net Rock Volume (Gas)", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).Resources.NetGasRockVolume,
                u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null));

            // The pore volumes come straight from ZoneResult rather than from its Resources
            // object, unlike the rock volumes above.
            viewModel.AddProperty("Rock Volume | Total Pore Volume", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).TotalPoreVolume,
                u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null),
                true);

            viewModel.AddProperty("Rock Volume | Oil Pore Volume", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).OilPoreVolume,
                u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null),
                true);

            viewModel.AddProperty("Rock Volume | Gas Pore Volume", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasPoreVolume,
                u => new UnitOfMeasurement("Rock Volume", prospect.Config.ProspectUnits.RockVolumeUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null),
                true);

            /* area */

            viewModel.AddProperty("Rock Volume | Area | Productive Area", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).ProductiveArea,
                u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.AreaUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null));

            viewModel.AddProperty("Rock Volume | Area | Closed Area", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).ClosedArea,
                u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.AreaUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null));

            // Percent Fill has an empty unit name and a "%" abbreviation. "P1" multiplies by 100
            // and keeps one decimal, so a stored fraction of 0.425 renders as 42.5 percent.
            viewModel.AddProperty("Rock Volume | Area | Percent Fill", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).PercentFill,
                u => new UnitOfMeasurement(string.Empty, "%", 1D, UnitOfMeasurementType.Volume, "P1", "{0:P1} {1}", null));

            /* end area */

            /* net pay */

            viewModel.AddProperty("Rock Volume | Net Pay | HC Column Height", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).ColumnHeight,
                u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null));

            // Gross Thickness reads GrossInterval. The label and the property name differ, so look
            // up this entry by its label.
            viewModel.AddProperty("Rock Volume | Net Pay | Gross Thickness", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GrossInterval,
                u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null));

            // No unit factory is passed here, so this entry goes through the AddProperty overload
            // that takes only a label, a results selector and a value selector.
            viewModel.AddProperty("Rock Volume | Net Pay | Geometric Correction Factor", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GeometricCorrectionFactor);

            // Gross Pay reads GrossPay and uses the depth-and-thickness unit, like net pay below.
            viewModel.AddProperty("Rock Volume | Net Pay | Gross Pay", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GrossPay,
                u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null));

            // Net/Gross is shown as a percentage: a ratio of 0.6 renders under P1 as 60.0 percent.
            viewModel.AddProperty("Rock Volume | Net Pay | Net/Gross Ratio", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).NetToGross,
                u => new UnitOfMeasurement("other", "%", 1D, UnitOfMeasurementType.None, "P1", "{0:P1} {1}", null));

            // Net Pay reads AvgNetPay, which is the zone's average value, not a total.
            viewModel.AddProperty("Rock Volume | Net Pay | Net Pay", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).AvgNetPay,
                u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null));

            // The three fluid contacts are shown as whole numbers in the depth-and-thickness unit.
            viewModel.AddProperty("Rock Volume | Contacts | O/W Contact", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).OilWaterContact,
                u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null));

            viewModel.AddProperty("Rock Volume | Contacts | G/O Contact", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasOilContact,
                u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null));

            viewModel.AddProperty("Rock Volume | Contacts | G/W Contact", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasWaterContact,
                u => new UnitOfMeasurement("Area", prospect.Config.ProspectUnits.DepthAndThicknessUnitsString, 1D, UnitOfMeasurementType.Volume, "N0", "{0:N0} {1}", null));

            // The HC Yield units are literal strings rather than values from ProspectUnits, so
            // they stay the same whatever units the prospect is configured with.
            viewModel.AddProperty("HC Yield | Recoverable Oil Yield", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).OilRecoverable,
                u => new UnitOfMeasurement("other", "BBL/ac-ft", 1D, UnitOfMeasurementType.None, "N0", "{0:N0} {1}", null));

            // Recoverable gas yield and gas in-place density share the literal "MCF/Acre-ft"
            // abbreviation.
            viewModel.AddProperty("HC Yield | Recoverable Gas Yield", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasRecoverable,
                    u => new UnitOfMeasurement("other", "MCF/Acre-ft", 1D, UnitOfMeasurementType.None, "N0", "{0:N0} {1}", null));

            // Oil In-Place Resource Density reads OilInPlace from ZoneResult. The prospect-level
            // in-place quantity is registered separately, under the Resource prefix.
            viewModel.AddProperty("HC Yield | Oil In-Place Resource Density", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).OilInPlace,
                    u => new UnitOfMeasurement("other", "BBL/ac-ft", 1D, UnitOfMeasurementType.None, "N0", "{0:N0} {1}", null));

            viewModel.AddProperty("HC Yield | Gas In-Place Resource Density", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasInPlace,
                    u => new UnitOfMeasurement("other", "MCF/Acre-ft", 1D, UnitOfMeasurementType.None, "N0", "{0:N0} {1}", null));

            // Porosity and the two saturations are fractions shown with one decimal as
            // percentages; for example 0.18 becomes 18.0 percent.
            viewModel.AddProperty("HC Yield | Reservoir Properties | Porosity", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).ReservoirPorosity,
                    u => new UnitOfMeasurement("other", "%", 1D, UnitOfMeasurementType.None, "P1", "{0:P1} {1}", null));

            viewModel.AddProperty("HC Yield | Reservoir Properties | HC Saturation", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).ReservoirHCSaturation,
                    u => new UnitOfMeasurement("other", "%", 1D, UnitOfMeasurementType.None, "P1", "{0:P1} {1}", null));

            viewModel.AddProperty("HC Yield | Reservoir Properties | Water Saturation", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).ReservoirWaterSaturation,
                    u => new UnitOfMeasurement("other", "%", 1D, UnitOfMeasurementType.None, "P1", "{0:P1} {1}", null));

            // Each entry in the volume-factor group reads one ZoneResult property and fixes its
            // own literal abbreviation and format.
            viewModel.AddProperty("HC Yield | Volume Factor & Recovery Efficiency | Oil Formation Volume Factor", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).FormationVolumeFactor,
                    u => new UnitOfMeasurement("other", "rb/stb", 1D, UnitOfMeasurementType.None, "N0", "{0:N0} {1}", null));

            viewModel.AddProperty("HC Yield | Volume Factor & Recovery Efficiency | Gas Expansion Factor", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasExpansionFactor,
                    u => new UnitOfMeasurement("other", "rb/stb", 1D, UnitOfMeasurementType.None, "N0", "{0:N0} {1}", null));

            // The two recovery efficiencies are P1 percentages like the saturations above.
            viewModel.AddProperty("HC Yield | Volume Factor & Recovery Efficiency | Oil Recovery Efficiency", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).OilRecoveryEfficiency,
                    u => new UnitOfMeasurement("other", "%", 1D, UnitOfMeasurementType.None, "P1", "{0:P1} {1}", null));

            viewModel.AddProperty("HC Yield | Volume Factor & Recovery Efficiency | Gas Recovery Efficiency", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).GasRecoveryEfficiency,
                    u => new UnitOfMeasurement("other", "%", 1D, UnitOfMeasurementType.None, "P1", "{0:P1} {1}", null));

            // The surface-loss entries pass "P2" as the separate format argument, while the
            // composite string keeps "{0:P1}". Which one appears depends on how UnitOfMeasurement
            // uses each.
            viewModel.AddProperty("HC Yield | Volume Factor & Recovery Efficiency | Surface Loss (Fuel/Flared)", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).SurfaceLossFuelFlared,
                    u => new UnitOfMeasurement("other", "%", 1D, UnitOfMeasurementType.None, "P2", "{0:P1} {1}", null));

            viewModel.AddProperty("HC Yield | Volume Factor & Recovery Efficiency | Surface Loss (Non-HC Gas)", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).SurfaceLossInerts,
                    u => new UnitOfMeasurement("other", "%", 1D, UnitOfMeasurementType.None, "P2", "{0:P1} {1}", null));

            // The solution gas GOR is shown as a whole number.
            viewModel.AddProperty("HC Yield | Solution Gas & Condensate | Solution Gas GOR", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).SolutionGasGOR,
                    u => new UnitOfMeasurement("other", "mcf/bbl", 1D, UnitOfMeasurementType.None, "N0", "{0:N0} {1}", null));

            // Solution gas recovery efficiency is another P1 percentage from ZoneResult.
            viewModel.AddProperty("HC Yield | Solution Gas & Condensate | Solution Gas Recovery Efficiency", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).SolutionGasRecoveryEfficiency,
                    u => new UnitOfMeasurement("other", "%", 1D, UnitOfMeasurementType.None, "P1", "{0:P1} {1}", null));

            // "N1" keeps one decimal, so a yield of 12.34 renders as 12.3.
            viewModel.AddProperty("HC Yield | Solution Gas & Condensate | Condensate (from Sol'n Gas) Yield", (IProspect pros) => pros.Results,
                (IProspectResult results, IZone zone) => ((ZoneResult)results.ZoneResults[zone.Uid]).CondensateFromSolutionGas,
                    u => new UnitOfMeasurement("other", "mcf / bbl", 1D, UnitOfMeasurementType.None, "N1", "{0:N1} {1}", null));

            // The same instance that was passed in is returned, now carrying every registration
            // made above.
            return viewModel;
        }
    }
}
