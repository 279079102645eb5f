/*
 * Declares a selector combining portfolio-and-book, property and product selectors. It exposes a
 * stream of property view models paired with a flag telling whether data can be fetched, a Copy
 * method, and a combined DeselectAll command.
 */
using System;
using System.Reactive;
using ReactiveUI;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf.Controls
{
    public interface IMonteCarloDataSelectorViewModel 
    {
        PortfolioAndBookSelectorViewModel PortfolioAndBookSelectorVM { get; }
        DynamicPropertySelectorViewModel PropertySelectorVm { get; }
        ProductSelectorViewModel ProductSelectorVM { get; }

        IObservable<(IDynamicPropertySelectorItemViewModel PropertyVm, bool CanGetData)> PropertyCanGetData { get; }

        IMonteCarloDataSelectorViewModel Copy();
        CombinedReactiveCommand<Unit, Unit> DeselectAll { get; }
    }
}
