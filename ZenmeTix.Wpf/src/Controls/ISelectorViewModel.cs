using System.Collections.Generic;
using ReactiveUI.Legacy;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// The view of this object should display a collection of <see cref="ISelectorItemViewModel"/>s, allowing for
    /// single and/or multiple selection depending on the value of <see cref="Mode"/>. 
    /// Implementers should consider conversion to an <see cref="ISelectorTreeViewModel"/> if using collections that
    /// are semantically hierarchical, e.g. <see cref="Product"/>s and <see cref="IBook"/>s, or if the number of
    /// anticipated <see cref="ISelectorItemViewModel"/>s will be large.
    /// </summary>
    public interface ISelectorViewModel 
    {
        /// <summary>
        /// Flat list of items; Mode decides whether one or several of them may be selected.
        /// </summary>
        IEnumerable<ISelectorItemViewModel> ItemVMs { get; }
        SelectorMode Mode { get; set; }
    }

    /// <summary>
    /// Typed variant exposing the items as a reactive list.
    /// </summary>
    public interface ISelectorViewModel<T> : ISelectorViewModel
    {
        new IReactiveList<T> ItemVMs { get; }
    }
}
