/*
 * Lets the user choose a result type, a specific result of that type, geologic or commercial,
 * cumulative or every-combination, and a percentile window, and passes these choices to a
 * ZC_FilteredTableViewModel that is created on first use. Assigning Prospect fills the result-type
 * list and selects its first entry. That selection rebuilds the result list through
 * BuildResultItems and picks its first item. Later changes to any of the four criteria call
 * SetResult, which refreshes the table. The export command writes the table's data tables, plus an
 * appendix of active zones, levels, segments and wells, to an .xlsx file and then opens it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo.DataExport;
using ExcelExporter = ZenmeTix.MonteCarlo.DataExport.ExcelExporter;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationFilteredTable
{
    public class ZC_FilteredTableChooserViewModel : ReactiveObject
    {
        /// <summary>
        /// Specific results of the chosen result type; BuildResultItems clears and refills this
        /// list each time SelectedResultType changes.
        /// </summary>
        public ReactiveUI.Legacy.ReactiveList<ResultsSelectionItem> ResultSelectionItems =
            new ReactiveUI.Legacy.ReactiveList<ResultsSelectionItem>();

        public ReactiveUI.Legacy.ReactiveList<ResultsSelectionItem> ResultTypeItems =
            new ReactiveUI.Legacy.ReactiveList<ResultsSelectionItem>();

        /// <summary>
        /// Holds two fixed entries added in the constructor, Geologic first and Commercial second.
        /// </summary>
        public ReactiveUI.Legacy.ReactiveList<GeologicOrCommercialSelectionItem> GeologicOrCommerciaItems =
            new ReactiveUI.Legacy.ReactiveList<GeologicOrCommercialSelectionItem>();

        private readonly System.Reactive.Disposables.CompositeDisposable disposables =
            new System.Reactive.Disposables.CompositeDisposable();

        private ZenmeTix.Volumetrics.Models.IProspect _Prospect;

        private ResultsViewModel _ResultsViewModel;
        /// <summary>
        /// Created by SetResult on its first call rather than in the constructor.
        /// </summary>
        private ZC_FilteredTableViewModel _ZC_FilteredTableVM;

        private ResultsSelectionItem _SelectedResult;

        private ResultsSelectionItem _SelectedResultType;

        private GeologicOrCommercialSelectionItem _SelectedCommerciality;

        /// <summary>
        /// Stays 0.0 until the view sets it.
        /// </summary>
        private double _SelectedPercentileWindow;

        private CumulativeOrEveryCombination _SelectedCumulativeOrEveryCombination;

        public ZC_FilteredTableChooserViewModel(ResultsViewModel resultsViewModel)
        {
            // Both values are set before any subscription is made; WhenAnyValue emits the current
            // value as soon as it is subscribed, so every handler below already sees both.
            Prospect = resultsViewModel.Prospect;
            ResultsViewModel = resultsViewModel;

            GeologicOrCommerciaItems.Add(new GeologicOrCommercialSelectionItem
                                         {
                                                 Name = "Geologic", Selection = GeologicOrCommercial.Geologic
                                         });
            GeologicOrCommerciaItems.Add(new GeologicOrCommercialSelectionItem
                                         {
                                                 Name = "Commercial", Selection = GeologicOrCommercial.Commercial
                                         });

            // Sets the default of Geologic before the commerciality subscription exists; that
            // subscription's Skip(1) then drops this value, so it does not trigger a refresh.
            SelectedCommerciality = GeologicOrCommerciaItems.First();

            // This runs at once for the Prospect passed to the constructor. With exactly one
            // active zone, only the "Prospect" type is offered. For example, one active zone and
            // three active wells still leave out "Wells".
            this.WhenAnyValue(x => x.Prospect)
                .Subscribe(_ =>
                           {
                               var hasOnlyOneZone = ResultsViewModel.Prospect.Data.Zones.Where(x => x.IsActive).Count() == 1;
                               ResultTypeItems.Add(
                                                   new ResultsSelectionItem("Prospect", Guid.Empty,
                                                                            ResultsSelectionType.ProspectAggregate));

                               if (Prospect.Data.StratigraphicLevels.Where(x => x.IsActive).Count() > 0 && hasOnlyOneZone == false)
                                   ResultTypeItems.Add(new ResultsSelectionItem("Stratigraphic Level", Guid.Empty,
                                                                                ResultsSelectionType.StratigraphicLevel));

                               if (Prospect.Data.ProspectSegments.Where(x => x.IsActive).Count() > 0 && hasOnlyOneZone == false)
                                   ResultTypeItems.Add(new ResultsSelectionItem("Prospect Segment", Guid.Empty,
                                                                                ResultsSelectionType.ProspectSegment));

                               if (Prospect.Data.Wells.Where(x => x.IsActive).Count() > 0 && hasOnlyOneZone == false)
                                   ResultTypeItems.Add(new ResultsSelectionItem("Wells", Guid.Empty,
                                                                                ResultsSelectionType.Well));

                               SelectedResultType = ResultTypeItems[0];
                           });

            this.WhenAnyValue(x => x.SelectedResultType)
                .Subscribe(_ =>
                           {
                               BuildResultItems();
                               // FirstOrDefault gives null when no entity of the type has an
                               // active zone member. The WhereNotNull below ignores that case.
                               SelectedResult = ResultSelectionItems.FirstOrDefault();
                           });

            this.WhenAnyValue(x => x.SelectedResult)
                .WhereNotNull()
                .Skip(1)
                .Subscribe(_ =>
                           {
                               SetResult();
                           });

            this.WhenAnyValue(x => x.SelectedCommerciality)
                .WhereNotNull()
                .Skip(1)
                .Subscribe(_ =>
                           {
                               SetResult();
                           });

            this.WhenAnyValue(x => x.SelectedCumulativeOrEveryCombination)
                .Subscribe(_ =>
                           {
                               SetResult();
                           });

            this.WhenAnyValue(x => x.SelectedPercentileWindow)
                .Subscribe(_ =>
                           {
                               SetResult();
                           });
            // The command only yields Unit; the export itself runs in the subscription below.
            ExportToExcel = ReactiveCommand.Create(() => Unit.Default);
            ExportToExcel.Subscribe(_ =>
                                    {
                                        var save = new Microsoft.Win32.SaveFileDialog();

                                        var filename =
                                                $"{ResultsViewModel.Prospect.Data.Metadata.Name}_FilteredZoneCombinationsExport";
                                        // The prospect name becomes part of the default file name,
                                        // so it is passed through the sanitiser first.
                                        filename = VolumetricsUiHelpers.SanitizeStringForFilename(filename);
                                        save.FileName = filename;
                                        save.DefaultExt = ".xlsx";
                                        save.Filter = "Text documents (.xlsx)|*.xlsx";

                                        var showSaveFile = save.ShowDialog();

                                        // Cancelling the dialog ends the export before anything is
                                        // built or written.
                                        if (showSaveFile == false)
                                        {
                                            return;
                                        }

                                        var workbook = new ClosedXML.Excel.XLWorkbook();

                                        var ds = new List<System.Data.DataTable>();
                                        ds = ZC_FilteredTableVM.GetDataTables();

                                        // Builds a pipe-separated sheet title. For example, a
                                        // result abbreviated as A, with Commercial, a non-Every
                                        // mode and window 10, gives "A|Comm|Cumm|10". A null
                                        // SelectedResult leaves the first segment empty.
                                        var title =
                                                $"{SelectedResult?.AbbreviatedName}|{(SelectedCommerciality.Selection == GeologicOrCommercial.Geologic ? "Geo " : "Comm")}|{(SelectedCumulativeOrEveryCombination == CumulativeOrEveryCombination.Every ? "Every" : "Cumm")}|{SelectedPercentileWindow}";


                                        // Tables are stacked down one sheet. Each start row is the
                                        // previous start plus that table's row count plus 3. For
                                        // tables of 5 and 8 rows, the start rows are 1, 9 and 20.
                                        var currentStartRow = 1;
                                        var dts = new List<(System.Data.DataTable table, int startRow, int startCol)>();

                                        var output = new List<ExcelExporter.MultiTableGroup>();
                                        foreach (var y in ds)
                                        {
                                            // Exports a copy, so the exporter never works on the
                                            // tables held by the table view model.
                                            dts.Add((y.Copy(), currentStartRow, startCol: 1));
                                            currentStartRow += y.Rows.Count + 3;
                                        }

                                        output.Add(new ExcelExporter.MultiTableGroup
                                                   {
                                                           Title = title,
                                                           Tables = dts.ToList()
                                                   });


                                        // The appendix puts the four categories side by side in
                                        // columns. Each category fills rows from the top, and a
                                        // row is added only when a category runs past the current
                                        // row count. The table therefore has as many rows as the
                                        // longest category. For example, with 3 zones and 5 wells
                                        // it has 5 rows, and the zone cells in the last two rows
                                        // stay empty.
                                        var appendix = new System.Data.DataTable();
                                        appendix.TableName = "Appendix";
                                        appendix.Columns.Add("Zone Abbreviation", typeof(string));
                                        appendix.Columns.Add("Zone Name", typeof(string));
                                        appendix.Columns.Add("Stratagraphic Level Abbreviation", typeof(string));
                                        appendix.Columns.Add("Stratagraphic Level Name", typeof(string));
                                        appendix.Columns.Add("Prospect Segment Abbreviation", typeof(string));
                                        appendix.Columns.Add("Prospect Segment Name", typeof(string));


                                        appendix.Columns.Add("Well Abbreviation", typeof(string));
                                        appendix.Columns.Add("Well Name", typeof(string));

                                        int rowIndex = 0;
                                        foreach (var x in Prospect.Data.Zones.Where(x => x.IsActive))
                                        {
                                            // Adds a row only when this category is longer than
                                            // every earlier category, so rows that already exist
                                            // are reused.
                                            if (appendix.Rows.Count <= rowIndex)
                                            {
                                                appendix.Rows.Add();
                                            }

                                            appendix.Rows[rowIndex]["Zone Abbreviation"] = x.Abbreviation;
                                            appendix.Rows[rowIndex]["Zone Name"] = x.Name;
                                            rowIndex++;
                                        }

                                        // Resets to the top row so each category starts in row 0
                                        // of its own columns.
                                        rowIndex = 0;
                                        foreach (var x in Prospect.Data.StratigraphicLevels.Where(x => x.IsActive))
                                        {
                                            if (appendix.Rows.Count <= rowIndex)
                                            {
                                                appendix.Rows.Add();
                                            }

                                            // Levels, segments and wells put their Number in the
                                            // abbreviation column, while zones use their
                                            // Abbreviation.
                                            appendix.Rows[rowIndex]["Stratagraphic Level Abbreviation"] = x.Number;
                                            appendix.Rows[rowIndex]["Stratagraphic Level Name"] = x.Name;
                                            rowIndex++;
                                        }

                                        rowIndex = 0;
                                        foreach (var x in Prospect.Data.ProspectSegments.Where(x => x.IsActive))
                                        {
                                            if (appendix.Rows.Count <= rowIndex)
                                            {
                                                appendix.Rows.Add();
                                            }

                                            appendix.Rows[rowIndex]["Prospect Segment Abbreviation"] = x.Number;
                                            appendix.Rows[rowIndex]["Prospect Segment Name"] = x.Name;
                                            rowIndex++;
                                        }

                                        rowIndex = 0;
                                        foreach (var x in Prospect.Data.Wells.Where(x => x.IsActive))
                                        {
                                            if (appendix.Rows.Count <= rowIndex)
                                            {
                                                appendix.Rows.Add();
                                            }

                                            appendix.Rows[rowIndex]["Well Abbreviation"] = x.Number;
                                            appendix.Rows[rowIndex]["Well Name"] = x.Name;
                                            rowIndex++;
                                        }

                                        // The appendix is a separate group, placed after the
                                        // filtered tables, with its single table at row 1, column
                                        // 1.
                                        output.Add(new ExcelExporter.MultiTableGroup
                                                   {
                                                           Title = "Appendix",
                                                           Tables =
                                                           new List<(System.Data.DataTable Table, int StartRow,
                                                                   int StartCol)>
                                                           {
                                                                   (appendix, 1, 1)
                                                           }
                                                   });

                                        // The workbook is written before it is opened; a failure
                                        // here is shown by the handler below.
                                        try
                                        {
                                            ExcelExporter.ExcelExporter.CreateExcelDocument(save.FileName, output, null);

                                            // UseShellExecute must be true for the shell to open
                                            // the .xlsx file with its associated application
                                            // instead of trying to run it as a program.
                                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(save.FileName) { UseShellExecute = true });
                                        }
                                        catch (Exception exception)
                                        {
                                            System.Windows.MessageBox.Show(exception.Message, "Error",
                                                                           System.Windows.MessageBoxButton.OK);
                                        }
                                    });
        }

        /// <summary>
        /// Refills ResultSelectionItems for the current SelectedResultType, which must not be null.
        /// Prospect Aggregate always gives exactly one entry. Each other type lists its active
        /// entities that have at least one ZoneMembers guid matching an active zone.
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
                    // For example, an active level whose only member zone is inactive is left out,
                    // even though the level itself is active.
                    foreach (var s in Prospect.Data.StratigraphicLevels.Where(x => x.IsActive))
                        if (s.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive).Any(y => y.Guid == x)))
                            ResultSelectionItems.Add(new ResultsSelectionItem(s.Name, s.Guid, ResultsSelectionType.StratigraphicLevel));
                    break;
                case ResultsSelectionType.ProspectSegment:
                    foreach (var ps in Prospect.Data.ProspectSegments.Where(x => x.IsActive))
                        if (ps.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive).Any(y => y.Guid == x)))
                            ResultSelectionItems.Add(new ResultsSelectionItem(ps.Name, ps.Guid, ResultsSelectionType.ProspectSegment));
                    break;
                case ResultsSelectionType.Well:
                    foreach (var w in Prospect.Data.Wells.Where(x => x.IsActive))
                        if (w.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive).Any(y => y.Guid == x)))
                            ResultSelectionItems.Add(new ResultsSelectionItem(w.Name, w.Guid, ResultsSelectionType.Well));

                    break;
            }
        }

        /// <summary>
        /// Creates the table view model on its first call, then hands it the current criteria and
        /// asks it to refresh. SelectedResult can be null when the result list is empty, and it is
        /// passed on as it is.
        /// </summary>
        public void SetResult()
        {
            if (ZC_FilteredTableVM == null)
            {
                ZC_FilteredTableVM = new ZC_FilteredTableViewModel(ResultsViewModel);
            }
            // The tuple order is result, commerciality, combination mode, percentile window.
            ZC_FilteredTableVM.SelectedCriteria = (SelectedResult, SelectedCommerciality, SelectedCumulativeOrEveryCombination, SelectedPercentileWindow);
            ZC_FilteredTableVM.Update();
        }

        public ResultsViewModel ResultsViewModel
        {
            get => _ResultsViewModel;
            set => this.RaiseAndSetIfChanged(ref _ResultsViewModel, value);
        }
        public ZenmeTix.Volumetrics.Models.IProspect Prospect
        {
            get => _Prospect;
            set => this.RaiseAndSetIfChanged(ref _Prospect, value);
        }

        public ZC_FilteredTableViewModel ZC_FilteredTableVM
        {
            get => _ZC_FilteredTableVM;
            set => this.RaiseAndSetIfChanged(ref _ZC_FilteredTableVM, value);
        }

        /// <summary>
        /// Every setter below raises change notification only when the value actually changes.
        /// Assigning an equal value therefore does not fire the subscriptions in the constructor.
        /// </summary>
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

        public GeologicOrCommercialSelectionItem SelectedCommerciality
        {
            get => _SelectedCommerciality;
            set => this.RaiseAndSetIfChanged(ref _SelectedCommerciality, value);
        }

        public double SelectedPercentileWindow
        {
            get => _SelectedPercentileWindow;
            set => this.RaiseAndSetIfChanged(ref _SelectedPercentileWindow, value);
        }

        public CumulativeOrEveryCombination SelectedCumulativeOrEveryCombination
        {
            get => _SelectedCumulativeOrEveryCombination;
            set => this.RaiseAndSetIfChanged(ref _SelectedCumulativeOrEveryCombination, value);
        }

        /// <summary>
        /// Set once in the constructor; its subscription runs the save dialog, builds the workbook
        /// and opens it.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ExportToExcel { get; set; }
    }
}
