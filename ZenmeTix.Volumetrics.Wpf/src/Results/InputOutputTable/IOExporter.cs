/*
 * Exports the input/output tables for every result selection item into one Excel workbook and
 * reports progress as UpdateInfo messages. Export wraps export in a published observable and
 * connects it at once, disposing any earlier connection first. During the export, each progress
 * message goes both to the observer of that run and to a lazily created BehaviorSubject exposed as
 * E2E_Exporting_StateChanged. For each item, export rebuilds the view model's data silently, then
 * writes all groups, opens the file, and reports the outcome.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.IO;
using Microsoft.Win32;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Wpf.Helpers;
using ZenmeTix.MonteCarlo.DataExport.ExcelExporter;
using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.InputOutputTable
{
    // Class to deal with exporting the input/output observable.
    public class IOExporter : ReactiveObject
    {
        public IOExporter( List<ResultsSelectionItem> resultItems, InputOutputViewModel inputOutputVM )
        {
            ResultItems = resultItems;
            InputOutputVM = inputOutputVM;
        }

        private List<ResultsSelectionItem> ResultItems { get; set; }
        private InputOutputViewModel InputOutputVM { get; set; }

        private bool _IsExported;
        public bool IsExported
        {
            get => _IsExported;
            set => this.RaiseAndSetIfChanged( ref _IsExported, value );
        }

        private UpdateInfo _Status = new UpdateInfo();
        public UpdateInfo Status
        {
            get => _Status;
            set => this.RaiseAndSetIfChanged( ref _Status, value );
        }

        /// <summary>
        /// A BehaviorSubject seeded with an empty UpdateInfo, so a late subscriber still gets the
        /// most recent state at once.
        /// </summary>
        protected Lazy<ISubject<UpdateInfo>> _E2E_Exporting_StateChanged = new Lazy<ISubject<UpdateInfo>>(() => new BehaviorSubject<UpdateInfo>(new UpdateInfo()));
        private IConnectableObservable<UpdateInfo> _E2E_Exporting_State;
        public IObservable<UpdateInfo> E2E_Exporting_StateChanged => _E2E_Exporting_StateChanged.Value.AsObservable();

        /// <summary>
        /// Virtual so subclasses can change how a state update is published; the observer gets the
        /// message first, then the shared subject.
        /// </summary>
        protected virtual void MutateStateAndNotify(IObserver<UpdateInfo> observer, UpdateInfo l)
        {
            observer.OnNext(l);
            _E2E_Exporting_StateChanged.LazyOnNext(l);
        }

        private IDisposable E2EObservableDisposable = Disposable.Empty;

        //Export button event
        public bool Export()
        {
            try
            {
                _E2E_Exporting_State = Observable.Create<UpdateInfo>(observer => export( observer ))
                                                 .Publish();

                // The previous export's connection is released before a new one is made, so only
                // one connection is held at a time.
                E2EObservableDisposable.Dispose();
                E2EObservableDisposable = _E2E_Exporting_State.Connect();
                // Only reached if creating and connecting the observable did not throw; any
                // exception instead makes Export return false.
                IsExported = true;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public IDisposable export( IObserver<UpdateInfo> o = null )
        {
            // Save the current input at a file                   
            string creationTime = InputOutputVM.ResultsViewModel.CreationTime.ToString("s");

            SaveFileDialog saveFile = new SaveFileDialog();
            String filename = InputOutputVM.ResultsViewModel.Prospect.Data.Metadata.Name+"_InputOutputExport_"+creationTime;
            filename = VolumetricsUiHelpers.SanitizeStringForFilename(filename);
            saveFile.FileName = filename;
            saveFile.DefaultExt = ".xlsx";
            saveFile.Filter = "Text documents (.xlsx)|*.xlsx";

            // present the user with a SaveFileDialog
            if(saveFile.ShowDialog() == false)
                return Disposable.Empty;
            
            // One MultiTableGroup per result item; each becomes a titled set of tables in the
            // workbook.
            var ExportTables = new List<MultiTableGroup>();

            //foreach entry in the selection, set the results model,populate, fillSheeter, and output.
            foreach(var resultItem in ResultItems)
            {
                // One progress message per item before its data is rebuilt.
                MutateStateAndNotify(o, new UpdateInfo { Message1 = $"Now getting data for {resultItem.Name}" });
                //non-gui changing, silent resultSetter
                InputOutputVM.SilentlySetResultAndBuildViewModels(resultItem);                

                // FillExcelWorkSheet reads whatever the silent setter just built, so it must run
                // after that call for the same item.
                ExportTables.Add( new MultiTableGroup() { Title = resultItem.AbbreviatedName, Tables = InputOutputVM.FillExcelWorkSheet() } );
            }

            try
            {
                // Exceptions from the per-item loop above are not caught here; only saving and
                // opening the file are guarded.
                MutateStateAndNotify(o, new UpdateInfo { Message1 = "Saving... This could take awhile." });
                ExcelExporter.CreateExcelDocument(saveFile.FileName, ExportTables, new List<int>() { 1 } );
                // go ahead and look at results, if we have to
                Process.Start(new ProcessStartInfo(saveFile.FileName) { UseShellExecute = true });                
                // Reported only after the workbook was written and handed to the shell without
                // throwing.
                MutateStateAndNotify(o, new UpdateInfo { Message1 = "Finished." });
            } 
            catch(Exception e)
            {
                // Failures are shown to the user and reported as "Error" instead of being rethrown
                // to the caller.
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK);
                MutateStateAndNotify(o, new UpdateInfo { Message1 = "Error" });
            } 
            
            // There is nothing to tear down, so disposing the connection does not cancel an export
            // in progress.
            return Disposable.Empty;
        }
    }
}
