/*
 * Drives the input/output results chooser. From the prospect's active data it offers result types:
 * Prospect and Zones always, plus Stratigraphic Level, Prospect Segment and Wells unless exactly
 * one zone is active. It fills the item list for the chosen type and pushes the chosen item into a
 * child InputOutputViewModel. The constructor's subscriptions chain together because each
 * WhenAnyValue fires once when subscribed: choosing the first type fills the items, selecting the
 * first item creates InputOutputVM, and that creation builds the IOExporter over every item of
 * every type. Export state flows into E2EStatus, and GetAllVMs builds one view model per item.
 */
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using ReactiveUI.Legacy;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Helpers;
using ClosedXML.Excel;
using System.Data;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.InputOutputTable
{
    public class InputOutputChooserViewModel : ReactiveObject
    {
        // fields
        private ResultsViewModel _ResultsViewModel;
        private IProspect _Prospect;
        private ResultsSelectionItem _SelectedResult;
        /// <summary>
        /// The loops in the constructor and in GetAllVMs write this field directly, so switching
        /// type there raises no change notification.
        /// </summary>
        public ResultsSelectionItem _SelectedResultType;
        private InputOutputViewModel _InputOutputVM;
        /// <summary>
        /// Owns the subscription behind the E2EStatus property helper.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        // properties
        public ResultsViewModel ResultsViewModel { get => _ResultsViewModel; set => this.RaiseAndSetIfChanged(ref _ResultsViewModel, value); }
        public IProspect Prospect { get => _Prospect; set => this.RaiseAndSetIfChanged(ref _Prospect, value); }
        public ResultsSelectionItem SelectedResult { get => _SelectedResult; set => this.RaiseAndSetIfChanged(ref _SelectedResult, value); }
        public ResultsSelectionItem SelectedResultType { get => _SelectedResultType; set => this.RaiseAndSetIfChanged(ref _SelectedResultType, value); }
        public InputOutputViewModel InputOutputVM { get => _InputOutputVM; set => this.RaiseAndSetIfChanged(ref _InputOutputVM, value); }

        // E2E Export Properties
        private IOExporter E2E_Exporter { get; set; }

        // Lists
        public ReactiveList<ResultsSelectionItem> ResultSelectionItems = new ReactiveList<ResultsSelectionItem>();
        /// <summary>
        /// Index 0 always holds the Prospect entry, and the code relies on this whenever it resets
        /// the selected type.
        /// </summary>
        public ReactiveList<ResultsSelectionItem> ResultTypeItems = new ReactiveList<ResultsSelectionItem>();


        // constructors
        public InputOutputChooserViewModel(ResultsViewModel resultsViewModel)
        {
            this.Prospect = resultsViewModel.Prospect;
            this.ResultsViewModel = resultsViewModel;

            // This fires immediately on subscribe with the constructor's Prospect, so the type
            // list exists before the later subscriptions read it.
            this.WhenAnyValue(x => x.Prospect)            
                .Subscribe(_ =>
                {
                        // This is true when exactly one zone is active, and then only Prospect and
                        // Zones are offered. For example, one active zone plus two active wells
                        // gives just those two entries, with no Wells.
                        var ES_Check = this.ResultsViewModel.Prospect.Data.Zones.Where(x => x.IsActive == true).Count() == 1;

                        //= =========================================================================Result MENU ITEMS====================================
                        ResultTypeItems.Add(new ResultsSelectionItem("Prospect", Guid.Empty, ResultsSelectionType.ProspectAggregate));
                        ResultTypeItems.Add(new ResultsSelectionItem("Zones", Guid.Empty, ResultsSelectionType.Zone));

                        if (Prospect.Data.StratigraphicLevels.Where(x => x.IsActive == true).Count() > 0 && ES_Check == false)
                        {
                            ResultTypeItems.Add(new ResultsSelectionItem("Stratigraphic Level", Guid.Empty, ResultsSelectionType.StratigraphicLevel));
                        }

                        if (Prospect.Data.ProspectSegments.Where(x => x.IsActive == true).Count() > 0 && ES_Check == false)
                        {
                            ResultTypeItems.Add(new ResultsSelectionItem("Prospect Segment", Guid.Empty, ResultsSelectionType.ProspectSegment));
                        }

                        if (Prospect.Data.Wells.Where(x => x.IsActive == true).Count() > 0 && ES_Check == false)
                        {
                            ResultTypeItems.Add(new ResultsSelectionItem("Wells", Guid.Empty, ResultsSelectionType.Well));
                        }

                        // The type is set before the SelectedResultType subscription exists; that
                        // subscription picks up this value when it is attached below.
                        this.SelectedResultType = this.ResultTypeItems[0];
                });

            // just in case we want to do something once we have an inputOutput.
            this.WhenAnyValue(x => x.InputOutputVM)
                .Subscribe(_ =>
                {
                    // The initial emission is null and is ignored; the body first runs when
                    // SetResult creates the child view model.
                    if (this.InputOutputVM != null)
                    {
                        var resultslist = new List<ResultsSelectionItem>();
                        foreach (ResultsSelectionItem rectype in ResultTypeItems)
                        {
                            // Writing the backing field skips RaiseAndSetIfChanged, so the
                            // SelectedResultType subscription does not rebuild and reselect on
                            // each pass, while BuildResultItems still reads this type.
                            this._SelectedResultType = rectype;
                            this.BuildResultItems();
                            foreach (ResultsSelectionItem x in ResultSelectionItems)
                            {
                                resultslist.Add(x);
                            }
                        }
                        // The exporter receives every item of every type and its own
                        // InputOutputViewModel, separate from InputOutputVM.
                        E2E_Exporter = new IOExporter(resultslist, new InputOutputViewModel(this.ResultsViewModel));
                        // After the loop the field holds the last type, so this restores the first
                        // type, rebuilds its items and selects the first one.
                        this.SelectedResultType = this.ResultTypeItems[0];
                        this.BuildResultItems();
                        this.SelectedResult = ResultSelectionItems.FirstOrDefault();
                    }
                });


            // Set/Update the InputOutputViewModel (child viewmodel) every time result type changes type.
            this.WhenAnyValue(x => x.SelectedResultType)
                .Subscribe(_ =>
                {
                    // Attaching this subscription fires at once with the type set above, filling
                    // the items and selecting the first.
                    this.BuildResultItems();
                    this.SelectedResult = ResultSelectionItems.FirstOrDefault();
                });


            // Set/Update the InputOutputViewModel (child viewmodel) every time result selection changes.
            this.WhenAnyValue(x => x.SelectedResult)
                .WhereNotNull()
                .Subscribe(_ =>
                {
                    this.SetResult();
                });


            #region Export to Excel tool
            this.ExportDataToExcel = ReactiveCommand.CreateFromObservable(exportDataToExcelAsync);

            // E2E_Exporter exists here only through the chain above: selecting the Prospect
            // Aggregate item created InputOutputVM, and that subscription built the exporter.
            // Publish and RefCount share one subscription to the state stream, and
            // DistinctUntilChanged drops repeated states.
            var e2e_Worker = E2E_Exporter.E2E_Exporting_StateChanged
                                    .DistinctUntilChanged()
                                    .ObserveOn(RxApp.MainThreadScheduler)
                                    .Publish()
                                    .RefCount();

            // Exposes the latest export state as E2EStatus, which the view shows as text and uses
            // for panel visibility.
            e2e_Worker
                .Select(x => x)
                .DistinctUntilChanged()
                .ToProperty(this, x => x.E2EStatus, out _E2EStatus)
                .DisposeWith(disposables);

            #endregion
        }

        // methods
        public void SetResult()
        {            
            // Assigning InputOutputVM on the next line raises its subscription, which rebuilds the
            // items and reselects before the following line copies SelectedResult into the child.
            if (this.InputOutputVM == null)
            {
                this.InputOutputVM = new InputOutputViewModel(ResultsViewModel);
                InputOutputVM.SelectedResult = this.SelectedResult;
            }
            else
            {
                InputOutputVM.SelectedResult = this.SelectedResult;
            }            
        }

        public void BuildResultItems()
        {
            // Active zone guids filter the other types: a level, segment or well is listed only if
            // its ZoneMembers share at least one guid with them. For example, a well with members
            // {A, B} where only B is active is listed, but one whose only member A is inactive is
            // not.
            var z_guids = Prospect.Data.Zones
                .Where(x => x.IsActive == true)
                .Select(y => y.Guid)
                .ToList();

            // Add Result Items from Zones, SLs, PSGs?, Wells                 
            this.ResultSelectionItems.Clear();

            // The selected type decides which collection fills the freshly cleared list, and the
            // single Prospect entry carries Guid.Empty.
            switch (this.SelectedResultType.Type)
            {
                case ResultsSelectionType.ProspectAggregate:
                    this.ResultSelectionItems.Add(new ResultsSelectionItem("Prospect Aggregate", Guid.Empty, ResultsSelectionType.ProspectAggregate));
                    break;
                case ResultsSelectionType.Zone:
                    foreach (var z in Prospect.Data.Zones.Where(z => z.IsActive == true))
                    {
                        this.ResultSelectionItems.Add(new ResultsSelectionItem(z.Name, z.Guid, ResultsSelectionType.Zone));
                    }
                    break;
                case ResultsSelectionType.StratigraphicLevel:
                    foreach (var sl in Prospect.Data.StratigraphicLevels.Where(x => x.IsActive == true))
                    {                        
                        if (z_guids.Intersect(sl.ZoneMembers).Count() > 0)
                        {
                            this.ResultSelectionItems.Add(new ResultsSelectionItem(sl.Name, sl.Guid, ResultsSelectionType.StratigraphicLevel));
                        }                        
                    }
                    break;
                case ResultsSelectionType.ProspectSegment:
                    foreach (var psg in Prospect.Data.ProspectSegments.Where(x => x.IsActive == true))
                    {
                        if (z_guids.Intersect(psg.ZoneMembers).Count() > 0)
                        {
                            this.ResultSelectionItems.Add(new ResultsSelectionItem(psg.Name, psg.Guid, ResultsSelectionType.ProspectSegment));
                        }                        
                    }
                    break;
                case ResultsSelectionType.Well:
                    foreach (var w in Prospect.Data.Wells.Where(x => x.IsActive == true))
                    {
                        if (z_guids.Intersect(w.ZoneMembers).Count() > 0)
                        {
                            this.ResultSelectionItems.Add(new ResultsSelectionItem(w.Name, w.Guid, ResultsSelectionType.Well));
                        }                        
                    }
                    break;
                // Any other type leaves the list empty.
                default:
                    break;                           
            }
        }


        #region E2E Export Methods
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ExportToExcel { get; set; }
        // E2E Status Properties

        private readonly ObservableAsPropertyHelper<UpdateInfo> _E2EStatus;
        public UpdateInfo E2EStatus => _E2EStatus.Value;

        public IObservable<bool> CanExport { get; }
        public ReactiveCommand<Unit, bool> ExportDataToExcel { get; }
        /// <summary>
        /// Export runs on the UI thread through Defer, so it starts on each execution rather than
        /// when the command is built; its bool result is the command's output.
        /// </summary>
        private IObservable<bool> exportDataToExcelAsync()
        {
            return Observable.Defer(() => Observable.Return(E2E_Exporter.Export()))
                .SubscribeOn(RxApp.MainThreadScheduler);
        }
        #endregion

        /// <summary>
        /// Like the InputOutputVM subscription, this walks every type through the backing field, so
        /// no change is raised, and it leaves _SelectedResultType and ResultSelectionItems on the
        /// last type. Each collected item then gets its own InputOutputViewModel, filled through
        /// SilentlySetResultAndBuildViewModels.
        /// </summary>
        public List<InputOutputViewModel> GetAllVMs()
        {
            var ieVMs = new List<InputOutputViewModel>();
            var resultslist = new List<ResultsSelectionItem>();
            foreach (ResultsSelectionItem rectype in ResultTypeItems)
            {
                this._SelectedResultType = rectype;
                this.BuildResultItems();
                foreach (ResultsSelectionItem x in ResultSelectionItems)
                {
                    resultslist.Add(x);
                }
            }

            foreach (ResultsSelectionItem result in resultslist)
            {
                var ivm = new InputOutputViewModel(ResultsViewModel);
                ivm.SilentlySetResultAndBuildViewModels(result);
                ieVMs.Add(ivm);
            }
            return ieVMs;
        }

    }




    
}
