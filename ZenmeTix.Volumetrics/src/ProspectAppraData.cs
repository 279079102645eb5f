/*
 * Turns lists of Monte Carlo trial outcomes into percentile and mean summaries for a prospect
 * aggregate, and records its chances of success and chance-weighted means. SetResults reads the
 * active prospect's unit abbreviations and passes each resource stream, one list per stream,
 * through GetPValues. It appends the resulting PercentilesItem rows to ProspectAggregateResults.
 * SetProbabilitiesOfSuccess fills the probability and chance-weighted mean fields of that same
 * ResultSet. Both GetPValues and SetProbabilitiesOfSuccess read the application's distribution
 * mean setting to choose between a plain average and the ClippedMean from GetStatistics.
 */
using System;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;
using MathNet.Numerics.Statistics;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using Serilog;

namespace ZenmeTix.Volumetrics
{
    /// <summary>
    /// Holds one ResultSet that both setters write into; that state persists across calls, so rows
    /// added by SetResults accumulate rather than replace earlier ones.
    /// </summary>
    public class ProspectAppraData
    {
        /// <summary>
        /// Groups the rows SetResults produces: in-place volumes, recoverable volumes per stream,
        /// and total recoverable volumes.
        /// </summary>
        public enum ResultType
        {
            InPlace,
            Recoverable,
            TotalRecov
        }

        /// <summary>
        /// Stored on every PercentilesItem, and also chooses GetPValues' filter: GrossGeolChncWtd
        /// keeps zero-valued trials, while the other two categories drop them.
        /// </summary>
        public enum ResultCategory
        {
            GrossGeolSuccCase,
            GrossCommSuccCase,
            GrossGeolChncWtd
        }
    
        /// <summary>
        /// Serialized as a string on ResultSet.Entity; SetResults assigns ProspectAggregate.
        /// </summary>
        public enum EntityType
        {
            ProspectAggregate,
            Zone,
            ProspectSegment,
            StratigraphicLevel,
            Well

        }

        public enum ChanceOfSuccessType
        {
            Geologic,
            Commercial
        }
        
        /// <summary>
        /// One row of summary statistics for a single resource stream. The Pxx names follow the
        /// exceedance convention: Pxx holds the quantile at probability 1 - xx/100, so P90 is the
        /// low value (10th percentile) and P10 the high one. P66_7 and P33_3 use the rounded
        /// probabilities 0.333 and 0.667. Being a struct, it is copied when returned and when added
        /// to a list.
        /// </summary>
        public struct PercentilesItem
        {
            public string Name { get; set; }
            
            /// <summary>
            /// StringEnumConverter writes the enum member's name, not its number, to JSON.
            /// </summary>
            [JsonConverter(typeof(StringEnumConverter))]
            public ResultCategory Category { get; set; }
            
            [JsonConverter(typeof(StringEnumConverter))]
            public ResultType Type { get; set; }
            
            /// <summary>
            /// Unit abbreviation string chosen by SetResults for the stream.
            /// </summary>
            public string Unit { get; set; }
            
            public double P99_9 { get; set; }
            public double P99 { get; set; }
            public double P98 { get; set; }
            public double P95 { get; set; }
            public double P90 { get; set; }
            public double P85 { get; set; }
            public double P80 { get; set; }
            public double P75 { get; set; }
            public double P70 { get; set; }
            public double P66_7 { get; set; }
            public double P65 { get; set; }
            public double P60 { get; set; }
            public double P55 { get; set; }
            public double P50 { get; set; }
            public double P45 { get; set; }
            public double P40 { get; set; }
            public double P35 { get; set; }
            public double P33_3 { get; set; }
            public double P30 { get; set; }
            public double P25 { get; set; }
            public double P20 { get; set; }
            public double P15 { get; set; }
            public double P10 { get; set; }
            public double P05 { get; set; }
            public double P02 { get; set; }
            public double P01 { get; set; }
            public double P00_1 { get; set; }
            /// <summary>
            /// Mean of the same filtered values as the percentiles; it is either a plain average or
            /// a clipped mean, depending on the application setting.
            /// </summary>
            public double Mean { get; set; }
        }

