/*
 * Hosts a scatter chart control whose bindings are created on each activation and released with
 * that activation's disposables. The view model feeds the chart, the loading overlay and the
 * legend items, and a toggle shows or hides the legend. Edit opens a modal editor on a copy of the
 * view model. A non-null result replaces the current view model, which re-drives every binding.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using ReactiveUI;
using ZenmeTix.Extensions;
using static ZenmeTix.Wpf.DialogHelpers;

namespace ZenmeTix.Wpf.Charting.DynamicCharting {
	public class DynamicScatterDisplayViewBase : ReactiveUserControl<DynamicScatterViewModel> {
	}

	public partial class DynamicScatterDisplayView : DynamicScatterDisplayViewBase {
		public DynamicScatterDisplayView() {
			InitializeComponent();
			this.WhenActivated(disposables => {
				this.WhenAnyValue(v => v.ViewModel)
					.BindTo(this, v => v.DataContext)
					.DisposeWith(disposables);

				// The chart is set to 500 by 500 again on every activation.
				TheChart.Height = 500;
				TheChart.Width = 500;

				this.OneWayBind(ViewModel, vm => vm.ChartVm, view => view.TheChart.ViewModel)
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

				// With zero series the overlay is Visible; with one or more it is Collapsed.
				this.OneWayBind(
					ViewModel,
					vm => vm.ChartVm.ZenmeTixSeries.Count,
					view => view.LoadingOverlay.Visibility,
					x => x < 1
						? Visibility.Visible
						: Visibility.Collapsed
				).DisposeWith(disposables);

			    this.OneWayBind(
			        ViewModel,
			        vm => vm.LegendItems,
			        view => view.Legend.ItemsSource
			        ).DisposeWith(disposables);

			    // A null (indeterminate) check state is filtered out, so the legend keeps its last
			    // visibility.
			    this.WhenAnyValue(view => view.IsLegendEnabledToggle.IsChecked)
			        .Where(maybeEnabled => maybeEnabled.HasValue)
			        .Select(enabled => enabled.Value ? Visibility.Visible : Visibility.Collapsed)
			        .BindTo(
			            this,
			            view => view.LegendContainer.Visibility
			            )
			        .DisposeWith(disposables);
			});
		}

		private async Task<DynamicScatterViewModel> ShowEditViewInDialog() {
			// The editor gets a copy, so the live view model changes only when the Edit
			// subscription receives a non-null result.
			var editView = new DynamicScatterEditView(ViewModel.Copy());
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
