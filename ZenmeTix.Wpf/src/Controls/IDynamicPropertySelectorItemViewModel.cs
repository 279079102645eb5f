/*
 * Declares a selector tree item whose item is a set of resolvers, with a settable unit mutator, an
 * append operation and a typed Copy.
 */
using System;
using System.Collections.Generic;

namespace ZenmeTix.Wpf.Controls
{
    public interface IDynamicPropertySelectorItemViewModel : ISelectorItemViewModel<IEnumerable<IDynamicPropertyResolver>>, ISelectorTreeItem
    {
        Func<UnitOfMeasurement, UnitOfMeasurement> UnitMutator { get; set; }
        new IDynamicPropertySelectorItemViewModel Copy();

        void AppendResolver(IDynamicPropertyResolver resolver);
    }
}
