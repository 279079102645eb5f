/*
 * Hosts the view that lets the user pick a result and a result type, and shows the trial table for
 * the chosen one. On each activation it creates a fresh view model from the given results view
 * model, binds the two selectors to it and hands its table view model to the embedded view host.
 * It also shows the export progress text, and the progress panel is visible only while a status
 * message exists.
 */
using System;
using System.Diagnostics.Contracts;
using System.Reactive.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ZenmeTix.Extensions;
using Telerik.Windows.Controls;
using System.Reactive.Disposables;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable
{
    /// <summary>
    /// Non-generic base so the XAML partial class can derive from the generic ReactiveUserControl.
    /// </summary>
    public class TrialDataTableChooserViewBase : ReactiveUserControl<TrialDataTableChooserViewModel> { }

    public partial class TrialDataTableChooserView : TrialDataTableChooserViewBase
    {
        public TrialDataTableChooserView(ResultsViewModel resultsViewModel)
        {
            this.InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // Set up before the view model is assigned, so DataContext follows that
                // assignment.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(disposables);

                this.ViewModel = new TrialDataTableChooserViewModel(resultsViewModel);

                this.OneWayBind(this.ViewModel, viewModel => viewModel.ResultSelectionItems, view => view.ResultsSelector.ItemsSource).DisposeWith(disposables);
                this.Bind(this.ViewModel, viewModel => viewModel.SelectedResult, view => view.ResultsSelector.SelectedItem).DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, viewModel => viewModel.ResultTypeItems, view => view.ResultsTypeSelector.ItemsSource).DisposeWith(disposables);
                this.Bind(this.ViewModel, viewModel => viewModel.SelectedResultType, view => view.ResultsTypeSelector.SelectedItem).DisposeWith(disposables);
                //Bind to the table view
                this.ResultsVMVH.ViewModel = ViewModel.TableViewModel;

                // Observing on the main-thread scheduler lets the text block be updated whichever
                // thread raises the status change.
                this.WhenAnyValue(x => x.ViewModel.E2EStatus).ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    E2EStatusMsg.Text = ViewModel.E2EStatus?.Message1;
                }).DisposeWith(disposables);

                // The converter shows the panel for any non-null message, including an empty one,
                // and collapses it when the message is null.
                this.OneWayBind(this.ViewModel, (vm => vm.E2EStatus.Message1), (view =>view.ExporingInProgressPanel.Visibility ), 
                    x => x!=null ? Visibility.Visible : Visibility.Collapsed 
                    )
                    .DisposeWith(disposables);
            });

        }
    }
}
