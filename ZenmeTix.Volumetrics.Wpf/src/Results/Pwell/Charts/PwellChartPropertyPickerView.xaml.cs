/*
 * Fills the well, pwell and result property lists in the markup from the picker view model, and
 * keeps DataContext pointing at that view model. The bindings are made on each activation and are
 * disposed on deactivation.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Wpf.Views;
using ReactiveUI;
using Serilog;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Charts
{
    /// <summary>
    /// Non-generic base class that the partial view derives from, closing ReactiveUserControl over
    /// the picker view model.
    /// </summary>
    public class PwellChartPropertyPickerViewBase : ReactiveUserControl<PwellChartPropertyPickerViewModel> { }

    /// <summary>
    /// Interaction logic for PwellChartPropertyPickerView.xaml
    /// </summary>
    public partial class PwellChartPropertyPickerView : PwellChartPropertyPickerViewBase
    {
        public PwellChartPropertyPickerView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Mirrors ViewModel into DataContext, so bindings written in the markup resolve
                // against the same view model.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.WellItems, v => v.AvailableWells.ItemsSource).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.PwellItems, v => v.AvailablePwells.ItemsSource).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.ResultPropertyItems, v => v.AvailableResults.ItemsSource).DisposeWith(disposables);

            });

        }
    }
}
