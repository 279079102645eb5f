/*
 * Shows the storage-efficiency methods in a combo box and keeps the selection in sync with
 * StorageEfficiencyComboBoxViewModel while the view is active. StorageEfficiencyComboBoxViewBase
 * gives a non-generic base typed to that view model.
 */
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models.Yield;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;


namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public class StorageEfficiencyComboBoxViewBase : ReactiveUserControl<StorageEfficiencyComboBoxViewModel>
    { }

    public partial class StorageEfficiencyComboBoxView : StorageEfficiencyComboBoxViewBase
    {
        public StorageEfficiencyComboBoxView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                        .BindTo(this, v => v.DataContext)
                        .DisposeWith(disposables);

                // ItemsSource is filled one way only. SelectedItem is bound both ways, so picking
                // an item runs the view model's setter, which writes the method into the zone.
                this.OneWayBind(ViewModel,
                                vm => vm.StorageEfficiencySelectionItemList,
                                v => v.StorageEfficiencyMethodsList.ItemsSource).DisposeWith(disposables);

                this.Bind(ViewModel,
                          vm => vm.SelectedStorageEfficiencyMethod,
                          v => v.StorageEfficiencyMethodsList.SelectedItem).DisposeWith(disposables);


            });
        }
    }
}
