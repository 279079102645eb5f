/*
 * A user control that creates its view model when it is activated, copies that view model into
 * DataContext, and one-way binds the property picker, the probit chart and the title text into
 * named child controls. The screenshot handler saves the chart as a PNG with the title drawn on
 * it, then removes the title again.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Charts;
using ZenmeTix.Wpf;
using ReactiveUI;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Probit
{
    public class PwellProbitViewBase: ReactiveUserControl<PwellProbitViewModel>
    {
    }
    /// <summary>
    /// Interaction logic for PwellProbitView.xaml
    /// </summary>
    public partial class PwellProbitView : PwellProbitViewBase
    {
        public PwellProbitView(ResultsViewModel resultsViewModel)
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);
                // A new view model is built from the constructor's results view model on every
                // activation, so nothing held by an earlier instance carries over.
                ViewModel = new PwellProbitViewModel(resultsViewModel);
                this.OneWayBind(ViewModel, vm => vm.PwellChartPropertyPickerViewModel, v => v.PropertyPicker.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ProbitChartViewModel, v => v.TheChart.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ChartTitle, v => v.ChartTitle.Text)
                    .DisposeWith(disposables);
            });
        }

        private void ScreenShot_Click(object sender, RoutedEventArgs e)
        {
            // The title is shown only for the capture: it is set and redrawn before saving, then
            // set to null and redrawn afterwards.
            ViewModel.ProbitChartViewModel.Title = ViewModel.ChartTitle;
            ViewModel.ProbitChartViewModel.ShouldRedraw = true;
            // The chart's rendered ActualHeight and ActualWidth are truncated to ints and passed
            // as the size overrides for the saved image.
            TheChart.SaveUIElementAsPng(overrideHeight:(int)TheChart.ActualHeight, overrideWidth:(int)TheChart.ActualWidth);
            ViewModel.ProbitChartViewModel.Title = null;
            ViewModel.ProbitChartViewModel.ShouldRedraw = true;
        }
    }
}
