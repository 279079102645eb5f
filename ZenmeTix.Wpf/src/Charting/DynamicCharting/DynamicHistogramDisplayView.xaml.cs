using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using ReactiveUI;
using ZenmeTix.Extensions;
using static ZenmeTix.Wpf.DialogHelpers;


namespace ZenmeTix.Wpf.Charting.DynamicCharting {
	public partial class DynamicHistogramDisplayView : DynamicHistogramDisplayViewBase {
		/// <summary>
		/// Bindings are made inside WhenActivated so that every subscription is disposed when the
		/// view deactivates and recreated if it is activated again.
		/// </summary>
		public DynamicHistogramDisplayView() {
			InitializeComponent();
			this.WhenActivated(disposables => {
                // Do the main binding of the ChartVM
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Set up the binding between the ChartVM and the TheChart control
                this.OneWayBind(ViewModel, vm => vm.ChartVm.Title, view => view.TheChart.ViewModel.XAxisTitle)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ChartVm, view => view.TheChart.ViewModel)
                    .DisposeWith(disposables);
                
                // Switch drops the collection-change subscription of the previous Data collection
                // whenever ChartVm or Data is replaced, so only the current collection is
                // observed.
                this.WhenAnyValue(x => x.ViewModel.ChartVm.Data)
                    .WhereNotNull()
                    .Select(x => x.WhenCollectionChanged())
                    .Switch()
                    .Do(seriesCollection => { })
                    .Subscribe()
                    .DisposeWith(disposables);

                this.BindCommand(
                    ViewModel,
                    vm => vm.Edit,
                    view => view.EditButton
                ).DisposeWith(disposables);
                
                // When the edit button is clicked, ...
                this.WhenAnyObservable(view => view.ViewModel.Edit)
                    .SelectMany(
                        _ => ShowEditViewInDialog()
                    )
                    .WhereNotNull()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    // The result of the edit is a new VM, so just set it as
                    // our current VM and let it all shake out
                    .BindTo(
                        this,
                        x => x.ViewModel
                    )
                    .DisposeWith(disposables);

                // The overlay stays visible while Data is empty, e.g. a count of 0 shows it and a
                // count of 1 or more collapses it.
                this.OneWayBind(
                    ViewModel,
                    vm => vm.ChartVm.Data.Count,
                    view => view.LoadingOverlay.Visibility,
                    x => x < 1
                        ? Visibility.Visible
                        : Visibility.Collapsed
                ).DisposeWith(disposables);

                /* When the count of our PortfolioBook selects change, auto select
                 * the first one, since we know the first one will always be the
                 * one to use for making a histogram VM */
                this.WhenAnyValue(x => x.ViewModel.SelectorVm.PortfolioAndBookSelectorVM.SelectionItems.Count)
                    .Subscribe(a => {
                        // An empty selection list has no first item, and FirstOrDefault below
                        // would return null, so nothing is selected.
                        if (a == 0) {
                            return;
                        }

                        // Every item is cleared before the first is selected, so exactly one entry
                        // ends up selected.
                        foreach (var selectorItemViewModel in ViewModel.SelectorVm.PortfolioAndBookSelectorVM.SelectionItems) {
                            selectorItemViewModel.IsSelected = false;
                        }
                        ViewModel.SelectorVm.PortfolioAndBookSelectorVM.SelectionItems.FirstOrDefault().IsSelected = true;
                    })
                    .DisposeWith(disposables);
            });
		}

        /// <summary>
        /// The dialog edits a copy, so cancelling leaves the displayed view model untouched; only a
        /// committed result replaces ViewModel.
        /// </summary>
        private async Task<DynamicHistogramViewModel> ShowEditViewInDialog() {
            var editView = new DynamicHistogramEditView(ViewModel.Copy());
            var vm = await this
                .ShowViewInModal(
                    editView,
                    dialogIdentifierOrSearchStrategy: DialogIdentifierSearchStrategy.LowestLevel,
                    x => x.Cancel,
                    x => x.Commit
                );
            return vm;
        }
    }
}
