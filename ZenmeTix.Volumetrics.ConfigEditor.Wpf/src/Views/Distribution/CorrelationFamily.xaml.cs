/*
 * Code-behind for a card that shows one correlation family. On activation it mirrors the view
 * model into DataContext and binds the family's items and name one way into the card. Its buttons
 * forward bulk edits to the view model, which applies them to every item.
 */
using ReactiveUI;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Utility;
using ZenmeTix.Extensions;
using System.Windows.Controls;
using ZenmeTix.Volumetrics.Wpf;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution
{
    /// <summary>
    /// Non-generic base that lets the XAML partial class derive from ReactiveUserControl with a
    /// fixed view model type.
    /// </summary>
    public class CorrelationFamilyBase : ReactiveUserControl<CorrelationFamilyViewModel> { }
    public partial class CorrelationFamily
    {
        public CorrelationFamily()
        {
            InitializeComponent();

            // Bindings made here are disposed when the view deactivates and are made again on the
            // next activation.
            this.WhenActivated(disposables =>
            {
                this
                    .WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.CorrelationItems, v => v.CorrelationItems.ItemsSource)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.Name, v => v.CorrelationFamilyCard.SubTitle)
                    .DisposeWith(disposables);
            });
        }

        private void SetAllToZero_Click(object sender, RoutedEventArgs e)
        {
            // Each click handler does nothing while no view model is set.
            if (ViewModel != null)
            {
                ViewModel.SetAllToZero();
            }
        }

        private void EnableAll_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.EnableDisableAll(EnableAll.IsChecked.Value);
            }
        }

        private void IsLockedButton_Checked(object sender, RoutedEventArgs e)
        {
            if(ViewModel != null)
            {
                ViewModel.LockUnlockAll(IsLockedButton.IsChecked.Value);
            }
        }
    }
}
