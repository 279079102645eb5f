/*
 * Generic histogram view model that registers chartable properties of a portfolio type and its
 * books. Each AddProperty overload wraps its expressions in the same resolver type and hands it to
 * addProperty. On a display string's first use, addProperty places a selector item in the property
 * tree and creates a data fetcher keyed by that string. On later uses it only appends the resolver
 * to the existing item. Copy duplicates the three selector view models and rebuilds one fetcher
 * per copied item through reflection.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
   public class DynamicHistogramViewModel<TPortfolio, TBook> :
      DynamicHistogramViewModel, IAddsProperties<TPortfolio, TBook>
      where TPortfolio : class, IPortfolio
      where TBook : class, IBook
   {
      /// <summary>
      /// So that we can guarantee only one default selection is made.
      /// </summary>
      private bool _hasDefaultSelection;

      /// <summary>
      /// All arguments may be null and go straight to the base constructor. The portfolio is also
      /// kept here under its concrete type.
      /// </summary>
      public DynamicHistogramViewModel(TPortfolio portfolio = null,
         IReadOnlyTrialDataStorage trialDataStore = null,
         PortfolioOrBookDataSource portfolioOrBookDataSource =
            PortfolioOrBookDataSource.Both,
         PortfolioAndBookSelectorViewModel portfolioAndBookSelectorViewModel = null,
         ProductSelectorViewModel productSelectorVm = null,
         DynamicPropertySelectorViewModel propertySelectorVm = null)
         : base(portfolio, trialDataStore, portfolioOrBookDataSource,
              portfolioAndBookSelectorViewModel, productSelectorVm, propertySelectorVm)
      {
         Portfolio = portfolio;
      }

      public TPortfolio Portfolio { get; }

      /// <summary>
      /// Resolves the value from the tracked object alone. The overloads below differ only in also
      /// receiving the book, the product, or both.
      /// </summary>
      public void AddProperty<TTracked>(
         string displayString,
         Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
         Expression<Func<TTracked, double>> propertyResolverFunc,
         Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
         bool isSelectedByDefault = false) => addProperty(
            displayString,
            new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(
               trackedPropertyExpression, propertyResolverFunc),
            unitMutator, isSelectedByDefault);

      public void AddProperty<TTracked>(
         string displayString,
         Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
         Expression<Func<TTracked, TBook, double>> propertyResolverFunc,
         Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
         bool isSelectedByDefault = false) => addProperty(
            displayString,
            new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(
               trackedPropertyExpression, propertyResolverFunc),
            unitMutator, isSelectedByDefault);

      public void AddProperty<TTracked>(
         string displayString,
         Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
         Expression<Func<TTracked, Product, double>> propertyResolverFunc,
         Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
         bool isSelectedByDefault = false) => addProperty(
            displayString,
            new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(
               trackedPropertyExpression, propertyResolverFunc),
            unitMutator, isSelectedByDefault);


      public void AddProperty<TTracked>(
         string displayString,
         Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
         Expression<Func<TTracked, TBook, Product, double>> propertyResolverFunc,
         Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
         bool isSelectedByDefault = false) => addProperty(
            displayString,
            new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(
               trackedPropertyExpression, propertyResolverFunc),
            unitMutator, isSelectedByDefault);

      private void addProperty<TTracked>(
         string displayString,
         DynamicPropertyResolver<TPortfolio, TTracked, TBook> resolver,
         Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
         bool isSelectedByDefault = false)
      {
         // A repeated display string only gains an extra resolver. Its unitMutator and
         // isSelectedByDefault are ignored, and no second selector item or fetcher is created.
         if (_dataFetchers.TryGetValue(displayString,
            out IFetchesDynamicSimulatorData iFetchesDynamicSimulatorData))
         {
            // THere is already an item selector with this property, just add the resolver as another source.
            iFetchesDynamicSimulatorData.PropertySelectorItemVm.AppendResolver(resolver);
            return;
         }
         // For example, "Risk | VaR" becomes ["Risk", "VaR"], which is the item's path in the
         // selector tree. Split always yields at least one element, so LastOrDefault is never null
         // here.
         List<string> splitProperties = displayString
            .Split('|')
            .Select(x => x.Trim())
            .ToList();

         // The last path segment ("VaR") is the item's label, while the full display string is
         // kept with it. The default-selection flag passes through calculatedIsSelectedByDefault,
         // so at most one item per instance starts selected.
         DynamicPropertySelectorItem<TPortfolio, TTracked, TBook> propertySelectorItemVm =
            new DynamicPropertySelectorItem<TPortfolio, TTracked, TBook>(
               splitProperties.LastOrDefault(), displayString, resolver,
            calculatedIsSelectedByDefault(isSelectedByDefault), unitMutator);
         _propertySelectorVm.AddItem(splitProperties, propertySelectorItemVm,
            SelectorTreeExistingItemHandling.SkipAdd);

         // Keying by the full display string is what lets a later AddProperty with the same string
         // take the append branch above.
         _dataFetchers.Add(displayString,
            DynamicSimulationDataFetcher.Create<TPortfolio, TTracked, TBook>(
               _portfolioAndBookSelectorVm, propertySelectorItemVm, _productSelectorVm));
      }

      /// <summary>
      /// Returns true only for the first request that asks for default selection. Calls with false,
      /// true, true return false, true, false, because the flag latches on the first true.
      /// </summary>
      private bool calculatedIsSelectedByDefault(bool isSelectedByDefaultInput)
      {
         if (_hasDefaultSelection) return false;
         if (isSelectedByDefaultInput) { _hasDefaultSelection = true; return true; }

         return false;
      }

      public override DynamicHistogramViewModel Copy()
      {
         // Each selector is copied, and these copies are both passed to the new chart and wired
         // into its fetchers.
         PortfolioAndBookSelectorViewModel portfolioAndBookSelectorVmCopy =
            _portfolioAndBookSelectorVm.Copy();
         DynamicPropertySelectorViewModel propertySelectorVmCopy = _propertySelectorVm.Copy();
         ProductSelectorViewModel productSelectorVmCopy =
            _productSelectorVm.Copy();

         DynamicHistogramViewModel<TPortfolio, TBook> newChart =
            new DynamicHistogramViewModel<TPortfolio, TBook>(Portfolio, TrialDataStore,
            _portfolioOrBookDataSource, portfolioAndBookSelectorVmCopy,
            productSelectorVmCopy, propertySelectorVmCopy);


         // Fetchers are rebuilt from the copied selector items and keyed by each item's Path.
         foreach (IDynamicPropertySelectorItemViewModel propertySelectorVm in propertySelectorVmCopy.ItemVMs)
         {
            // The item's runtime generic arguments close the open fetcher type. For a
            // DynamicPropertySelectorItem<TPortfolio, TTracked, TBook>, that gives
            // DynamicSimulationDataFetcher<TPortfolio, TTracked, TBook>.
            Type[] genericTypeArgs = propertySelectorVm.GetType().GetGenericArguments().ToArray();
            // The three trailing arguments are passed to the fetcher's constructor. If the created
            // object is not an IFetchesDynamicSimulatorData, no fetcher is added for that item.
            if (Activator.CreateInstance(typeof(DynamicSimulationDataFetcher<,,>)
               .MakeGenericType(genericTypeArgs), portfolioAndBookSelectorVmCopy,
               propertySelectorVm, productSelectorVmCopy) is IFetchesDynamicSimulatorData obj)
               newChart._dataFetchers.Add(propertySelectorVm.Path, obj);

         }

         return newChart;
      }
   }


}
