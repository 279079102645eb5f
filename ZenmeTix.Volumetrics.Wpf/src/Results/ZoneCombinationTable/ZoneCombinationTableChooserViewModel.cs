/*
 * Drives a zone-combination results table. The user picks a result type, a specific result, and
 * geologic or commercial volumes, and each change is pushed into a lazily created
 * ZoneCombinationsTableViewModel once ResultsViewModel reports its zone-combination data as
 * loaded. Selections cascade through WhenAnyValue subscriptions: Prospect fills ResultTypeItems,
 * SelectedResultType rebuilds ResultSelectionItems and picks the first entry, and SelectedResult
 * or SelectedCommerciality updates the table. Export walks every type and result, collecting one
 * DataTable per pair plus an appendix of names into an Excel file. A separate command fills the
 * zone-combination data on the task pool while progress is surfaced on the UI thread.
 */
using Microsoft.Win32;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo.DataExport.ExcelExporter;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts;
using ZenmeTix.Wpf;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationTable
{
    public class ZoneCombinationTableChooserViewModel : ReactiveObject
    {
        #region Constructors
        public ZoneCombinationTableChooserViewModel(ResultsViewModel resultsViewModel)
        {
            // Prospect is assigned before its WhenAnyValue subscription below exists, but
            // WhenAnyValue emits the current value on subscribe, so the result types are still
            // built once during construction.
            this.Prospect = resultsViewModel.Prospect;
            ResultsViewModel = resultsViewModel;

            GeologicOrCommerciaItems.Add(new GeologicOrCommercialSelectionItem() { Name = "Geologic", Selection = GeologicOrCommercial.Geologic });
            GeologicOrCommerciaItems.Add(new GeologicOrCommercialSelectionItem() { Name = "Commercial", Selection = GeologicOrCommercial.Commercial });
            // This is set before the SelectedCommerciality subscription is created, so that
            // subscription fires immediately with Geologic and calls SetCombinations.
            SelectedCommerciality = GeologicOrCommerciaItems.First();

            //Default selection type is based on model
            this.WhenAnyValue(x => x.Prospect)
                .Subscribe(_ =>
                {
                    // With exactly one active zone, only the Prospect type is offered. For
                    // example, one active zone and two active wells still yield just Prospect.
                    // Zero active zones does not count as single, so each other type then depends
                    // only on its own active items.
                    bool singleZone = ResultsViewModel.Prospect.Data.Zones.Where(x => x.IsActive).Count() == 1;

                    // Prospect is always added first, so ResultTypeItems[0] below and the First()
                    // calls during export never see an empty list.
                    ResultTypeItems.Add(new ResultsSelectionItem("Prospect", Guid.Empty, ResultsSelectionType.ProspectAggregate));
                    
                    if (Prospect.Data.StratigraphicLevels.Where(x => x.IsActive).Count() > 0 && !singleZone)
                    {
                        ResultTypeItems.Add(new ResultsSelectionItem("Stratigraphic Level", Guid.Empty, ResultsSelectionType.StratigraphicLevel));
                    }

                    if (Prospect.Data.ProspectSegments.Where(x => x.IsActive).Count() > 0 && !singleZone)
                    {
                        ResultTypeItems.Add(new ResultsSelectionItem("Prospect Segment", Guid.Empty, ResultsSelectionType.ProspectSegment));
                    }

                    if (Prospect.Data.Wells.Where(x => x.IsActive).Count() > 0 && !singleZone)
                    {
                        ResultTypeItems.Add(new ResultsSelectionItem("Wells", Guid.Empty, ResultsSelectionType.Well));
                    }

                    // The SelectedResultType subscription is created after this one, so this
                    // assignment notifies nothing yet. That subscription's initial emission then
                    // builds the result items.
                    SelectedResultType = ResultTypeItems[0];
                });

            //Change Result Selection items when Result Type changes
            this.WhenAnyValue(x => x.SelectedResultType)
                .Subscribe(_ =>
                {
                    // This rebuilds the second list from the new type, and setting SelectedResult
                    // afterwards drives SetResult through the next subscription. FirstOrDefault
                    // yields null when a type has no matching items, and WhereNotNull then filters
                    // that out.
                    BuildResultItems();

                    //default SelectedResult
                    SelectedResult = ResultSelectionItems.FirstOrDefault();
                });

            //Change Table when Result selection changes
            this.WhenAnyValue(x => x.SelectedResult)
                .WhereNotNull()
                .Subscribe(_ =>
                {
                    SetResult();
                });

            //Change Table when Commercial Selection changes
            this.WhenAnyValue(x => x.SelectedCommerciality)
                .WhereNotNull()
                .Subscribe(_ =>
                {
                    SetCombinations();
                });

            // The command only emits Unit; the export work lives in the subscription below, which
            // runs on every execution.
            ExportToExcel = ReactiveCommand.Create<Unit>(() => { return Unit.Default; });
            ExportToExcel
                .Subscribe(_ =>
                {
                    // Export needs the table view model that supplies the DataTables, and
                    // SetResult only creates it after the data is loaded.
                    if (!ResultsViewModel.IsZoneComboDataLoaded)
                    {
                        return;
                    }

                    //Build save file dialog
                    SaveFileDialog dlg = new SaveFileDialog();


                    //figure out which Geologic title or commercial table
                    string title_geocom = SelectedCommerciality.Selection == GeologicOrCommercial.Commercial ? "Commercial" : "Geologic";
                    // "s" gives the sortable yyyy-MM-ddTHH:mm:ss form, whose colons Windows does
                    // not allow in file names. The assembled name is passed through
                    // SanitizeStringForFilename before it becomes the dialog default.
                    string date_time = ResultsViewModel.CreationTime.ToString("s");
                    string title_prospect = ResultsViewModel.Prospect.Data.Metadata.Name + "_ZoneCombinationsExport" + title_geocom + "_" + date_time;
                    title_prospect = VolumetricsUiHelpers.SanitizeStringForFilename(title_prospect);
                    dlg.FileName = title_prospect;

                    dlg.DefaultExt = ".xlsx";
                    dlg.Filter = "Text documents (.xlsx)|*.xlsx";

                    // Show save file dialog box
                    bool? result = dlg.ShowDialog();

                    // Process save file dialog box results
                    if (result == false)
                    {
                        // Cancelling ends the export before any selection state is touched.
                        return;
                    }

                    DataSet export_data_set = new DataSet();

                    //Build excel table for each combination of results

                    foreach (var result_type_item in ResultTypeItems)
                    {
                        // Writing the backing field skips change notification, so the
                        // SelectedResultType subscription does not rebuild the list and reset
                        // SelectedResult mid-loop. BuildResultItems then reads this type through
                        // the getter.
                        this._SelectedResultType = result_type_item;
                        BuildResultItems();

                        foreach (var result_selection_item in ResultSelectionItems)
                        {
                            // The setter raises only when the item differs. That runs SetResult,
                            // which points the table view model at this result before GetDataTable
                            // reads it. When the item equals the current selection, the table
                            // already shows it.
                            this.SelectedResult = result_selection_item;


                            // One table is added per type and result pair. For example, Prospect
                            // plus two wells with active zones gives three tables, and a type
                            // whose list is empty adds none.
                            export_data_set.Tables.Add(this.ZoneCombinationTableViewModel.GetDataTable());
                        }
                    }

                    //Reset result type and result to default
                    SelectedResultType = ResultTypeItems.First();
                    // After the loop, the backing field holds the last type. If that is also the
                    // first (only Prospect offered), the setter above raises nothing, so the list
                    // is rebuilt and the selection reset explicitly. First() cannot fail because
                    // the Prospect type always yields one item.
                    BuildResultItems();
                    SelectedResult = ResultSelectionItems.First();

                    //Create table for appendix
                    System.Data.DataTable appendix_table = new System.Data.DataTable();
                    appendix_table.TableName = "Appendix";

                    appendix_table.Columns.Add("Zone Abbreviation", typeof(string));
                    appendix_table.Columns.Add("Zone Name", typeof(string));
                    appendix_table.Columns.Add("Stratagraphic Level Abbreviation", typeof(string));
                    appendix_table.Columns.Add("Stratagraphic Level Name", typeof(string));
                    appendix_table.Columns.Add("Prospect Segment Abbreviation", typeof(string));
                    appendix_table.Columns.Add("Prospect Segment Name", typeof(string));
                    appendix_table.Columns.Add("Well Abbreviation", typeof(string));
                    appendix_table.Columns.Add("Well Name", typeof(string));

                    // Each category fills its own pair of columns starting from row 0 and adds
                    // rows only when it is longer than any category before it. The table therefore
                    // has as many rows as the longest category: three zones and five wells give
                    // five rows, with the zone columns of rows 3 and 4 left empty.
                    int index = 0;
                    foreach (IZone z in Prospect.Data.Zones.Where(x => x.IsActive))
                    {
                        if (appendix_table.Rows.Count <= index)
                        {
                            appendix_table.Rows.Add();
                        }
                        appendix_table.Rows[index]["Zone Abbreviation"] = z.Abbreviation;
                        appendix_table.Rows[index]["Zone Name"] = z.Name;
                        index++;
                    }

                    //Fill out Stratagraphic Levels columns
                    index = 0;
                    foreach (var StratigraphicLevel in Prospect.Data.StratigraphicLevels.Where(x => x.IsActive))
                    {
                        if (appendix_table.Rows.Count <= index)
                        {
                            appendix_table.Rows.Add();
                        }
                        appendix_table.Rows[index]["Stratagraphic Level Abbreviation"] = StratigraphicLevel.Number;
                        appendix_table.Rows[index]["Stratagraphic Level Name"] = StratigraphicLevel.Name;
                        index++;
                    }

                    //Fill out Prospect Segments columns
                    index = 0;
                    foreach (var ProspectSegment in Prospect.Data.ProspectSegments.Where(x => x.IsActive))
                    {
                        if (appendix_table.Rows.Count <= index)
                        {
                            appendix_table.Rows.Add();
                        }
                        appendix_table.Rows[index]["Prospect Segment Abbreviation"] = ProspectSegment.Number;
                        appendix_table.Rows[index]["Prospect Segment Name"] = ProspectSegment.Name;
                        index++;
                    }

                    //Fill out Wells columns
                    index = 0;
                    foreach (var well in Prospect.Data.Wells.Where(x => x.IsActive))
                    {
                        if (appendix_table.Rows.Count <= index)
                        {
                            appendix_table.Rows.Add();
                        }
                        appendix_table.Rows[index]["Well Abbreviation"] = well.Number;
                        appendix_table.Rows[index]["Well Name"] = well.Name;
                        index++;
                    }

                    //add appendix to dataset
                    export_data_set.Tables.Add(appendix_table);

                    //Call Method for creating spreadsheet
                    try
                    {
                        // This writes every collected table, then opens the file with its
                        // shell-associated program. A failure in either step is reported in a
                        // message box instead of escaping the subscription.
                        ExcelExporter.CreateExcelDocument(dlg.FileName, export_data_set);
                        Process.Start(new ProcessStartInfo(dlg.FileName) { UseShellExecute = true });
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(exc.Message, "Error", MessageBoxButton.OK);                        
                    }
                });

            // The count comes from the app-wide chance calculator and excludes combinations
            // flagged IsGamblersRuin. It is computed once here, and this class does not refresh
            // it.
            TotalZoneCombos = ZenmeTixApp.GetCurrent<Volumetrics.App>().Calculator.ChanceCalculator.ZoneCombinationProbabilities
                .Where(x => !x.IsGamblersRuin)
                .Count();

            // Each execution subscribes to fillZoneCombosAsync and emits its bool result.
            FillZoneCombos = ReactiveCommand.CreateFromObservable<bool>(fillZoneCombosAsync);

            // Loading-state updates are de-duplicated, moved to the UI thread, and shared through
            // Publish().RefCount(). Subscribers reuse one underlying subscription, which stays
            // connected while at least one subscriber is attached.
            var ZoneCombinationFillProgress = ResultsViewModel.ZoneComboDataLoadingStateChanged
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Publish()
                .RefCount();

            // This exposes the latest progress value as CurrentZoneComboNumber with change
            // notification, and the helper's subscription is held in disposables.
            ZoneCombinationFillProgress
                .Select(x => x)
                .DistinctUntilChanged()
                .ToProperty(this, nameof(CurrentZoneComboNumber), out _CurrentZoneComboNumber)
                .DisposeWith(disposables);

            // The value is true while zone-combination data is not loaded. It updates whenever
            // IsZoneComboDataLoaded on the current ResultsViewModel changes.
            CanFillCombos = this.WhenAnyValue(x => x.ResultsViewModel.IsZoneComboDataLoaded, a => !a);
        }
        #endregion //Constructors

        #region Public Methods
        /// <summary>
        /// Clears and refills ResultSelectionItems for SelectedResultType, so SelectedResultType
        /// must be non-null. Levels, segments and wells are listed only if they are active and
        /// their ZoneMembers contain at least one active zone's Guid; for example, a well whose
        /// only zone is inactive is left out. The Zone type and any unknown type leave the list
        /// empty.
        /// </summary>
        public void BuildResultItems()
        {
            ResultSelectionItems.Clear();

            //Populate with result items
            switch (SelectedResultType.Type)
            {

                case ResultsSelectionType.ProspectAggregate:
                    // The aggregate has no single entity behind it, so it carries Guid.Empty.
                    ResultSelectionItems.Add(new ResultsSelectionItem("Prospect Aggregate", Guid.Empty, ResultsSelectionType.ProspectAggregate));

                    break;
                case ResultsSelectionType.StratigraphicLevel:
                    foreach (var iter in Prospect.Data.StratigraphicLevels.Where(x => x.IsActive))
                    {
                        if (iter.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive).Any(y => y.Guid == x)))
                        {
                            ResultSelectionItems.Add(new ResultsSelectionItem(iter.Name, iter.Guid, ResultsSelectionType.StratigraphicLevel));
                        }
                    }

                    break;
                case ResultsSelectionType.ProspectSegment:
                    foreach (var iter in Prospect.Data.ProspectSegments.Where(x => x.IsActive))
                    {
                        if (iter.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive).Any(y => y.Guid == x)))
                        {
                            ResultSelectionItems.Add(new ResultsSelectionItem(iter.Name, iter.Guid, ResultsSelectionType.ProspectSegment));
                        }
                    }
                    break;
                case ResultsSelectionType.Well:
                    foreach (var iter in Prospect.Data.Wells.Where(x => x.IsActive))
                    {
                        if (iter.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive).Any(y => y.Guid == x)))
                        {
                            ResultSelectionItems.Add(new ResultsSelectionItem(iter.Name, iter.Guid, ResultsSelectionType.Well));
                        }
                    }
                    break;
                case ResultsSelectionType.Zone:
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing until zone-combination data is loaded. The first call after loading creates
        /// the table view model with both current selections, and later calls only swap its
        /// SelectedResult. SetCombinations follows the same pattern, so whichever of the two runs
        /// first creates the table view model.
        /// </summary>
        public void SetResult()
        {
            if (this.ResultsViewModel.IsZoneComboDataLoaded == false)
            {
                return;
            }
            //only hit this OnSelectionChanged
            if (this.ZoneCombinationTableViewModel is null)
            {
                this.ZoneCombinationTableViewModel = new ZoneCombinationsTableViewModel(ResultsViewModel, SelectedResult, SelectedCommerciality);
            }
            else
            {
                this.ZoneCombinationTableViewModel.SelectedResult = SelectedResult;
            }
        }

        /// <summary>
        /// Counterpart of SetResult for the geologic or commercial choice, with the same loaded
        /// check and lazy creation. When the table view model already exists, only
        /// SelectedCommerciality is pushed into it.
        /// </summary>
        public void SetCombinations()
        {
            if (this.ResultsViewModel.IsZoneComboDataLoaded == false)
            {
                return;
            }
            //only hit this OnSelectionChanged
            if (this.ZoneCombinationTableViewModel is null)
            {
                this.ZoneCombinationTableViewModel = new ZoneCombinationsTableViewModel(ResultsViewModel, SelectedResult, SelectedCommerciality);
            }
            else
            {
                this.ZoneCombinationTableViewModel.SelectedCommerciality = SelectedCommerciality;
            }
        }
        #endregion //Public Methods

        #region Public Properties
        public ResultsViewModel ResultsViewModel
        {
            get { return _ResultsViewModel; }
            set { this.RaiseAndSetIfChanged(ref _ResultsViewModel, value); }
        }
        public ZoneCombinationsTableViewModel ZoneCombinationTableViewModel
        {
            get { return _ZoneCombinationTableViewModel; }
            set { this.RaiseAndSetIfChanged(ref _ZoneCombinationTableViewModel, value); }
        }

        public IProspect Prospect
        {
            get { return _Prospect; }
            set { this.RaiseAndSetIfChanged(ref _Prospect, value); }
        }
        /// <summary>
        /// RaiseAndSetIfChanged notifies only on an actual change, and the constructor's
        /// WhenAnyValue subscriptions depend on that. Reassigning the same item triggers no table
        /// refresh.
        /// </summary>
        public ResultsSelectionItem SelectedResult
        {
            get { return _SelectedResult; }
            set { this.RaiseAndSetIfChanged(ref _SelectedResult, value); }
        }
        public ResultsSelectionItem SelectedResultType
        {
            get { return _SelectedResultType; }
            set { this.RaiseAndSetIfChanged(ref _SelectedResultType, value); }
        }
        public GeologicOrCommercialSelectionItem SelectedCommerciality
        {
            get { return _SelectedCommerciality; }
            set { this.RaiseAndSetIfChanged(ref _SelectedCommerciality, value); }
        }

        /// <summary>
        /// These are plain fields, not properties. The constructor and BuildResultItems mutate the
        /// lists in place instead of replacing them.
        /// </summary>
        public ReactiveList<ResultsSelectionItem> ResultSelectionItems = new ReactiveList<ResultsSelectionItem>();
        public ReactiveList<ResultsSelectionItem> ResultTypeItems = new ReactiveList<ResultsSelectionItem>();
        public ReactiveList<GeologicOrCommercialSelectionItem> GeologicOrCommerciaItems = new ReactiveList<GeologicOrCommercialSelectionItem>();


        #endregion //Public Properties

        #region Export to Excel
        public ReactiveCommand<Unit, Unit> ExportToExcel { get; set; }
        #endregion

        #region Fill In Zone Combinations

        /// <summary>
        /// Reads the latest value pushed by the loading-state stream wired up in the constructor.
        /// </summary>
        public long CurrentZoneComboNumber => _CurrentZoneComboNumber.Value;

        public int TotalZoneCombos
        {
            get { return _TotalZoneCombos; }
            set { this.RaiseAndSetIfChanged(ref _TotalZoneCombos, value); }
        }

        public IObservable<bool> CanFillCombos { get; }

        public ReactiveCommand<Unit, bool> FillZoneCombos { get; }

        /// <summary>
        /// Defer postpones FillZoneCombinationData until subscription, and SubscribeOn makes that
        /// subscription, and with it the call, happen on the task pool instead of the UI thread.
        /// Without Defer, the call would run synchronously while this method builds the observable.
        /// </summary>
        private IObservable<bool> fillZoneCombosAsync()
        {
            return Observable
                .Defer(() => Observable.Return(this.ResultsViewModel.FillZoneCombinationData()))
                .SubscribeOn(RxApp.TaskpoolScheduler);
        }
        #endregion //Fill In Zone Combinations

        #region Private Members

        #region Observable as Property

        private readonly ObservableAsPropertyHelper<long> _CurrentZoneComboNumber;

        #endregion //Observable as Property

        private ResultsViewModel _ResultsViewModel;
        private ZoneCombinationsTableViewModel _ZoneCombinationTableViewModel;
        private IProspect _Prospect;
        private ResultsSelectionItem _SelectedResult;
        private ResultsSelectionItem _SelectedResultType;
        private GeologicOrCommercialSelectionItem _SelectedCommerciality;
        private int _TotalZoneCombos = 0;

        /// <summary>
        /// Holds the subscription behind the CurrentZoneComboNumber helper.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        #endregion //Private Members
    }
}
