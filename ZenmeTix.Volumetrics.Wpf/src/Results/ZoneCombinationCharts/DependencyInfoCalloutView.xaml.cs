/*
 * Shows a callout describing how chance dependence is set up for the active prospect. The view
 * builds its own view model, binds it as DataContext on activation, and copies its strings into
 * two text blocks.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using static ZenmeTix.Volumetrics.Models.Options.ProductTypes;
using ZenmeTix.Wpf;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    /// <summary>
    /// Interaction logic for DependencyInfoCalloutView.xaml
    /// </summary>
    public class DependencyInfoCalloutViewBase : ReactiveUserControl<DependencyInfoCalloutViewModel> { }

    public partial class DependencyInfoCalloutView : DependencyInfoCalloutViewBase
    {
        public DependencyInfoCalloutView()
        {
            InitializeComponent();

            // The view model reads the active prospect in its constructor, so the text reflects
            // the prospect that is active when this view is built.
            this.ViewModel = new DependencyInfoCalloutViewModel();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // The text is assigned once per activation rather than bound, so later changes to
                // the view model strings do not reach the display.
                this.DependenceTypeMessage.Text =  ViewModel.DependencyLevel;
                // The method text ends in "= ", so joining gives one sentence, for example
                // "...Shared Chance = 100%.".
                this.DependenceMethodMessage.Text = ViewModel.DependencyMethod + ViewModel.SharedChance;





            });
        }
    }
}
