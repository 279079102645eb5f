/*
 * Builds the two-level picker for the unfiltered trial table. The first list holds result types:
 * "Prospect", "Zones" and, when any are active and more than one zone is active, stratigraphic
 * levels, prospect segments and wells. The second list holds the matching active items for the
 * chosen type. The constructor wires four WhenAnyValue subscriptions in a fixed order, and each
 * fires once at subscription with the current value. So constructing the object already fills both
 * lists, selects the first item, and creates the table view model and the exporter. Later type
 * changes rebuild the item list, and item changes are pushed into the table view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ClosedXML.Excel;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Helpers;
using ReactiveUI;
using ReactiveUI.Legacy;
using ZenmeTix.Extensions;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable
{
    public class TrialDataTableChooserViewModel : ReactiveObject
    {
        /// <summary>
        /// Backs E2EStatus; assigned by ToProperty at the end of the constructor.
        /// </summary>
        private readonly ObservableAsPropertyHelper<UpdateInfo> _E2EStatus;

        private ResultsViewModel _ResultsViewModel;
        private IProspect _Prospect;
        private ResultsSelectionItem _SelectedResult;
        private ResultsSelectionItem _SelectedResultType;
        private UnfilteredTrialTableViewModel _TableViewModel;

        public TrialDataTableChooserViewModel(ResultsViewModel resultsViewModel)
        {
            Prospect = resultsViewModel.Prospect;
            ResultsViewModel = resultsViewModel;

            // Fires at once with the prospect set above, so the type list is filled before the
            // later subscriptions run.
            this.WhenAnyValue(x => x.Prospect)
                .Subscribe(_ =>
                {
                    // With exactly one active zone, only "Prospect" and "Zones" are offered; e.g.
                    // one active zone and two active wells still gives just those two types.
                    bool showOnlyZones = this.ResultsViewModel.Prospect.Data.Zones.Where(x => x.IsActive).Count() == 1;
                    ResultTypeItems.Add(new ResultsSelectionItem("Prospect", Guid.Empty, ResultsSelectionType.ProspectAggregate));
                    ResultTypeItems.Add(new ResultsSelectionItem("Zones", Guid.Empty, ResultsSelectionType.Zone));

                    if (Prospect.Data.StratigraphicLevels.Where(x => x.IsActive).Count() > 0 && !showOnlyZones)
                    {
                        ResultTypeItems.Add(new ResultsSelectionItem("Stratigraphic Level", Guid.Empty, ResultsSelectionType.StratigraphicLevel));
                    }
                    if (Prospect.Data.ProspectSegments.Where(x => x.IsActive).Count() > 0 && !showOnlyZones)
                    {
                        ResultTypeItems.Add(new ResultsSelectionItem("Prospect Segment", Guid.Empty, ResultsSelectionType.ProspectSegment));
                    }
                    if (Prospect.Data.Wells.Where(x => x.IsActive).Count() > 0 && !showOnlyZones)
                    {
                        ResultTypeItems.Add(new ResultsSelectionItem("Wells", Guid.Empty, ResultsSelectionType.Well));
                    }

                    // Index 0 always exists because "Prospect" is added first without any
                    // condition.
                    SelectedResultType = ResultTypeItems[0];
                });

            // Runs once SetResult creates the table view model. It rebuilds ResultSelectionItems
            // for every type in turn and gathers them all, so the exporter receives the aggregate
            // item, then each active zone, then the matching levels, segments and wells.
            this.WhenAnyValue(x => x.TableViewModel)
                .Subscribe(_ =>
                {
                    if (TableViewModel != null)
                    {
                        var list = new List<ResultsSelectionItem>();

                        foreach (var r in ResultTypeItems)
                        {
                            // Writes the backing field rather than the property, so no change is
                            // raised and the SelectedResultType subscription does not rebuild the
                            // list or push a selection while looping.
                            _SelectedResultType = r;
                            BuildResultItems();

                            foreach (ResultsSelectionItem b in ResultSelectionItems)
                            {
                                list.Add(b);
                            }
                        }

                        E2E_Exporter = new TDTExporter(list, TableViewModel);

                        // The loop left the last type in the field; the first type is restored and
                        // the list rebuilt explicitly so the displayed items match it.
                        SelectedResultType = ResultTypeItems[0];
                        BuildResultItems();
                        SelectedResult = ResultSelectionItems.FirstOrDefault();
                    }
                });

            // Fires once at subscription with the type chosen above, filling ResultSelectionItems
            // and picking its first entry. FirstOrDefault gives null when a type has no matching
            // items, and the SelectedResult subscription filters that out.
            this.WhenAnyValue(x => x.SelectedResultType)
                .Subscribe(_ =>
                {
                    BuildResultItems();
                    SelectedResult = ResultSelectionItems.FirstOrDefault();
                });

            // Subscribed after the item list exists, so its first emission sees the "Prospect
            // Aggregate" item and SetResult creates TableViewModel. That triggers the exporter
            // setup above, so E2E_Exporter is already set when its state stream is read below.
            this.WhenAnyValue(x => x.SelectedResult)
                .WhereNotNull()
                .Subscribe(_ => SetResult());


            // The command's bool output is whatever Export returns.
            ExportDataToExcel = ReactiveCommand.CreateFromObservable(exportDataToExcelAsync);


            // Export state is delivered on the UI thread, where the export runs.
            var span_E2E = E2E_Exporter.E2E_Exporting_StateChanged
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Publish()
                .RefCount();
            // Feeds E2EStatus from the shared export-state stream; the subscription is held in
            // disposables, which its field initializer creates before this constructor body runs.
            span_E2E.Select(x => x)
                .DistinctUntilChanged()
                .ToProperty(this, x => x.E2EStatus, out _E2EStatus)
                .DisposeWith(disposables);
        }

        public ResultsViewModel ResultsViewModel
        {
            get => _ResultsViewModel;
            set => this.RaiseAndSetIfChanged(ref _ResultsViewModel, value);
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
        public UnfilteredTrialTableViewModel TableViewModel
        {
            get => _TableViewModel;
            set => this.RaiseAndSetIfChanged(ref _TableViewModel, value);
        }

        private TDTExporter E2E_Exporter { get; set; }
        public ReactiveList<ResultsSelectionItem> ResultSelectionItems = new ReactiveList<ResultsSelectionItem>();
        public ReactiveList<ResultsSelectionItem> ResultTypeItems = new ReactiveList<ResultsSelectionItem>();


        /// <summary>
        /// Creates the table view model on first use with the current selection; afterwards only
        /// its SelectedResult changes, so one table instance is reused.
        /// </summary>
        public void SetResult()
        {
            if (TableViewModel == null)
            {
                TableViewModel = new UnfilteredTrialTableViewModel(this.ResultsViewModel, SelectedResult);
            }
            else
            {
                TableViewModel.SelectedResult = SelectedResult;
            }
        }

        /// <summary>
        /// Clears and refills ResultSelectionItems for the current SelectedResultType, which must
        /// be non-null; inactive entries are skipped in every branch.
        /// </summary>
        public void BuildResultItems()
        {
            ResultSelectionItems.Clear();

            switch (SelectedResultType.Type)
            {
                case ResultsSelectionType.ProspectAggregate:
                    ResultSelectionItems.Add(new ResultsSelectionItem("Prospect Aggregate", Guid.Empty, ResultsSelectionType.ProspectAggregate));
                    break;
                case ResultsSelectionType.Zone:

                    foreach (var zone in Prospect.Data.Zones.Where(z => z.IsActive))
                    {
                        ResultSelectionItems.Add(new ResultsSelectionItem(zone.Name, zone.Guid, ResultsSelectionType.Zone));
                    }

                    break;
                case ResultsSelectionType.StratigraphicLevel:

                    foreach (var sl in Prospect.Data.StratigraphicLevels.Where(x => x.IsActive))
                    {
                        // A level is listed only if at least one of its ZoneMembers Guids matches
                        // an active zone; e.g. a level whose only member zone is inactive is left
                        // out.
                        if (sl.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive).Any(y => y.Guid == x)))
                        {
                            ResultSelectionItems.Add(new ResultsSelectionItem(sl.Name, sl.Guid, ResultsSelectionType.StratigraphicLevel));
                        }
                    }
                    break;
                case ResultsSelectionType.ProspectSegment:
                    foreach (var ps in Prospect.Data.ProspectSegments.Where(x => x.IsActive))
                    {
                        // Same active-zone membership rule as for stratigraphic levels.
                        if (ps.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive).Any(y => y.Guid == x)))
                        {
                            ResultSelectionItems.Add(new ResultsSelectionItem(ps.Name, ps.Guid, ResultsSelectionType.ProspectSegment));
                        }
                    }

                    break;
                case ResultsSelectionType.Well:
                    foreach (var w in Prospect.Data.Wells.Where(x => x.IsActive))
                    {
                        // Same active-zone membership rule as for stratigraphic levels.
                        if (w.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive).Any(y => y.Guid == x)))
                        {
                            ResultSelectionItems.Add(new ResultsSelectionItem(w.Name, w.Guid, ResultsSelectionType.Well));
                        }
                    }

                    break;
            }
        }

        public ReactiveCommand<Unit, Unit> ExportToExcel { get; set; }

        public UpdateInfo E2EStatus => _E2EStatus.Value;

        public IObservable<bool> CanExport { get; }

        public ReactiveCommand<Unit, bool> ExportDataToExcel { get; }
        private readonly CompositeDisposable disposables = new CompositeDisposable();


        /// <summary>
        /// Defer postpones Export until subscription, and SubscribeOn runs it on the UI thread,
        /// where the save dialog and the message box can be shown.
        /// </summary>
        private IObservable<bool> exportDataToExcelAsync()
        {
            return Observable
                .Defer(() => Observable.Return(E2E_Exporter.Export()))
                .SubscribeOn(RxApp.MainThreadScheduler);
        }


    }
}
