/*
 * Tree view model of dynamic-property selector items; Copy rebuilds it from a copy of every item
 * and carries Mode over, so the copied items get new identities.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZenmeTix.Wpf.Controls
{
    public class DynamicPropertySelectorViewModel : SelectorTreeViewModel<IDynamicPropertySelectorItemViewModel>
    {
        public DynamicPropertySelectorViewModel(IEnumerable<IDynamicPropertySelectorItemViewModel> initialContents = null) : base(initialContents, null) { }

        public DynamicPropertySelectorViewModel Copy() => new DynamicPropertySelectorViewModel(ItemVMs.Select(x => x.Copy()).ToList()) { Mode = Mode };
    }
}
