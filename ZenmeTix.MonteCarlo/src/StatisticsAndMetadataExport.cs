/*
 * Container bundling statistics and metadata exports; both lists start empty and can be filled but
 * not replaced.
 */
using System.Collections.Generic;

namespace ZenmeTix.MonteCarlo
{
    public class StatisticsAndMetadataExport
    {
        public StatisticsAndMetadataExport()
        {
            Statistics = new List<StatisticsExport>();
            Metadata = new List<MetadataExport>();
        }

        public IList<StatisticsExport> Statistics { get; }
        public IList<MetadataExport> Metadata { get; }
    }
}
