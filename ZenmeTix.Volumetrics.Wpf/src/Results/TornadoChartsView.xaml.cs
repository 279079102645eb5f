/*
 * Shows one group of tornado charts per zone. It builds its view model from the shared results
 * view model and, while active, binds that view model to DataContext and its zone host view models
 * to the ZoneTornadoes items.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    /// <summary>
    /// Tornado charts of the results: one group of charts per active zone.
    /// </summary>
    public partial class TornadoChartsView : TornadoChartsViewBase
    {
        public TornadoChartsView(ResultsViewModel resultsViewModel)
        {
            InitializeComponent();
            // The view model is set in the constructor, so it already has a value when the
            // activation bindings run.
            ViewModel = new TornadoChartsViewModel(resultsViewModel);

            this.WhenActivated(disposables =>
            {
                // DisposeWith tears these bindings down on deactivation.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ZoneTornadoesViewHostViewModels, v => v.ZoneTornadoes.ItemsSource).DisposeWith(disposables);
            });
        }
    }

    /// <summary>
    /// XAML cannot name a generic base class directly, so this closed subclass stands in as the
    /// view's base.
    /// </summary>
    public class TornadoChartsViewBase : ReactiveUserControl<TornadoChartsViewModel> { }
}
