/*
 * Holds the chart's titles and a mutable collection of ZenmeTix scatter series. It exposes a
 * read-only collection of OxyPlot series that the constructor's DynamicData pipeline keeps in step
 * with the source collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using DynamicData;
using DynamicData.Binding;
using OxyPlot.Wpf;
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting
{
    public class ScatterChartViewModel : ReactiveObject
    {
        private string _Title;
        /// <summary>
        /// Assigned through the out parameter of Bind in the constructor, which is why it can be
        /// readonly.
        /// </summary>
        private readonly ReadOnlyObservableCollection<OxyPlot.Wpf.ScatterSeries> _OxySeries;
        private string _XAxisTitle;
        private string _YAxisTitle;

        public string Title
        {
            get => _Title;
            set => this.RaiseAndSetIfChanged(ref _Title, value);
        }

        public ObservableCollectionExtended<ZenmeTix.Wpf.Charting.ScatterSeries> ZenmeTixSeries { get; }
        public ReadOnlyObservableCollection<OxyPlot.Wpf.ScatterSeries> OxySeries => _OxySeries;

        public string XAxisTitle
        {
            get => _XAxisTitle;
            set => this.RaiseAndSetIfChanged(ref _XAxisTitle, value);
        }
        
        public string YAxisTitle
        {
            get => _YAxisTitle;
            set => this.RaiseAndSetIfChanged(ref _YAxisTitle, value);
        }
        
        public ScatterChartViewModel(IEnumerable<ZenmeTix.Wpf.Charting.ScatterSeries> initialContents = null)
        {
            // A null argument gives an empty collection instead of failing.
            ZenmeTixSeries = new ObservableCollectionExtended<ZenmeTix.Wpf.Charting.ScatterSeries>(initialContents ?? Enumerable.Empty<ZenmeTix.Wpf.Charting.ScatterSeries>());
            
            // Null entries are filtered out, so OxySeries can be shorter than ZenmeTixSeries. Each
            // remaining series is converted once with BuildOxySeries when it arrives. With a reset
            // threshold of 25, any change set larger than that resets the bound collection instead
            // of applying the changes item by item.
            ZenmeTixSeries
                .ToObservableChangeSet()
                .Filter(x => x != null)
                .Transform(zenmetixSeries => zenmetixSeries.BuildOxySeries())
                .Bind(out _OxySeries, 25)
                .Subscribe();
        }
    }
}
