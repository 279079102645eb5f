/*
 * An observable collection of `ProbitSeries` with a `GroupName` label, which is empty by default.
 */
using System.Collections.Generic;
using DynamicData.Binding;

namespace ZenmeTix.Wpf.Charting
{
   public class ProbitSeriesCollection : ObservableCollectionExtended<ProbitSeries>
   {
      public string GroupName { get; set; } = "";

      public ProbitSeriesCollection() { }
      public ProbitSeriesCollection(IEnumerable<ProbitSeries> collection) : base(collection)
      {
         Clear();
         AddRange(collection);
      }
   }
}
