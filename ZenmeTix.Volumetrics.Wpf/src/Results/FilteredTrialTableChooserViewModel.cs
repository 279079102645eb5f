/*
 * Backs a two-step chooser for the filtered trial table. The user first picks a result type, then
 * picks one item of that type, and the chosen item is passed to a FilteredTrialTableViewModel.
 * Three WhenAnyValue subscriptions chain these steps, because each one sets the property that the
 * next one watches. A Prospect change fills ResultTypeItems and selects the first type. A type
 * change rebuilds ResultSelectionItems through BuildResultItems and selects the first item, and a
 * non-null item creates or updates the table view model. ExportToExcel writes that table's
 * DataTable to a chosen .xlsx file and opens it.
 */
using Microsoft.Win32;
using ClosedXML.Excel;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    /// <summary>
    /// Exposes the type and item lists for binding and owns the filtered table view model that the
    /// selections drive.
    /// </summary>
    public class FilteredTrialTableChooserViewModel : ReactiveObject
    {
        // Fields
        private ResultsViewModel _ResultsViewModel;
        private FilteredTrialTableViewModel _FilteredResultTrialTableViewModel;
        private IProspect _Prospect;
        private ResultsSelectionItem _SelectedResult;
        private ResultsSelectionItem _SelectedResultType;

        // Constructor
        public FilteredTrialTableChooserViewModel(ResultsViewModel resultsViewModel)
        {
            // Prospect is assigned before any subscription exists, so the Prospect subscription
            // below runs once with this value as soon as it is registered.
            this.Prospect = resultsViewModel.Prospect;

            // Set Results View Model
            this.ResultsViewModel = resultsViewModel;

            // Populate the trial filter view model used in the filtered trial table
            TrialFilterVm = new ZenmeTix.Wpf.Controls.TrialDataFilterViewModel<IProspect, IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>(this.ResultsViewModel.Prospect, this.ResultsViewModel.UnfilteredTrialDataStorage);

            // This populates the options for the result types of the filtered trial table
            this.WhenAnyValue(x => x.Prospect).Subscribe((IProspect _) =>
            {
                // Only active zones are counted. With exactly one active zone, the level, segment
                // and well types are never offered, because each of those conditions also requires
                // !isSingleZone.
                bool isSingleZone = ResultsViewModel.Prospect.Data.Zones.Where(x => x.IsActive).Count() == 1;

                // This entry is added first, so the default below always selects the Prospect
                // type. For example, two active zones with active stratigraphic levels, but no
                // active segments or wells, give Prospect, Zones, Stratigraphic Level.
                ResultTypeItems.Add(new ResultsSelectionItem("Prospect", Guid.Empty, ResultsSelectionType.ProspectAggregate));

                ResultTypeItems.Add(new ResultsSelectionItem("Zones", Guid.Empty, ResultsSelectionType.Zone));

                if (Prospect.Data.StratigraphicLevels.Where(x => x.IsActive).Count() > 0 && !isSingleZone)
                {
                    ResultTypeItems.Add(new ResultsSelectionItem("Stratigraphic Level", Guid.Empty, ResultsSelectionType.StratigraphicLevel));
                }

                if (Prospect.Data.ProspectSegments.Where(x => x.IsActive).Count() > 0 && !isSingleZone)
                {
                    ResultTypeItems.Add(new ResultsSelectionItem("Prospect Segment", Guid.Empty, ResultsSelectionType.ProspectSegment));
                }

                if (Prospect.Data.Wells.Where(x => x.IsActive).Count() > 0 && !isSingleZone)
                {
                    ResultTypeItems.Add(new ResultsSelectionItem("Wells", Guid.Empty, ResultsSelectionType.Well));
                }

                // Set default
                SelectedResultType = ResultTypeItems[0];
            });

            // This is registered after the default type is set, so WhenAnyValue delivers that
            // current value immediately and the item list is built once during construction.
            this.WhenAnyValue(x => x.SelectedResultType).Subscribe((ResultsSelectionItem _) =>
            {
                BuildResultItems();

                // This is null when the rebuilt list is empty, for example when no level shares an
                // active zone. The next subscription drops nulls, so the table keeps its previous
                // selection.
                SelectedResult = ResultSelectionItems.FirstOrDefault();
            });


            this.WhenAnyValue(x => x.SelectedResult).WhereNotNull().Subscribe((ResultsSelectionItem _) =>
            {
                // The table view model is created on the first non-null selection and reused
                // afterwards; later selections only replace its SelectedResult.
                if (FilteredResultTrialTableViewModel == null)
                {
                    FilteredResultTrialTableViewModel = new FilteredTrialTableViewModel(this.ResultsViewModel, new ZenmeTix.Wpf.Controls.TrialDataFilterViewModel<IProspect, IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>(this.ResultsViewModel.Prospect, this.ResultsViewModel.UnfilteredTrialDataStorage), SelectedResult);
                }
                else
                {
                    FilteredResultTrialTableViewModel.SelectedResult = SelectedResult;
                }
            });

            // The command itself only emits Unit. All the export work happens in the subscriber
            // below, which runs on each execution.
            ExportToExcel = ReactiveCommand.Create(() =>
            {
                return Unit.Default;
            });

            // Handle the click
            ExportToExcel.Subscribe((Unit _) =>
            {
                var dlg = new SaveFileDialog();
                // The "s" format gives a sortable date-time string that contains colons, and the
                // whole name is then passed through SanitizeStringForFilename.
                string creationTime = ResultsViewModel.CreationTime.ToString("s");
                string filename = $"{ResultsViewModel.Prospect.Data.Metadata.Name}_FilteredTrialExport_{creationTime}";
                filename = VolumetricsUiHelpers.SanitizeStringForFilename(filename);
                dlg.FileName = filename;
                dlg.DefaultExt = ".xlsx";
                dlg.Filter = "Text documents (.xlsx)|*.xlsx";

                // Show save file dialog box
                bool? result = dlg.ShowDialog();
                // ShowDialog reports a cancelled dialog as false, which ends the export here.
                if (result == false)
                {
                    return;
                }

                // Add the data table
                var dataTables = new List<DataTable>();
                // Only the current filtered table is exported, so the workbook gets a single
                // worksheet.
                dataTables.Add(FilteredResultTrialTableViewModel.GetDataTable());

                var workbook = new XLWorkbook();
                foreach (var table in dataTables)
                {
                    // Each DataTable becomes a worksheet named after its TableName.
                    workbook.Worksheets.Add(table, table.TableName);
                }
                try
                {
                    workbook.SaveAs(dlg.FileName);
                    // UseShellExecute lets the shell open the saved file with whatever application
                    // is associated with .xlsx.
                    Process.Start(new ProcessStartInfo(dlg.FileName) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    // A failure to save or open the file, such as the file being locked by another
                    // program, is shown in a message box instead of escaping the command
                    // subscriber.
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                }
            });
        }

        // Methods
        public void BuildResultItems()
        {
            // Clearing first makes each call replace the list rather than append to it.
            // SelectedResultType.Type is read next, so a type must already be selected.
            ResultSelectionItems.Clear();

            switch(SelectedResultType.Type)
            {
                case ResultsSelectionType.ProspectAggregate:
                    {
                        ResultSelectionItems.Add(new ResultsSelectionItem("Prospect Aggregate", Guid.Empty, ResultsSelectionType.ProspectAggregate));
                        break;
                    }
                // Zone items carry their own zone Guid, while the aggregate item uses Guid.Empty.
                case ResultsSelectionType.Zone:
                    {
                        foreach (var zone in Prospect.Data.Zones.Where(z => z.IsActive))
                        {
                            ResultSelectionItems.Add(new ResultsSelectionItem(zone.Name, zone.Guid, ResultsSelectionType.Zone));
                        }
                        break;
                    }
                case ResultsSelectionType.StratigraphicLevel:
                    {
                        foreach (var item in Prospect.Data.StratigraphicLevels.Where(x => x.IsActive))
                        {
                            // A level is offered only if at least one Guid in its ZoneMembers
                            // belongs to an active zone; levels whose members are all inactive are
                            // skipped.
                            if (item.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive).Any(y => y.Guid == x)))
                            {
                                ResultSelectionItems.Add(new ResultsSelectionItem(item.Name, item.Guid, ResultsSelectionType.StratigraphicLevel));
                            }
                        }
                        break;
                    }
                case ResultsSelectionType.ProspectSegment:
                    {
                        foreach (var item in Prospect.Data.ProspectSegments.Where(x => x.IsActive))
                        {
                            // This is the same active-zone membership test used for stratigraphic
                            // levels.
                            if (item.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive).Any(y => y.Guid == x)))
                            {
                                ResultSelectionItems.Add(new ResultsSelectionItem(item.Name, item.Guid, ResultsSelectionType.ProspectSegment));
                            }
                        }
                        break;
                    }
                case ResultsSelectionType.Well:
                    {
                        foreach (var item in Prospect.Data.Wells.Where(x => x.IsActive))
                        {
                            // This is the same active-zone membership test used for stratigraphic
                            // levels.
                            if (item.ZoneMembers.Any(x => Prospect.Data.Zones.Where(a => a.IsActive).Any(y => y.Guid == x)))
                            {
                                ResultSelectionItems.Add(new ResultsSelectionItem(item.Name, item.Guid, ResultsSelectionType.Well));
                            }
                        }
                        break;
                    }
            }

        }


        // Properties
        public ResultsViewModel ResultsViewModel { get => _ResultsViewModel; set => this.RaiseAndSetIfChanged(ref _ResultsViewModel, value); }
        /// <summary>
        /// Built in the constructor from the same prospect and unfiltered trial storage as the
        /// filter passed to the table view model, but it is a separate instance.
        /// </summary>
        public ZenmeTix.Wpf.Controls.TrialDataFilterViewModel<IProspect, IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult> TrialFilterVm { get; }
        public FilteredTrialTableViewModel FilteredResultTrialTableViewModel { get => _FilteredResultTrialTableViewModel; set => this.RaiseAndSetIfChanged(ref _FilteredResultTrialTableViewModel, value); }
        public IProspect Prospect { get => _Prospect; set => this.RaiseAndSetIfChanged(ref _Prospect, value); }
        public ResultsSelectionItem SelectedResult { get => _SelectedResult; set => this.RaiseAndSetIfChanged(ref _SelectedResult, value); }
        public ResultsSelectionItem SelectedResultType { get => _SelectedResultType; set => this.RaiseAndSetIfChanged(ref _SelectedResultType, value); }
        /// <summary>
        /// BuildResultItems clears and refills this list in place, so bindings keep observing the
        /// same list instance.
        /// </summary>
        public ReactiveList<ResultsSelectionItem> ResultSelectionItems = new ReactiveList<ResultsSelectionItem>();
        /// <summary>
        /// Filled by the Prospect subscription; its first entry is the default type.
        /// </summary>
        public ReactiveList<ResultsSelectionItem> ResultTypeItems = new ReactiveList<ResultsSelectionItem>();

        // Commands
        public ReactiveCommand<Unit, Unit> ExportToExcel { get; set; }
    }


}
