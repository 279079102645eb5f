/*
 * Declares fetchers that pull sequences of doubles out of stored trial data for a base object.
 * Each fetched item pairs its data with the book, product and property selector items and the
 * resolver tied to it. The generic form swaps in a typed property selector item.
 */
using System.Collections.Generic;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    internal interface IFetchedDynamicSimulatorDataItem
    {
        IEnumerable<double> Data { get; }

        ISelectorItemViewModel<IBook> PortfolioAndBookSelectorItemVm { get; }
        ISelectorItemViewModel<Product> ProductSelectorItemVm { get; }
        IDynamicPropertySelectorItemViewModel PropertySelectorItemVm { get; }        
        IDynamicPropertyResolver PropertyResolver { get; }
    }

    internal interface IFetchesDynamicSimulatorData
    {
        PortfolioAndBookSelectorViewModel PortfolioAndBookSelectorVm { get; }
        ProductSelectorViewModel ProductSelectorVm { get; }
        IDynamicPropertySelectorItemViewModel PropertySelectorItemVm { get; }

        IEnumerable<IFetchedDynamicSimulatorDataItem> Fetch(object baseObject, IReadOnlyTrialDataStorage trialDataStore);
    }

    internal interface IFetchesDynamicSimulatorData<TBaseObject, TTracked, TBook> : IFetchesDynamicSimulatorData
        where TBaseObject : class
        where TBook : class, IBook
    {
        /// <summary>
        /// Hides the base PropertySelectorItemVm with new, so callers through the non-generic
        /// interface get the untyped view model instead.
        /// </summary>
        new DynamicPropertySelectorItem<TBaseObject, TTracked, TBook> PropertySelectorItemVm { get; }
    }
}
