using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ClosedXML.Excel;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Charting.DynamicCharting;
using ZenmeTix.Wpf.Controls;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using Color = System.Drawing.Color;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <summary>
    ///   Interaction logic for ChartBoardView.xaml
    /// </summary>
    public partial class ChartBoardView : ChartBoardViewBase
    {
        /// <summary>
        /// The view model is required up front; every chart is wired only once the view is
        /// activated.
        /// </summary>
        public ChartBoardView(ResultsViewModel resultsViewModel)
        {
            InitializeComponent();
            // A null view model fails here, before any activation-time wiring can touch it.
            ViewModel = resultsViewModel ?? throw new ArgumentNullException(nameof(resultsViewModel));

            // This block runs again on each activation. The chart view models are rebuilt each
            // time, and subscriptions added to disposables end on deactivation.
            this.WhenActivated(disposables =>
            {
                // Hook the board view up to the parent
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Link the stacked bar chart
                // NOTE: NEED TO LOCK THIS BECAUSE IT CAUSE STOP EXECUTION 
                // WHEN IT FIRE DRAGGING
                lock (LockObj)
                {
                    // The stacked bar chart binds to the whole results view model. The other
                    // charts get their own dynamic chart view models.
                    BarChart0.ViewModel = ViewModel;
                }

                // Link the probit
                Probit0.ViewModel = addSelections(new DynamicProbitViewModel<IProspect, IZone>(ViewModel.Prospect, ViewModel.TrialData, PortfolioOrBookDataSource.Book), resultsViewModel.Prospect);
                // The selector mode is set after addSelections so that call does not override it.
                Probit0.ViewModel.SelectorVm.ProductSelectorVM.Mode = SelectorMode.MultipleSelection;
                // Values show group separators and up to six decimals with trailing zeros dropped,
                // e.g. 1234567.25 shows as "1,234,567.25" in an en-US culture.
                Probit0.ViewModel.ChartVm.ValueFormatter = x => $"{x:0,0.######}";

                // Link the histogram
                Histogram0.ViewModel = addSelections(new DynamicHistogramViewModel<IProspect, IZone>(ViewModel.Prospect, ViewModel.TrialData, PortfolioOrBookDataSource.Book), resultsViewModel.Prospect);
                Histogram0.ViewModel.SelectorVm.ProductSelectorVM.Mode = SelectorMode.MultipleSelection;
                Histogram0.ViewModel.ChartVm.ValueFormatter = x => $"{x:0,0.######}";
                Histogram0.ViewModel.SelectorVm.ProductSelectorVM.Mode = SelectorMode.MultipleSelection;

                // Link the Scatter
                Scatter0.ViewModel = addSelections(new DynamicScatterViewModel<IProspect, IZone>(ViewModel.Prospect, ViewModel.TrialData, PortfolioOrBookDataSource.Book), resultsViewModel.Prospect);
                Scatter0.ViewModel.SelectorVm.ProductSelectorVM.Mode = SelectorMode.MultipleSelection; //Setting initial mode after addSelections because it changes the state.
                Scatter0.ViewModel.YSelectorVm.ProductSelectorVM.Mode = SelectorMode.MultipleSelection;

                // Link the Reverse Cumulative Probability
                RevCum0.ViewModel = buildRevCumViewModel(new DynamicReverseCumulativeProbabilityViewModel<IProspect, IZone>(ViewModel.Prospect, ViewModel.TrialData, PortfolioOrBookDataSource.Book));
                RevCum0.ViewModel.SelectorVm.ProductSelectorVM.Mode = SelectorMode.MultipleSelection;

                // Link the bar chart
                BarLine0.ViewModel = buildBarLineViewModel(new DynamicValueColumnProbabilityLineViewModel<IProspect, IZone>(ViewModel.Prospect, ViewModel.TrialData, PortfolioOrBookDataSource.Book));
                BarLine0.ViewModel.SelectorVm.ProductSelectorVM.Mode = SelectorMode.MultipleSelection;
                // Any configured mean type other than AverageOfAll turns on the clipped mean.
                BarLine0.ViewModel.ChartVm.IsClippedMean = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionMean != DistributionMeanType.AverageOfAll;

                // Nudge the prefetch along once this view has been activated
                this.WhenAnyValue(x => x.ViewModel.PreFetchResults)
                    .ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.PreFetchResults)
                    .DisposeWith(disposables);
            });
        }
    }
}
