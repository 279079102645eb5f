/*
 * Keeps a list of book item view models in step with a live book collection, and exposes commands
 * that add new books or import copies from another portfolio. The constructor builds one shared
 * change stream from the collection. Several pipelines hang off it: one projects books into the
 * bound item list on the UI thread, one pushes the total scenario weighting to every item, and one
 * counts active books. Adding and importing go through interactions that the view must handle.
 * Imported books are copied by a static helper, which also carries their distribution and
 * correlation entries into the target Monte Carlo portfolio.
 */
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ZenmeTix.Utility;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Annotations;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Non-generic entry point so callers get T inferred from the collection argument instead of
    /// spelling out the generic type.
    /// </summary>
    public static class BookListViewModel
    {
        public static BookListViewModel<T> Create<T>(IBookCollection<T> books, IPortfolioConfig config) where T : IBook => new BookListViewModel<T>(books, config);
    }

    public class BookListViewModel<T> : ReactiveObject, IBookListViewModel
        where T : IBook
    {
        public BookListViewModel([NotNull]IBookCollection<T> books, [NotNull] IPortfolioConfig config)
        {
            Ensure.ArgumentNotNull(books, nameof(books));
            Ensure.ArgumentNotNull(config, nameof(config));

            Config = config;

            InvalidateWeights = LognormalRxCommand.Create();
            
            // Concatenating a never-ending stream keeps downstream operators from ever seeing
            // completion. RefCount lets every pipeline below share one subscription to the
            // collection.
            var sharedBooks = books.ToObservableChangeSet<IBookCollection<T>, T>().Concat(Observable.Never<IChangeSet<T>>()).RefCount();

            // Bound on the main scheduler, so ItemViewModels only changes on the UI thread. A
            // change set larger than 25 items is applied as a reset rather than as individual
            // notifications.
            sharedBooks.Transform(x => (BookListItemViewModel)BookListItemViewModel.Create(x, books))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _ItemViewModels, 25)
                .Subscribe();

            // Recomputes the weighting total whenever any book's ScenarioWeighting changes, then
            // hands that same total to every item; weights 2, 3 and 5 send 10 to each item.
            // Skipped while the bound list is still empty.
            sharedBooks.Sum(b => b.ScenarioWeighting)
                .InvalidateWhen(sharedBooks.WhenPropertyChanged(b => b.ScenarioWeighting).ToUnit())
                .Where(_ => !ItemViewModels.IsNullOrEmpty())
                .Do(
                    sumOfWeights => ItemViewModels.ForEach(
                        vm => vm.CalculateNormalizedProbability
                            .Execute(sumOfWeights)
                            .Subscribe()
                    )
                )
                .Subscribe();

            // Also re-sends the total whenever the bound list grows or shrinks, summing from the
            // items themselves. Items bound later on the UI thread still receive a total this way.
            ItemViewModels.WhenAnyValue(x => x.Count)
                .Where(_ => !ItemViewModels.IsNullOrEmpty())
                .Do(_ => ItemViewModels.ForEach(vm => vm.CalculateNormalizedProbability.Execute(ItemViewModels.Sum(x => x.Item.ScenarioWeighting)).Subscribe()))
                .Subscribe();

            // Recounts across the whole collection on each IsActive change instead of tracking
            // increments, so the value cannot drift.
            sharedBooks.WhenPropertyChanged(b => b.IsActive)
                .Select(_ => books.Count(b => b.IsActive))
                .ToProperty(this, nameof(ActiveBooksCount), out _ActiveBooksCount);

            ItemViewModels.WhenAnyValue(x => x.Count).Subscribe(_ => TotalBooksCount = ItemViewModels.Count);

            // Asks the view for a new book. OfType drops any answer that is not a T, including
            // null. Once the bound list count equals MaxBooks (50 by default), a message box is
            // shown and nothing is added.
            AddNewBook = ReactiveCommand.Create(() =>
            {
                this.ConfirmNewBook.Handle(Unit.Default)
                    .OfType<T>()
                    .Do(x =>
                    {
                        if (ItemViewModels.Count == MaxBooks)
                        {
                            MessageBox.Show(@"The maximum number of " + MaxBooks + @" has already been reached.", "Maximum already reached.", MessageBoxButton.OK);
                            return;
                        }

                        books.Add(x);
                    })
                    .Subscribe();
            });

            // Waits for the view to supply the books to copy, returns to the UI thread before
            // copying them into the collection, and completes with Unit.
            Import = ReactiveCommand.CreateFromObservable(() =>
                this.ConfirmImportBooks.Handle(Unit.Default)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(booksToCopy => copyBooks(books, booksToCopy))
                    .Select(a => Unit.Default)
            );

            ImportSpecial = ReactiveCommand.Create(RxUiHelpers.NoOp);
        }

        /// <summary>
        /// Returns at once on null or empty input. The target portfolio is the first existing
        /// book's Monte Carlo portfolio, or else the active portfolio of the current Monte Carlo
        /// app. The source portfolio comes from the first incoming book.
        /// </summary>
        private static void copyBooks(IBookCollection<T> books, IEnumerable<IBook> booksToCopy)
        {
            if (booksToCopy.IsNullOrEmpty())
            {
                return;
            }

            var newCorrelations = new List<ICorrelation>();

            var copyingToMonteCarloPortfolio =
                (books.FirstOrDefault()?.Portfolio as IMonteCarloPortfolio) ?? ((IApp)ZenmeTixApp.CurrentMonteCarlo).Portfolios.Active as IMonteCarloPortfolio;

            var sourceMonteCarloPortfolio = booksToCopy.FirstOrDefault().Portfolio as IMonteCarloPortfolio;

            foreach (var bookClone in booksToCopy)
            {
                // The old Uid is kept before regenerating so that every source distribution
                // property and correlation data path naming it can be rewritten to the new Uid
                // text.
                var oldGuid = bookClone.Uid;
                bookClone.RegenerateGuid();

                foreach (var distL in sourceMonteCarloPortfolio.Distributions)
                {
                    if (distL.Property.Contains(oldGuid.ToString()))
                    {
                        distL.Property = distL.Property.Replace(oldGuid.ToString(), bookClone.Uid.ToString());
                    }
                }

                foreach (var distL in sourceMonteCarloPortfolio.Correlations)
                {
                    if (distL.Parameters.Any(x => x.DataPath.Contains(oldGuid.ToString())))
                    {
                        for (int i = 0; i < distL.Parameters.Count(); i++)
                        {
                            // Parameters is cast to a List so each DataPath can be reassigned in
                            // place; the path is turned into a string, the Uid text replaced, and
                            // the result cast back to DataPath.
                            var parameters = (List<CorrelatedParameterInfo>)distL.Parameters;
                            parameters[i].DataPath = (DataPath)parameters[i].DataPath.ToString().Replace(
                                oldGuid.ToString(), bookClone.Uid.ToString());
                        }
                    }
                }
            }

            // Only books of type T are added to the collection here. Each copy is attached to the
            // target portfolio after it is added, and the source distributions and correlations
            // that reference it are copied by value into the target.
            foreach (var sourceBook in booksToCopy.OfType<T>())
            {
                var copy = (T)sourceBook.Copy();
                books.Add(copy);

                copy.SetPortfolio(copyingToMonteCarloPortfolio);

                var copyingDistributions = sourceMonteCarloPortfolio.Distributions.Where(x => x.Property.Contains(copy.Uid.ToString()))
                    .Select(sourceMapping =>
                    {
                        var x = ((ICopiesByValue<IDistributionMapping>)sourceMapping).Copy();
                        x.Property.Replace(sourceBook.Uid.ToString(), copy.Uid.ToString());
                        return x;
                    });
                copyingToMonteCarloPortfolio.Distributions.AddRange(copyingDistributions);

                copyingToMonteCarloPortfolio.Correlations.AddRange(
                    sourceMonteCarloPortfolio.Correlations.Where(x => x.Parameters.Any(y => y.DataPath.Contains(sourceBook.Uid.ToString()))).Select(x =>
                    {
                        return ((ICopiesByValue<ICorrelation>)x).Copy();
                    })
                );
            }

            foreach (var correlation in newCorrelations)
            {
                var parameters = (List<CorrelatedParameterInfo>)correlation.Parameters;
                for (int i = 0; i < parameters.Count; i++)
                {
                    int j = 0;

                    while (j < booksToCopy.Count())
                    {
                        parameters[i].DataPath.Replace(
                            ((IPortfolio)sourceMonteCarloPortfolio).Data.Books.ElementAt(j).Uid.ToString(),
                            books.First(x => x.Uid == booksToCopy.ElementAt(j).Uid).Uid.ToString());
                        j++;
                    }
                }
            }

            // Runs once after all copies are added, so correlation view models for the target
            // portfolio reflect every imported book.
            CorrelationService.Current.RebuildViewModels(copyingToMonteCarloPortfolio);
        }

        /// <summary>
        /// Filled only by the bound pipeline in the constructor; observers see updates on the UI
        /// thread.
        /// </summary>
        public ReadOnlyObservableCollection<BookListItemViewModel> ItemViewModels => _ItemViewModels;

        private readonly ReadOnlyObservableCollection<BookListItemViewModel> _ItemViewModels;

        public IPortfolioConfig Config { get; }

        private readonly ObservableAsPropertyHelper<int> _ActiveBooksCount;
        public int ActiveBooksCount => _ActiveBooksCount.Value;

        private int _MaxBooks = 50;
        public int MaxBooks
        {
            get => _MaxBooks;
            set => this.RaiseAndSetIfChanged(ref _MaxBooks, value);
        }

        private int _TotalBooksCount;
        public int TotalBooksCount
        {
            get => _TotalBooksCount;
            set => this.RaiseAndSetIfChanged(ref _TotalBooksCount, value);
        }

        public Func<IBook, IBook> ConfirmCopyHandler { get; set; }
        public ReactiveCommand<Unit, Unit> InvalidateWeights { get; }
        public ReactiveCommand<Unit, Unit> AddNewBook { get; }
        public ReactiveCommand<Unit, Unit> ImportSpecial { get; }
        /// <summary>
        /// The view's handler supplies the book to add; anything that is not a T is ignored by
        /// AddNewBook.
        /// </summary>
        public Interaction<Unit, IBook> ConfirmNewBook { get; } = new Interaction<Unit, IBook>();
        public ReactiveCommand<Unit, Unit> Import { get; }
        /// <summary>
        /// The view's handler supplies the books to import; a null or empty answer copies nothing.
        /// </summary>
        public Interaction<Unit, IEnumerable<IBook>> ConfirmImportBooks { get; } = new Interaction<Unit, IEnumerable<IBook>>();
    }
}
