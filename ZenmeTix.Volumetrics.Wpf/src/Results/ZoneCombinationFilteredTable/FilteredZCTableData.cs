/*
 * Plain data holders for a filtered zone combination table: one row per combination with its
 * success count, percentage, trial count, aggregate resource totals and the resources of each zone
 * in it. Neither class has any logic.
 */
using System.Collections.Generic;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationFilteredTable
{
    public class FilteredZCTableData
    {
        public string ZoneCombination { get; set; }
        public int NumberOfSuccessfulZones { get; set; }
        public string ConcatenatedZonesString { get; set; }
        public double Percentage { get; set; }
        public int NumberOfTrials { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new row never holds null zone data.
        /// </summary>
        public List<ZoneAndResourceData> ZonesData { get; set; } = new List<ZoneAndResourceData>();


        public string Aggregate_Name { get; set; }
        public double Aggregate_EquivalentResources { get; set; }
        public double Aggregate_TotalLiquids { get; set; }
        public double Aggregate_TotalGas { get; set; }
    }

    public class ZoneAndResourceData
    {
        public string Name { get; set; }
        public string Abbreviation { get; set; }

        public double EquivalentResources { get; set; }
        public double TotalLiquids { get; set; }
        public double TotalGas { get; set; }
        /// <summary>
        /// Per-zone colour kept as a hex string.
        /// </summary>
        public string ColorHex { get; set; }
    } 

    
}
