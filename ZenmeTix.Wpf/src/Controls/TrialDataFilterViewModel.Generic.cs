using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ZenmeTix.MonteCarlo;
using System.Reactive;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using System.Runtime.InteropServices;
using DynamicData.Binding;
using System.Reactive.Concurrency;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Generic view model that ranks and filters stored trials of one portfolio by a figure chosen
    /// from a tree of registered portfolio and per-book properties.
    /// </summary>
    public class TrialDataFilterViewModel<TPortfolio, TData, TResults, TConfig, TBook, TBookResult> : TrialDataFilterViewModel
        where TPortfolio : class, IMonteCarloPortfolio<TData, TResults, TConfig, TBook, TBookResult>
        where TData : IPortfolioData<TBook>
        where TResults : IPortfolioResult<TBookResult>
        where TConfig : IMonteCarloPortfolioConfig
        where TBook : class, IBook
        where TBookResult : IBookResult
    {
        private readonly string _portfolioAggregateAlias;
        /// <summary>
        /// Keyed by getKeyFor, so two registrations with the same tracked path and resolver
        /// expression share one predicate and the later one wins.
        /// </summary>
        private readonly Dictionary<string, Func<object, int, bool>> _contextualPreFilterPredicates;
        private readonly ObservableAsPropertyHelper<string> _ActiveFilterString;

        public TrialDataFilterViewModel(TPortfolio portfolio, IReadOnlyTrialDataStorage trialDataStorage)
        {
            _contextualPreFilterPredicates = new Dictionary<string, Func<object, int, bool>>();

            // A viewer passed in is used as is; any other storage gets its own viewer, falling
            // back to the current simulator's storage and throwing only when both are null.
            if (trialDataStorage is TrialDataViewer viewer)
            {
                Viewer = viewer;
            }
            else
            {
                var storage = trialDataStorage ?? ZenmeTixApp.CurrentMonteCarlo.Simulator.Storage ??
                    throw new ArgumentNullException(nameof(trialDataStorage));
                Viewer = new TrialDataViewer(storage);
            }

            // A null portfolio falls back to the active one, which must also be a TPortfolio or
            // the constructor throws.
            var p = portfolio ?? (ZenmeTixApp.CurrentMonteCarlo.Portfolios.Active as TPortfolio);
            if (p is null) throw new ArgumentNullException(nameof(portfolio));

            Portfolio = p;

            _portfolioAggregateAlias = ZenmeTixApp.UiConfig.Aliases.Portfolio;

            FilteredTrialData = new ObservableCollectionExtended<TrialDataWithInfo<TResults>>(
                Viewer.GetTrialDataWithTrialInfo(Portfolio, p => p.Results));

            FilterSelectorVm = new FilterSelectorViewModel(Viewer);

            PropertySelectorVm = new DynamicPropertySelectorViewModel();

            // WithLatestFromFixed emits only on filter changes, so the command stays disabled
            // until the tree has raised at least one selection.
            var canExecuteApplyFilter = this
                .WhenAnyValue(x => x.PropertySelectorVm)
                .Select(vm => this
                    .WhenAnyValue(x => x.FilterSelectorVm.FilterVm.Filter)
                    .WithLatestFromFixed(vm.SelectionChanged, (a, b) => a is not null && b is not null)
                    .StartWith(false))
                .Switch();

            ApplyFilter = ReactiveUI.ReactiveCommand.CreateFromObservable(applyFilterAsync, canExecuteApplyFilter);

            // Viewer.IsFiltered is re-read whenever the shown trial count changes, since the
            // viewer exposes no change notification of its own.
            var canRemoveFilter = this
                .WhenAnyValue(x => x.FilteredTrialData.Count)
                .Select(_ => Viewer.IsFiltered);

            // The command does nothing itself; its executions feed the ranking pipeline below,
            // which re-ranks by the current selection and repopulates the trials.
            RemoveFilter = ReactiveUI.ReactiveCommand.Create(RxUiHelpers.NoOp, canRemoveFilter);

            // Switch drops subscriptions to a replaced tree, so only the current
            // PropertySelectorVm drives ranking. Deselection events are ignored; only the first
            // item of a selection is used.
            this.WhenAnyValue(x => x.PropertySelectorVm)
                .Select(x => RemoveFilter
                    .WithLatestFromFixed(x.SelectionChanged, (_, treeSelectionItem) => treeSelectionItem.Sender)
                    .Merge(x.SelectionChanged.Select(treeSelectionItem => treeSelectionItem.Sender)))
                .Switch()
                .Where(x => x.IsSelected)
                .Do(treeSelectionItem => Viewer.RankBy(Portfolio,
                         treeSelectionItem.Item.First().TrackedPropertyExpression,
                         treeSelectionItem.Item.First().ValueFetcher,
                         getPredicateOrNull(treeSelectionItem.Item.First())))
                .Subscribe(_ => populateTrialData());

            // Clearing the filter in the selector removes it, provided RemoveFilter can execute at
            // that moment.
            this.WhenAnyValue(x => x.FilterSelectorVm.FilterVm.Filter)
                .Where(f => f is null)
                .InvokeCommand(RemoveFilter);

            // Runs on the thread that delivers the command result; applyFilterAsync does its work
            // on the task pool.
            ApplyFilter
                .Do(_ => populateTrialData())
                .Subscribe();

            // The description is rebuilt from ToString after every change to the shown trials
            // rather than on selection or filter edits alone.
            _ActiveFilterString = FilteredTrialData
                .WhenCollectionChanged()
                .Select(_ => this?.ToString())
                .ToProperty(this, nameof(ActiveFilterString));
        }

        public string ActiveFilterString => _ActiveFilterString.Value;

        /// <summary>
        /// Returns an empty string unless at least one property is selected and a filter is set,
        /// e.g. "Filtered by Portfolio | VaR:" then the filter on the next line.
        /// </summary>
        public override string ToString()
        {
            string separator = ", ";
            var aggregatedProperties = string.Join(separator, PropertySelectorVm?.ItemVMs
                .Where(x => x is not null && x.IsSelected)
                .Select(x => x.DisplayString));

            var filterDefinition = FilterSelectorVm?.FilterVm?.Filter?.ToString();

            if (string.IsNullOrWhiteSpace(aggregatedProperties) ||
                string.IsNullOrWhiteSpace(filterDefinition)) return string.Empty;

            return $"Filtered by {aggregatedProperties}:{Environment.NewLine}{filterDefinition}";
        }

        /// <summary>
        /// Returns null when no predicate was registered for the resolver's key.
        /// </summary>
        private Func<object, int, bool> getPredicateOrNull(IDynamicPropertyResolver resolver)
        {
            _contextualPreFilterPredicates.TryGetValue(getKeyFor(resolver), out var predicate);
            return predicate;
        }

        public TPortfolio Portfolio { get; }

        public ObservableCollectionExtended<TrialDataWithInfo<TResults>> FilteredTrialData { get; }

        /// <summary>
        /// Defer postpones ApplyFilter until subscription, so the filter is read and applied on the
        /// task pool each time the command runs, not when the observable is built.
        /// </summary>
        private IObservable<Unit> applyFilterAsync() => Observable
            .Defer(() =>
            {
                Viewer.ApplyFilter(FilterSelectorVm.FilterVm.Filter);

                return Observable.Return(Unit.Default);
            })
            .SubscribeOn(RxApp.TaskpoolScheduler);

        /// <summary>
        /// Registers a tracked portfolio object (such as risk measures or convergence tests) whose property will be used for
        /// ranking and filtering.  Whenever a filter is applied, the portfolio object needs to be tracked.  The Portfolio
        /// level results will be bound to <see cref="FilteredTrialData"/>.
        /// </summary>
        /// <typeparam name="TTracked">Any object of interest to track while filtering.</typeparam>
        /// <param name="displayString">Final displayString attribute for the <see cref="DynamicPropertySelectorViewModel"/> tree.</param>
        /// <param name="trackedPropertyExpression">A path through the <see cref="Portfolio"/> to reach an instance of
        /// <see cref="TTracked"/>.</param>
        /// <param name="propertyResolverFunc">An expression path that resolves a specific property of one instance of
        /// <see cref="TTracked"/>, i.e. a particular risk measure or convergence test.</param>
        /// <param name="unitMutator">Optionally turn on unit selection in the tree by passing a delegate method to mutate
        /// units.</param>
        /// <param name="predicate">An optional predicate to determine if a result should remain part of a filtered data set.
        /// A 0-based index is provided for additional contextual filtering.  E.g. getting the 10th risk measure <c>predicate = ((double x, n) => n == 9)</c>.</param>
        public void Register<TTracked>(string displayString,
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            Expression<Func<TTracked, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false,
            Func<TTracked, int, bool> predicate = null)
            where TTracked : class
        {
            // Portfolio-level figure: the tree's first level is the configured portfolio alias.
            var resolver = new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc);
            resolver.CompileValueFetcher();

            register(_portfolioAggregateAlias + " | " + displayString, resolver, unitMutator, isSelectedByDefault, predicate);
        }

        /// <summary>
        /// Registers a tracked portfolio object (such as risk measures or convergence tests) whose property will be used for
        /// ranking and filtering.  Whenever a filter is applied, the portfolio object needs to be tracked.
        /// </summary>
        /// <typeparam name="TTracked">Any object of interest to track while filtering.</typeparam>
        /// <param name="customAggregateName">Replaces the portfolio alias as the first level of the tree, giving
        /// a custom description for the type of object being tracked.</param>
        /// <param name="displayString">Final displayString attribute for the <see cref="DynamicPropertySelectorViewModel"/> tree.</param>
        /// <param name="trackedPropertyExpression">A path through the <see cref="Portfolio"/> to reach an instance of
        /// <see cref="TTracked"/>.</param>
        /// <param name="propertyResolverFunc">An expression path that resolves a specific property of one instance of
        /// <see cref="TTracked"/>, i.e. a particular risk measure or convergence test.</param>
        /// <param name="unitMutator">Optionally turn on unit selection in the tree by passing a delegate method to mutate
        /// units.</param>
        public void Register<TTracked>(string customAggregateName, string displayString,
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            Expression<Func<TTracked, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false,
            Func<TTracked, int, bool> predicate = null)
            where TTracked : class
        {
            var resolver = new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc);
            resolver.CompileValueFetcher();

            register(customAggregateName + " | " + displayString, resolver, unitMutator, isSelectedByDefault, predicate);
        }

        /// <summary>
        /// Registers a tracked portfolio object (such as risk measures or convergence tests) for all active books in the
        /// portfolio. <br/>
        /// Example: <c>trackedPropertyExpression = p => p.Results.RiskMeasures; propertyResolverFunc =
        /// (riskMeasures, b) => riskMeasures[b.AccountName].Mean</c>
        /// </summary>
        public void Register<TTracked>(string displayString,
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            Expression<Func<TTracked, TBook, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false,
            Func<TTracked, int, bool> predicate = null)
            where TTracked : class
        {
            // Only books active at registration time get entries; books activated later are not
            // added until registered again.
            var books = Portfolio.Data.Books
                .Where(x => x.IsActive);

            foreach (var book in books)
            {
                // Each book needs its own resolver because the value fetcher is compiled against
                // that book.
                var resolver = new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(
                    trackedPropertyExpression, propertyResolverFunc);
                resolver.CompileValueFetcher(book);

                // Book names containing '|' would add extra tree levels, since register splits the
                // display string on it.
                register(book.Name + " | " + displayString, resolver, unitMutator, isSelectedByDefault, predicate);
            }
        }

        private void register<TTracked>(string displayString, DynamicPropertyResolver<TPortfolio, TTracked, TBook> resolver,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator, bool isSelectedByDefault,
            Func<TTracked, int, bool> predicate)
            where TTracked : class
        {
            // Each '|'-separated part is one tree level; the last part is the leaf label, e.g.
            // "Portfolio | Mean" gives levels Portfolio and Mean.
            var tree = displayString.Split('|').Select(x => x.Trim()).ToList();
            var item = new DynamicPropertySelectorItem<TPortfolio, TTracked, TBook>(tree.LastOrDefault(), displayString, resolver,
                isSelectedByDefault, unitMutator);

            // A path already in the tree is kept and this item is skipped, though its predicate
            // below is still stored.
            PropertySelectorVm.AddItem(tree, item, SelectorTreeExistingItemHandling.SkipAdd);

            if (predicate is not null)
            {
                _contextualPreFilterPredicates[getKeyFor(resolver)] =
                    (x, n) => predicate(x as TTracked, n);
            }
        }

        private string getKeyFor(IDynamicPropertyResolver resolver)
        {
            // A null tracked expression still yields a key made from "|" and the resolver string.
            return resolver.TrackedPropertyExpression?.ToString() + "|" + resolver.ResolverExpressionString;
        }

        public void ResetPropertySelectorVm()
        {
            // Replacing the tree switches the ranking pipeline to the new one; the stored
            // predicates are kept.
            PropertySelectorVm = new DynamicPropertySelectorViewModel(null);
        }

        private void populateTrialData()
        {
            // Suspending notifications makes the clear and refill raise one reset instead of a
            // change per item.
            using (FilteredTrialData.SuspendNotifications())
            {
                FilteredTrialData.Clear();
                FilteredTrialData.AddRange(Viewer.GetTrialDataWithTrialInfo(Portfolio, p => p.Results));
            }
        }
    }
}
