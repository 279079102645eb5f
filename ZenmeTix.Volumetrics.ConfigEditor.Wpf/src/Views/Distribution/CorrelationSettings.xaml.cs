/*
 * Code-behind for the correlation settings panel. On each activation it creates a new view model,
 * copies it into DataContext, and fills the family cards from the view model's AllFamilies.
 */
using ReactiveUI;

using System.Windows;
using System.Windows.Controls;
using System.Reactive.Disposables;

using ReactiveUI.Legacy;

using ZenmeTix.Utility;
using ZenmeTix.Extensions;

using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Converters;


namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution
{
    public class CorrelationSettingsBase : ReactiveUserControl<CorrelationSettingsViewModel>
    {

    }
    public partial class CorrelationSettings : CorrelationSettingsBase
    {
        public CorrelationSettings()
        {
            this.InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // A new view model is built on every activation, so reopening the panel regroups
                // the correlations from the service's current list.
                ViewModel = new CorrelationSettingsViewModel();

                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Bind the ViewModel fields to the view
                this.OneWayBind(ViewModel, vm => vm.AllFamilies, v => v.CorrelationFamilyCards.ItemsSource).DisposeWith(disposables);

            });
        }
    }
}
