/*
 * Shows zone combination probabilities as a pie chart. The view binds its ViewModel as DataContext
 * while activated, and it offers a PNG snapshot and a digits-only text filter. Reset on
 * ZC_PieChartViewModel stores the result selection, weighting and commerciality, then assigns
 * ZoneCombinations, which triggers Bake to rebuild PieSegments in place. Bake makes one green
 * segment per combination above 1% and one grouped segment for the rest. Under chance weighting it
 * also adds red segments that split the remaining failure probability into shared, local and
 * commercial parts. PieSegmentViewModel holds each segment's value, label, tooltip text and
 * brushes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using ReactiveUI;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models.Results;
using SciChart.Charting.Visuals;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    /// <summary>
    /// This non-generic subclass gives the XAML-declared partial view a concrete
    /// ReactiveUserControl type to derive from.
    /// </summary>
    public class ZC_PieChartViewBase : ReactiveUserControl<ZC_PieChartViewModel> { }

    public partial class ZC_PieChartView
        : ZC_PieChartViewBase
    {
        public ZC_PieChartView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // The binding is made inside WhenActivated, so it is disposed when the view
                // deactivates. XAML bindings then resolve against the same view model as
                // ViewModel.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);
            });
        }

        private void ScreenShot_Click(object sender, RoutedEventArgs e)
        {
            ZenmeTix.Wpf.UiHelpers.SaveUIElementAsPng(this);
        }

        private void UIElement_OnPreviewTextInput(
            object sender,
            TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digits, so marking the event handled rejects
            // input like "a" or "-" while "7" passes through.
            System.Text.RegularExpressions.Regex regex =
                new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }

    public class ZC_PieChartViewModel : ReactiveObject
    {
        private ResultsViewModel _ResultsViewModel;
        private ResultsSelectionItem _SelectedResult;
        private ChanceWeightedOrSuccessOnly _selectedWeighting;
        private GeologicOrCommercialSelectionItem _SelectedCommerciality;
        private List<ZoneCombinationResult> _ZoneCombinations;

        /// <summary>
        /// This stays one collection instance that Bake clears and refills, so a bound chart sees
        /// item changes rather than a new collection.
        /// </summary>
        private ObservableCollection<IPieSegmentViewModel> _PieSegments =
            new ObservableCollection<IPieSegmentViewModel>();
        #region --   Properties   --

        public ResultsViewModel ResultsViewModel
        {
            get => _ResultsViewModel;
            set => this.RaiseAndSetIfChanged(ref _ResultsViewModel, value);
        }

        public ResultsSelectionItem SelectedResult
        {
            get => _SelectedResult;
            set => this.RaiseAndSetIfChanged(ref _SelectedResult, value);
        }

        public ChanceWeightedOrSuccessOnly SelectedWeighting
        {
            get => _selectedWeighting;
            set => this.RaiseAndSetIfChanged(ref _selectedWeighting, value);
        }

        public GeologicOrCommercialSelectionItem SelectedCommerciality
        {
            get => _SelectedCommerciality;
            set => this.RaiseAndSetIfChanged(ref _SelectedCommerciality, value);
        }

        public List<ZoneCombinationResult> ZoneCombinations
        {
            get => _ZoneCombinations;
            set => this.RaiseAndSetIfChanged(ref _ZoneCombinations, value);
        }

        public ObservableCollection<IPieSegmentViewModel> PieSegments
        {
            get => _PieSegments;
            set => this.RaiseAndSetIfChanged(ref _PieSegments, value);
        }
        #endregion

        public ZC_PieChartViewModel(ResultsViewModel resultsViewModel)
        {
            this.ResultsViewModel = resultsViewModel;

            // The initial null emission of WhenAnyValue and the null set by Reset are skipped, but
            // an empty list still runs Bake.
            this.WhenAnyValue(x => x.ZoneCombinations)
                .Subscribe(_ =>
                {
                    if (this.ZoneCombinations == null)
                        return;

                    this.Bake();
                });
        }

        private void Bake()
        {
            this.PieSegments.Clear();

            double finalProb = 0.0;
            int countGrouped = 0;

            // Units and, further down, the chance dependence come from the application's active
            // prospect. Commercial chances come from ResultsViewModel.Prospect instead.
            var usageUnits = ZenmeTix.Wpf.ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits
                .EquivalentUnitStringAbrv;

            // Sorting always uses the chance-weighted probability, whichever weighting is shown.
            foreach (var zc in this.ZoneCombinations.OrderByDescending(x => x.ZoneCombinationProbability))
            {
                var prob = (this.SelectedWeighting == ChanceWeightedOrSuccessOnly.ChanceWeighted
                    ? zc.ZoneCombinationProbability
                    : zc.NormalizedZoneCombinationProbability);
                // The 1% cut-off is strict. With probabilities 0.30, 0.01 and 0.004, the first
                // gets its own segment, and the other two are grouped as one segment of 0.014 with
                // a count of 2.
                if (prob > 0.01)
                {
                    var description = "";
                    var descEquivAmount = 0.0;
                    // Only zones with a positive HCEquivMean appear, one per line as
                    // "abbreviation: amount units" with two decimals, and a Sum line over those
                    // zones follows. If no zone qualifies, the description is a newline followed
                    // by a Sum of 0.00.
                    foreach (var item in zc.ZoneData)
                    {
                        var eqAmount = item.HCEquivMean;
                        if (item.HCEquivMean > 0)
                        {
                            if (description != "")
                                description += System.Environment.NewLine;

                            description = description + item.Abbreviation +
                            ": " +
                            eqAmount.ToString("N2") + " " + usageUnits;
                            descEquivAmount += eqAmount;
                        }

                    }

                    description = description + System.Environment.NewLine +
                    "Sum: " + descEquivAmount.ToString("N2") + " " + usageUnits;

                    var psvm = new PieSegmentViewModel
                    {
                        Name = zc.SuccessZones,
                        Value = prob,
                        IsSelected = prob > 0.05,
                        Description = description
                    };
                    this.PieSegments.Add(psvm);
                }
                else
                {
                    countGrouped++;
                    finalProb += prob;
                }
            }

            if (countGrouped > 0)
            {
                var psvm = new PieSegmentViewModel
                {
                    Name = "Zones < 1%",
                    Value = finalProb,
                    IsSelected = false,
                    Description = countGrouped.ToString() + " Zone Combinations with a probability less than 1%"
                };
                this.PieSegments.Add(psvm);
            }

            // This loop runs before the failure segments are added, so only combination and
            // grouped segments get the green shading.
            foreach (PieSegmentViewModel item in this.PieSegments)
            {
                // Brushes.Green is frozen, so it has to be cloned before Opacity can be set.
                // Opacity is ten times the value, so 0.05 gives 0.5 and 0.1 or more reaches 1. The
                // contrasting text color is taken from the brush's Color, which Opacity does not
                // change.
                var broosh = Brushes.Green.Clone();
                broosh.Opacity = 10 * item.Value;
                item.TextColor = new System.Windows.Media.SolidColorBrush(ZenmeTix.Wpf.Helpers.ColorHelpers.GetContrastingColor(broosh.Color));
                item.Fill = broosh;
            }

            if (this.SelectedWeighting == ChanceWeightedOrSuccessOnly.ChanceWeighted)
            {
                var prospectData = ZenmeTix.Wpf.ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active;
                // With fully independent chance the dependency factor is 1.0, which makes the
                // shared failure 0 and hides that segment.
                var charg_dependency = prospectData.Data.ProspectChanceDependence !=
                    Models.Options.ProductTypes.ChanceDependence.FullyIndependent
                    ? prospectData.Data.ComponentImpliedSharedChance
                    : 1.0;

                // The failure probabilities are split so that, together with the combination
                // segments, they cover the whole pie. scs_f is everything not in a combination,
                // shared failure is 1 minus the dependency factor, and the local-failure part is
                // the difference.
                var scs_f = 1.0 - this.ZoneCombinations.Sum(x => x.ZoneCombinationProbability);

                var sh_failureVal = 1 - charg_dependency;

                var scs_failureSuccVal =
                    scs_f - sh_failureVal;

                var comm_faillVal = 0.0;
                if (this.SelectedCommerciality.Selection ==
                    GeologicOrCommercial.Commercial)
                {
                    var comIndepVal = 0.0;
                    // Selection types not listed here leave comIndepVal at 0. First throws
                    // InvalidOperationException when no item has the selected Guid.
                    if (this.SelectedResult.Type ==
                        ResultsSelectionType.ProspectAggregate)
                    {
                        comIndepVal = this.ResultsViewModel.Prospect.Data.ProspectAggregateChance;
                    }
                    else if (this.SelectedResult.Type ==
                        ResultsSelectionType.StratigraphicLevel)
                    {
                        comIndepVal = this.ResultsViewModel
                            .Prospect.Data.StratigraphicLevels
                            .First(x => x.Guid == this.SelectedResult.Guid)
                            .AggregateChance;
                    }
                    else if (this.SelectedResult.Type ==
                        ResultsSelectionType.ProspectSegment)
                    {
                        comIndepVal = this.ResultsViewModel
                            .Prospect.Data.ProspectSegments
                            .First(x => x.Guid == this.SelectedResult.Guid)
                            .AggregateChance;
                    }
                    else if (this.SelectedResult.Type ==
                        ResultsSelectionType.Well)
                    {
                        comIndepVal = this.ResultsViewModel
                            .Prospect.Data.Wells
                            .First(x => x.Guid == this.SelectedResult.Guid)
                            .AggregateChance;
                    }

                    // This moves part of the local failure into commercial failure, so local
                    // failure ends at 1 - comIndepVal - sh_failureVal. Example: combinations
                    // summing to 0.3 and a dependency of 0.8 give scs_f 0.7, shared 0.2 and local
                    // 0.5. With comIndepVal 0.4, local becomes 0.4 and commercial 0.1, and 0.3 +
                    // 0.2 + 0.4 + 0.1 = 1.
                    comm_faillVal = scs_failureSuccVal - (1 - comIndepVal - sh_failureVal);
                    scs_failureSuccVal -= comm_faillVal;
                }

                // Each failure segment is added only when its value is positive, and it uses fixed
                // red brushes and white text instead of the green shading.
                if (sh_failureVal > 0)
                {
                    var psvm = new PieSegmentViewModel
                    {
                        Name = "Sh Failure",
                        Value = sh_failureVal,
                        IsSelected = false,
                        Description = "Shared Failure",
                        Fill = System.Windows.Media.Brushes.DarkRed,
                        TextColor = System.Windows.Media.Brushes.White,
                    };
                    this.PieSegments.Add(psvm);
                }

                if (scs_failureSuccVal > 0)
                {
                    var psvm = new PieSegmentViewModel
                    {
                        Name = "Sh Succ, Loc Fail",
                        Value = scs_failureSuccVal,
                        IsSelected = false,
                        Description = "Shared Success, Local Failure",
                        Fill = System.Windows.Media.Brushes.Firebrick,
                        TextColor = System.Windows.Media.Brushes.White,
                    };
                    this.PieSegments.Add(psvm);
                }

                if (comm_faillVal > 0 && this.SelectedCommerciality.Selection ==
                    GeologicOrCommercial.Commercial)
                {
                    var psvm = new PieSegmentViewModel
                    {
                        Name = "Comm Fail",
                        Value = comm_faillVal,
                        IsSelected = false,
                        Description = "Commercial Failures",
                        Fill = System.Windows.Media.Brushes.IndianRed,
                        TextColor = System.Windows.Media.Brushes.White,
                    };

                    this.PieSegments.Add(psvm);
                }
            }
        }
        internal void Reset(
            List<ZoneCombinationResult> zoneCombinations,
            ResultsSelectionItem selectedResult,
            ChanceWeightedOrSuccessOnly selectedWeighting,
            GeologicOrCommercialSelectionItem commerciality)
        {
            // Nulling ZoneCombinations first forces a change even for the same list. The
            // selections are set before the list because Bake reads them when it runs.
            this.ZoneCombinations = null;
            this.SelectedWeighting = selectedWeighting;
            this.SelectedResult = selectedResult;
            this.SelectedCommerciality = commerciality;
            this.ZoneCombinations = zoneCombinations;
        }
    }

    #region PieSegmentViewModel
    /// <summary>
    /// Holds the bindable state for one pie segment. Value is the probability it represents, and
    /// TextColor stays black until Bake assigns a contrasting brush.
    /// </summary>
    public class PieSegmentViewModel : ReactiveObject, IPieSegmentViewModel
    {
        private double _Value;
        public double Value
        {
            get => _Value;
            set => this.RaiseAndSetIfChanged(ref _Value, value);
        }

        private double _Percentage;
        public double Percentage
        {
            get => _Percentage;
            set => this.RaiseAndSetIfChanged(ref _Percentage, value);
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get => _IsSelected;
            set => this.RaiseAndSetIfChanged(ref _IsSelected, value);
        }

        private string _Name;
        public string Name
        {
            get => _Name;
            set => this.RaiseAndSetIfChanged(ref _Name, value);
        }

        private string _Description;
        public string Description
        {
            get => _Description;
            set => this.RaiseAndSetIfChanged(ref _Description, value);
        }

        private System.Windows.Media.Brush _Fill;
        public System.Windows.Media.Brush Fill
        {
            get => _Fill;
            set => this.RaiseAndSetIfChanged(ref _Fill, value);
        }

        private System.Windows.Media.Brush _Stroke;
        public System.Windows.Media.Brush Stroke
        {
            get => _Stroke;
            set => this.RaiseAndSetIfChanged(ref _Stroke, value);
        }

        private System.Windows.Media.Brush _TextColor = System.Windows.Media.Brushes.Black;

        public Brush TextColor
        {
            get => _TextColor;
            set => this.RaiseAndSetIfChanged(
                ref _TextColor, value);
        }
    }
    #endregion
}