        /// <summary>
        /// Computes 27 quantiles and a mean for one stream. Trials are kept only where x &gt;
        /// limit. With limit 0, only strictly positive values count, giving success-case
        /// statistics. For GrossGeolChncWtd, limit -1 keeps zeros too, so failed trials pull the
        /// percentiles down. Each quantile uses R7 linear interpolation. For example, with sorted
        /// values 1,2,3,4,5 and p = 0.1, h = (5-1)*0.1 + 1 = 1.4, which gives 1 + 0.4*(2-1) = 1.4
        /// as P90.
        /// </summary>
        public PercentilesItem GetPValues(string name, string unit, ResultCategory category, ResultType type, List<double> data)
        {
            double limit = 0;
            if (category == ResultCategory.GrossGeolChncWtd) { limit = -1; }
            var result                  = new PercentilesItem();
            var app = ZenmeTixApp.GetCurrent<App>();
            var mwsettings              = app.Config.DistributionSettings;
            var meanoption              = mwsettings.DistributionMean;
            result.Name                 = name;
            result.Category             = category;
            result.Type                 = type;
            result.Unit                 = unit;

            // Because All is true for an empty sequence, an all-zero or empty list returns an item
            // with only its labels set and every statistic left at 0.
            if (data.All(x => x == 0)) return result;

            // Each line filters and copies the data afresh with ToArray, because
            // QuantileCustomInplace reorders the array it is given. The caller's list is therefore
            // never reordered.
            result.P99_9 = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.001, QuantileDefinition.R7);
            result.P99   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.01, QuantileDefinition.R7);
            result.P98   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.02, QuantileDefinition.R7);
            result.P95   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.05, QuantileDefinition.R7);
            result.P90   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.1, QuantileDefinition.R7);
            result.P85   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.15, QuantileDefinition.R7);
            result.P80   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.2, QuantileDefinition.R7);
            result.P75   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.25, QuantileDefinition.R7);
            result.P70   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.3, QuantileDefinition.R7);
            result.P66_7 = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.333, QuantileDefinition.R7);
            result.P65   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.35, QuantileDefinition.R7);
            result.P60   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.40, QuantileDefinition.R7);
            result.P55   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.45, QuantileDefinition.R7);
            result.P50   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.5, QuantileDefinition.R7);
            result.P45   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.55, QuantileDefinition.R7);
            result.P40   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.6, QuantileDefinition.R7);
            result.P35   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.65, QuantileDefinition.R7);
            result.P33_3 = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.667, QuantileDefinition.R7);
            result.P30   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.7, QuantileDefinition.R7);
            result.P25   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.75, QuantileDefinition.R7);
            result.P20   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.8, QuantileDefinition.R7);
            result.P15   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.85, QuantileDefinition.R7);
            result.P10   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.9, QuantileDefinition.R7);
            result.P05   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.95, QuantileDefinition.R7);
            result.P02   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.98, QuantileDefinition.R7);
            result.P01   = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.99, QuantileDefinition.R7);
            result.P00_1 = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > limit).ToArray(), 0.999, QuantileDefinition.R7);

            // AverageOfAll takes the arithmetic mean; any other setting uses ClippedMean from
            // GetStatistics. Both see the same filter as the percentiles.
            if (meanoption == DistributionMeanType.AverageOfAll)
            {
                result.Mean  = data.Where(x => x > limit).Average();
            }
            else 
            {
                result.Mean  = data.Where(x => x > limit).ToArray().GetStatistics().ClippedMean;
            }

            return result;
        }

        /// <summary>
        /// Summary for one entity: success probabilities, chance-weighted means and a list of
        /// PercentilesItem rows, with Entity serialized by name.
        /// </summary>
        public class ResultSet
        {
            public string Name                                    { get; set; }
            
            [JsonConverter(typeof(StringEnumConverter))]
            public EntityType Entity                              { get; set; }
            public double ProbabilityOfGeologicSuccess            { get; set; }
            public double ProbabilityOfCommercialSuccess          { get; set; }
            public double ProbabilityOfSharedSuccess              { get; set; }
            /// <summary>
            /// Initialized empty so SetResults can Add without a null check. Nothing here clears
            /// it, so each SetResults call appends another 20 rows.
            /// </summary>
            public List<PercentilesItem> Results                  { get; set; } = new List<PercentilesItem>();
            public double ChanceWeightedMean                      { get; set; }
            public double CommercialChanceWeightedMean            { get; set; }
        }

        /// <summary>
        /// The ResultSet written by SetResults and SetProbabilitiesOfSuccess; it is created
        /// together with the instance.
        /// </summary>
        public ResultSet ProspectAggregateResults { get; set; } = new ResultSet();

        /// <summary>
        /// Summarizes 20 streams for one category, in a fixed order: seven in-place rows, seven
        /// recoverable rows and six total rows. Individual streams carry the user-selected unit
        /// abbreviations. The oil and gas equivalent rows carry the standard abbreviations from
        /// GetEquivalentStringAbrv. Calling it once per ResultCategory appends each block after the
        /// previous one, and the Category on each row tells the blocks apart.
        /// </summary>
        public void SetResults(ResultCategory category, List<ResourceResults> results)
        {
            var prospect = ZenmeTixApp.GetCurrent<App>().Prospects.Active.Config;
            var standard_liquid_units = prospect.ProspectUnits.GetEquivalentStringAbrv(prospect.ProspectUnits.LiquidUnit); // standard prospect liquid units abrv
            var standard_gas_units    = prospect.ProspectUnits.GetEquivalentStringAbrv(prospect.ProspectUnits.GasUnit);   // standard prospect gas units abrv

            var liquid_unit_index     = prospect.ProspectUnits.LiquidUnitStringAbrv; // user specified prospect liquid units abrv
            var gas_unit_index        = prospect.ProspectUnits.GasUnitStringAbrv;    // user specified prospect gas units abrv

            // Name and Entity are overwritten with the same values on every call.
            ProspectAggregateResults.Name   = "Prospect Aggregate";
            ProspectAggregateResults.Entity = EntityType.ProspectAggregate;

            ProspectAggregateResults.Results.Add(GetPValues("Oil In-Place", liquid_unit_index, category, ResultType.InPlace, results.Select(r => r.InPlaceOilEUR).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Solution Gas In-Place", gas_unit_index, category, ResultType.InPlace, results.Select(r => r.InPlaceSolutionGasEUR).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Condensate from Solution Gas In-Place", liquid_unit_index, category, ResultType.InPlace, results.Select(r => r.InPlaceCondensateFromSolutionGasEUR).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Raw Gas In-Place", gas_unit_index, category, ResultType.InPlace, results.Select(r => r.InPlaceGasRawEUR).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Condensate from Raw Gas In-Place", liquid_unit_index, category, ResultType.InPlace, results.Select(r => r.InPlaceCondensateFromRawGasEUR).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Oil In-Place Equivalent", standard_liquid_units, category, ResultType.InPlace, results.Select(r => r.InPlaceOilEquivalent).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Gas In-Place Equivalent", standard_gas_units, category, ResultType.InPlace, results.Select(r => r.InPlaceGasEquivalent).ToList()));

            // OilEUR is summarized here and again under TotalRecov; the two rows share their data
            // and differ only in Type.
            ProspectAggregateResults.Results.Add(GetPValues("Oil", liquid_unit_index, category, ResultType.Recoverable, results.Select(r => r.OilEUR).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Raw Solution Gas from Oil", gas_unit_index, category, ResultType.Recoverable, results.Select(r => r.RecoverableRawSolutionGas).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Condensate from Raw Solution Gas", liquid_unit_index, category, ResultType.Recoverable, results.Select(r => r.CondensateFromSolutionGasCalculated).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Sales Solution Gas from Oil", gas_unit_index, category, ResultType.Recoverable, results.Select(r => r.SolutionGasSalesCalculated).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Raw Non-Associated Gas", gas_unit_index, category, ResultType.Recoverable, results.Select(r => r.RecoverableRawGasEUR).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Sales Non-Associated Gas", gas_unit_index, category, ResultType.Recoverable, results.Select(r => r.RecoverableSalesGas).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Condensate from Raw Gas", liquid_unit_index, category, ResultType.Recoverable, results.Select(r => r.CondensateFromRawGasCalculated).ToList()));

            ProspectAggregateResults.Results.Add(GetPValues("Oil", liquid_unit_index, category, ResultType.TotalRecov, results.Select(r => r.OilEUR).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Condensate", liquid_unit_index, category, ResultType.TotalRecov, results.Select(r => r.TotalCondensate).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Oil and Condensate", liquid_unit_index, category, ResultType.TotalRecov, results.Select(r => r.TotalLiquids).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Sales Gas", gas_unit_index, category, ResultType.TotalRecov, results.Select(r => r.TotalGas).ToList()));
            // Equivalent totals use standard_liquid_units and standard_gas_units rather than the
            // user-selected abbreviations.
            ProspectAggregateResults.Results.Add(GetPValues("Oil Equivalent", standard_liquid_units, category, ResultType.TotalRecov, results.Select(r => r.OilEquivalentEUR).ToList()));
            ProspectAggregateResults.Results.Add(GetPValues("Gas Equivalent", standard_gas_units, category, ResultType.TotalRecov, results.Select(r => r.GasEquivalentEUR).ToList()));
        }

        /// <summary>
        /// Fills the success probabilities and chance-weighted means. The order matters:
        /// ProbabilityOfGeologicSuccess must be stored before the commercial probability is derived
        /// from it, and both must be set before the means that are scaled by them.
        /// </summary>
        public void SetProbabilitiesOfSuccess(IProspect prospect, List<IProspectResult> results)
        {
            var app = ZenmeTixApp.GetCurrent<App>();
            var mwsettings              = app.Config.DistributionSettings;
            var meanoption              = mwsettings.DistributionMean;
            // Computes the fraction of geologically successful trials that were also commercially
            // successful; for example, 300 commercial successes out of 400 geologic ones gives
            // 0.75. The cast makes this a floating-point division, not integer division.
            double prb_geo_succ = (double)results.Count(x => x.CommercialOutcome.IsSuccessful) / results.Count(x => x.GeologicOutcome.IsSuccessful);

            // Geologic chance comes from the prospect's configured aggregate chance, not from
            // counting trials.
            ProspectAggregateResults.ProbabilityOfGeologicSuccess  = prospect.Data.ProspectAggregateChance;

            // Commercial chance is the conditional fraction times the geologic chance; for
            // example, 0.75 * 0.3 = 0.225.
            double prb_shared = prb_geo_succ * ProspectAggregateResults.ProbabilityOfGeologicSuccess;
            ProspectAggregateResults.ProbabilityOfCommercialSuccess = prb_shared;

            // A ProspectChanceDependence of exactly 0 sets shared success to 1; otherwise the
            // prospect's ComponentImpliedSharedChance is used.
            ProspectAggregateResults.ProbabilityOfSharedSuccess = prospect.Data.ProspectChanceDependence == 0 ? 1 : prospect.Data.ComponentImpliedSharedChance;

            if (meanoption == DistributionMeanType.AverageOfAll)
            {
                // The geologic chance-weighted mean averages HCEquivalentEUR over every trial,
                // zeros included, then scales by the geologic chance. The commercial one averages
                // only positive commercial HCEquivalentEUR values and scales by the commercial
                // chance; for example, a positive mean of 50 times 0.225 gives 11.25.
                ProspectAggregateResults.ChanceWeightedMean = results.Select(x => x.Resources.HCEquivalentEUR).ToArray().GetStatistics().Mean * ProspectAggregateResults.ProbabilityOfGeologicSuccess;
                ProspectAggregateResults.CommercialChanceWeightedMean = results.Select(x => x.CommercialResources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().Mean * ProspectAggregateResults.ProbabilityOfCommercialSuccess;
            }
            else
            {
                // Applies the same weighting, but uses ClippedMean when the setting is not
                // AverageOfAll.
                ProspectAggregateResults.ChanceWeightedMean           = results.Select(x => x.Resources.HCEquivalentEUR).ToArray().GetStatistics().ClippedMean * ProspectAggregateResults.ProbabilityOfGeologicSuccess;
                ProspectAggregateResults.CommercialChanceWeightedMean = results.Select(x => x.CommercialResources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().ClippedMean * ProspectAggregateResults.ProbabilityOfCommercialSuccess;
            }
        }
    }
}
