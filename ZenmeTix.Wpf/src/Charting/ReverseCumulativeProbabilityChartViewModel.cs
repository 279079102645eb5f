/*
 * Holds the domain series that the chart shows and keeps a read-only collection of OxyPlot
 * `LineSeries` that mirrors it. Each series is built through `BuildOxySeries`. The chart view
 * reads `OxySeries`, so adding or removing a domain series adds or removes the matching line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using DynamicData.Binding;
using ZenmeTix.Extensions;
using OxyPlot.Wpf;
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting
{
   public class ReverseCumulativeProbabilityChartViewModel : ReactiveObject
   {
      private string _Title;
      public string Title
      {
         get => _Title;
         set => this.RaiseAndSetIfChanged(ref _Title, value);
      }

      public ObservableCollectionExtended<ReverseCumulativeProbabilitySeries> ZenmeTixSeries { get; }

      private readonly ReadOnlyObservableCollection<LineSeries> _OxySeries;
      public ReadOnlyObservableCollection<LineSeries> OxySeries => _OxySeries;
      
      #region Constructors

      /// <summary>
      /// Wraps the data in a single series with an empty title, a transform and an identity
      /// mapping.
      /// </summary>
      public ReverseCumulativeProbabilityChartViewModel(
         IEnumerable<double> data,
         CumulativeProbabilityMode mode = CumulativeProbabilityMode.ReverseCumulative,
         Func<double, double> transform = null):
         this(new[]
         {
            new ReverseCumulativeProbabilitySeries(data, string.Empty, mode, transform, x => x)
         })
      { }

      /// <summary>
      /// Builds a single untitled series that formats its values with the conversion hint and
      /// converter instead of a transform.
      /// </summary>
      public ReverseCumulativeProbabilityChartViewModel(
         IEnumerable<double> data,
         CumulativeProbabilityMode mode = CumulativeProbabilityMode.ReverseCumulative,
         object     conversionHint     = null,
         IBindingTypeConverter converter            = null) :
         this(new[]
         {
            new ReverseCumulativeProbabilitySeries(data, string.Empty, mode, conversionHint, converter)
         }) { }

      /// <summary>
      /// A null argument starts the chart with no series.
      /// </summary>
      public ReverseCumulativeProbabilityChartViewModel(IEnumerable<ReverseCumulativeProbabilitySeries> initialContents = null)
      {
         NeedsUpdate = true;

         ZenmeTixSeries = new ObservableCollectionExtended<ReverseCumulativeProbabilitySeries>(
            initialContents ?? Enumerable.Empty<ReverseCumulativeProbabilitySeries>());

         // `Transform` calls `BuildOxySeries` once for each added series. `Bind` applies the adds
         // and removes to `_OxySeries` in the same order.
         ZenmeTixSeries.ToObservableChangeSet()
            .Transform(zenmetixSeries => zenmetixSeries.BuildOxySeries())
            .Bind(out _OxySeries)
            .Subscribe();
      }
      #endregion
      
      #region Properties & Fields
      private bool _NeedsUpdate;
      public bool NeedsUpdate
      {
         get => _NeedsUpdate;
         set => this.RaiseAndSetIfChanged(ref _NeedsUpdate, value);
      }

      #endregion
   }
}
