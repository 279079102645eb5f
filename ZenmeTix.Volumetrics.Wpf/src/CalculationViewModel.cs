/*
 * Adds classification and description fields to the Monte Carlo export records, and declares a
 * non-generic base class for the results view.
 */
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public class StatsExport : StatisticsExport
    {
        public ZenmeTix.Volumetrics.Wpf.Views.Results.GeologicOrCommercial Commerciality { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public string FriendlyName { get; set; }
    }

    public class MetaExport : MetadataExport
    {
        public string Description { get; set; }
    }

    /// <summary>
    /// XAML cannot name a generic base type, so the results view derives from this class instead.
    /// </summary>
    public class ResultsWindowShellViewBase : ReactiveUI.ReactiveUserControl<ResultsViewModel> { }
}
