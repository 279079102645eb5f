/*
 * Builds the list of selectable items for a portfolio: one aggregate entry for the whole portfolio
 * plus one entry per active book, chosen by DataSource. The portfolio is either fixed by the
 * constructor or follows the application's active portfolio. Book renames and DataSource changes
 * invoke BuildItemViewModels, whose result first takes over the selection state of matching
 * current items and then replaces SelectionItems; a null portfolio runs ClearItemViewModels
 * through the same path. Commands select or deselect groups of items, and SelectionMode turns on a
 * rule that keeps at most one item selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZenmeTix.Extensions;
using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Wpf.Controls
{
	public class PortfolioAndBookSelectorViewModel : ReactiveObject
	{
		private readonly PortfolioOrBookDataSource _defaultSelection;
		private readonly ISelectorItemViewModel _portfolioAggregate;
		
		private readonly ObservableAsPropertyHelper<IPortfolio> _Portfolio;
		private SelectorMode _SelectionMode;
		private PortfolioOrBookDataSource _DataSource;

		/// <summary>
		/// Change tracking makes the list report property changes of its items, which the
		/// IsSelected subscription in the constructor depends on.
		/// </summary>
		public ReactiveUI.Legacy.ReactiveList<ISelectorItemViewModel> SelectionItems { get; } = new ReactiveUI.Legacy.ReactiveList<ISelectorItemViewModel>() { ChangeTrackingEnabled = true };
		
		public ReactiveCommand<bool, Unit> ForceBookSelections { get; }
		public ReactiveCommand<bool, Unit> ForcePortfolioSelections { get; }
		public ReactiveCommand<Unit, Unit> DeselectAll { get; }

		public PortfolioAndBookSelectorViewModel(PortfolioOrBookDataSource dataSource = PortfolioOrBookDataSource.Both, PortfolioOrBookDataSource defaultSelection = PortfolioOrBookDataSource.Portfolio, IPortfolio portfolio = null)
		{
			DataSource    = dataSource;
			_defaultSelection = defaultSelection;

			var aliasName = ZenmeTixApp.UiConfig.Aliases.Portfolio ?? "*** PORTFOLIO ALIAS UNSET ***";
			// The aggregate has a null Item, which is how ForcePortfolioSelections tells it apart
			// from book entries; it starts selected when the default selection is Portfolio or
			// Both.
			_portfolioAggregate = new SelectorItemViewModel<IBook>(aliasName + " Aggregate", null,
			                                                      _defaultSelection == PortfolioOrBookDataSource.Portfolio || _defaultSelection == PortfolioOrBookDataSource.Both);
			// A given portfolio is fixed for this instance; otherwise the property follows the
			// active portfolio and ignores null values, so it keeps the last one.
			if (portfolio != null)
				Observable.Return(portfolio).ToProperty(this, x => x.Portfolio, out _Portfolio);
			else
				ZenmeTixApp.Current.Portfolios.ActiveChanged.WhereNotNull().ToProperty(this, x => x.Portfolio, out _Portfolio);
			
			ClearItemViewModels = ReactiveCommand.Create(() => Enumerable.Empty<ISelectorItemViewModel>());
			BuildItemViewModels = ReactiveCommand.Create(() => buildItemViewModels());
			
			// Both commands run through this subscription, so synchronization must happen before
			// Fill replaces the current items it reads from.
			BuildItemViewModels.Merge(ClearItemViewModels)
			                   .Subscribe(x =>
			                              {
				                              synchronizeSelectionStatus(x);
				                              SelectionItems.Fill(x);
			                              });
			
			// In single selection, selecting any item deselects every other one. Changes that leave
			// at most one item selected are ignored, so the deselects made here keep the new one.
			SelectionItems.WhenAny(x => x.IsSelected, x => x)
			              .Where(_ => SelectionMode == SelectorMode.SingleSelection)
			              .Where(_ => SelectionItems.Count(x => x.IsSelected) > 1)
			              .Subscribe(item => SelectionItems
				              .Where(x => !x.Equals(item))
				              .ForEach(x => x.IsSelected = false));
			
			DeselectAll = ReactiveCommand.Create(() => SelectionItems.ForEach(x => x.IsSelected = false));

			ForceBookSelections = ReactiveUI.LognormalRxCommand.Create<bool>(isSelected =>
				SelectionItems.OfType<SelectorItemViewModel<IBook>>()
				              .Where(x => x.Item != null)
				              .ForEach(x => x.IsSelected = isSelected));

			ForcePortfolioSelections = ReactiveUI.LognormalRxCommand.Create<bool>(isSelected =>
				SelectionItems.OfType<SelectorItemViewModel<IBook>>()
				              .Where(x => x.Item == null)
				              .ForEach(x => x.IsSelected = isSelected));
			
			// WhenAnyValue emits each book's current name on subscription, so a new portfolio also
			// triggers one build once the throttle settles. Skip(1) ignores the DataSource value
			// already present at construction.
			Observable.Merge(this.WhenAnyValue<PortfolioAndBookSelectorViewModel, IPortfolio>(x => x.Portfolio).WhereNotNull().Select(x =>
					                                                                                                                  {
						                                                                                                                  return WhenAnyBookNameChanged(x.Data.Books);
					                                                                                                                  }).Switch(),
			                 this.WhenAnyValue<PortfolioAndBookSelectorViewModel, PortfolioOrBookDataSource>(x => x.DataSource).Skip(1).ToUnit())
			    .InvokeCommand(this, x => x.BuildItemViewModels);

			// Fires when Portfolio reads null, as it does before the active-portfolio stream has
			// produced a value.
			this.WhenAnyValue<PortfolioAndBookSelectorViewModel, IPortfolio>(x => x.Portfolio)
			    .Where(x => x == null)
			    .InvokeCommand(this, x => x.ClearItemViewModels);
		}

		public IPortfolio Portfolio           => _Portfolio.Value;
		public SelectorMode SelectionMode            { get => _SelectionMode; set => this.RaiseAndSetIfChanged(ref _SelectionMode, value); } 
		public PortfolioOrBookDataSource DataSource  { get => _DataSource; set => this.RaiseAndSetIfChanged(ref _DataSource, value); }
		
		public PortfolioAndBookSelectorViewModel Copy()
		{
			// The copy receives the current Portfolio, so it stays on that portfolio rather than
			// following the active one.
			var copy = new PortfolioAndBookSelectorViewModel(DataSource, _defaultSelection, Portfolio);
				copy.SelectionItems.Fill(SelectionItems.Select(x => x.Copy()));
			return copy;
		}

		internal ReactiveCommand<Unit, IEnumerable<ISelectorItemViewModel>> ClearItemViewModels { get; }
		internal ReactiveCommand<Unit, IEnumerable<ISelectorItemViewModel>> BuildItemViewModels { get; }
		
		private IEnumerable<ISelectorItemViewModel> buildItemViewModels()
		{
			var items = new List<ISelectorItemViewModel>();
			
			// With no active books the result is empty even in Portfolio mode, so the aggregate
			// entry is left out as well.
			if (Portfolio == null || Portfolio.Data.Books.Where(book => book.IsActive).IsNullOrEmpty())
				return Enumerable.Empty<ISelectorItemViewModel>();

			if (DataSource != PortfolioOrBookDataSource.Book)
				items.Add(_portfolioAggregate);
			
			if (DataSource != PortfolioOrBookDataSource.Portfolio)
				foreach (var book in Portfolio.Data.Books.Where(book => book.IsActive))
					items.Add(new SelectorItemViewModel<IBook>(book.Name, book, _defaultSelection == PortfolioOrBookDataSource.Book || _defaultSelection == PortfolioOrBookDataSource.Both));

			// Deselects items in order while more than one is selected, so the last selected item
			// survives. Example: aggregate plus three books all selected gives counts 4, 3, 2, and
			// only the third book stays selected.
			foreach (var vm in items)
				if (SelectionMode == SelectorMode.SingleSelection)
					if (items.Count(x => x.IsSelected) > 1)
						vm.IsSelected = false;
			
			return items;
		}
		
		private void synchronizeSelectionStatus(IEnumerable<ISelectorItemViewModel> viewModels)
		{
			if (!SelectionItems.IsNullOrEmpty())
			{
				foreach (var vm in viewModels)
					vm.IsSelected = SelectionItems.Where(x => x.Equals(vm)).FirstOrDefault()?.IsSelected ?? false;
			}
		}

		/// <summary>
		/// Throttling merges a burst of name changes, including the initial values, into one Unit
		/// after the debounce period; an empty book list never emits.
		/// </summary>
		internal static IObservable<Unit> WhenAnyBookNameChanged(IEnumerable<IBook> books)
		{
			return books.Select(x => x.WhenAnyValue(y => y.Name))
			            .Merge()
			            .Throttle(UiConstants.Debouce)
			            .ToUnit();
		}
	}
}
