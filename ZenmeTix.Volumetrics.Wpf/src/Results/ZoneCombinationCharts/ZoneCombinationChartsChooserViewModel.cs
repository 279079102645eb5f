/*
 * Lets the user pick what to chart zone combinations for: first a category (prospect,
 * stratigraphic level, prospect segment, well), then a specific item, which is handed to a
 * ZoneCombinationChartboardViewModel. Changes cascade through subscriptions. The Prospect handler
 * builds the category list and selects its first entry, a category change rebuilds
 * ResultSelectionItems and selects the first, and a non-null result calls SetResult, which acts
 * only once zone-combination data is loaded. Fill progress is reported as CurrentZoneComboNumber
 * against TotalZoneCombos, and FillZoneCombos computes that data on a background thread.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Results;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZoneCombinationResult = ZenmeTix.Volumetrics.Models.Results.ZoneCombinationResult;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    public class ZoneCombinationChartsChooserViewModel : ReactiveObject
    {
        /// <summary>
        /// Holds the specific items of the selected category; BuildResultItems rebuilds it on every
        /// category change.
        /// </summary>
        public ReactiveList<ResultsSelectionItem> ResultSelectionItems = new ReactiveList<ResultsSelectionItem>();
        /// <summary>
        /// Category list filled by the Prospect subscription; its first entry is always the
        /// Prospect category, which is added unconditionally.
        /// </summary>
        public ReactiveList<ResultsSelectionItem> ResultTypeItems = new ReactiveList<ResultsSelectionItem>();
        private ResultsViewModel _ResultsViewModel;
        private ZoneCombinationChartboardViewModel _ZoneCombinationChartboardViewModel;
        private IProspect _Prospect;
        private ResultsSelectionItem _SelectedResult;
        private ResultsSelectionItem _SelectedResultType;

        public ZoneCombinationChartsChooserViewModel(ResultsViewModel resultsViewModel)
        {
            Prospect = resultsViewModel.Prospect;
            ResultsViewModel = resultsViewModel;

            // Runs immediately with the constructor's Prospect, so ResultsViewModel must already
            // be set, because the handler reads its Prospect.
            this.WhenAnyValue(x => x.Prospect)
                .Subscribe(_ =>
                {
                    // With exactly one active zone only the Prospect category is offered; for
                    // example, one active zone and two active stratigraphic levels still yields
                    // just Prospect.
                    var singleZone = ResultsViewModel.Prospect.Data.Zones.Where(x => x.IsActive == true).Count() == 1;

                    // populate combos in the "what are you tabulating for" combobox
                    ResultTypeItems.Add(new ResultsSelectionItem("Prospect", Guid.Empty, ResultsSelectionType.ProspectAggregate));

                    if (Prospect.Data.StratigraphicLevels.Where(x => x.IsActive == true).Count() > 0 && singleZone==false)
                    {
                        ResultTypeItems.Add(new ResultsSelectionItem("Stratigraphic Level", Guid.Empty, ResultsSelectionType.StratigraphicLevel));
                    }

                    if (Prospect.Data.ProspectSegments.Where(x => x.IsActive == true).Count() > 0 && singleZone == false)
                    {
                        ResultTypeItems.Add(new ResultsSelectionItem("Prospect Segment", Guid.Empty, ResultsSelectionType.ProspectSegment));
                    }
                    if (Prospect.Data.Wells.Where(x => x.IsActive == true).Count() > 0 && singleZone == false)
                    {
                        ResultTypeItems.Add(new ResultsSelectionItem("Wells", Guid.Empty, ResultsSelectionType.Well));
                    }


                    // This runs inside the subscribe call above, before the SelectedResultType
                    // subscription exists; that subscription picks up this value through its
                    // immediate emission.
                    SelectedResultType = ResultTypeItems[0];
                });

            this.WhenAnyValue(x => x.SelectedResultType)
                .Subscribe(_ =>
                {
                    BuildResultItems();
                    // FirstOrDefault gives null when the category has no qualifying items, as for
                    // Zone, and WhereNotNull below keeps that null from reaching SetResult.
                    SelectedResult = ResultSelectionItems.FirstOrDefault();
                });


            this.WhenAnyValue(x => x.SelectedResult)
                .WhereNotNull()
                .Subscribe(_ => { SetResult(); });

            // Counted once at construction from the app calculator, excluding entries whose
            // IsGamblersRuin is true; paired with CurrentZoneComboNumber to show how far the fill
            // has got.
            TotalZoneCombos = ZenmeTixApp.GetCurrent<Volumetrics.App>().Calculator.ChanceCalculator.ZoneCombinationProbabilities
                .Where(x => x.IsGamblersRuin == false).Count();

            FillZoneCombos = ReactiveCommand.CreateFromObservable(fillZoneCombosAsync);


            // how far we are on the number of zone combinations being calculated for calculating risked tabulations
            //http://www.introtorx.com/content/v1.0.10621.0/14_HotAndColdObservables.html#HowIsPublishImplemented
            var hot = ResultsViewModel.ZoneComboDataLoadingStateChanged
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Publish().RefCount();

            // Select(x => x) passes values through unchanged. ToProperty keeps the latest count on
            // the UI thread and reads 0 until the first value arrives. DisposeWith ties the
            // subscription to disposables.
            _CurrentZoneComboNumber = hot.Select(x => x).DistinctUntilChanged()
                .ToProperty(this, x => x.CurrentZoneComboNumber)
                .DisposeWith(disposables);

            // setup a stream from the property so we can whether or not to enable/disable the fill zone combinations button
            CanFillCombos = this.WhenAnyValue(x => x.ResultsViewModel.IsZoneComboDataLoaded, (a) => a == false);
        }


        /// <summary>
        /// Clears and refills ResultSelectionItems for the selected category. A stratigraphic
        /// level, segment or well is listed only when it is active and at least one of its
        /// ZoneMembers Guids matches an active zone, so a well whose zones are all inactive is left
        /// out.
        /// </summary>
        public void BuildResultItems()
        {
            ResultSelectionItems.Clear();

            switch (SelectedResultType.Type)
            {
                case ResultsSelectionType.ProspectAggregate:
                    ResultSelectionItems.Add(new ResultsSelectionItem("Prospect Aggregate", Guid.Empty,
                        ResultsSelectionType.ProspectAggregate));
                    break;
                case ResultsSelectionType.StratigraphicLevel:
                    foreach (var s in Prospect.Data.StratigraphicLevels.Where(x => x.IsActive == true))
                    {
                        if (s.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive == true).Any(y => y.Guid == x)))
                        {
                            ResultSelectionItems.Add(new ResultsSelectionItem(s.Name, s.Guid,
                                ResultsSelectionType.StratigraphicLevel));
                        }
                    }

                    break;
                case ResultsSelectionType.ProspectSegment:
                    foreach (var s in Prospect.Data.ProspectSegments.Where(x => x.IsActive == true))
                    {
                        if (s.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive == true).Any(y => y.Guid == x)))
                        {
                            ResultSelectionItems.Add(new ResultsSelectionItem(s.Name, s.Guid,
                                ResultsSelectionType.ProspectSegment));
                        }
                    }
                    break;
                case ResultsSelectionType.Well:
                    foreach (var s in Prospect.Data.Wells.Where(x => x.IsActive == true))
                    {
                        if (s.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive == true).Any(y => y.Guid == x)))
                        {
                            ResultSelectionItems.Add(new ResultsSelectionItem(s.Name, s.Guid,
                                ResultsSelectionType.Well));
                        }
                    }
                    break;
                // Zone adds no items, leaving the list empty and SelectedResult null.
                case ResultsSelectionType.Zone:

                    break;
            }
        }

        /// <summary>
        /// Does nothing until IsZoneComboDataLoaded is true. The chartboard is created on the first
        /// call; later calls reuse it and set its SelectedResult, which makes it reload its
        /// combinations.
        /// </summary>
        public void SetResult()
        {
            if (ResultsViewModel.IsZoneComboDataLoaded == false)
            {
                return;
            }

            // set the result
            if (ZoneCombinationChartboardViewModel == null)
            {
                ZoneCombinationChartboardViewModel = new ZoneCombinationChartboardViewModel(ResultsViewModel, SelectedResult);
            }
            else
            {
                ZoneCombinationChartboardViewModel.SelectedResult = SelectedResult;
            }
        }

        public ResultsViewModel ResultsViewModel
        {
            get => _ResultsViewModel;
            set => this.RaiseAndSetIfChanged(ref _ResultsViewModel, value);
        }

        public ZoneCombinationChartboardViewModel ZoneCombinationChartboardViewModel
        {
            get => _ZoneCombinationChartboardViewModel;
            set => this.RaiseAndSetIfChanged(ref _ZoneCombinationChartboardViewModel, value);
        }

        public IProspect Prospect
        {
            get => _Prospect;
            set => this.RaiseAndSetIfChanged(ref _Prospect, value);
        }

        public ResultsSelectionItem SelectedResult
        {
            get => _SelectedResult;
            set => this.RaiseAndSetIfChanged(ref _SelectedResult, value);
        }

        public ResultsSelectionItem SelectedResultType
        {
            get => _SelectedResultType;
            set => this.RaiseAndSetIfChanged(ref _SelectedResultType, value);
        }


        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ExportToExcel { get; set; }

        /// <summary>
        /// Backs CurrentZoneComboNumber; the constructor builds it from the loading-state stream.
        /// </summary>
        readonly ObservableAsPropertyHelper<long> _CurrentZoneComboNumber;

        public long CurrentZoneComboNumber => _CurrentZoneComboNumber.Value;

        private int _TotalZoneCombos;
        public int TotalZoneCombos
        {
            get => _TotalZoneCombos;
            set => this.RaiseAndSetIfChanged(ref _TotalZoneCombos, value);
        }

        public IObservable<bool> CanFillCombos { get; }
        public ReactiveCommand<System.Reactive.Unit, bool> FillZoneCombos { get; }

        private IObservable<bool>  fillZoneCombosAsync()
        {
            // Defer postpones FillZoneCombinationData until subscription, and SubscribeOn moves
            // that call to the task pool, so each command run computes the data off the UI thread
            // and emits its bool result.
            return Observable.Defer(() => Observable.Return(ResultsViewModel.FillZoneCombinationData())).SubscribeOn(RxApp.TaskpoolScheduler);
        }
        /// <summary>
        /// Initialised before the constructor body runs, so it is ready when the
        /// CurrentZoneComboNumber subscription is added to it.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
    }
}
