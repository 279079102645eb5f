/*
 * Drives the Pwell results page. It lists a prospect's active wells, the active zones of the
 * chosen well and two dip directions, and turns the current choice into a (well, zone, direction)
 * tuple that a PwellResultsViewModel displays. Selection cascades through reactive subscriptions:
 * a prospect fills the well list and picks the first well, a well rebuilds the zone list and picks
 * the first zone, and a zone or direction change pushes the tuple. Excel export steps a separate
 * PwellResultsViewModel through every combination and writes one MultiTableGroup for each.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.MonteCarlo.DataExport;
using ZenmeTix.MonteCarlo.DataExport.ExcelExporter;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;
using ZenmeTix.Extensions;
using Microsoft.Win32;
using static ZenmeTix.MonteCarlo.DataExport.ExcelExporter.ExcelExporter;
using System.Windows.Controls;
using System.Diagnostics;
using ClosedXML.Excel;
using System.Windows.Markup;
using System.Xml.Serialization;
using System.Reactive.Threading.Tasks;
using Serilog;
using ZenmeTix.Volumetrics;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell
{
    public class PwellResultsShellViewModel : ReactiveObject
    {
        public ReactiveList<ResultsSelectionItem> WellItems = new ReactiveList<ResultsSelectionItem>();
        public ReactiveList<ResultsSelectionItem> ZoneItems = new ReactiveList<ResultsSelectionItem>();
        public ReactiveList<DipDirectionItem> DipDirectionItems = new ReactiveList<DipDirectionItem>();

        private ResultsViewModel _ResultsViewModel;
        private IProspect _Prospect;
        private ResultsSelectionItem _SelectedWell;
        private ResultsSelectionItem _SelectedZone;
        private DipDirectionItem _SelectedDirection;
        private PwellResultsViewModel _PwellResultsViewModel;

        /// <summary>
        /// Order matters here, because each WhenAnyValue emits its current value on subscribe, so
        /// the chain runs once during construction. The Prospect subscription selects the first
        /// well, and the SelectedWell subscription then builds that well's zones and selects the
        /// first one. The SelectedZone subscription pushes (well, zone, Up), and the
        /// SelectedDirection subscription pushes the same tuple again.
        /// </summary>
        public PwellResultsShellViewModel(ResultsViewModel resultsViewModel)
        {
            this.Prospect = resultsViewModel.Prospect;
            this.ResultsViewModel = resultsViewModel;
            this.ResultsViewModel.FillDipResources();
            this.PwellResultsViewModel = new PwellResultsViewModel(ResultsViewModel);

            this.DipDirectionItems.Add(new DipDirectionItem("Updip", DipDirection.Up));
            this.DipDirectionItems.Add(new DipDirectionItem("Downdip", DipDirection.Down));
            this.SelectedDirection = DipDirectionItems[0];

            this.WhenAnyValue(x => x.Prospect)
                .WhereNotNull()
                .Subscribe(_ =>
                    {
                        this.BuildWellItems();
                        // With no active wells, FirstOrDefault yields null and WhereNotNull stops
                        // it downstream, so no zones or results are built.
                        this.SelectedWell = WellItems.FirstOrDefault();
                    });

            this.WhenAnyValue(x => x.SelectedWell)
                .WhereNotNull()
                .Subscribe(_ =>
                {
                    this.BuildZoneItems();
                    // A well with no active zone clears SelectedZone, so nothing new is pushed and the
                    // previous zone's results stay on screen.
                    if (this.ZoneItems.Count == 0) { this.SelectedZone = null; return; }
                    this.SelectedZone = this.ZoneItems.FirstOrDefault();
                });

            this.WhenAnyValue(x => x.SelectedZone)
                .WhereNotNull()
                .Subscribe(_ =>
                {
                    this.PwellResultsViewModel.SelectedPwell = (this.SelectedWell.Guid, this.SelectedZone.Guid, this.SelectedDirection.Direction);
                });

            this.WhenAnyValue(x => x.SelectedDirection)
                .WhereNotNull()
                .Subscribe(_ =>
                {
                    // SelectedZone stays null when there are no active wells or the chosen well
                    // has no active zone, and this guard skips the push in that case.
                    if (this.SelectedZone == null) return;
                    this.PwellResultsViewModel.SelectedPwell = (this.SelectedWell.Guid, this.SelectedZone.Guid, this.SelectedDirection.Direction);
                });

            ExportToExcelCommand = ReactiveCommand.CreateFromObservable(exportToExcelCommandAsync);

        }     

        private void BuildWellItems()
        {
            // Appends each active well in the order Prospect.Data.Wells yields it, without
            // clearing existing entries.
            foreach (var well in Prospect.Data.Wells.Where(x => x.IsActive))
            {
                WellItems.Add(new ResultsSelectionItem(well.Name, well.Guid, ResultsSelectionType.Well));
            }
        }


        private void BuildZoneItems()
        {
            // The list is cleared first, so switching wells replaces the zone list instead of
            // accumulating it.
            this.ZoneItems.Clear();
            // First throws InvalidOperationException if no well in the prospect carries the
            // selected Guid.
            var well = Prospect.Data.Wells.Where(x => x.Guid == SelectedWell.Guid).First();
            foreach (var a in well.Pwells)
            {
                // Inactive pwells are skipped, and each label is the zone Name found by the
                // pwell's ZoneGuid.
                if (a.IsActive)
                    ZoneItems.Add(new ResultsSelectionItem(Prospect.Data.Zones[a.ZoneGuid].Name, a.ZoneGuid, ResultsSelectionType.Zone));
            }
        }

        #region Private Interface Properties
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

        public ResultsSelectionItem SelectedWell
        {
            get => _SelectedWell;
            set => this.RaiseAndSetIfChanged(ref _SelectedWell, value);
        }

        public ResultsSelectionItem SelectedZone
        {
            get => _SelectedZone;
            set => this.RaiseAndSetIfChanged(ref _SelectedZone, value);
        }

        public DipDirectionItem SelectedDirection
        {
            get => _SelectedDirection;
            set => this.RaiseAndSetIfChanged(ref _SelectedDirection, value);
        }

        public PwellResultsViewModel PwellResultsViewModel
        {
            get => _PwellResultsViewModel;
            set => this.RaiseAndSetIfChanged(ref _PwellResultsViewModel, value);
        }

        public ReactiveCommand<Unit, bool> ExportToExcelCommand { get; }

        /// <summary>
        /// The export runs on the main thread scheduler, so the save dialog and the message box are
        /// also shown from that thread.
        /// </summary>
        private IObservable<bool> exportToExcelCommandAsync()
        {
            // Defer postpones the exportToExcel call until subscription. Without it, the call
            // would run as soon as the command built this observable, on the calling thread rather
            // than the scheduled one.
            return Observable.Defer(() => Observable.Return(exportToExcel())).SubscribeOn(RxApp.MainThreadScheduler);
        }

        private bool exportToExcel()
        {
            // The "s" format gives a sortable date-time that contains colons and a T, and the
            // whole name is passed through SanitizeStringForFilename before it is offered.
            string date = this.ResultsViewModel.CreationTime.ToString("s");

            string path = "";

            var saveFileDialog = new SaveFileDialog();
            string defaultFileName = $"{ResultsViewModel.Prospect.Data.Metadata.Name}_PwellExport_{date}";
            defaultFileName = VolumetricsUiHelpers.SanitizeStringForFilename(defaultFileName);
            saveFileDialog.FileName = defaultFileName;
            saveFileDialog.DefaultExt = ".xlsx";
            saveFileDialog.Filter = "Excel documents (.xlsx)|*.xlsx";
            // ShowDialog returns a nullable bool, and only true continues; false or null ends the
            // command with false and writes nothing.
            var res = saveFileDialog.ShowDialog();
            if (res == true)
            {
                path = saveFileDialog.FileName;
            }
            else return false;

            List<MultiTableGroup> groups = new List<MultiTableGroup>();

            // A separate view model is stepped through the combinations, so the SelectedPwell
            // shown on screen is left unchanged.
            var exporter = new PwellResultsViewModel(ResultsViewModel);

            // Produces one group per active pwell of each listed well and per direction. For
            // example, two wells with three and one active zones give (3 + 1) × 2 = 8 groups,
            // ordered by well, then zone, then Updip before Downdip.
            foreach (var well in WellItems)
            {
                foreach (var a in Prospect.Data.Wells.Where(x => x.Guid == well.Guid).First().Pwells.Where(a => a.IsActive))
                {
                    // The abbreviation comes from the application's active prospect rather than
                    // this.Prospect, so the zone Guid must exist there too.
                    string zoneAbbrev = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active.Data.Zones[a.ZoneGuid].Abbreviation;
                    string wellNumber = Prospect.Data.Wells.Where(x => x.Guid == well.Guid).First().Number.ToString();

                    foreach (var d in DipDirectionItems)
                    {
                        exporter.SelectedPwell = (well.Guid, a.ZoneGuid, d.Direction);

                        // The title and the sheet label are the same string; well number 3 with
                        // zone abbreviation A gives "Pwell 3A Updip".
                        groups.Add(new MultiTableGroup()
                        {
                            Title = "Pwell " + wellNumber + zoneAbbrev + " " + d.Name,
                            Tables = exporter.FillExcelWorkSheet("Pwell " + wellNumber + zoneAbbrev + " " + d.Name)
                        });
                    }
                }
            }

            try
            {
                CreateExcelDocument(saveFileDialog.FileName, groups, new List<int>() { 1 });
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });

            }
            catch (Exception ex)
            {
                // Any exception from writing or opening the file shows its message and returns
                // false, even when the file was written and only opening it failed.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                return false;
            }

            return true;

        }

        /// <summary>
        /// Builds a standalone view model for each active pwell of each active well, Up first and
        /// then Down, so the list holds two entries per active pwell. It reads Prospect.Data.Wells
        /// directly rather than WellItems.
        /// </summary>
        public List<PwellResultsViewModel> GetAllVMs()
        {
            List<PwellResultsViewModel> vms = new List<PwellResultsViewModel>();
            foreach (var well in Prospect.Data.Wells.Where(x => x.IsActive))
            {
                foreach (var a in well.Pwells)
                {
                    if (a.IsActive)
                    {
                        IZone zone = Prospect.Data.Zones[a.ZoneGuid];
                        PwellResultsViewModel vmUp = new PwellResultsViewModel(ResultsViewModel);
                        vmUp.SelectedPwell = (well.Guid, zone.Guid, DipDirection.Up);
                        vmUp.SilentlySetResultAndBuildViewModels((well.Guid, zone.Guid, DipDirection.Up));
                        vms.Add(vmUp);
                        PwellResultsViewModel vmDown = new PwellResultsViewModel(ResultsViewModel);
                        vmDown.SelectedPwell = (well.Guid, zone.Guid, DipDirection.Down);
                        vmDown.SilentlySetResultAndBuildViewModels((well.Guid, zone.Guid, DipDirection.Down));
                        vms.Add(vmDown);
                    }
                }
            }

            return vms;
        }

        #endregion

    }
}
