/*
 * Collects text and numbers about a prospect's results for portfolio use. Each Set...String method
 * clears one string field and fills it by joining the entries that GetPValues builds from a list
 * of trial values, so the field reads like "P0:12.5|P0.1:11.9|...". Only positive trial values
 * take part. The remaining string fields are plain values set by callers. SetOilToGasCorrelation
 * stores a Pearson coefficient of two trial lists.
 */
using MathNet.Numerics.Statistics;
using System.Collections.Generic;
using System.Linq;

namespace ZenmeTix.Volumetrics
{
    public class ProspectPortfolioRAData
    {
        public string TotalLiquidsString { get; set; }

        public string TotalGasString { get; set; }

        public string TotalResourceString { get; set; }

        public string TotalOilEquivString { get; set; }

        public string TotalGasEquivString { get; set; }

        public string TotalInPlaceLiquidsString { get; set; }

        public string TotalInPlaceGasString { get; set; }

        public string TotalInPlaceResourceString { get; set; }

        public string TotalCO2StorageCapacityString { get; set; }

        public string Source { get; set; }

        public string TimingMigration { get; set; }

        public string Reservoir { get; set; }

        public string Closure { get; set; }

        public string Containment { get; set; }

        public string SpudDate { get; set; }

        public string DaysToDrill { get; set; }

        public string CostInterest { get; set; }

        public string DryHoleCost { get; set; }

        public double OilToGasCorrelation { get; set; }

        public void SetTotalLiquidsString(List<double> results)
        {
            // The field is reset first so that a second call replaces the previous text rather
            // than extending it; the other Set methods follow the same pattern for their own
            // fields.
            TotalLiquidsString = "";
            foreach (var item in this.GetPValues(results))
            {
                TotalLiquidsString += item;
            }
        }

        public void SetTotalGasString(List<double> results)
        {
            TotalGasString = "";
            foreach (var item in this.GetPValues(results))
            {
                TotalGasString += item;
            }
        }

        public void SetTotalResourcesString(List<double> results)
        {
            TotalResourceString = "";
            foreach (var item in this.GetPValues(results))
            {
                TotalResourceString += item;
            }
        }

        public void SetTotalOilEquivString(List<double> results)
        {
            TotalOilEquivString = "";
            foreach (var item in this.GetPValues(results))
            {
                TotalOilEquivString += item;
            }
        }

        public void SetTotalGasEquivString(List<double> results)
        {
            TotalGasEquivString = "";
            foreach (var item in this.GetPValues(results))
            {
                TotalGasEquivString += item;
            }
        }

        public void SetTotalInPlaceLiquidsString(List<double> results)
        {
            TotalInPlaceLiquidsString = "";
            foreach (var item in this.GetPValues(results))
            {
                TotalInPlaceLiquidsString += item;
            }
        }

        public void SetTotalInPlaceGasString(List<double> results)
        {
            TotalInPlaceGasString = "";
            foreach (var item in this.GetPValues(results))
            {
                TotalInPlaceGasString += item;
            }
        }

        public void SetTotalInPlaceResourceString(List<double> results)
        {
            TotalInPlaceResourceString = "";
            foreach (var item in this.GetPValues(results))
            {
                TotalInPlaceResourceString += item;
            }
        }

        public void SetTotalCO2MassString(List<double> results)
        {
            TotalCO2StorageCapacityString = "";
            foreach (var item in this.GetPValues(results))
            {
                TotalCO2StorageCapacityString += item;
            }
        }

        /// <summary>
        /// P labels count from the large end: a label gives the share of positive values that
        /// exceed the result, so P10 is the 0.9 quantile and P99.1 the 0.009 quantile. Results use
        /// MathNet's R7 quantile definition (linear interpolation) and the current culture's number
        /// format.
        /// </summary>
        public List<string> GetPValues(List<double> data)
        {
            List<string> p_results = new List<string>();

            // P0 - P0.9
            string formatted_p = "";
            for (double p = 0; p <= 0.09; p += .01)
            {
                formatted_p = "";
                formatted_p = "P" + ((p * 10)).ToString() + ":";
                // Label P(p*10) takes quantile 1 - p/10; for p = 0.01 that is P0.1 at (100 - 0.1)
                // / 100 = 0.999. Where builds a new array on each call, so the in-place quantile
                // sorts that array and never the caller's list.
                double result = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > 0).ToArray(), (100 - p * 10) / 100, QuantileDefinition.R7);
                // A result that Helpers.IsNotReal flags is written as 0 instead of its own text.
                formatted_p += Helpers.IsNotReal(result) ? "0" : result.ToString();
                formatted_p += "|";
                p_results.Add(formatted_p);
            }

            // P1 - P99
            for (double p = 0.01; p <= 1.0; p += .01)
            {
                formatted_p = "";
                // N0 rounds the label to a whole number, hiding the small drift that repeated +=
                // .01 puts into p.
                formatted_p = "P" + (p * 100).ToString("N0") + ":";
                // Here the quantile is 1 - p: p = 0.10 gives label P10 and quantile 0.9.
                double result = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > 0).ToArray(), (100 - p * 100) / 100, QuantileDefinition.R7);
                formatted_p += Helpers.IsNotReal(result) ? "0" : result.ToString();
                formatted_p += "|";
                p_results.Add(formatted_p);
            }

            // P99.1 - P100
            for (double p = 0.9; p >= 0; p -= 0.1)
            {
                formatted_p = "";
                formatted_p = "P" + (99 + (1 - p)).ToString("N1") + ":";
                // This tail runs p down from 0.9: p = 0.9 gives label 99 + 0.1 = P99.1 with
                // quantile 0.009, and p near 0 gives about P100, the smallest positive value.
                double result = ArrayStatistics.QuantileCustomInplace(data.Where(x => x > 0).ToArray(), (p / 100), QuantileDefinition.R7);
                formatted_p += Helpers.IsNotReal(result) ? "0" : result.ToString();
                formatted_p += "|";
                p_results.Add(formatted_p);
            }

            return p_results;
        }

        public void SetOilToGasCorrelation(List<double> data1, List<double> data2)
        {
            // All is true on an empty list, so an empty list also gives 1.
            if (data1.All(x => x == 0) || data2.All(x => x == 0))
            {
                OilToGasCorrelation = 1; // If gas or oil is zero, then no correlation can be calculated, they are perfectly correlated in this case because their results are a linear function of each other
                return;
            }

            // Otherwise MathNet's Pearson coefficient pairs the two lists element by element.
            OilToGasCorrelation = Correlation.Pearson(data1, data2);
        }
    }
}
