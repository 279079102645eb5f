/*
 * Once the control is activated, it creates its view model from the ResultsViewModel given to the
 * constructor, copies it into DataContext, and binds two selectors to it. The bindings are
 * released on deactivation.
 */
using System.Reactive.Disposables;
using System.Windows;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public class FilteredTrialTableChooserBase : ReactiveUserControl<FilteredTrialTableChooserViewModel>
    {
    }

    public partial class FilteredTrialTableChooser : FilteredTrialTableChooserBase
    {
        public FilteredTrialTableChooser(ResultsViewModel resultsViewModel)
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Set up before the assignment below, so the new view model also reaches
                // DataContext.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Runs on every activation, so each activation gets a fresh view model.
                ViewModel = new FilteredTrialTableChooserViewModel(resultsViewModel);

                this.OneWayBind(ViewModel, vm => vm.ResultSelectionItems, v => v.ResultsSelector.ItemsSource)
                    .DisposeWith(disposables);

                // Two-way, so the selection flows both ways.
                this.Bind(ViewModel, vm => vm.SelectedResult, v => v.ResultsSelector.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ResultTypeItems, v => v.ResultsTypeSelector.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.SelectedResultType, v => v.ResultsTypeSelector.SelectedItem)
                    .DisposeWith(disposables);

                // Must come after the assignment above, which supplies the nested view model.
                ResultsVMVH.ViewModel = ViewModel.FilteredResultTrialTableViewModel;
            });
        }
    }
}
