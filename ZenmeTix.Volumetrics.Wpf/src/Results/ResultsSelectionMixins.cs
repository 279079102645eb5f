/*
 * Extension helpers that bind a WPF ComboBox to a ResultsSelectionViewModel property on a results
 * view model, and that map a selection item to its results. BindResultsSelector finds the combo
 * box on the view and binds its SelectedItem both ways to the view-model property. On every
 * non-null Prospect it calls bindList, which rebuilds the item source from resultsForProspect and
 * selects its first entry, or null if there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public static class ResultsSelectionMixins
    {
        /// <summary>
        /// options is tested with HasFlag, so one value can request both the aggregate entry and
        /// the zone entries. The aggregate entry appears only when the prospect has more than one
        /// zone, counting inactive zones too. Zone entries are added for every zone, in collection
        /// order.
        /// </summary>
        private static IList<ResultsSelectionViewModel> resultsForProspect(IProspect prospect,  ResultsSelectionType options = ResultsSelectionType.StratigraphicLevel)
        {
            List<ResultsSelectionViewModel> resultsList = new List<ResultsSelectionViewModel>();

            if(options.HasFlag(ResultsSelectionType.ProspectAggregate))
            {
                if(prospect.Data.Zones.Count > 1)
                {
                    resultsList.Add(ResultsSelectionViewModel.ProspectAggregate);
                }
            }

            if (options.HasFlag(ResultsSelectionType.Zone))
            {
                // A zone's name is looked up by its Guid each time Name is read, rather than
                // copied here, so the entry always shows the zone's current name.
                prospect.Data.Zones.Select((IZone ps) => new ResultsSelectionViewModel(ps, (guid) => prospect.Data.Zones[guid.Value].Name)).ForEach((ResultsSelectionViewModel result) => { resultsList.Add(result); });
                              
            }
            return resultsList;
        }

        public static IResourceResults SelectedResults(this IProspect prospect, ResultsSelectionItem item)
        {
            // Only the aggregate type returns prospect-level results. Every other type, including
            // levels, segments and wells, is looked up in ZoneResults by the item's Guid.
            if(item.Type == ResultsSelectionType.ProspectAggregate)
            {
                return  prospect.Results;
            }
            else
            {
                return prospect.Results.ZoneResults[item.Guid];
            }
        }

        public static IDisposable BindResultsSelector<TView, TViewModel>(this TView view, TViewModel viewModel, System.Linq.Expressions.Expression<Func<TViewModel, ResultsSelectionViewModel>> selectionPropertySelector, System.Linq.Expressions.Expression<Func<TView, ComboBox>> inputSelector, ResultsSelectionType options = ResultsSelectionType.StratigraphicLevel) where TViewModel : class, IResultsViewModel where TView : IViewFor
        {
            CompositeDisposable viewDisposables = new CompositeDisposable();

            // If the combo box cannot be resolved from the view's property chain, nothing is bound
            // and an empty disposable is returned.
            if (!Reflection.TryGetValueForPropertyChain(out ComboBox cbo, view, Reflection.Rewrite(inputSelector.Body).GetExpressionChain()))
                return Disposable.Empty;

            // Together with the next line, these two one-way bindings link the combo box selection
            // and the view-model property in both directions.
            cbo.WhenAnyValue(x => x.SelectedItem).BindTo(viewModel, selectionPropertySelector).DisposeWith(viewDisposables);
            viewModel.WhenAnyValue(selectionPropertySelector).BindTo(cbo, x => x.SelectedItem).DisposeWith(viewDisposables);

            // The item list is rebuilt for each new non-null Prospect. Disposing the returned
            // CompositeDisposable ends all three subscriptions.
            viewModel.WhenAnyValue(x => x.Prospect).WhereNotNull().Subscribe(_ => bindList(viewModel, cbo, selectionPropertySelector, options)).DisposeWith(viewDisposables);

            return viewDisposables;

        }


        private static void bindList<TViewModel>(TViewModel viewModel, ComboBox cbo, System.Linq.Expressions.Expression<Func<TViewModel, ResultsSelectionViewModel>> selectionPropertySelector, ResultsSelectionType options) where TViewModel : class, IResultsViewModel
        {
            IList<ResultsSelectionViewModel> result = resultsForProspect(viewModel.Prospect, options);
            cbo.ItemsSource = result;

            IEnumerable<System.Linq.Expressions.Expression> expressionChains = Reflection.Rewrite(selectionPropertySelector.Body).GetExpressionChain();
            // Selecting the first entry keeps the view model from holding an item from the
            // previous prospect's list; an empty list sets the property to null.
            if (result.Count > 0)
            {
                Reflection.TrySetValueToPropertyChain(viewModel, expressionChains, result[0], false);
            }
            else
            {
                Reflection.TrySetValueToPropertyChain<ResultsSelectionViewModel>(viewModel, expressionChains, null, false);
            }
        }
    }
}
