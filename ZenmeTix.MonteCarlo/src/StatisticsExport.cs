/*
 * Export record for one parameter's results: its code name and data path as text, the statistics
 * and percentile values, and display fields such as shape, correlation text, units and display
 * string.
 */
using System.Collections.Generic;
using ZenmeTix.MonteCarlo.Distributions;

namespace ZenmeTix.MonteCarlo
{
    public class StatisticsExport
    {
        public string CodeName { get; set; }
        public string DataPath { get; set; }
        public StatisticsExportType Type { get; set; }
        public IDistributionStatistics Statistics { get; set; }
        public IReadOnlyList<PercentileValue> Percentiles { get; set; }
        public string DistributionShape { get; set; }
        public string CorrelationData { get; set; }
        public string DisplayString { get; set; }
        public string Units { get; set; }
    }
}
