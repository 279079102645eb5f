/*
 * Observable collection of TornadoBar items with a group name; the copying constructor clears what
 * the base constructor copied, then re-adds the sequence through AddRange.
 */
using System.Collections.Generic;

using DynamicData.Binding;

namespace ZenmeTix.Wpf.Charting
{
    public class TornadoBarItemCollection : ObservableCollectionExtended<TornadoBar>
    {
        public string GroupName { get; set; } = "";

        public TornadoBarItemCollection() { }

        public TornadoBarItemCollection(IEnumerable<TornadoBar> collection) : base(collection)
        {
            this.Clear();
            this.AddRange(collection);
        }
    }
}
