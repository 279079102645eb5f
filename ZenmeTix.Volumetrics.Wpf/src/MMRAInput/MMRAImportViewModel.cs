/*
 * Drives an MMRA workbook import. Both load commands run the same routine, which picks a file and
 * validates it. If the importer's prospect has no zones yet, it loads the prospect with its first
 * zone and links a new segment, stratigraphic level and well to it; otherwise it loads one more
 * zone. After a load, subscriptions rebuild the zone item list and, for the first file, the
 * prospect item. Finishing hands the prospect to the application and closes the import log.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using System;
using System.Reactive;
using ReactiveUI;
using ReactiveUI.Legacy;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics;
using System.Windows.Threading;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public class MMRAImportViewModel : ReactiveObject
    {
        #region private properties
        private string _StatusMessage;
        private ProspectItemViewModel _ProspectVM;
        #endregion

        #region public properties
        public MMRAImporter Importer { get; set; } = new MMRAImporter();
        public ReactiveCommand<Unit, Boolean> LoadProspect { get; set; }
        public ReactiveCommand<Unit, Boolean> LoadZone { get; set; }
        public ReactiveCommand<Unit, Unit> FinishImporting { get; set; }
        /// <summary>
        /// Starts true so finishing is unavailable until the first prospect load sets it false.
        /// </summary>
        private bool _IsWorking = true;
        public ReactiveList<ZoneItemViewModel> ZoneVMs { get; set; } = new ReactiveList<ZoneItemViewModel>();
        public string FileName { get; set; }
        public string StatusMessage
        {
            get { return _StatusMessage; }
            set { this.RaiseAndSetIfChanged(ref _StatusMessage, value); }
        }

        public bool IsWorking
        {
            get { return _IsWorking; }
            set { this.RaiseAndSetIfChanged(ref _IsWorking, value); }
        }

        public ProspectItemViewModel ProspectVM
        {
            get { return _ProspectVM; }
            set { this.RaiseAndSetIfChanged(ref _ProspectVM, value); }
        }
        #endregion

        #region constructor
        public MMRAImportViewModel()
        {

            LoadProspect = ReactiveCommand.CreateFromTask(loadFile);
            // FileName is "" after failed validation, so nothing is rebuilt in that case.
            this.WhenAnyObservable(x => x.LoadProspect).Subscribe(_ =>
            {
                if (FileName == "") return;

                // Setting ProspectVM also switches the view's button enablement from prospect
                // loading to zone loading.
                ProspectVM = new ProspectItemViewModel(Importer.Prospect, Importer.FileName);

                CreateZoneVMs();

                IsWorking = false;
            });

            // Shares loadFile with LoadProspect; which kind of load happens is decided inside
            // loadFile from the zone count, not by the command used.
            LoadZone = ReactiveCommand.CreateFromTask(loadFile);
            this.WhenAnyObservable(x => x.LoadZone).Subscribe(_ =>
            {
                if (FileName == "") return;

                CreateZoneVMs();
            });

            // The command does no work itself; its completion is the signal that both this
            // subscription and the view react to.
            FinishImporting = ReactiveCommand.Create(RxUiHelpers.NoOp);
            this.WhenAnyObservable(x => x.FinishImporting).Subscribe(_ => Finish());
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns the chosen path, or "" when the dialog is cancelled or the name is blank.
        /// </summary>
        private string GetFileName()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = ".xlsm";
            dialog.Filter = "ZenmeTix MMRA file|*.xlsm";
            dialog.FileName = "";

            var result = dialog.ShowDialog();

            if (result == true && !string.IsNullOrWhiteSpace(dialog.FileName)) 
                return dialog.FileName;
            return "";
        }

        private async Task<bool> loadFile()
        {
            this.IsWorking = true;

            // Are we creating prospect or just adding zone?
            MMRAImporter.ProspectOrZone prospectOrZone;
            // With no zones yet, the file is read as a new prospect; once any zone exists, each
            // later file is read as a zone.
            if (Importer.Prospect.Data.Zones.Count == 0)
                prospectOrZone = MMRAImporter.ProspectOrZone.Prospect;
            else
                prospectOrZone = MMRAImporter.ProspectOrZone.Zone;

            this.StatusMessage = "Getting File Name...";
            // Each Yield lets the dispatcher go idle so the new status text is drawn before the
            // next step runs on the UI thread and blocks the redraw.
            await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
            this.FileName = this.GetFileName();
            this.Importer.FileName = this.FileName;

            this.StatusMessage = "Validating...";
            await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);

            // On failure FileName is reset to "" so the command subscriptions skip rebuilding;
            // IsWorking stays true, which keeps the finish button disabled.
            if (!this.Importer.Validate())
            {
                this.StatusMessage = "ERROR: MMRA file is either invalid or currently open.";
                this.FileName = "";
                return false;
            }

            switch (prospectOrZone)
            {
                case MMRAImporter.ProspectOrZone.Prospect:
                    {
                        this.StatusMessage = "Loading Prospect...";
                        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
                        this.Importer.LoadProspect();

                        this.StatusMessage = "Finished Loading Prospect";
                        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
                        this.StatusMessage = "Loading Zone...";
                        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
                        // The zone read from the same file becomes the prospect's first zone and
                        // is linked below to each new grouping.
                        Zone zone = this.Importer.LoadZone();

                        this.StatusMessage = "Finished Loading Zone";
                        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
                        this.StatusMessage = "Creating Prospect Segment...";
                        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
                        var pSeg = this.Importer.CreateProspectSegment();
                        // Each grouping lists the zone by Uid and the zone records the grouping's
                        // Guid, so the link is held on both sides.
                        pSeg.ZoneMembers.Add(zone.Uid);
                        zone.GroupMemberships.ProspectSegmentGuid = pSeg.Guid;

                        this.StatusMessage = "Created Prospect Segment";
                        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
                        this.StatusMessage = "Creating Statigraphic Level...";
                        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
                        var strl = this.Importer.CreateStratLevel();
                        strl.ZoneMembers.Add(zone.Uid);
                        zone.GroupMemberships.StratigraphicLevelGuid = strl.Guid;

                        this.StatusMessage = "Created Statigraphic Level";
                        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
                        this.StatusMessage = "Creating Well...";
                        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
                        var well = this.Importer.CreateWell();
                        well.ZoneMembers.Add(zone.Uid);
                        // A zone holds a single segment Guid and a single level Guid but a list of
                        // well Guids, so the well is added rather than assigned.
                        zone.GroupMemberships.WellGuids.Add(well.Guid);

                        this.StatusMessage = "Created Well";
                        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
                        break;
                    }
                case MMRAImporter.ProspectOrZone.Zone:
                    {
                        this.StatusMessage = "Loading Zone...";
                        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
                        // The returned zone is not linked to any grouping here.
                        this.Importer.LoadZone();

                        this.StatusMessage = "Finished Loading Zone";
                        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);

                        break;
                    }
            }

            this.IsWorking = false;

            return true;
        }

        public void CreateZoneVMs()
        {
            // Cleared first so that rebuilding after each load shows every zone of the prospect
            // exactly once.
            ZoneVMs.Clear();
            foreach (var z in Importer.Prospect.Data.Zones)
            {
                this.ZoneVMs.Add(new ZoneItemViewModel(z, Importer.IsQuicklook));
            }
        }

        public void Finish()
        {
            // Loads the imported prospect into the running application's prospects, then makes it
            // the active one, before the import log is closed.
            ZenmeTix.Wpf.ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Load.FromObject(Importer.Prospect);
            ZenmeTix.Wpf.ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Activate(Importer.Prospect);
            Importer.Logger.Close();
        }
        #endregion
    }
}
