/*
 * Hosts the chooser screen for input/output results. On each activation it builds a fresh
 * InputOutputChooserViewModel from the constructor's ResultsViewModel, makes it the DataContext,
 * and binds the type and result selectors both ways to its selections. It also passes the child
 * InputOutputVM to ResultsVMVH, shows the export status, and ties the hide-empty toggle to the
 * child's HideEmptyStatLines, disposing every binding on deactivation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Extensions;
using ReactiveUI;
using ZenmeTix.Volumetrics.Wpf.Views.Results;
using ZenmeTix.Volumetrics.Wpf.Helpers;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.InputOutputTable
{
    public partial class InputOutputChooserView : InputOutputChooserViewBase
    {
        public InputOutputChooserView(ResultsViewModel resultsViewModel)
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // This is set up before ViewModel is assigned so that the assignment on the next
                // line flows into DataContext at once.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.ViewModel = new InputOutputChooserViewModel(resultsViewModel);

                this.OneWayBind(this.ViewModel, vm => vm.ResultSelectionItems, v => v.ResultsSelector.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.SelectedResult, v => v.ResultsSelector.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.ResultTypeItems, v => v.ResultsTypeSelector.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.SelectedResultType, v => v.ResultsTypeSelector.SelectedItem)
                    .DisposeWith(disposables);

                this.ResultsVMVH.ViewModel = this.ViewModel.InputOutputVM;

                // ObserveOn keeps the TextBlock update on the main thread whatever thread raises
                // the status change.
                this.WhenAnyValue(x => x.ViewModel.E2EStatus)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        this.E2EStatusMsg.Text = ViewModel.E2EStatus?.Message1;                        
                    })
                    .DisposeWith(disposables);

                // The panel shows only while a status message exists: a null Message1 gives
                // Collapsed, and any text gives Visible.
                this.OneWayBind(this.ViewModel, x => x.E2EStatus.Message1, v => v.ExporingInProgressPanel.Visibility, a => a == null ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.InputOutputVM.HideEmptyStatLines, v => v.HideEmptyResourcesToggle.IsChecked)
                    .DisposeWith(disposables);
            });
        }
    }

    public class InputOutputViewBase : ReactiveUI.ReactiveUserControl<Volumetrics.Wpf.Views.Results.InputOutputTable.InputOutputViewModel>
    {
    }
}
