/*
 * Keeps three zone-combination charts (pie, cumulative probability and discrete probability) in
 * step with one selected result and two user choices: geologic versus commercial, and
 * chance-weighted versus success-only. The constructor fills both choice lists, selects the first
 * of each, then wires subscriptions. A new result or commerciality reloads ZoneCombinations
 * through SetCombinations. Any change to ZoneCombinations or the weighting pushes fresh data into
 * all three charts through ResetCharts. The selections must be set before the subscriptions,
 * because WhenAnyValue emits the current value at once and the handlers read them.
 */
using ZenmeTix.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ZoneCombinationResult = ZenmeTix.Volumetrics.Models.Results.ZoneCombinationResult;
using ReactiveUI;
using ReactiveUI.Legacy;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Results;
using System.Windows;


namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    public class ZoneCombinationChartboardViewModel : ReactiveObject
    {
        public ReactiveList<GeologicOrCommercialSelectionItem> GeologicCommercialSelectionItems = new ReactiveList<GeologicOrCommercialSelectionItem>();
        public ReactiveList<ChanceWeightedOrSuccessOnlySelectionItem> ChanceWeightedSelectionItems = new ReactiveList<ChanceWeightedOrSuccessOnlySelectionItem>();

        private ResultsViewModel _ResultsViewModel;
        private ResultsSelectionItem _SelectedResult;
        private GeologicOrCommercialSelectionItem _SelectedCommerciality;
        private ChanceWeightedOrSuccessOnlySelectionItem _SelectedWeighting;
        private List<ZoneCombinationResult> _ZoneCombinations;
        private ZC_PieChartViewModel _PieChartViewModel;
        /// <summary>
        /// Built by the field initializer; unlike the pie and discrete charts, it is constructed
        /// without the ResultsViewModel.
        /// </summary>
        private ZC_CumulativeProbabilityChartViewModel _CumulativeProbabilityChartViewModel = new ZC_CumulativeProbabilityChartViewModel();
        private ZC_DiscreteProbabilityChartViewModel _DiscreteProbabilityChartViewModel;

        public ZoneCombinationChartboardViewModel(ResultsViewModel resultsViewModel,
            ResultsSelectionItem selectedResult)
        {
            SelectedResult = selectedResult;
            ResultsViewModel = resultsViewModel;

            DiscreteProbabilityChartViewModel = new ZC_DiscreteProbabilityChartViewModel(ResultsViewModel);
            PieChartViewModel = new ZC_PieChartViewModel(ResultsViewModel);

            GeologicCommercialSelectionItems.Add(new GeologicOrCommercialSelectionItem
            {
                Name = "Geologic",
                Selection = GeologicOrCommercial.Geologic
            });

            GeologicCommercialSelectionItems.Add(new GeologicOrCommercialSelectionItem
            {
                Name = "Commercial",
                Selection = GeologicOrCommercial.Commercial
            });


            ChanceWeightedSelectionItems.Add(new ChanceWeightedOrSuccessOnlySelectionItem
            {
                Name = "Chance-weighted",
                Selection = ChanceWeightedOrSuccessOnly.ChanceWeighted
            });


            ChanceWeightedSelectionItems.Add(new ChanceWeightedOrSuccessOnlySelectionItem
            {
                Name = "Success Only",
                Selection = ChanceWeightedOrSuccessOnly.SuccessOnly
            });

            SelectedCommerciality = GeologicCommercialSelectionItems.First();
            SelectedWeighting = ChanceWeightedSelectionItems.First();

            // WhenAnyValue emits the current value on subscription and Skip(1) drops it, so only
            // later commerciality changes reload combinations; the SelectedResult subscription
            // below does the initial load.
            this.WhenAnyValue(x => x.SelectedCommerciality).Skip(1)
                .Subscribe(_ =>
                {
                    SetCombinations();
                });

            // A weighting change keeps the same ZoneCombinations list and only redraws the charts
            // with the new Selection.
            this.WhenAnyValue(x => x.SelectedWeighting).Skip(1)
                .Subscribe(_ =>
                {
                    ResetCharts();
                });

            this.WhenAnyValue(x => x.SelectedResult)
                .Subscribe(_ =>
                {
                    // A null result has no Guid to look up, so loading is skipped and
                    // ZoneCombinations stays null.
                    if (SelectedResult == null)
                    {
                        return;
                    }

                    SetCombinations();
                });

            // Subscribed after the initial load, so its immediate emission resets the charts once
            // with whatever SetCombinations produced.
            this.WhenAnyValue(x => x.ZoneCombinations)
                .Subscribe(_ =>
                {
                    ResetCharts();
                });
        }

        /// <summary>
        /// Picks the geologic or commercial result set, then takes the entry whose ParentGuid
        /// equals the selected result's Guid; First throws InvalidOperationException when no entry
        /// matches.
        /// </summary>
        private void SetCombinations()
        {
            // Clearing first makes the next assignment a real change even when the lookup returns
            // the same list instance, so RaiseAndSetIfChanged notifies; when a list was already
            // set, ResetCharts runs twice, first with null.
            ZoneCombinations = null;

            if (SelectedCommerciality.Selection == GeologicOrCommercial.Geologic)
            {
                ZoneCombinations = ResultsViewModel.ZoneCombinationResults.First(x => x.ParentGuid == SelectedResult.Guid)
                    .ZoneCombinationResults;
            }
            else
            {
                ZoneCombinations = ResultsViewModel.ZoneCommercialCombinationResults
                        .First(x => x.ParentGuid == SelectedResult.Guid)
                    .ZoneCombinationResults;
            }
        }

        /// <summary>
        /// Only the pie chart gets the selected result and the whole commerciality item; the two
        /// probability charts take just the list and the weighting enum.
        /// </summary>
        private void ResetCharts()
        {
            // the three charts all get reset whenever we change the zone combination lists being passed to them
            // they are also reset whenever we change the commerciality selection

            PieChartViewModel.Reset(ZoneCombinations, SelectedResult, SelectedWeighting.Selection, SelectedCommerciality);
            CumulativeProbabilityChartViewModel.Reset(ZoneCombinations, SelectedWeighting.Selection);
            DiscreteProbabilityChartViewModel.Reset(ZoneCombinations, SelectedWeighting.Selection);
        }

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

        public GeologicOrCommercialSelectionItem SelectedCommerciality
        {
            get => _SelectedCommerciality;
            set => this.RaiseAndSetIfChanged(ref _SelectedCommerciality, value);
        }

        public ChanceWeightedOrSuccessOnlySelectionItem SelectedWeighting
        {
            get => _SelectedWeighting;
            set => this.RaiseAndSetIfChanged(ref _SelectedWeighting, value);
        }

        /// <summary>
        /// Null until a result is loaded, and briefly null inside each SetCombinations call.
        /// </summary>
        public List<ZoneCombinationResult> ZoneCombinations
        {
            get => _ZoneCombinations;
            set => this.RaiseAndSetIfChanged(ref _ZoneCombinations, value);
        }

        public ZC_PieChartViewModel PieChartViewModel
        {
            get => _PieChartViewModel;
            set => this.RaiseAndSetIfChanged(ref _PieChartViewModel, value);
        }

        public ZC_CumulativeProbabilityChartViewModel CumulativeProbabilityChartViewModel
        {
            get => _CumulativeProbabilityChartViewModel;
            set => this.RaiseAndSetIfChanged(ref _CumulativeProbabilityChartViewModel, value);
        }

        public ZC_DiscreteProbabilityChartViewModel DiscreteProbabilityChartViewModel
        {
            get => _DiscreteProbabilityChartViewModel;
            set => this.RaiseAndSetIfChanged(ref _DiscreteProbabilityChartViewModel, value);
        }
    }
}
